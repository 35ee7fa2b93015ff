/*
 * Tests the story book intro and the level map by building both scenes in code and driving them
 * with StandIn steps, clicks and taps. Register installs BuildStory and BuildMap as the StoryScene
 * and MapScene builders. Those builders put the created managers and views into static fields that
 * the facts then read. Every other listed scene gets a builder that only removes the current
 * Loading screen. EnterMap seeds PlayerPrefs and reaches the map through Loading from a chosen
 * scene, and the source scene changes what the map shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Prefabs;

public class StoryMapTests : GameTest
{
    /// <summary>
    /// Filled by the builders when their scene loads; unset or left over from an earlier load
    /// before that.
    /// </summary>
    static StoryPageManager story;
    static MapPageViewController view;
    static MapUIController mapUI;

    static void BuildStory()
    {
        var canvas = Stage(out _);
        // The panel holds book and cover; its CanvasGroup is where the story test checks the fade
        // to alpha 0.
        var panel = UI("panel", canvas, Vector2.zero, new Vector2(1024, 768), false);
        panel.AddComponent<CanvasGroup>();
        var book = UI("book", panel.transform, Vector2.zero, new Vector2(800, 600), false);
        var cover = UI("cover", panel.transform, new Vector2(200, 0), new Vector2(400, 600), false);
        var s = story = new GameObject("StoryPageManager").AddComponent<StoryPageManager>();
        s.bg = UI("bg", canvas, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
        s.bookBottom = UI("bookBottom", panel.transform, Vector2.zero, new Vector2(800, 600)).GetComponent<Image>();
        s.book = book.AddComponent<Book>();
        book.AddComponent<AutoFlip>().ControledBook = s.book;
        s.coverAnim = cover.AddComponent<Animator>();
        // The cover animator is given a transition into the Rotate state on the rotate flag; the
        // story test checks it has reached Rotate.
        s.coverAnim.SetTransition("rotate", true, "Rotate", 2f);
        s.coverBack = UI("coverBack", cover.transform, Vector2.zero, new Vector2(400, 600), false).AddComponent<USpriteUGUI>();
        s.coverFront = UI("coverFront", cover.transform, Vector2.zero, new Vector2(400, 600), false).AddComponent<USpriteUGUI>();
        s.leftNext = UI("leftNext", panel.transform, new Vector2(-400, -250), new Vector2(80, 80));
        s.leftNext.SetActive(false);
        // btnNext calls OnClickNext directly. It and leftNext start hidden and are shown by the
        // story flow.
        s.btnNext = (RectTransform)TouchButton("btnNext", panel.transform, new Vector2(400, -250), s.OnClickNext).transform;
        s.btnNext.gameObject.SetActive(false);
        s.panel = (RectTransform)panel.transform;
        // The story test expects bg, coverBack, coverFront and bookBottom to get sprites named
        // after these asset paths.
        s.preLoadTextures = new[] { Asset("BackGround/story.png"), Asset("Story/StartStory/cover_back.png"), Asset("Story/StartStory/cover.png"), Asset("Story/StartStory/bottom.png") };
    }

    static void BuildMap()
    {
        var canvas = Stage(out _);
        var v = view = new GameObject("View").AddComponent<MapPageViewController>();
        v.container = W("container", v.transform, Vector3.zero).transform;
        v.bg = W("bg", v.container, new Vector3(0, 0, 10)).AddComponent<SpriteRenderer>();
        v.roadLvs = W("roadLvs", v.container, Vector3.zero).transform;
        for (int i = 1; i <= 6; i++)
        {
            // Six markers at x = -5 + (i - 1) * 2, so lv1 sits at -5 and lv6 at 5, with even
            // levels at y 1 and odd ones at y -1.
            var m = W("lv" + i, v.roadLvs, new Vector3(-5f + (i - 1) * 2f, i % 2 == 0 ? 1f : -1f, 0));
            // The pale blue colour and disabled collider are the locked look; unlocked markers are
            // expected to turn white with colliders on.
            m.AddComponent<SpriteRenderer>().color = new Color(150f / 255f, 195f / 255f, 227f / 255f);
            var col = m.AddComponent<BoxCollider2D>();
            col.size = new Vector2(1.2f, 1.2f);
            col.enabled = false;
        }
        v.sign = W("sign", v.container, Vector3.zero).transform;
        v.guard = W("guard", v.container, Vector3.zero).transform;
        v.guardCollapse = W("guardCollapse", v.container, Vector3.zero).transform;
        v.guard.gameObject.SetActive(false);
        v.guardCollapse.gameObject.SetActive(false);
        v.togetherParticle = W("togetherParticle", v.container, Vector3.zero).AddComponent<ParticleSystem>();
        var ui = mapUI = new GameObject("UI").AddComponent<MapUIController>();
        ui.btnHome = UI("btnHome", canvas, new Vector2(-450, 320), new Vector2(100, 100)).AddComponent<UIEffect>();
        ui.btnMoreGame = UI("btnMoreGame", canvas, new Vector2(450, 320), new Vector2(100, 100)).AddComponent<UIEffect>();
        ui.btnHome.autoShow = ui.btnMoreGame.autoShow = false;
        var input = new GameObject("SpriteLayerInputManager").AddComponent<SpriteLayerInputManager>();
        // Taps reach MapPageViewController.OnClick through the input manager's onClick event.
        StandIn.AddPersistentListener<SpriteLayerInputManager.TouchEvent>(input.onClick, v.OnClick);
        var pm = new GameObject("MapPageManager").AddComponent<MapPageManager>();
        pm.viewController = v;
        pm.uiController = ui;
        pm.preLoadTextures = new[] { Asset("BackGround/map_1.png"), Asset("BackGround/map_2.png") };
    }

    static void Register()
    {
        RegisterCommon();
        StandIn.RegisterScene("StoryScene", BuildStory);
        StandIn.RegisterScene("MapScene", BuildMap);
        // These scenes only drop the Loading overlay, so a load into them can finish.
        foreach (var n in new[] { "HomeScene", "Level1", "Level2", "Level3", "Level4", "Level5", "Level6" })
            StandIn.RegisterScene(n, () => { if (Loading.current) Loading.current.Remove(); });
    }

    /// <summary>
    /// xUnit builds a new instance per fact, so this reset runs before each one. sharedData and
    /// lvInCount are static and would otherwise carry over.
    /// </summary>
    public StoryMapTests()
    {
        BasePageManager.sharedData.Clear();
        MapPageManager.lvInCount = 0;
    }


    /// <summary>
    /// Markers are children of roadLvs in level order, so level lv is child lv - 1.
    /// </summary>
    static Transform Marker(int lv) { return view.roadLvs.GetChild(lv - 1); }

    /// <summary>
    /// Projects the marker into screen space, then holds the mouse for one frame and releases it on
    /// the next.
    /// </summary>
    static void Tap(int lv)
    {
        StandIn.MousePosition = Camera.main.WorldToScreenPoint(Marker(lv).position);
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
    }

    /// <summary>
    /// Init re-reads the two seeded values. The source scene gets an empty builder, and the wait
    /// allows up to 3 s for the map to load and the Loading screen to go.
    /// </summary>
    static void EnterMap(int unlocked, int current, string from = "Level2")
    {
        Register();
        PlayerPrefs.SetInt("UnlockMapLevel", unlocked);
        PlayerPrefs.SetInt("CurrentLv", current);
        UnlockManager.instance.Init();
        StandIn.RegisterScene(from, () => { });
        StandIn.LoadScene(from);
        Loading.Create("MapScene", 0.2f);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene" && Loading.current == null, 3));
    }

    static void AssertSignOver(int lv, float near = 1e-3f)
    {
        // The sign is expected 0.8 above a marker: over lv2 at (-3, 1) it should sit at (-3, 1.8).
        // Mid-walk checks loosen the tolerance to 0.2.
        Assert.True((view.sign.localPosition - Marker(lv).localPosition - new Vector3(0, 0.8f, 0)).magnitude < near, "sign at " + view.sign.localPosition);
    }

    [Fact]
    public void StoryBookNarratesFourPageTurnsThenZoomsIntoTheMap()
    {
        Register();
        StandIn.LoadScene("HomeScene");
        Loading.Create("StoryScene");
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "StoryScene" && Loading.current == null, 3));
        var s = story;
        Assert.Equal("BackGround/story.png", s.bg.sprite.name);
        Assert.Equal("Story/StartStory/cover.png", s.coverFront.sprite.name);
        Assert.Equal("Story/StartStory/cover_back.png", s.coverBack.sprite.name);
        Assert.Equal("Story/StartStory/bottom.png", s.bookBottom.sprite.name);
        // At 0.55 s the first voice plays and the cover has not yet turned; by about 2.5 s it is
        // in Rotate, with btnNext still hidden.
        StandIn.Run(0.55f);
        Assert.True(Playing("Voice/StartStory/story1"));
        Assert.False(s.coverAnim.GetBool("rotate"));
        StandIn.Run(2f);
        Assert.True(s.coverAnim.GetCurrentAnimatorStateInfo(0).IsName("Rotate"));
        Assert.False(s.btnNext.gameObject.activeSelf);
        StandIn.Run(2f);
        // Each turn plays voice story2 to story5. Pressing next stops the voice, hides the button
        // and flips with the book sound, landing on page turn * 2, for example page 6 on the third
        // turn.
        for (int turn = 1; turn <= 4; turn++)
        {
            string voice = "Voice/StartStory/story" + (turn + 1);
            Assert.True(StandIn.RunUntil(() => s.btnNext.localScale.x > 0.6f, 1.5f));
            Assert.True(Playing(voice));
            StandIn.Press(s.btnNext.gameObject);
            Assert.False(Playing(voice));
            Assert.False(s.btnNext.gameObject.activeSelf);
            Assert.True(s.book.IsFlipping);
            Assert.True(Playing("Effect/book"));
            // A click while flipping hits the hidden button; the page count shows only one flip
            // happened. leftNext shows during the flip from the second turn on.
            StandIn.Click(s.btnNext.gameObject);
            Assert.Equal(turn > 1, s.leftNext.activeSelf);
            Assert.True(StandIn.RunUntil(() => !s.book.IsFlipping, 2));
            Assert.Equal(turn * 2, s.book.currentPage);
            Assert.True(s.leftNext.activeSelf);
            Assert.True(s.btnNext.gameObject.activeSelf);
        }
        Assert.True(StandIn.RunUntil(() => s.btnNext.localScale.x > 0.6f, 1.5f));
        // The fifth press plays no sixth voice and no flip. Within 1.45 s the panel zooms to (-80,
        // -300) at scale 1.8 and fades out, then the map loads.
        StandIn.Press(s.btnNext.gameObject);
        Assert.False(Playing("Voice/StartStory/story6"));
        StandIn.Step();
        Assert.False(s.book.IsFlipping);
        Assert.False(Playing("Effect/book"));
        var cg = s.panel.GetComponent<CanvasGroup>();
        StandIn.Run(1.45f);
        Assert.Equal(new Vector3(-80, -300, 0), s.panel.localPosition);
        Assert.Equal(1.8f, s.panel.localScale.x, 3);
        Assert.Equal(0f, cg.alpha, 3);
        Assert.Equal("MapScene", Loading.current.nextScene);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 1));
    }

    [Fact]
    public void MapTapWalksTheSignMarkerByMarkerAndLoadsThatLevel()
    {
        // Four unlocked with current level 2: markers 1 to 4 are white and tappable, 5 and 6 are
        // not, and the sign starts over 2.
        EnterMap(4, 2);
        for (int i = 1; i <= 6; i++)
        {
            Assert.Equal(i <= 4, Marker(i).GetComponent<Collider2D>().enabled);
            Assert.Equal(i <= 4, Marker(i).GetComponent<SpriteRenderer>().color == Color.white);
        }
        AssertSignOver(2);
        Assert.Equal("BackGround/map_1.png", view.bg.sprite.name);
        Assert.True(view.guard.gameObject.activeSelf && !view.guardCollapse.gameObject.activeSelf);
        // At 0.1 s markers have begun popping in from lv1 while lv6 and the sign are still at
        // scale 0; by 1.7 s all are fully shown.
        StandIn.Run(0.1f);
        Assert.True(Marker(1).localScale.x > 0 && Marker(6).localScale.x == 0 && view.sign.localScale.x == 0);
        StandIn.Run(1.6f);
        Assert.True(Marker(6).localScale.x > 0.99f && view.sign.localScale.x > 0.99f);
        // A tap on 4 blocks input and plays the particle. The sign passes marker 2 by 0.5 s and
        // marker 3 by 1 s, and reaches 4 by 1.5 s. Only then does Level4 start loading, with
        // CurrentLv saved as 4.
        Tap(4);
        Assert.True(Blocked() && view.togetherParticle.isPlaying);
        StandIn.Run(0.5f);
        AssertSignOver(2, 0.2f);
        StandIn.Run(0.5f);
        AssertSignOver(3, 0.2f);
        Assert.Null(Loading.current);
        StandIn.Run(0.5f);
        AssertSignOver(4);
        Assert.Equal("Level4", Loading.current.nextScene);
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentLv", 0));
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "Level4", 2));
    }

    [Fact]
    public void MapFromTheStoryShowsTheNoticeForNineSecondsBeforeTheMarkers()
    {
        EnterMap(1, 1, "StoryScene");
        // Coming from the story adds one StoryBoardPopup under the root Canvas.
        var notice = Object.FindObjectsOfType<StoryBoardPopup>().Single();
        Assert.Equal(GameObject.Find("/Canvas").transform, notice.transform.parent);
        Assert.False(ModuleManager.Instance.EnteredModules.Last().ShowPopup);
        Assert.True(StandIn.RunUntil(() => Playing("Voice/StartStory/map"), 3));
        Assert.NotNull(notice.bg.texture);
        // While the notice is open, Home starts no load and the markers stay hidden.
        StandIn.Click(mapUI.btnHome.gameObject);
        Assert.Null(Loading.current);
        Assert.Equal(0f, Marker(1).localScale.x);
        // The notice closes within 9.1 s and stops the map voice; the sign then appears within 4 s
        // and taps work.
        Assert.True(StandIn.RunUntil(() => notice.isClosed, 9.1f));
        Assert.False(Playing("Voice/StartStory/map"));
        Assert.True(StandIn.RunUntil(() => view.sign.localScale.x > 0.99f, 4));
        Assert.False(Blocked());
        Tap(1);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "Level1", 3));
    }

    [Fact]
    public void MapAfterALevelRevealsTheNewMarkerAndTheCurrentMarkerLoadsAtOnce()
    {
        // The UnlockedMap entry is consumed on entry. Marker 3 keeps its locked look past 0.85 s,
        // then turns white, tappable and shiny within 0.3 s more.
        BasePageManager.sharedData["UnlockedMap"] = 3;
        EnterMap(3, 2);
        var m3 = Marker(3);
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
        Assert.False(m3.GetComponent<SpriteRenderer>().color == Color.white || m3.GetComponent<Collider2D>().enabled);
        StandIn.Run(0.85f);
        Assert.NotEqual(Color.white, m3.GetComponent<SpriteRenderer>().color);
        Assert.True(StandIn.RunUntil(() => m3.GetComponent<Collider2D>().enabled, 0.3f));
        Assert.Equal(Color.white, m3.GetComponent<SpriteRenderer>().color);
        Assert.True(Playing("UI/shiny"));
        StandIn.Run(1f);
        // Tapping the current marker loads Level2 at once, with no walk, and the sign stays over
        // 2.
        Tap(2);
        Assert.Equal("Level2", Loading.current.nextScene);
        AssertSignOver(2);
    }

    [Fact]
    public void FinishedMapShowsMap2WithTheCollapsedGuardAndHomeGoesHome()
    {
        // The finished flag swaps in map_2 and the collapsed guard.
        PlayerPrefs.SetInt("allLevelFinished", 1);
        EnterMap(6, 6);
        Assert.Equal("BackGround/map_2.png", view.bg.sprite.name);
        Assert.True(!view.guard.gameObject.activeSelf && view.guardCollapse.gameObject.activeSelf);
        StandIn.Run(0.6f);
        StandIn.Click(mapUI.btnHome.gameObject);
        Assert.Equal("HomeScene", Loading.current.nextScene);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "HomeScene", 1.5f));
    }

    [Fact]
    public void RatePromptShowsOnTheThirdLevelEntryAndOkSavesTheRating()
    {
        // A count of 3 shows a RateUsWhy prompt under the root Canvas; a tap on a marker while it
        // is up starts no load.
        MapPageManager.lvInCount = 3;
        EnterMap(2, 1);
        var rate = Object.FindObjectsOfType<RateUsWhy>().Single();
        Assert.Equal(GameObject.Find("/Canvas").transform, rate.transform.parent);
        StandIn.Run(1.5f);
        Tap(1);
        Assert.Null(Loading.current);
        // OK saves rate_us 1, calls RateUs once and destroys the prompt, which Unity's null check
        // reports.
        StandIn.PointerDown(rate.transform.Find("content/btn_ok").gameObject);
        StandIn.Step();
        Assert.Equal(1, PlayerPrefs.GetInt("rate_us", 0));
        Assert.Equal(1, PluginManager.Instance.RateUsCalls);
        Assert.True(rate == null);
    }

    [Fact]
    public void MapIgnoresDisabledMarkersTapsUnderTheBlockLayerAndOffCountsOrRatedPrompts()
    {
        // Already rated, so a count of 6 shows no prompt.
        MapPageManager.lvInCount = 6;
        PlayerPrefs.SetInt("rate_us", 1);
        EnterMap(3, 1);
        Assert.Empty(Object.FindObjectsOfType<RateUsWhy>());
        StandIn.Run(2f);
        // Tapping locked marker 5 does nothing. Tapping 3 starts the walk and blocks input, so the
        // tap on 1 during it is ignored and Level3 loads.
        Tap(5);
        Assert.False(Blocked());
        Tap(3);
        Assert.True(Blocked());
        Tap(1);
        Assert.True(StandIn.RunUntil(() => Loading.current != null, 2));
        Assert.Equal("Level3", Loading.current.nextScene);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "Level3", 2));

        // A count of 4 without a rating also shows no prompt, unlike the count of 3 above.
        MapPageManager.lvInCount = 4;
        PlayerPrefs.DeleteKey("rate_us");
        Loading.Create("MapScene");
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene" && Loading.current == null, 3));
        Assert.Empty(Object.FindObjectsOfType<RateUsWhy>());
    }
}
