/*
 * Tests that drive the home screen through its buttons, keys and the Loading screen. The scene and
 * its wiring are built by a registered builder. Register sets the shared static state back, and
 * each test then either loads the scene with Open or starts from another scene. Game time is
 * advanced with StandIn.Run and StandIn.Step, so every wait decides which stage of an animation or
 * delay a check sees. Results are read from the world: block layers, playing audio sources, opened
 * URLs, plugin call counts and the modules ModuleManager recorded as entered.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The home screen played from its buttons and keys.
public class HomeTests : GameTest
{
    /// <summary>
    /// The scene builder overwrites this static each time HomeScene loads, so it always points at
    /// the most recently built manager.
    /// </summary>
    public static HomePageManager Home;

    // HomeScene as the editor holds it, plus the prefabs it loads and empty neighbour scenes.
    internal static void Register()
    {
        // Static fields outlive each test instance, so the private BlockLayer list and
        // HomePageManager's m_isFirstShow are set by reflection to a fresh list and true. Together
        // with the popup, level and prefab resets below, this keeps one test's leftovers out of
        // the next.
        typeof(BlockLayer).GetField("blocks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Collections.Generic.List<BlockLayer>());
        typeof(HomePageManager).GetField("m_isFirstShow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
        PopUpManager.Instance.removeAll();
        UnlockManager.currentLv = 1;
        Prefabs.RegisterCommon();
        // These neighbour scenes load as empty, so moving to them succeeds and leaves nothing
        // behind to inspect.
        foreach (var s in new[] { "MapScene", "StoryScene", "Level1" })
            StandIn.RegisterScene(s, () => { });
        // The builder runs each time HomeScene is loaded. It wires the manager's fields by hand,
        // the way the scene asset would.
        StandIn.RegisterScene("HomeScene", () =>
        {
            var canvas = Prefabs.Stage(out _);
            var h = new GameObject("HomePageManager").AddComponent<HomePageManager>();
            h.preLoadTextures = new[] { Prefabs.Asset("BackGround/home.png") };
            h.bg = new GameObject("bg").AddComponent<SpriteRenderer>();
            // The witch starts at x = -8, and the first test expects x = 2.38 after the intro's
            // later stage.
            h.wicth = Prefabs.W("witch", null, new Vector3(-8, 0, 0)).transform;
            h.couple = new GameObject("couple").AddComponent<SkeletonAnimation>();
            h.couple.AnimationName = "idle";
            h.replaceMusic = Resources.Load<AudioClip>("UI/show");
            h.logo = Prefabs.UI("Logo", canvas, new Vector2(0, 800), new Vector2(400, 200), false).AddComponent<SkeletonGraphic>();
            h.logo.startingAnimation = "appear";
            h.logo.raycastTarget = false;
            Prefabs.UI("LogoClickZone", canvas, new Vector2(0, 300), new Vector2(400, 200));
            h.btnPlayRotate = Prefabs.UI("PlayBtnRotate", canvas, new Vector2(0, -150), new Vector2(200, 200)).transform;
            var play = Prefabs.UI("PlayBtn", h.btnPlayRotate, Vector2.zero, new Vector2(200, 200));
            // The play button starts scaled to zero and inactive, and the intro is expected to
            // reveal it. The first test checks it stays inactive until then.
            play.transform.localScale = Vector3.zero;
            Prefabs.UI("particle", play.transform, Vector2.zero, new Vector2(10, 10), false).AddComponent<Particle2DUGUI>();
            play.SetActive(false);
            h.btnPlay = play.transform;
            h.btnPrivacy = Prefabs.UI("PrivacyBtn", canvas, new Vector2(-450, 320), new Vector2(80, 80)).transform;
            h.btnRateUs = Prefabs.UI("RateUsBtn", canvas, new Vector2(-350, 320), new Vector2(80, 80)).transform;
            h.btnReset = Prefabs.UI("ResetBtn", canvas, new Vector2(-250, 320), new Vector2(80, 80)).transform;
            h.btnStore = Prefabs.UI("StoreBtn", canvas, new Vector2(450, 320), new Vector2(80, 80)).transform;
            Home = h;
        });
    }

    // Home loaded straight (as from Launch) with its intro played out.
    internal static void Open()
    {
        Register();
        StandIn.LoadScene("HomeScene");
        // Ten seconds covers the whole intro, and the block check confirms input reaches the scene
        // again.
        StandIn.Run(10f);
        Assert.False(Blocked());
    }

    static ConfirmPopUpController[] Confirms() { return Object.FindObjectsOfType<ConfirmPopUpController>(); }

    // Answers an open confirm popup once it has scaled in, and waits for its close animation.
    static void Answer(ConfirmPopUpController c, bool yes)
    {
        StandIn.Run(1.3f);
        // The yes or no button is looked up by its path inside the popup's container.
        StandIn.Press(c.transform.Find(yes ? "container/btnYes" : "container/btnNo").gameObject);
        StandIn.Run(1.5f);
    }

    [Fact]
    public void IntroPlaysThenPlayLoadsStoryThroughLoading()
    {
        Register();
        // Starting in MapScene and entering Home through Loading mirrors arriving from another
        // scene rather than from launch.
        StandIn.LoadScene("MapScene");
        Loading.Create("HomeScene", 1f);
        // The intro raises a block layer within 2 seconds of the Loading request.
        Assert.True(StandIn.RunUntil(Blocked, 2f));
        Assert.Same(BasePageManager.loadedSprite["BackGround/home.png"], Home.bg.sprite);
        // An arrival through Loading is recorded as the home module with true.
        Assert.Contains(("comb1.0_home", true), ModuleManager.Instance.EnteredModules);
        var play = Home.btnPlay.gameObject;
        Assert.False(play.activeSelf);

        // This click comes mid-intro while the button is still inactive. The later check that
        // StoryScene never loaded shows it had no effect.
        StandIn.Run(4f);
        StandIn.Click(play);
        StandIn.Run(1.2f);
        Assert.Equal(2.38f, Home.wicth.localPosition.x, 2);
        Assert.Equal("terrified", Home.couple.state.GetCurrent(0).Animation.name);
        StandIn.Run(4.1f);
        Assert.Equal("keep", Home.logo.AnimationState.GetCurrent(0).Animation.name);
        Assert.Equal(300f, ((RectTransform)Home.logo.transform).anchoredPosition.y);
        Assert.True(play.activeSelf);
        // The block stays up just after the button appears and lifts within another 0.3 seconds.
        Assert.True(Blocked());
        Assert.DoesNotContain("StoryScene", StandIn.LoadedScenes);
        StandIn.Run(0.3f);
        Assert.False(Blocked());

        // Once unblocked, one click plays the particle once and starts the voice on the next
        // frame. The scene stays Home for 1.5 seconds, becomes StoryScene by 0.2 seconds later,
        // and Loading records HomeScene as the scene left.
        StandIn.Click(play);
        Assert.Equal(1, play.GetComponentInChildren<Particle2DUGUI>().playCount);
        StandIn.Step();
        Assert.True(Playing("Voice/HomePage/play"));
        StandIn.Run(1.5f);
        Assert.Equal("HomeScene", StandIn.SceneName);
        StandIn.Run(0.2f);
        Assert.Equal("StoryScene", StandIn.SceneName);
        Assert.Equal("HomeScene", Loading.prevSceneName);
    }

    [Fact]
    public void PrivacyOpensTheUrlAndTheLogoZoneReplaysTheVoice()
    {
        Open();
        StandIn.Click(Home.btnPrivacy.gameObject);
        Assert.Equal(new[] { AppConfigs.Privacy_Url }, StandIn.OpenedUrls);

        var zone = GameObject.Find("Canvas/LogoClickZone");
        // The logo voice starts between 0.4 and 0.6 seconds after a click on the zone.
        StandIn.Click(zone);
        StandIn.Run(0.4f);
        Assert.False(Playing("Voice/HomePage/logo"));
        StandIn.Run(0.2f);
        Assert.True(Playing("Voice/HomePage/logo"));
        // A second click stops the playing voice by the next frame and starts the same delay
        // again.
        StandIn.Click(zone);
        StandIn.Step();
        Assert.False(Playing("Voice/HomePage/logo"));
        StandIn.Run(0.6f);
        Assert.True(Playing("Voice/HomePage/logo"));
    }

    [Fact]
    public void ResetAsksFirstAndYesResetsProgressToLevelOne()
    {
        Open();
        var unlock = UnlockManager.instance;
        // The no answer runs first, then yes. Each pass first saves level 4 with its finished
        // flags, so a reset shows up as a change.
        foreach (bool yes in new[] { false, true })
        {
            unlock.SetUnlockMapLevel(4);
            unlock.SaveAllLevelFinished();
            UnlockManager.currentLv = 4;
            unlock.SaveCurrentlv();
            StandIn.Click(Home.btnReset.gameObject);
            var c = ConfirmPopUpController.instance;
            // The text must match exactly, including the line break and font size 35.
            Assert.Equal("Are you sure reset \nall progress?", c.txtInfo.text);
            Assert.Equal(35, c.txtInfo.fontSize);
            StandIn.Run(1.3f);
            StandIn.Press(c.transform.Find(yes ? "container/btnYes" : "container/btnNo").gameObject);
            // After 1.0 seconds the progress is still 4, so the reset waits for the popup's close.
            // By 0.4 seconds later the popup is destroyed, which makes it test false.
            StandIn.Run(1.0f);
            Assert.Equal(4, unlock.GetUnlockMapLevel());
            StandIn.Run(0.4f);
            Assert.False(c);
            // Yes leaves unlock level 1, finished flags 0 and current level 1. No keeps 4, 1 and
            // 4.
            Assert.Equal(yes ? 1 : 4, unlock.GetUnlockMapLevel());
            Assert.Equal(yes ? 0 : 1, unlock.GetAllLevelFinished());
            Assert.Equal(yes ? 1 : 4, UnlockManager.currentLv);
        }
        UnlockManager.currentLv = 4;
        // Init sets currentLv back to 1, the value the last reset left, not the 4 set just before
        // it.
        unlock.Init();
        Assert.Equal(1, UnlockManager.currentLv);
    }

    [Fact]
    public void EscapeAsksOnceToQuitAndYesQuits()
    {
        Open();
        // Two Escapes one frame apart must still leave exactly one quit popup.
        StandIn.PressKey(KeyCode.Escape);
        StandIn.Step();
        StandIn.PressKey(KeyCode.Escape);
        StandIn.Step();
        var c = Confirms().Single();
        Assert.Equal("Are you sure you want to quit this game?", c.txtInfo.text);
        Answer(c, false);
        Assert.Empty(Confirms());
        // No only closes the popup and does not quit. A later Escape opens a new popup, and yes
        // there quits exactly once.
        Assert.Equal(0, PluginManager.Instance.QuitCalls);

        StandIn.PressKey(KeyCode.Escape);
        StandIn.Step();
        Answer(Confirms().Single(), true);
        Assert.Equal(1, PluginManager.Instance.QuitCalls);
    }

    [Fact]
    public void RateUsWhyOpensRateUsWhoseOkRatesOnceAndSlidesAway()
    {
        Open();
        var canvas = GameObject.Find("/Canvas").transform;
        StandIn.Click(Home.btnRateUs.gameObject);
        StandIn.Run(1.2f);
        var why = Object.FindObjectOfType<RateUsWhy>();
        // Both rate popups are parented to the canvas and count as one view in PopUpManager.
        Assert.Same(canvas, why.transform.parent);
        Assert.Equal(1, PopUpManager.Instance.getViewCount());

        // Pressing btn_why replaces RateUsWhy with RateUS within one frame, and the view count
        // stays at one.
        StandIn.PointerDown(why.transform.Find("content/btn_why").gameObject);
        StandIn.Step();
        Assert.False(why);
        var rate = Object.FindObjectOfType<RateUS>();
        Assert.Same(canvas, rate.transform.parent);
        Assert.Equal(1, PopUpManager.Instance.getViewCount());
        StandIn.Run(1.2f);
        var content = rate.transform.Find("content");
        float y = content.position.y;
        var ok = content.Find("btn_ok").gameObject;
        // A second press on OK before the popup leaves must not rate again, so the rate call count
        // stays at 1 and the rated flag is saved.
        StandIn.PointerDown(ok);
        StandIn.PointerDown(ok);
        Assert.Equal(1, PluginManager.Instance.RateUsCalls);
        Assert.True(UnlockManager.instance.GetRateused());
        StandIn.Run(0.2f);
        // The content has moved by 0.2 seconds, and by another 0.5 seconds the popup is destroyed
        // and no views remain.
        Assert.NotEqual(y, content.position.y);
        StandIn.Run(0.5f);
        Assert.False(rate);
        Assert.Equal(0, PopUpManager.Instance.getViewCount());
    }

    [Fact]
    public void RateUsCancelSavesNothingAndRateUsWhyOkRatesDirectly()
    {
        Open();
        var canvas = GameObject.Find("/Canvas").transform;
        RateUsWhy.ShowRateUsWhy(canvas);
        StandIn.Run(1.2f);
        StandIn.PointerDown(Object.FindObjectOfType<RateUsWhy>().transform.Find("content/btn_why").gameObject);
        StandIn.Run(1.2f);
        var rate = Object.FindObjectOfType<RateUS>();
        StandIn.PointerDown(rate.transform.Find("content/btn_cancel").gameObject);
        // Cancel closes RateUS within 0.8 seconds without calling the plugin or saving the rated
        // flag.
        StandIn.Run(0.8f);
        Assert.False(rate);
        Assert.Equal(0, PluginManager.Instance.RateUsCalls);
        Assert.False(UnlockManager.instance.GetRateused());

        RateUsWhy.ShowRateUsWhy(canvas);
        StandIn.Run(1.2f);
        var why = Object.FindObjectOfType<RateUsWhy>();
        // OK on RateUsWhy rates at once and opens no RateUS.
        StandIn.PointerDown(why.transform.Find("content/btn_ok").gameObject);
        StandIn.Step();
        Assert.False(why);
        Assert.Null(Object.FindObjectOfType<RateUS>());
        Assert.Equal(1, PluginManager.Instance.RateUsCalls);
        Assert.True(UnlockManager.instance.GetRateused());
    }

    [Fact]
    public void ScreenEventsFollowTheSceneAndWhereItCameFrom()
    {
        Register();
        var sent = ModuleManager.Instance.EnteredModules;
        // The three first scenes give fixed pairs, with StoryScene and EndingStoryScene both
        // reporting the story module. The remaining events must match LevelScreenNames in order.
        foreach (var s in new[] { "HomeScene", "StoryScene", "EndingStoryScene", "Level1", "Level2", "Level3", "Level4", "Level5", "Level6", "Level7", "Nowhere" })
            EventHelper.sendEventByScene(s);
        Assert.Equal(new[] { ("comb1.0_home", true), ("comb1.0_story", false), ("comb1.0_story", false) }.Concat(EventHelper.LevelScreenNames.Select(n => (n, false))), sent);

        sent.Clear();
        // With IsAdRemovedByIAP set, the same HomeScene call reports false where it reported true
        // above.
        PluginManager.Instance.IsAdRemovedByIAP = true;
        EventHelper.sendEventByScene("HomeScene");
        PluginManager.Instance.IsAdRemovedByIAP = false;
        StandIn.LoadScene("StoryScene");
        Loading.Create("MapScene");
        // Two steps let Loading start before the event is sent. A MapScene event sent while
        // Loading heads to MapScene gives false, and one sent while Loading heads to Level1 gives
        // true.
        StandIn.Step(2);
        EventHelper.sendEventByScene("MapScene");
        Loading.current.Remove();
        Loading.Create("Level1");
        StandIn.Step(2);
        EventHelper.sendEventByScene("MapScene");
        Assert.Equal(new[] { ("comb1.0_home", false), ("comb1.0_map", false), ("comb1.0_map", true) }, sent);

        Loading.current.Remove();
        sent.Clear();
        // The launch shows Home without Loading; later arrivals through Loading report once.
        StandIn.LoadScene("HomeScene");
        StandIn.Run(0.5f);
        StandIn.LoadScene("MapScene");
        Loading.Create("HomeScene");
        StandIn.Run(0.5f);
        Assert.Equal(new[] { ("comb1.0_home", true), ("comb1.0_home", true) }, sent);
    }
}
