/*
 * Drives the Level6 party cutscene, the ending story scene and the talk dialog on StandIn's
 * simulated clock, and checks what is on screen at fixed offsets. The constructor registers scene
 * builders that wire the objects each scene holds. Those builders fill the fields v, ui, end and
 * talk, so tests read them only after StandIn.LoadScene. Cutscene tests set t0 when a known moment
 * is reached and then call At with seconds counted from that moment, so each check lands at a
 * fixed point in the timeline however long loading and popups took.
 */
using System.IO;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level6 (party cutscene), EndingStoryScene and the dialogue box.
public class Level6Tests : GameTest
{
    /// <summary>
    /// First line the couple's dialog types; test one checks it mid-typing and then in full.
    /// </summary>
    const string Line1 = "You are so beautiful today!";
    /// <summary>
    /// Filled by BuildLevel6 on each Level6 load, so a reload in the same test replaces it.
    /// </summary>
    PartyPageViewController v;
    PartyUIController ui;
    /// <summary>
    /// Set only by BuildEnding.
    /// </summary>
    EndingStoryController end;
    /// <summary>
    /// Set by whichever builder ran last: Level6, EndingStoryScene or the bare "T" scene.
    /// </summary>
    TalkUIController talk;
    /// <summary>
    /// Time.time at the reference moment of a timeline; At measures from here.
    /// </summary>
    float t0;

    public Level6Tests()
    {
        // Level6 needs the shared prefabs: IapPopUp, SceneLocked, StoryBoardPopup and
        // ConfirmPopUp.
        Prefabs.RegisterCommon();
        StandIn.RegisterScene("Level6", BuildLevel6);
        StandIn.RegisterScene("EndingStoryScene", BuildEnding);
        // An empty map scene, enough for the tests that only wait for the scene name to become
        // MapScene.
        StandIn.RegisterScene("MapScene", () => { });
        // Holds nothing but a stage and a dialog box, so the dialog and typewriter tests run
        // without a cutscene driving them.
        StandIn.RegisterScene("T", () => talk = Talk(Prefabs.Stage(out _)));
        // Cleared so that waiting for a non-null instance only succeeds once this test's popup
        // exists.
        ConfirmPopUpController.instance = null;
    }

    /// <summary>
    /// A world object carrying a SkeletonAnimation; the tests read its AnimationName to follow the
    /// cutscene.
    /// </summary>
    static SkeletonAnimation Skel(string name, Transform parent, bool active = true)
    {
        var s = Prefabs.W(name, parent, Vector3.zero).AddComponent<SkeletonAnimation>();
        s.gameObject.SetActive(active);
        return s;
    }

    /// <summary>
    /// An inactive world object, for parts the cutscene switches on later (view2, guardAnim,
    /// guard).
    /// </summary>
    static Transform Hidden(string name, Transform parent)
    {
        var go = Prefabs.W(name, parent, Vector3.zero);
        go.SetActive(false);
        return go.transform;
    }

