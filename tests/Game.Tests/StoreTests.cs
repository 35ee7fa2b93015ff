/*
 * Drives the in-app store with StandIn clicks and time steps, using the PluginManager singleton,
 * exposed as Sdk, to report purchases, restores and rewards. Each fact then checks PlayerPrefs
 * flags, UnlockManager queries, alerts and button greying. LoadLevel builds a Level5 scene whose
 * pieces go into static fields, so tests read Tool, Mate or the icons only after it has run.
 * OpenStore and WaitMini return the IapPopUp singleton once it has opened. Ownership flags are
 * written before the store opens, and the greying checks read them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The store from the home Store button, purchases and restores reported by the SDK
// stand-in, video unlocks, the scene lock and ad pauses on a small Level5 screen.
public class StoreTests : GameTest
{
    /// <summary>
    /// Set inside the Level5 builder when the scene loads, not when LoadLevel starts, and replaced
    /// each time the scene is built.
    /// </summary>
    static PartyDecorationPageManager Level;
    static CollisionTriggerTool Tool, Mate;
    static ToolIconButton VideoIcon, DecoraIcon;
    static PluginManager Sdk { get { return PluginManager.Instance; } }
    /// <summary>
    /// Latest alert text recorded by the SDK's internal layer; LastOrDefault gives null when no
    /// alert has been recorded.
    /// </summary>
    static string LastAlert { get { return Sdk.internalSDk.Alerts.LastOrDefault(); } }


    // Level5 with a video-locked tool grouped with another, and an icon bar of two video-locked icons.
    static void LoadLevel(bool sceneUnlocked)
    {
        HomeTests.Register();
        // The lambda runs only on LoadScene, so Tool, Mate and the icons stay unset until after
        // the first Step below.
        StandIn.RegisterScene("Level5", () =>
        {
            var canvas = Prefabs.Stage(out _);
            var ui = canvas.gameObject.AddComponent<PartyDecorationUiController>();
            LevelFrame.Build(ui, canvas);
            var target = LevelFrame.Target("Curtain", null, new Vector3(2, 0, 0));
            Tool = LevelFrame.Tool(ui, "1Curtain", 0, null, target);
            Mate = LevelFrame.Tool(ui, "2Column", 1, null, target);
            // Only Tool carries the video lock. Mate shares group "g", and the tests expect both
            // draggers to stay disabled while Tool is locked and to turn on together when it
            // unlocks.
            Tool.lockType = BaseTool.LockType.Video;
            Tool.adUnlockSprite = Prefabs.BlankSprite(40);
            Tool.groupId = Mate.groupId = "g";
            // The bar's click callback does nothing. Each icon is video-locked with id "icon_"
            // plus its name, for example "icon_Icon1".
            ui.curtainIconsBar = LevelFrame.IconBar(canvas, "CurtainIconsBar", new[] { "Icon1", "Icon2" }, b => { });
            // Passing true includes inactive children, since the bar is activated only after the
            // scene has loaded.
            var icons = ui.curtainIconsBar.GetComponentsInChildren<ToolIconButton>(true);
            foreach (var i in icons)
            {
                i.lockType = ToolIconButton.LockType.Video;
                i.adUnlockSprite = Prefabs.BlankSprite(40);
                i.id = "icon_" + i.name;
            }
            // VideoIcon gets the Full_Level shop type, which the mini store then reports as its
            // shopType. DecoraIcon keeps its default type and is expected to go straight to a
            // reward ad.
            VideoIcon = icons[0];
            VideoIcon.iapShopType = IapPopUp.IapShopType.Full_Level;
            DecoraIcon = icons[1];
            var view = new GameObject("PageViewController").AddComponent<PartyDecoractionPageViewController>();
            view.bg = new GameObject("bg").AddComponent<SpriteRenderer>();
            Level = new GameObject("PageManager").AddComponent<PartyDecorationPageManager>();
            Level.pageViewController = view;
            Level.uiController = ui;
            Level.preLoadTextures = new[] { Prefabs.Asset("BackGround/lv5.png") };
        });
        // With true, Level5 is marked unlocked before loading. With false, the level opens locked
        // and the mini store appears, which callers wait for with WaitMini.
        if (sceneUnlocked) UnlockManager.instance.SaveMapSceneUnlocked("Level5");
        StandIn.LoadScene("Level5");
        // One Step builds the scene so Level is set before its icon bar is read.
        StandIn.Step();
        var bar = Level.uiController.curtainIconsBar;
        // The bar is moved to x 300 and switched on, then stepped once more before the icons are
        // used.
        bar.anchoredPosition = new Vector2(300, 0);
        bar.gameObject.SetActive(true);
        StandIn.Step();
    }

    // The full store opened from the home Store button.
    static IapPopUp OpenStore()
    {
        HomeTests.Open();
        StandIn.Click(HomeTests.Home.btnStore.gameObject);
        // Runs 2.2 seconds so the popup has finished opening before its buttons are checked.
        StandIn.Run(2.2f);
        return IapPopUp.Instance;
    }

    /// <summary>
    /// A button counts as owned only if its UITouchScale is disabled and its Image is exactly
    /// Color.gray. A disabled but coloured button, or a grey but enabled one, returns false.
    /// </summary>
    static bool Grey(UITouchScale b) { return !b.enabled && b.GetComponent<Image>().color == Color.gray; }

    static IapPopUp WaitMini()
    {
        Func<IapPopUp> p = () => IapPopUp.Instance;
        // Polls for up to 5 seconds until the popup exists, its mask alpha is exactly 0.5 and its
        // container scale is above 0.99, meaning fully open. Unity's bool conversion treats a
        // destroyed popup as absent.
        Assert.True(StandIn.RunUntil(() => p() && p().mask.color.a == 0.5f && p().container.localScale.x > 0.99f, 5f));
        return IapPopUp.Instance;
    }

    [Fact]
    public void StoreAsksTheStoreForItemsNotOwnedAndUnlocksOnlyWhatIsRestored()
    {
        // Owning all_level beforehand should grey only btnAllLevel, leaving the other three
        // purchase buttons live.
        PlayerPrefs.SetInt(UnlockManager.all_level, 1);
        var iap = OpenStore();
        Assert.Same(iap.loadedSprite["BackGround/store.png"], iap.shopBg.sprite);
        Assert.True(Grey(iap.btnAllLevel));
        Assert.False(Grey(iap.btnFullVersion) || Grey(iap.btnAllContent) || Grey(iap.btnNoAds));

        // A press sends exactly one purchase request and blocks input. The block still holds at
        // 0.45 s and is gone by 0.65 s. Without a reported purchase, nothing is unlocked.
        StandIn.Press(iap.btnFullVersion.gameObject);
        Assert.Equal(new[] { UnlockManager.full_version }, Sdk.PurchaseRequests);
        Assert.True(Blocked());
        StandIn.Run(0.45f);
        Assert.True(Blocked());
        StandIn.Run(0.2f);
        Assert.False(Blocked());
        Assert.False(UnlockManager.instance.GetUnlockFullVersion());

        // Offline, the No Ads press shows the connection alert and the request count stays at one.
        PluginManager.netAvailable = false;
        StandIn.Press(iap.btnNoAds.gameObject);
        Assert.Equal("Please connect to internet and try again!", LastAlert);
        Assert.Single(Sdk.PurchaseRequests);

        PluginManager.netAvailable = true;
        StandIn.Press(iap.btnRestore.gameObject);
        Assert.Equal(1, Sdk.RestoreRequests);
        // A restore reporting only all_content unlocks and greys that item, leaving No Ads live
        // and the full version locked.
        Sdk.ReportRestore(UnlockManager.all_content);
        Assert.True(UnlockManager.instance.GetUnlockAllContent());
        Assert.True(Grey(iap.btnAllContent));
        Assert.False(Grey(iap.btnNoAds) || UnlockManager.instance.GetUnlockFullVersion());
    }

    [Fact]
    public void OwnedItemsAreGreyedOrAlertAndTheFullVersionGreysAll()
    {
        // Owning full_version should grey all four buttons.
        PlayerPrefs.SetInt(UnlockManager.full_version, 1);
        var iap = OpenStore();
        Assert.True(new[] { iap.btnFullVersion, iap.btnAllLevel, iap.btnAllContent, iap.btnNoAds }.All(Grey));
        // Restore then only alerts, and the video button sends neither a restore nor a reward-ad
        // request.
        StandIn.Press(iap.btnRestore.gameObject);
        Assert.Equal("You've already purchased all items.", LastAlert);
        StandIn.Press(iap.btnVideo.gameObject);
        Assert.Equal(0, Sdk.RestoreRequests + Sdk.RewardAdRequests);

        // Swapping to all_level ownership: the mini popup hides btnAllContent, and pressing an
        // owned item alerts instead of sending a purchase.
        PlayerPrefs.DeleteKey(UnlockManager.full_version);
        PlayerPrefs.SetInt(UnlockManager.all_level, 1);
        BasePopUp.Show<IapPopUp>("MiniIapPopup");
        var mini = WaitMini();
        Assert.False(mini.btnAllContent.gameObject.activeSelf);
        StandIn.Press(mini.btnAllLevel.gameObject);
        Assert.Equal("You've already purchased this item.", LastAlert);
        Assert.Empty(Sdk.PurchaseRequests);
    }

    [Fact]
    public void ReportedPurchaseSavesBroadcastsOnceAndGreysTheButtons()
    {
        int content = 0, level = 0;
        // Counters record how often each unlock event is dispatched through Messenger.
        Action c = () => content++, l = () => level++;
        Messenger.AddListener("event_unlock_content", c);
        Messenger.AddListener("event_unlock_level", l);
        try
        {
            var iap = OpenStore();
            StandIn.Press(iap.btnAllContent.gameObject);
            // Reporting the same purchase twice still saves 1 and raises the content event once,
            // so a duplicate report is absorbed.
            Sdk.ReportPurchase(UnlockManager.all_content);
            Sdk.ReportPurchase(UnlockManager.all_content);
            Assert.Equal(1, PlayerPrefs.GetInt(UnlockManager.all_content));
            Assert.Equal((1, 0), (content, level));
            Assert.True(Grey(iap.btnAllContent));

            // The full version also raises content (count 2) and level (count 1), removes ads and
            // greys every button. After 2 s the full store is still open.
            Sdk.ReportPurchase(UnlockManager.full_version);
            Assert.Equal(1, PlayerPrefs.GetInt(UnlockManager.full_version));
            Assert.True(Sdk.IsAdRemovedByIAP);
            Assert.Equal((2, 1), (content, level));
            Assert.True(new[] { iap.btnFullVersion, iap.btnAllLevel, iap.btnAllContent, iap.btnNoAds }.All(Grey));
            StandIn.Run(2f);
            Assert.True(iap);
        }
        finally
        {
            // The listeners are removed in finally so the static Messenger does not carry these
            // counters into other tests.
            Messenger.RemoveListener("event_unlock_content", c);
            Messenger.RemoveListener("event_unlock_level", l);
        }
    }

    [Fact]
    public void MiniStorePurchaseInALockedLevelClosesItAndUnlocksToolsIconsAndTheLock()
    {
        // Level5 starts locked, so the mini store opens with the Full_Level type, while the tool
        // and icon show their locks.
        LoadLevel(false);
        var mini = WaitMini();
        var scene = UnityEngine.Object.FindObjectOfType<ScenLockedController>();
        Assert.NotNull(Tool.lockImg);
        Assert.False(VideoIcon.GetComponent<Toggle>().interactable);
        Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);
        Assert.Same(mini.loadedSprite["BackGround/store_mini.png"], mini.miniShopBg.sprite);

        // Buying No Ads removes ads but leaves both the mini store and the scene lock in place.
        StandIn.Press(mini.btnNoAds.gameObject);
        Sdk.ReportPurchase(UnlockManager.no_ads);
        StandIn.Run(2f);
        Assert.True(Sdk.IsAdRemovedByIAP);
        // Unity's bool conversion makes this false once either object is destroyed.
        Assert.True(mini && scene);

        // The full version closes the mini store and the lock, strips locks from the tool group
        // and both icons, and opens a StoryBoardPopup.
        StandIn.Press(mini.btnFullVersion.gameObject);
        Sdk.ReportPurchase(UnlockManager.full_version);
        StandIn.Run(2f);
        Assert.False(mini);
        Assert.False(scene);
        Assert.Null(Tool.lockImg);
        Assert.True(Tool.drager.enabled && Mate.drager.enabled);
        Assert.True(VideoIcon.GetComponent<Toggle>().interactable && DecoraIcon.GetComponent<Toggle>().interactable);
        Assert.Null(VideoIcon.transform.Find("lockImg"));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<StoryBoardPopup>());
    }

    [Fact]
    public void VideoRewardUnlocksALockedToolAndIconForADay()
    {
        // Scene pre-unlocked. After 13 s nothing blocks input, but the video lock on Tool still
        // holds.
        LoadLevel(true);
        StandIn.Run(13f);
        Assert.False(Blocked());
        Assert.NotNull(Tool.lockImg);
        Assert.False(Tool.drager.enabled || Mate.drager.enabled);
        var from = StandIn.ScreenPointOf(Mate.gameObject);
        // A 300 px drag on Mate leaves it where it was, because its group's tool is locked.
        StandIn.Drag(Mate.gameObject, from, from + new Vector2(300, 0), 5);
        Assert.Equal(from, StandIn.ScreenPointOf(Mate.gameObject));

        StandIn.Click(Tool.gameObject);
        var mini = WaitMini();
        // First, an ad closed without a reward; then a skipped reward. Neither attempt closes the
        // mini store or unlocks the tool.
        Sdk.RewardReady = true;
        StandIn.Press(mini.btnVideo.gameObject);
        Sdk.CloseRewardAd();
        StandIn.Press(mini.btnVideo.gameObject);
        Sdk.ReportReward(isSkipped: true);
        StandIn.Run(2f);
        Assert.True(mini);
        Assert.NotNull(Tool.lockImg);

        // A full reward closes the mini store within 2 s. Three steps later the tool has grown
        // past 1.05 scale, its group can be dragged and the unlock is persisted.
        StandIn.Press(mini.btnVideo.gameObject);
        Sdk.ReportReward();
        Assert.True(StandIn.RunUntil(() => !mini, 2f));
        StandIn.Step(3);
        Assert.True(Tool.transform.localScale.x > 1.05f);
        Assert.Null(Tool.lockImg);
        Assert.True(Tool.drager.enabled && Mate.drager.enabled);
        Assert.True(UnlockManager.instance.GetToolUnlockStatus(Tool));

        // The same reward flow for VideoIcon: its toggle becomes interactable, its lockImg child
        // is removed and the icon unlock is saved.
        var toggle = VideoIcon.GetComponent<Toggle>();
        Assert.False(toggle.interactable);
        StandIn.Click(VideoIcon.gameObject);
        mini = WaitMini();
        StandIn.Press(mini.btnVideo.gameObject);
        Sdk.ReportReward();
        Assert.True(StandIn.RunUntil(() => !mini, 2f));
        StandIn.Step();
        Assert.True(toggle.interactable);
        Assert.Null(VideoIcon.transform.Find("lockImg"));
        Assert.True(UnlockManager.instance.GetSideIconUnlockStatus(VideoIcon));
    }

    [Fact]
    public void DecorationMiniStoreGoesStraightToARewardAd()
    {
        LoadLevel(true);
        StandIn.Run(13f);
        // Offline, tapping the decoration icon gives the connection alert and no popup.
        PluginManager.netAvailable = false;
        StandIn.Click(DecoraIcon.gameObject);
        StandIn.Run(1.5f);
        Assert.Equal("Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.", LastAlert);
        Assert.Null(UnityEngine.Object.FindObjectOfType<IapPopUp>());

        PluginManager.netAvailable = true;
        // Online with no ad ready, one interstitial reward request is sent. The popup closes
        // completely and the lock stays on the icon.
        StandIn.Click(DecoraIcon.gameObject);
        StandIn.Run(3f);
        // No ad ready: the popup closes, mask and all, and nothing covers the scene.
        StandIn.MousePosition = new Vector3(512, 384);
        Assert.Equal(1, Sdk.InterstitialRewardAdRequests);
        Assert.False(UnityEngine.Object.FindObjectOfType<IapPopUp>() || Blocked() || UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject());
        Assert.NotNull(DecoraIcon.transform.Find("lockImg"));

        // With an ad ready, the popup exists but its container stays at scale 0, hidden. The
        // reward then closes it and unlocks the icon.
        Sdk.RewardReady = true;
        StandIn.Click(DecoraIcon.gameObject);
        StandIn.Run(1.5f);
        var ad = UnityEngine.Object.FindObjectOfType<IapPopUp>();
        Assert.Equal(0f, ad.container.localScale.x);
        Sdk.ReportReward();
        Assert.True(StandIn.RunUntil(() => !ad, 2f));
        StandIn.Step();
        Assert.Null(DecoraIcon.transform.Find("lockImg"));
        Assert.True(DecoraIcon.GetComponent<Toggle>().interactable);
    }

    [Fact]
    public void PopupAdPausesTheSceneUntilItCloses()
    {
        LoadLevel(false);
        StandIn.Run(0.3f);
        var scene = UnityEngine.Object.FindObjectOfType<ScenLockedController>();
        // While the popup ad shows, timeScale is 0. After 3 s the lock button is still under 0.1
        // scale and no mini store has opened.
        Sdk.ShowPopupAd();
        Assert.Equal(0f, Time.timeScale);
        StandIn.Run(3f);
        Assert.True(scene.lockBtn.localScale.x < 0.1f);
        Assert.False(IapPopUp.Instance);
        // Closing the ad restores timeScale 1. Within 1.5 s the lock button is shown and the mini
        // store opens.
        Sdk.ClosePopupAd();
        Assert.Equal(1f, Time.timeScale);
        StandIn.Run(1.5f);
        Assert.True(scene.lockBtn.localScale.x > 0.9f);
        Assert.NotNull(IapPopUp.Instance);
    }

    [Fact]
    public void SceneLockLeftForTheMapStopsListening()
    {
        LoadLevel(false);
        WaitMini();
        // The lock's mapBtn child leads to MapScene within 0.5 s.
        StandIn.Click(UnityEngine.Object.FindObjectOfType<ScenLockedController>().transform.Find("mapBtn").gameObject);
        StandIn.Run(0.5f);
        Assert.Equal("MapScene", StandIn.SceneName);
        // An unlock-level event dispatched after leaving should no longer play the KeyUnlock
        // sound.
        Messenger.DispatchEvent("event_unlock_level");
        StandIn.Step();
        Assert.False(Playing("UI/KeyUnlock"));
    }

    [Fact]
    public void UnlocksExpireAndTheFullVersionNeedsBothPacksAndNoAds()
    {
        var u = UnlockManager.instance;
        var go = new GameObject("T");
        // Deactivating the object before adding components keeps Unity from running their Awake
        // and OnEnable.
        go.SetActive(false);
        var tool = go.AddComponent<BaseTool>();
        tool.lockType = BaseTool.LockType.Video;
        tool.id = "tool_T";
        var icon = go.AddComponent<ToolIconButton>();
        icon.lockType = ToolIconButton.LockType.Video;
        icon.id = "icon_T";
        Assert.False(u.GetToolUnlockStatus(tool) || u.GetSideIconUnlockStatus(icon));
        // Unlock times are stored as DateTime tick strings under the item id. One stamped 23 hours
        // ago still counts as unlocked; one stamped 25 hours ago has expired.
        foreach (var id in new[] { tool.id, icon.id })
            PlayerPrefs.SetString(id, DateTime.Now.AddHours(-23).Ticks.ToString());
        Assert.True(u.GetToolUnlockStatus(tool) && u.GetSideIconUnlockStatus(icon));
        foreach (var id in new[] { tool.id, icon.id })
            PlayerPrefs.SetString(id, DateTime.Now.AddHours(-25).Ticks.ToString());
        Assert.False(u.GetToolUnlockStatus(tool) || u.GetSideIconUnlockStatus(icon));

        Assert.False(u.GetMapSceneUnlockStatus("Level3"));
        u.SaveMapSceneUnlocked("Level3");
        Assert.True(u.GetMapSceneUnlockStatus("Level3"));
        // Lowering the int saved for "Level3" by 60 * 24 makes the scene read as locked again.
        PlayerPrefs.SetInt("Level3", PlayerPrefs.GetInt("Level3") - 60 * 24);
        Assert.False(u.GetMapSceneUnlockStatus("Level3"));

        // Both packs together are not the full version until ads are also removed by purchase.
        u.SaveUnlockAllContent();
        u.SaveUnlockAllLevel();
        Assert.False(u.GetUnlockFullVersion());
        Sdk.IsAdRemovedByIAP = true;
        Assert.True(u.GetUnlockFullVersion());

        // Saving level 2 after level 3 leaves 3, so the stored map level does not go down.
        u.SetUnlockMapLevel(3);
        u.SetUnlockMapLevel(2);
        Assert.Equal(3, u.GetUnlockMapLevel());
        Assert.False(Application.isEditor);
    }
}
