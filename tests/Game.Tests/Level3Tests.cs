/*
 * Plays the hair-decoration level through a scene that Build assembles, and checks what each tool
 * leaves on the character. The constructor registers the art folder, the prefabs and both scene
 * builders. Build wires the page view, the UI frame, five tools, three icon bars and the page
 * manager to one another. The helpers call the frame loop until the level is idle again, so tests
 * call them in play order: Enter, then Hanami, then Comb with a style pick, then Bar and Ok for
 * each bar tool. PlayToTheMap runs that whole order, and Level4Tests also calls it to leave a kept
 * character in the shared data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static UnityEngine.StandIn;

// Level3, hair.
public class Level3Tests : GameTest
{
    /// <summary>
    /// Filled in by Build each time the scene loads, so it always points at the current scene's
    /// view and UI.
    /// </summary>
    HairDecorationPageViewController V;
    HairDecorationUIController UI;
    /// <summary>
    /// The two targets of the first tool, which the tests expect it to destroy; after that, Unity's
    /// null check makes these entries compare equal to null.
    /// </summary>
    BoxCollider2D[] petals;

    /// <summary>
    /// Scenes are built lazily on LoadScene. MapScene builds nothing because the tests only wait
    /// for its name to become current.
    /// </summary>
    public Level3Tests()
    {
        Prefabs.MarkArt("HairDecoration");
        Prefabs.RegisterCommon();
        Prefabs.RegisterLevel3();
        RegisterScene("Level3", Build);
        RegisterScene("MapScene", () => { });
    }

    /// <summary>
    /// Compares the art path recorded for the renderer's sprite. For example, Shows(r,
    /// "hair/hair2") holds only when the sprite came from "HairDecoration/hair/hair2.png".
    /// </summary>
    static bool Shows(SpriteRenderer r, string path) => Prefabs.Art(r.sprite) == "HairDecoration/" + path + ".png";

    void Build()
    {
        var canvas = Prefabs.Stage(out _);
        var view = new GameObject("View");
        V = view.AddComponent<HairDecorationPageViewController>();
        var ch = V.character = Prefabs.W("character", view.transform, Vector3.zero).transform;
        // Every hair layer is a child of the character at (0, 2.5), so the zoom that moves and
        // scales the character carries the whole hairdo with it.
        SpriteRenderer R(string name) => Prefabs.W(name, ch, new Vector3(0, 2.5f)).AddComponent<SpriteRenderer>();
        ParticleSystem P(string name) => Prefabs.W(name, view.transform, Vector3.zero).AddComponent<ParticleSystem>();
        V.bg = Prefabs.W("bg", view.transform, Vector3.zero).AddComponent<SpriteRenderer>();
        V.skeletonAnimation = Prefabs.W("body", ch, Vector3.zero).AddComponent<SkeletonAnimation>();
        // Adds slots h0 to h3 so the first test can check that all four start hidden.
        foreach (var s in new[] { "h0", "h1", "h2", "h3" }) V.skeletonAnimation.AddSlot(s);
        V.hairBack = R("HairBack");
        V.hairFront = R("hairFront");
        V.untidyHairLeft = R("untidyHairLeft");
        V.untidyHairRight = R("untidyHairRight");
        V.hairStyle = R("HairStyleLayer");
        // The style layer is the drop target for the four later tools (see the loop below), and
        // its polygon collider is what the comb test expects to be replaced when a new style is
        // applied.
        V.hairStyle.gameObject.layer = LayerMask.NameToLayer("UI");
        V.hairStyle.gameObject.AddComponent<PolygonCollider2D>();
        V.fringe = R("fringe");
        V.highlight = R("highlight");
        V.hairAccessoryContainer = Prefabs.W("HairAccessory", ch, new Vector3(0, 2.5f)).transform;
        V.hand = Prefabs.W("hand", ch, Vector3.zero).transform;
        // The hand starts hidden; the accessory test expects it to show while the bow tool hovers
        // over the hair.
        V.hand.gameObject.SetActive(false);
        V.downHighlightReplaceParticle = P("down");
        V.upHighlightReplaceParticle = P("up");
        V.FringeReplaceParticle = P("fringe");
        // Two petals at (1, 1) and (3, 1); these are the only explicit targets of tool 0.
        petals = new[] { LevelFrame.Target("petal1", view.transform, new Vector3(1, 1)), LevelFrame.Target("petal2", view.transform, new Vector3(3, 1)) };

        UI = canvas.gameObject.AddComponent<HairDecorationUIController>();
        LevelFrame.Build(UI, canvas);
        // Five dots run down the circle, 110 apart, from y = 270 to y = 270 − 4·110 = −170.
        var circle = Prefabs.UI("Circle", UI.firstBar, new Vector2(60, 0), new Vector2(20, 600), false);
        for (int i = 0; i < 5; i++)
            Prefabs.UI("c" + i, circle.transform, new Vector2(0, 270 - i * 110), new Vector2(20, 20));
        // Only the first tool gets explicit targets. The others find theirs through the hair-style
        // collider container set in the loop below.
        var hanami = LevelFrame.Tool(UI, "1Hanami", 0, V.OnHanamiToolHover, petals);
        UI.combTool = LevelFrame.Tool(UI, "2Comb", 1, V.OnHoverComb);
        UI.highlightTool = LevelFrame.Tool(UI, "3Highlight", 2, V.OnHoverHighlight);
        // The fringe and bow hovers also open their icon bar. The comb and highlight hovers open
        // nothing from here.
        UI.fringeTool = LevelFrame.Tool(UI, "4Fringe", 3, t => { V.OnHoverFringe(t); UI.ShowSecondBar(UI.fringeIconsBar); });
        UI.hairBowTool = LevelFrame.Tool(UI, "5HairBow", 4, t => { V.OnHoverHairAccessory(t); UI.ShowSecondBar(UI.hairBowIconsBar); });
        foreach (var t in new[] { UI.combTool, UI.highlightTool, UI.fringeTool, UI.hairBowTool })
        {
            ((CollisionTriggerTool)t).collidersContainer = V.hairStyle.transform;
            // All four later tools start unclickable. The tests expect the comb to become
            // clickable once the petals finish, and the bow once the comb finishes.
            t.GetComponent<Image>().raycastTarget = false;
        }
        // Connects the finish events of the first two tools to the UI handlers that unlock the
        // next tool.
        StandIn.AddPersistentListener(hanami.onToolFinish, UI.HanamiToolFinished);
        StandIn.AddPersistentListener(UI.combTool.onToolFinish, UI.CombToolFinished);
        // For example, Icons("Fringe") gives Fringe_0, Fringe_1 and Fringe_2.
        string[] Icons(string prefix) => new[] { prefix + "_0", prefix + "_1", prefix + "_2" };
        UI.highlightIconsBar = LevelFrame.IconBar(canvas, "HighlightIcons", Icons("Highlight"), b => V.ChangeHighlight(b.gameObject));
        // A fringe icon passes its sibling index plus one, so the second icon (index 1) selects
        // fringe 2, which shows liu_hai2 in the highlight-and-fringe test.
        UI.fringeIconsBar = LevelFrame.IconBar(canvas, "FringeIcons", Icons("Fringe"), b => V.ChangeFringe(b.transform.GetSiblingIndex() + 1));
        UI.hairBowIconsBar = LevelFrame.IconBar(canvas, "HairAccessoryIcons", Icons("Item"), b => V.AddAccessory(b.gameObject));
        // Gives each bow icon a child image named "Icon" that carries a generated 40×40 sprite.
        foreach (Transform item in UI.hairBowIconsBar)
            Prefabs.UI("Icon", item, Vector2.zero, new Vector2(80, 80)).GetComponent<Image>().sprite = Sprite.Create(new Texture2D(40, 40), new Rect(0, 0, 40, 40), Vector2.zero, 100);

        var m = new GameObject("HairDecorationPageManager").AddComponent<HairDecorationPageManager>();
        m.uicontroller = UI;
        m.pageViewController = V;
        // The background path starts with 'B' and is kept as is, while the others get the hair
        // folder. For example, "hair_back" becomes "HairDecoration/hair/hair_back.png". The first
        // test checks that the preloaded untidyhair_right sprite is the one on its renderer.
        m.preLoadTextures = new[] { "BackGround/lv3", "hair_back", "hair_front", "untidyhair_left", "untidyhair_right" }
            .Select(p => Prefabs.Asset((p[0] == 'B' ? p : "HairDecoration/hair/" + p) + ".png")).ToArray();
    }

    static bool Any<T>() where T : Object => Object.FindObjectsOfType<T>().Length > 0;
    static T Find<T>() where T : Object => Object.FindObjectsOfType<T>().FirstOrDefault();
    /// <summary>
    /// Fails the test if cond is still false when RunUntil gives up after its limit of 20.
    /// </summary>
    static void Until(Func<bool> cond) => Assert.True(RunUntil(cond, 20));
    /// <summary>
    /// Waits until nothing blocks input, then runs one more second so that tweens that are still
    /// running can settle.
    /// </summary>
    static void Idle() { Until(() => !Blocked()); Run(1f); }

    /// <summary>
    /// Saves Level3 as unlocked, loads the scene, and waits for the storyboard popup to appear and
    /// then go away before idling.
    /// </summary>
    void Enter()
    {
        UnlockManager.instance.SaveMapSceneUnlocked("Level3");
        LoadScene("Level3");
        Until(() => Any<StoryBoardPopup>());
        Until(() => !Any<StoryBoardPopup>());
        Idle();
    }

    // One drag: a second drag begin trips over the destroyed petal.
    void Hanami(int frames = 100)
    {
        // The drag starts at the tool's own screen point and then visits each petal in turn, 40
        // pixels below its screen point, for the given number of frames. The first test shows that
        // 91 frames leave the first petal with alpha between 0.08 and 0.1, and that 10 more frames
        // per petal remove both.
        BeginDrag(UI.tools[0].gameObject, ScreenPointOf(UI.tools[0].gameObject));
        foreach (var p in petals)
        {
            DragTo((Vector2)Camera.main.WorldToScreenPoint(p.transform.position) - new Vector2(0, 40));
            Step(frames);
        }
        EndDrag();
        Run(1.5f);
    }

    /// <summary>
    /// Drops the comb on the hair, waits for the style popup and three more seconds, then clicks
    /// hairs[style − 1], so styles are numbered from 1.
    /// </summary>
    void PickStyle(int style)
    {
        LevelFrame.DragOnto(UI.combTool, V.hairStyle);
        Until(() => Any<HairStylePopup>());
        Run(3f);
        Click(Find<HairStylePopup>().hairs[style - 1].gameObject);
    }

    // Braids a new style in one drag held on the hair; stage(n, hair) sees stages 1..4.
    void Comb(int style, Action<int, SpriteRenderer> stage = null)
    {
        PickStyle(style);
        // The drag can only begin once the knit popup's tool is active and nothing blocks; the
        // null-conditional keeps the wait false while the popup does not exist yet.
        Until(() => Find<HairKnitPopUp>()?.tool.gameObject.activeSelf == true && !Blocked());
        var knit = Find<HairKnitPopUp>();
        BeginDrag(knit.tool.gameObject, ScreenPointOf(knit.tool.gameObject));
        DragTo(ScreenPointOf(knit.hair.gameObject));
        // Stage 1 is checked as soon as the tool reaches the hair. Each later stage is checked
        // after 70 more frames of holding, about 280 frames in all.
        for (int s = 1; s <= 4; s++)
        {
            if (s > 1) Step(70);
            stage?.Invoke(s, knit.hair);
        }
        EndDrag();
        // The style is only applied after release, so the popup must close before the caller
        // checks the hair.
        Until(() => !Any<HairKnitPopUp>());
        Idle();
    }

    void Bar(BaseTool tool)
    {
        LevelFrame.DragOnto(tool, V.hairStyle);
        Run(3f);
        Idle();
    }

    /// <summary>
    /// Clicks the second bar's OK button to confirm the current bar tool.
    /// </summary>
    void Ok()
    {
        Click(UI.secondBar.Find("OkBtn").gameObject);
        Idle();
    }

    /// <summary>
    /// Drives raw mouse input, not a UI drag, because placed accessories are moved with SpriteDrag.
    /// Single throws unless exactly one SpriteDrag is dragging after the press frame. The transform
    /// is taken before release because dropping the accessory may destroy it.
    /// </summary>
    Transform MouseDrag(Vector3 from, Vector3 to)
    {
        SetMouseButton(0, true);
        StandIn.MousePosition = Camera.main.WorldToScreenPoint(from);
        Step();
        var dragged = Object.FindObjectsOfType<SpriteDrag>().Single(d => d.isDragging).transform;
        StandIn.MousePosition = Camera.main.WorldToScreenPoint(to);
        Step(3);
        SetMouseButton(0, false);
        Step();
        return dragged;
    }

    [Fact]
    public void AfterTheStoryboardPetalsFadeAndTheCharacterZoomsIn()
    {
        Enter();
        Assert.Equal("stand", V.skeletonAnimation.AnimationName);
        Assert.True(V.skeletonAnimation.state.GetCurrent(0).Loop);
        Assert.All(new[] { "h0", "h1", "h2", "h3" }, s => Assert.False(V.skeletonAnimation.skeleton.FindSlot(s).Visible));
        // The renderer must hold the very sprite object that the page manager preloaded.
        Assert.Same(BasePageManager.loadedSprite["HairDecoration/hair/untidyhair_right.png"], V.untidyHairRight.sprite);

        var petal = petals[0].GetComponent<SpriteRenderer>();
        Hanami(91);
        Assert.InRange(petal.color.a, 0.08f, 0.1f);
        Assert.False(UI.tools[0].isToolFinished);
        Hanami(10);
        // Both petals are destroyed, the tool is finished, and the character has zoomed to 0.75 at
        // (−0.9, −2).
        Assert.True(petal == null && petals[1] == null && UI.tools[0].isToolFinished);
        Assert.Equal(0.75f, V.character.localScale.x, 3);
        Assert.Equal(new Vector3(-0.9f, -2f, 0), V.character.localPosition);
        Assert.True(UI.combTool.GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void CombPicksAStyleThatTheBraidAppliesAndTheSameStyleOnlyCloses()
    {
        Enter();
        Hanami();
        var collider = V.hairStyle.GetComponent<PolygonCollider2D>();
        // Stage s must show hair_up s, with "_2" added for stages 3 and 4. For example, stage 3
        // shows HairUp/hair_up3_2.
        Comb(2, (s, hair) => Assert.True(Shows(hair, "HairUp/hair_up" + s + (s > 2 ? "_2" : ""))));
        Assert.True(Shows(V.hairStyle, "hair/hair2") && !V.hairBack.gameObject.activeSelf);
        // Applying the style destroys the old polygon collider and adds a new one.
        Assert.True(collider == null && V.hairStyle.GetComponent<PolygonCollider2D>() != null);
        Assert.True(UI.combTool.isToolFinished && UI.hairBowTool.GetComponent<Image>().raycastTarget);

        // No block layer may be left behind.
        var shown = V.hairStyle.sprite;
        // Picking the current style again must close the popup without starting a braid and
        // without changing the sprite.
        PickStyle(2);
        Until(() => !Any<HairStylePopup>());
        Run(2f);
        Assert.False(Any<HairKnitPopUp>() || Blocked());
        Assert.Same(shown, V.hairStyle.sprite);
    }

    [Fact]
    public void HighlightAndFringeApplyAndTheirIconsChangeThem()
    {
        Enter();
        Hanami();
        Comb(2);
        Bar(UI.highlightTool);
        // Style 2 starts with highlight 1. Clicking icon index 2 then selects highlight 3.
        Assert.True(Shows(V.highlight, "Highlight/hair2_highlight1") && UI.highlightIconsBar.gameObject.activeInHierarchy);
        var icon = UI.highlightIconsBar.GetChild(2).gameObject;
        Click(icon);
        Step(2);
        Assert.True(Shows(V.highlight, "Highlight/hair2_highlight3"));
        var shown = V.highlight.sprite;
        // Sending the icon that is already selected keeps the same sprite object.
        V.ChangeHighlight(icon);
        Step(2);
        Assert.Same(shown, V.highlight.sprite);
        Ok();

        Bar(UI.fringeTool);
        // The fringe starts at liu_hai1, and icon index 1 switches it to liu_hai2.
        Assert.True(Shows(V.fringe, "liuhai/liu_hai1"));
        Click(UI.fringeIconsBar.GetChild(1).gameObject);
        Step(2);
        Assert.True(Shows(V.fringe, "liuhai/liu_hai2"));
    }

    [Fact]
    public void AccessoriesStayOnlyOverTheHairUpToTwenty()
    {
        Enter();
        Hanami();
        Comb(2);
        LevelFrame.DragOnto(UI.hairBowTool, V.hairStyle);
        Assert.True(V.hand.gameObject.activeSelf);
        Idle();
        var acc = V.hairAccessoryContainer;
        Vector3 centre = V.hairStyle.transform.position;
        var kept = MouseDrag(centre, centre + new Vector3(0.2f, -0.3f));
        // An accessory dropped just off the centre, at (+0.2, −0.3), stays on the hair at scale
        // 0.7.
        Assert.Equal(0.7f, kept.localScale.x, 3);
        Click(UI.hairBowIconsBar.GetChild(1).gameObject);
        // The second accessory is dropped at (4, −3), away from the hair, and is expected to be
        // removed.
        var dropped = MouseDrag(centre, new Vector3(4, -3));
        Run(1f);
        Assert.True(dropped == null && kept != null && acc.childCount == 1);

        // Clicks alternate between icons 2 and 1 (2 − i % 2 gives 2, 1, 2, 1, …) until 20
        // accessories exist, with at most 40 clicks.
        for (int i = 0; i < 40 && acc.childCount < 20; i++) Click(UI.hairBowIconsBar.GetChild(2 - i % 2).gameObject);
        // One more click, on whichever of icons 1 and 2 is not on, tries to add a 21st accessory.
        // The count must stay 20 and the error sound must play.
        Click(UI.hairBowIconsBar.GetChild(UI.hairBowIconsBar.GetChild(1).GetComponent<Toggle>().isOn ? 2 : 1).gameObject);
        Assert.Equal(20, acc.childCount);
        Assert.Contains(AudioManager.Instance.GetComponentsInChildren<AudioSource>(), a => a.name == "UI/Error");
        Ok();

        // A smaller style 3 no longer reaches the accessory dropped below the centre.
        File.WriteAllBytes(StandIn.StreamingAssetsPath + "/HairDecoration/hair/hair3.png", new Texture2D(20, 20).EncodeToPNG());
        Comb(3);
        // Only the accessory outside the new hair is removed, so 20 becomes 19.
        Assert.True(kept == null && acc.childCount == 19);
    }

    // Plays every tool with style 4 and two accessories, the first moved off the centre, to the map.
    internal Transform PlayToTheMap()
    {
        Enter();
        Hanami();
        Comb(4);
        Bar(UI.highlightTool);
        Ok();
        Bar(UI.fringeTool);
        Ok();
        Bar(UI.hairBowTool);
        Vector3 centre = V.hairStyle.transform.position;
        // Moves the first accessory off the centre; the icon click below adds the second.
        MouseDrag(centre, centre + new Vector3(0.2f, -0.3f));
        Click(UI.hairBowIconsBar.GetChild(1).gameObject);
        // No Idle here, because OK on the last tool starts the change to the map scene.
        Click(UI.secondBar.Find("OkBtn").gameObject);
        // Taken before the scene changes, because V is replaced if Level3 is built again.
        var character = V.character;
        Until(() => StandIn.SceneName == "MapScene");
        Step(2);
        return character;
    }

    [Fact]
    public void FinishingAllToolsKeepsTheStyledCharacterAndOpensTheMapWithLevel4()
    {
        // Stands for a character kept from an earlier play, stored under the same shared key and
        // kept across scene loads, which the new character must replace.
        var earlier = new GameObject("character");
        Object.DontDestroyOnLoad(earlier);
        BasePageManager.sharedData["CharacterLevel3"] = earlier;
        var character = PlayToTheMap();

        // The earlier character is destroyed. The new one survives the scene change, unparented.
        Assert.True(earlier == null && character != null && character.parent == null);
        Assert.Same(character.gameObject, BasePageManager.sharedData["CharacterLevel3"]);
        // The kept character is inactive and carries exactly the two accessories placed in
        // PlayToTheMap.
        Assert.False(character.gameObject.activeSelf || V.hairAccessoryContainer.childCount != 2);
        Assert.True(Shows(V.hairStyle, "hair/hair4") && Shows(V.highlight, "Highlight/hair4_highlight1"));
        Assert.Equal(4, UnlockManager.instance.GetUnlockMapLevel());
    }

    [Fact]
    public void MissingStylePictureIsLoggedAndANewStyleReloadsTheHighlight()
    {
        Enter();
        // Selects the second highlight (icon index 1) before the style changes, so the reload
        // below must keep that choice.
        V.ChangeHighlight(UI.highlightIconsBar.GetChild(1).gameObject);
        File.Delete(StandIn.StreamingAssetsPath + "/HairDecoration/hair/hair4.png");
        var collider = V.hairStyle.GetComponent<PolygonCollider2D>();
        V.currentHairStyleIndex = 4;
        // Runs on a style whose picture was just deleted. The asserts expect no sprite, the same
        // collider, a log line naming the file, and highlight 2 reloaded for style 4.
        V.ChangeHairStyle(4);
        Step(2);
        Assert.True(V.hairStyle.sprite == null && collider == V.hairStyle.GetComponent<PolygonCollider2D>());
        Assert.Contains(StandIn.Logs, l => l.Contains("hair4.png"));
        Assert.True(Shows(V.highlight, "Highlight/hair4_highlight2"));
    }
}