    /// <summary>
    /// Builds a TalkUIController under the canvas with a mask, a dialog box, a portrait, a text
    /// with a TypewriterEffect and a next button. The root starts inactive, and the text and the
    /// root carry no Image.
    /// </summary>
    static TalkUIController Talk(Transform canvas)
    {
        var root = Prefabs.UI("TalkUI", canvas, new Vector2(0, -250), new Vector2(900, 200), false);
        root.SetActive(false);
        var t = root.AddComponent<TalkUIController>();
        t.mask = Prefabs.UI("mask", root.transform, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
        t.dialogBox = (RectTransform)Prefabs.UI("dialogBox", root.transform, Vector2.zero, new Vector2(900, 200)).transform;
        t.portrait = Prefabs.UI("portrait", t.dialogBox, new Vector2(-350, 0), new Vector2(150, 150)).GetComponent<Image>();
        t.text = Prefabs.UI("text", t.dialogBox, new Vector2(50, 0), new Vector2(700, 150), false).AddComponent<Text>();
        t.typeEffect = t.text.gameObject.AddComponent<TypewriterEffect>();
        // No click action is given here; clicks on nextBtn reach onNext only through the
        // controller.
        t.nextBtn = (RectTransform)Prefabs.TouchButton("nextBtn", t.dialogBox, new Vector2(400, -60), null).transform;
        return t;
    }

    /// <summary>
    /// Wires PartyPageViewController and PartyPageManager the way the Level6 scene holds them.
    /// </summary>
    void BuildLevel6()
    {
        var canvas = Prefabs.Stage(out _);
        ui = canvas.gameObject.AddComponent<PartyUIController>();
        // Starts at y 460; test one expects the cutscene to move it to -75 and MoreGameBtn to
        // -180.
        ui.btnMap = (RectTransform)Prefabs.UI("MapBtn", canvas, new Vector2(-440, 460), new Vector2(100, 100)).transform;
        ui.btnMoreGame = (RectTransform)Prefabs.UI("MoreGameBtn", canvas, new Vector2(-320, 460), new Vector2(100, 100)).transform;
        talk = Talk(canvas);
        v = new GameObject("View").AddComponent<PartyPageViewController>();
        v.talkUIController = talk;
        v.view1 = Prefabs.W("view1", v.transform, Vector3.zero).transform;
        v.bg1 = Prefabs.UI("bg1", v.view1, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
        v.couple = Skel("couple", v.view1);
        v.witch = Skel("witch", v.view1);
        // Starts at x 8; by 10.2 s into the cutscene test one expects it at about 2.38.
        v.witch.transform.localPosition = new Vector3(8, 0, 0);
        v.dark = Skel("dark", v.transform, false);
        v.view2 = Hidden("view2", v.transform);
        v.bg2 = Prefabs.W("bg2", v.view2, Vector3.zero).AddComponent<SpriteRenderer>();
        v.guardAnim = Hidden("guardAnim", v.view2);
        // Three skeletons under guardAnim; on a first run every one of them must end on
        // "animation2".
        for (int i = 0; i < 3; i++) Skel("guard" + i, v.guardAnim);
        v.guard = Hidden("guard", v.view2);
        v.black = Prefabs.W("black", v.transform, Vector3.zero).AddComponent<SpriteRenderer>();
        v.black.color = new Color(0, 0, 0, 0);
        // A one-second mono clip. Test one expects the background music source to be switched to
        // this exact clip.
        v.replaceClip = AudioClip.Create("party_bad", 44100, 1, 44100, false);
        var m = new GameObject("PartyPageManager").AddComponent<PartyPageManager>();
        m.uiController = ui;
        m.pageViewController = v;
        // Preloaded so that bg2 takes its sprite from BasePageManager.loadedSprite under this
        // path.
        m.preLoadTextures = new[] { Prefabs.Asset("BackGround/map_2.png") };
    }

    /// <summary>
    /// Ending scene: story1 starts inactive and fully transparent, and the farewell text starts
    /// inactive, so the tests can see the controller fade and show them.
    /// </summary>
    void BuildEnding()
    {
        var canvas = Prefabs.Stage(out _);
        talk = Talk(canvas);
        end = new GameObject("EndingStory").AddComponent<EndingStoryController>();
        end.preLoadTextures = new[] { Prefabs.Asset("Story/EndStory/end_story1.png") };
        end.story1 = Prefabs.UI("story1", canvas, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
        end.story1.color = new Color(1, 1, 1, 0);
        end.story1.gameObject.SetActive(false);
        end.text = Prefabs.UI("text", canvas, Vector2.zero, new Vector2(600, 100), false).AddComponent<Text>();
        end.text.gameObject.AddComponent<TypewriterEffect>();
        end.text.gameObject.SetActive(false);
        end.talkUIController = talk;
    }


    /// <summary>
    /// Passes only while a typewriter is part-way through: shown is non-empty, differs from full
    /// and is a prefix of it. For example, "You are" passes for Line1 but "" and the whole line
    /// fail.
    /// </summary>
    static void Typing(string full, string shown)
    {
        Assert.NotEmpty(shown);
        Assert.NotEqual(full, shown);
        Assert.StartsWith(shown, full);
    }

    /// <summary>
    /// Runs the clock up to t0 + s. For example, with t0 = 10 and Time.time = 10.5, At(1.2f) runs
    /// 0.7 s.
    /// </summary>
    void At(float s) { StandIn.Run(t0 + s - Time.time); }

    /// <summary>
    /// Null whenever the dialog root or its text object is inactive, so Assert.Null(Shown) means no
    /// line is visible.
    /// </summary>
    string Shown { get { return talk.gameObject.activeSelf && talk.text.gameObject.activeSelf ? talk.text.text : null; } }

    // Loads Level6 with the picture level 5 saved; unlocked today unless locked.
    void StartLevel6(bool locked, int allFinished)
    {
        // A 4×2 picture: its width, 4, lets test one tell that bg1 shows this saved file.
        var tex = new Texture2D(4, 2);
        File.WriteAllBytes(StandIn.PersistentDataPath + "/lv6.png", tex.EncodeToPNG());
        PlayerPrefs.SetInt("allLevelFinished", allFinished);
        // Without this save the scene opens locked and the store popup comes up first.
        if (!locked) UnlockManager.instance.SaveMapSceneUnlocked("Level6");
        StandIn.LoadScene("Level6");
    }

    // Waits out the storyboard; t0 is when the couple starts talking.
    void ToCutscene()
    {
        // Fails if the couple has not reached "talk" within 15 s of simulated time.
        Assert.True(StandIn.RunUntil(() => v.couple.AnimationName == "talk", 15));
        t0 = Time.time;
    }

    [Fact]
    public void Level6PlaysTheCutsceneOnTheSavedPictureCollapsesTheGuardsOnceAndLoadsTheEnding()
    {
        StartLevel6(true, 0);
        // Locked scene: the store popup appears, and watching a video unlocks it.
        Assert.True(StandIn.RunUntil(() => IapPopUp.Instance != null, 3));
        StandIn.Run(2);
        // The reward must be ready before the video button is clicked; the reward is reported a
        // few frames later.
        PluginManager.Instance.RewardReady = true;
        StandIn.Click(IapPopUp.Instance.btnVideo.gameObject);
        StandIn.Step(3);
        PluginManager.Instance.ReportReward();
        Assert.True(StandIn.RunUntil(() => Object.FindObjectsOfType<StoryBoardPopup>().Length > 0, 5));
        // The lock screen is gone once the storyboard has started.
        Assert.Null(ScenLockedController.Instance);
        ToCutscene();

        // Width 4 is the picture written by StartLevel6.
        Assert.Equal(4, v.bg1.sprite.texture.width);
        Assert.Same(BasePageManager.loadedSprite["BackGround/map_2.png"], v.bg2.sprite);
        Assert.Equal(-75, ui.btnMap.anchoredPosition.y, 1);
        Assert.Equal(-180, ui.btnMoreGame.anchoredPosition.y, 1);
        // From here the offsets follow the cutscene script: the couple stands while Line1 types
        // with its voice, the dialog closes, "Thank you." follows, and the witch steps in as the
        // music changes.
        At(1.2f);
        Assert.Equal("stand by", v.couple.AnimationName);
        Typing(Line1, Shown);
        Assert.True(Playing("Voice/Level6/you're so beautiful"));
        At(3.4f);
        Assert.Equal(Line1, Shown);
        At(4.1f);
        Assert.False(talk.gameObject.activeSelf);
        At(6.5f);
        Assert.Equal("Thank you.", Shown);
        At(10.2f);
        Assert.Equal(2.38f, v.witch.transform.localPosition.x, 2);
        Assert.Same(v.replaceClip, GameObject.Find("AudioManager/BgMusic").GetComponent<AudioSource>().clip);
        Assert.Equal("terrified", v.couple.AnimationName);
        At(11.2f);
        Assert.Equal("terrified2", v.couple.AnimationName);
        Assert.StartsWith("Long Hair", Shown);
        // The witch's long speech ends by 25.2 s; conjure, thunder and the dark skeleton follow.
        At(25.2f);
        Assert.EndsWith("sleep forever.", Shown);
        At(25.5f);
        Assert.Equal("conjure", v.witch.AnimationName);
        Assert.False(v.dark.gameObject.activeSelf);
        At(26.8f);
        Assert.True(v.dark.gameObject.activeSelf);
        Assert.Equal("separate", v.couple.AnimationName);
        Assert.True(Playing("Effect/Level6/thunderstorm"));
        At(28);
        Assert.Equal("dark in", v.dark.AnimationName);
        // The black overlay fades up to 0.8 before the views swap.
        Assert.Equal(0.8f, v.black.color.a, 2);
        At(33.5f);
        Assert.False(v.view1.gameObject.activeSelf || ui.btnMap.gameObject.activeSelf);
        Assert.True(v.view2.gameObject.activeSelf && v.guardAnim.gameObject.activeSelf && !v.guard.gameObject.activeSelf);
        Assert.Equal("dark out", v.dark.AnimationName);
        // The first run through the cutscene records the whole game as finished.
        Assert.Equal(1, PlayerPrefs.GetInt("allLevelFinished"));
        At(35.5f);
        Assert.Equal(0, v.black.color.a, 2);
        // With allLevelFinished at 0 on entry, the animated guards play and the scene then moves
        // on to the ending.
        Assert.All(v.guardAnim.GetComponentsInChildren<SkeletonAnimation>(), g => Assert.Equal("animation2", g.AnimationName));
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "EndingStoryScene", 6));
    }

    [Fact]
    public void LaterRunsShowTheStaticGuardAndTheMapButtonConfirmsBeforeLeaving()
    {
        // Unlocked and already finished, so no store popup, and the static guard is expected
        // instead of the animated one.
        StartLevel6(false, 1);
        ToCutscene();
        StandIn.Click(ui.btnMap.gameObject);
        Assert.True(StandIn.RunUntil(() => ConfirmPopUpController.instance != null, 1));
        StandIn.Run(1.5f);
        // The prefab sets 30, so 35 shows that the level changed the font size after the popup
        // opened.
        Assert.Equal(35, ConfirmPopUpController.instance.txtInfo.fontSize);
        StandIn.Click(GameObject.Find("btnNo"));
        StandIn.Run(2);
        // "No" keeps the player in Level6 and the cutscene goes on.
        Assert.Equal("Level6", StandIn.SceneName);
        At(33.5f);
        Assert.True(v.guard.gameObject.activeSelf);
        Assert.False(v.guardAnim.gameObject.activeSelf);

        // A second load rebuilds v, ui and talk through BuildLevel6 before the next check.
        StandIn.LoadScene("Level6");
        ToCutscene();
        StandIn.Click(ui.btnMap.gameObject);
        StandIn.Run(1.5f);
        StandIn.Click(GameObject.Find("btnYes"));
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 4));
    }

    [Fact]
    public void EndingTellsTheStoryThenTypesTheFarewellAndReturnsToTheMap()
    {
        StandIn.LoadScene("EndingStoryScene");
        // t0 is the moment story1 turns on; every later offset counts from it.
        Assert.True(StandIn.RunUntil(() => end.story1.gameObject.activeSelf, 1));
        t0 = Time.time;
        Assert.Same(BasePageManager.loadedSprite["Story/EndStory/end_story1.png"], end.story1.sprite);
        At(1.05f);
        // story1 has faded in fully by about one second.
        Assert.Equal(1, end.story1.color.a, 2);
        Typing("OMG! What happen?", Shown);
        Assert.True(Playing("Voice/Preview/princess"));
        At(7.7f);
        Assert.Equal("OMG! What happen? What should I do to save my parents and my country?", Shown);
        At(8.6f);
        // Between the princess's and the eagle's lines no dialog text is visible.
        Assert.Null(Shown);
        Assert.True(Playing("Voice/Preview/eagle"));
        At(12);
        Assert.Equal("I think I can help you, my princess!", Shown);
        // The farewell text is still hidden while the dialog is speaking.
        Assert.False(end.text.gameObject.activeSelf);
        At(14.2f);
        Assert.Null(Shown);
        // Part-way through its fade-out at 14.2 s, gone by 14.9 s.
        Assert.True(end.story1.color.a < 1 && end.story1.color.a > 0);
        At(14.9f);
        Assert.Equal(0, end.story1.color.a, 2);
        // The farewell types into end.text, not into the dialog box.
        Typing("See you on our next app", end.text.text);
        Assert.True(Playing("Voice/Preview/ending"));
        At(16.5f);
        Assert.Equal("See you on our next app", end.text.text);
        At(18.6f);
        // Still in the ending scene at 18.6 s; the switch to the map comes within the next half
        // second.
        Assert.Equal("EndingStoryScene", StandIn.SceneName);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 0.5f));
    }

    [Fact]
    public void DialogBoxTypesAfterThePortraitHidesAwayAndRunsOnNextOnce()
    {
        StandIn.LoadScene("T");
        talk.gameObject.SetActive(true);
        // With a portrait path the box opens first, then the portrait scales up from 0, and only
        // then does the text start typing.
        talk.ShowDialog("Story/EndStory/end_story1.png", "Hello there");
        StandIn.Run(0.6f);
        Assert.Equal(1, talk.dialogBox.localScale.x, 2);
        Assert.True(talk.portrait.gameObject.activeSelf && talk.portrait.sprite != null);
        Assert.Equal(0, talk.portrait.transform.localScale.x, 2);
        Assert.False(talk.text.gameObject.activeSelf);
        StandIn.Run(0.9f);
        Assert.Equal(1, talk.portrait.transform.localScale.x, 2);
        Typing("Hello there", talk.text.text);
        StandIn.Run(1);
        Assert.Equal("Hello there", talk.text.text);

        // Hide turns the mask off at once and takes the rest down over about half a second.
        talk.Hide();
        Assert.False(talk.mask.gameObject.activeSelf);
        StandIn.Run(0.6f);
        Assert.False(talk.gameObject.activeSelf);
        Assert.Equal("", talk.text.text);
        Assert.False(talk.dialogBox.gameObject.activeSelf || talk.portrait.gameObject.activeSelf);

        talk.gameObject.SetActive(true);
        // An empty portrait path skips the portrait: text and mask are active immediately.
        talk.ShowDialog(string.Empty, "No portrait");
        Assert.True(talk.text.gameObject.activeSelf && talk.mask.gameObject.activeSelf);
        Assert.False(talk.portrait.gameObject.activeSelf);
        int nexts = 0;
        talk.onNext = () => nexts++;
        talk.ShowNextBtn();
        StandIn.Step(3);
        // A click three frames after ShowNextBtn must not run onNext yet.
        StandIn.Click(talk.nextBtn.gameObject);
        Assert.Equal(0, nexts);
        StandIn.Run(0.6f);
        StandIn.Click(talk.nextBtn.gameObject);
        Assert.False(talk.nextBtn.gameObject.activeSelf);
        talk.ShowNextBtn();
        StandIn.Run(0.6f);
        StandIn.Click(talk.nextBtn.gameObject);
        // Across the three clicks onNext has run exactly once.
        Assert.Equal(1, nexts);
    }

    [Fact]
    public void TypewriterShowsAGrowingPrefixEndsWithTheWholeTextAndRestarts()
    {
        StandIn.LoadScene("T");
        var text = talk.text;
        talk.gameObject.SetActive(true);
        talk.ShowDialog(string.Empty, "Once upon a time");
        // The text is cleared as soon as the dialog starts, before any frame runs.
        Assert.Equal("", text.text);
        int last = 0;
        for (int i = 0; i < 30; i++)
        {
            StandIn.Step();
            // Each frame the shown text is a prefix of the full line and never shorter than the
            // frame before.
            Assert.StartsWith(text.text, "Once upon a time");
            Assert.True(text.text.Length >= last);
            last = text.text.Length;
        }
        Assert.Equal("Once upon a time", text.text);

        talk.ShowDialog(string.Empty, "Again");
        StandIn.Step(2);
        // A new ShowDialog restarts typing from the first character.
        Assert.Equal("A", text.text);
        text.text = "Restart";
        // StartEffect types whatever the Text holds at that moment, here "Restart".
        talk.typeEffect.StartEffect();
        StandIn.Run(1);
        Assert.Equal("Restart", text.text);
    }
}
