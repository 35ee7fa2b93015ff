/*
 * Checks that the launch scene, once its controller has run, switches to the home scene just after
 * five seconds with the store ids, the saved level and the startup calls in place. A second test
 * pins how AndroidHelper.platformCode chooses between the _AMAZON and _GOOGLEPLAY id sets.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
    /// <summary>
    /// Both scenes must be registered before LoadScene. The home scene builds nothing because the
    /// asserts read only static managers and the scene name.
    /// </summary>
    private static void RegisterLaunch()
    {
        StandIn.RegisterScene("Launch", () => new GameObject("LaunchPage").AddComponent<LaunchPageController>());
        StandIn.RegisterScene(MyScenesConfigs.HomeScene, () => { });
    }

    [Fact]
    public void LaunchReadsTheStoreIdsAndSavedLevelThenLoadsHomeAfterFiveSeconds()
    {
        PlayerPrefs.SetInt("CurrentLv", 3);
        RegisterLaunch();

        StandIn.LoadScene("Launch");
        // Running 4.8 s and then 0.4 s brackets the delay: the scene must still be Launch at 4.8 s
        // and must be home by 5.2 s.
        StandIn.Run(4.8f);
        Assert.Equal("Launch", StandIn.SceneName);
        StandIn.Run(0.4f);

        Assert.Equal(MyScenesConfigs.HomeScene, StandIn.SceneName);
        Assert.Equal("comb1.0_studio", ModuleManager.Instance.EnteredModules[0].Name);
        Assert.Equal(1, PluginManager.Instance.NetworkChecks);
        Assert.Equal(AppConfigs.Iapid_unlockall_GOOGLEPLAY, UnlockManager.full_version);
        Assert.Equal(AppConfigs.Iapid_decoration_GOOGLEPLAY, UnlockManager.all_content);
        Assert.Equal("com.pelmeren.long_hair_princess_curse.levels", UnlockManager.all_level);
        Assert.Equal(AppConfigs.Iapid_ads_GOOGLEPLAY, UnlockManager.no_ads);
        Assert.Equal(3, UnlockManager.currentLv);
    }

    [Fact]
    public void PlatformCode33GivesAmazonIdsAndAnyOtherCodeGooglePlay()
    {
        // Only code 33 picks the _AMAZON ids here, while both 32 and 7 give the _GOOGLEPLAY ones.
        AndroidHelper.platformCode = 33;
        Assert.Equal(AppConfigs.Iapid_decoration_AMAZON, AppConfigs.Iapid_decoration);
        Assert.Equal(AppConfigs.Iapid_unlockall_AMAZON, AppConfigs.Iapid_unlockall);

        AndroidHelper.platformCode = 32;
        Assert.Equal(AppConfigs.Iapid_decoration_GOOGLEPLAY, AppConfigs.Iapid_decoration);

        AndroidHelper.platformCode = 7;
        Assert.Equal(AppConfigs.Iapid_ads_GOOGLEPLAY, AppConfigs.Iapid_ads);
    }
}
