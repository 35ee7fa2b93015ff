/*
 * Plays the make-up level in a scene that Build assembles. The scene has a character with hair
 * layers, body slots and face targets, and the view's SpriteRenderer and ParticleSystem fields are
 * filled by reflection. Of the five tools, the clothes tool stays locked until the other four
 * finish. Play clears any kept map or Level 3 character from the shared data before Load registers
 * and loads the scene, and Ready waits until the frame is shown and free. Popup, Pick and
 * MouseDrag drive popups and raw sprite drags, while Pics and Active turn renderers and slots into
 * strings for compact asserts. One test plays Level 3 to the map first, so Level 4 picks up the
 * character that level keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Level 4, make-up.
public class Level4Tests : GameTest
{
    PrincessMakeUpUIController ui;
    PrincessMakeUpPageViewController v;
    /// <summary>
    /// Character root at (0, −1, 0), holding the body slots, the hair layers and the face targets.
    /// </summary>
    Transform chr;
    CollisionTriggerTool clown, blusher, eye, lip, clothes;
    BoxCollider2D crown, cheek, eyes, mouth, body;

    /// <summary>
    /// Joins each sprite's art path without its first 15 characters, and writes "-" for a renderer
    /// with no sprite. For example, "PrincessMakeUp/Blusher/sai_hong_1.png" becomes
    /// "Blusher/sai_hong_1.png".
    /// </summary>
    static string Pics(params SpriteRenderer[] r) { return string.Join(" ", r.Select(x => x.sprite ? Prefabs.Art(x.sprite)?.Substring(15) : "-")); }

    void Build()
    {
        var canvas = Prefabs.Stage(out _);
        ui = canvas.gameObject.AddComponent<PrincessMakeUpUIController>();
        LevelFrame.Build(ui, canvas);
        var circle = Prefabs.UI("Circle", ui.firstBar, new Vector2(60, 0), new Vector2(10, 600), false).transform;
        for (int i = 0; i < 5; i++)
            Prefabs.UI("Hole" + i, circle, new Vector2(0, 270 - i * 110), new Vector2(20, 20)).GetComponent<Image>().color = i < 4 ? Color.white : Color.gray;
        chr = Prefabs.W("Character", null, new Vector3(0, -1, 0)).transform;
        var slots = Prefabs.W("slots", Prefabs.W("princessLevel4", chr, Vector3.zero).transform, Vector3.zero).transform;
        // Body slots, in the order that Active reports them.
        foreach (var s in new[] { "skirt", "clothes", "loin", "belt", "h0", "h1", "h2", "h3" }) Prefabs.W(s, slots, Vector3.zero);
        // Hair layers at (0, 2.6, 0); the kept Level 3 hair is expected to keep this local
        // position.
        foreach (var s in new[] { "HairBack", "HairStyleLayer", "HairAccessory" }) Prefabs.W(s, chr, new Vector3(0, 2.6f, 0)).AddComponent<SpriteRenderer>();
        var face = Prefabs.W("Face", chr, Vector3.zero).transform;
        BoxCollider2D T(string n, float x, float y, float size) { return LevelFrame.Target(n, face, new Vector3(x, y, 0), size); }
        (crown, cheek, eyes, mouth, body) = (T("Crown", 0, 4.2f, 0.8f), T("Cheek", -0.8f, 1.6f, 0.4f), T("Eyes", 0, 2.2f, 0.5f), T("Mouth", 0, 1.2f, 0.3f), T("Body", 0, -1.5f, 2));
        // The crown target starts hidden, and the clown test expects the clown tool to show it.
        crown.GetComponent<SpriteRenderer>().enabled = false;
        v = new GameObject("View").AddComponent<PrincessMakeUpPageViewController>();
        // Each public SpriteRenderer field gets a child of Face named after the field. Each
        // ParticleSystem field gets a child of the view.
        foreach (var f in v.GetType().GetFields())
        {
            if (f.FieldType == typeof(SpriteRenderer)) f.SetValue(v, Prefabs.W(f.Name, face, Vector3.zero).AddComponent<SpriteRenderer>());
            if (f.FieldType == typeof(ParticleSystem)) f.SetValue(v, Prefabs.W(f.Name, v.transform, Vector3.zero).AddComponent<ParticleSystem>());
        }
        v.character = chr;
        clown = LevelFrame.Tool(ui, "1Clown", 0, v.OnClownToolHover, crown);
        ui.blusherTool = blusher = LevelFrame.Tool(ui, "2Blusher", 1, v.OnBlusherToolHover, cheek);
        ui.eyeShadowTool = eye = LevelFrame.Tool(ui, "3EyeShadow", 2, v.OnEyeShadowToolHover, eyes);
        ui.liptickTool = lip = LevelFrame.Tool(ui, "4Lipstick", 3, v.OnLipstickToolHover, mouth);
        ui.clothesTool = clothes = LevelFrame.Tool(ui, "5Clothes", 4, v.OnClothesToolHover, body);
        // The clothes tool starts locked: it takes no raycasts and its icon is gray.
        clothes.GetComponent<Image>().raycastTarget = false;
        clothes.transform.GetChild(0).GetComponent<Image>().color = Color.gray;
        // Every finish of the first four tools calls ClothesToolEnable. The last test shows that
        // three finishes leave the clothes locked and the fourth unlocks them.
        foreach (var t in new[] { clown, blusher, eye, lip }) StandIn.AddPersistentListener(t.onToolFinish, ui.ClothesToolEnable);
        // A blusher icon passes its sibling index plus one, so icon index 2 selects sai_hong_3.
        ui.blusherIconsBar = LevelFrame.IconBar(canvas, "BlusherIcons", new[] { "Blusher_0", "Blusher_1", "Blusher_2" }, b => v.ChangeBlusher(b.transform.GetSiblingIndex() + 1));
        var m = new GameObject("PrincessMakeUpPageManager").AddComponent<PrincessMakeUpPageManager>();
        m.uiController = ui;
        m.pageViewController = v;
        m.preLoadTextures = new[] { Prefabs.Asset("BackGround/lv3.png") };
    }

    // Loads the level (unlocked today) without a kept Level 3 character; waits for the bars after the storyboard.
    void Play(bool wait = true)
    {
        // Both keys are removed so that nothing from an earlier test or level is carried into this
        // load.
        Prefabs.MarkArt("PrincessMakeUp");
        BasePageManager.sharedData.Remove("UnlockedMap");
        BasePageManager.sharedData.Remove("CharacterLevel3");
        Load(wait);
    }

    /// <summary>
    /// Registers the prefabs and both scenes again before every load, so this also works after
    /// another level's test has registered its own.
    /// </summary>
    void Load(bool wait)
    {
        Prefabs.RegisterCommon();
        Prefabs.RegisterLevel4();
        StandIn.RegisterScene("Level4", Build);
        StandIn.RegisterScene("MapScene", () => { });
        UnlockManager.instance.SaveMapSceneUnlocked("Level4");
        StandIn.LoadScene("Level4");
        if (wait) Ready();
    }

    /// <summary>
    /// Done when nothing blocks and the progress button's anchored x has dropped below −79.9,
    /// within RunUntil's limit of 20.
    /// </summary>
    void Ready() { Assert.True(StandIn.RunUntil(() => !Blocked() && ui.btnProgress.anchoredPosition.x < -79.9f, 20)); }

    static T Popup<T>() where T : BasePopUp
    {
        // Waits up to 4 for the popup to exist, then 2 more so it has finished opening.
        Assert.True(StandIn.RunUntil(() => Object.FindObjectOfType<T>(), 4));
        StandIn.Run(2);
        return Object.FindObjectOfType<T>();
    }

    static void Pick(BasePopUp p, params string[] names)
    {
        foreach (var n in names)
        {
            // Looks through inactive children too, because tab contents are hidden until their tab
            // is clicked. Each click is followed by two frames.
            StandIn.Click(p.GetComponentsInChildren<Transform>(true).First(t => t.name == n).gameObject);
            StandIn.Step(2);
        }
        StandIn.Run(2);
    }

    /// <summary>
    /// Lists the names of the active direct children, in child order.
    /// </summary>
    static string Active(Transform t) { return string.Join(" ", t.Cast<Transform>().Where(s => s.gameObject.activeSelf).Select(s => s.name)); }

    /// <summary>
    /// Pass 0 presses at t. Pass 1 moves to the target with the button still down. Pass 2 releases
    /// there. Each pass runs two frames.
    /// </summary>
    static void MouseDrag(Transform t, Vector3 to)
    {
        for (int i = 0; i < 3; i++)
        {
            StandIn.MousePosition = Camera.main.WorldToScreenPoint(i == 0 ? t.position : to);
            StandIn.SetMouseButton(0, i < 2);
            StandIn.Step(2);
        }
    }

    [Fact]
    public void KeptLevel3CharacterDressesTheLevelAndItsAccessoriesDragAgain()
    {
        Play(false);
        StandIn.Step(10);
        // With no kept character, the hair layer has no sprite and all eight slots stay active.
        Assert.Null(chr.Find("HairStyleLayer").GetComponent<SpriteRenderer>().sprite);
        Assert.Equal("skirt clothes loin belt h0 h1 h2 h3", Active(chr.Find("princessLevel4/slots")));

        // Level 3 played to its end keeps its character; Level 4 then loads after the map.
        new Level3Tests().PlayToTheMap();
        Load(false);
        // Found before Ready, and checked afterwards to still exist.
        var back = chr.Find("HairBack");
        Ready();
        var hair = chr.Find("HairStyleLayer");
        Assert.Equal("HairDecoration/hair/hair4.png", Prefabs.Art(hair.GetComponent<SpriteRenderer>().sprite));
        Assert.Equal(new Vector3(0, 2.6f, 0), hair.localPosition);
        Assert.Equal(Vector3.one, hair.localScale);
        Assert.True(back != null);
        // With a kept character, the h0 to h3 slots are hidden.
        Assert.Equal("skirt clothes loin belt", Active(chr.Find("princessLevel4/slots")));

        var acc = chr.Find("HairAccessory");
        Transform bow0 = acc.GetChild(0), bow1 = acc.GetChild(1);
        // The first bow is dropped near the hair and the second far away, at (4, −3). Only the
        // first should remain, at scale 0.7 and x 0.45.
        MouseDrag(bow0, hair.position + new Vector3(0.6f, -0.3f, 0));
        MouseDrag(bow1, new Vector3(4, -3, 0));
        StandIn.Run(1);
        Assert.Equal(new[] { bow0 }, acc.Cast<Transform>());
        Assert.Equal(0.7f, bow0.localScale.x, 3);
        Assert.Equal(0.45f, bow0.position.x, 2);
    }

    [Fact]
    public void ClownShowsItsTargetAndBlusherBobsThenPaintsBothCheeks()
    {
        Play();
        LevelFrame.DragOnto(clown, crown);
        Assert.True(crown.GetComponent<SpriteRenderer>().enabled);
        Assert.True(clown.isToolFinished);

        LevelFrame.DragOnto(blusher, cheek);
        var ys = new List<float>();
        // Records the tool's y position once per frame for 75 frames while the blusher animates.
        for (int i = 0; i < 75; i++, StandIn.Step()) ys.Add(blusher.transform.position.y);
        // Two dips to 0.25 below the cheek: down, up, down.
        Assert.Equal(2, Enumerable.Range(1, 73).Count(i => ys[i] < ys[i - 1] && ys[i] <= ys[i + 1] && Math.Abs(ys[i] - cheek.bounds.center.y + 0.25f) < 0.01f));
        // Both cheeks take the first blusher when the tool arrives.
        Assert.Equal("Blusher/sai_hong_1.png Blusher/sai_hong_1.png", Pics(v.leftBlusher, v.rightBlusher));
        Ready();
        // The icon bar is moved under the second bar's scroll content.
        Assert.Same(ui.secondBar.Find("ScrollBar/Viewport/Content"), ui.blusherIconsBar.parent);

        StandIn.Click(ui.blusherIconsBar.GetChild(2).gameObject);
        StandIn.Step(2);
        Assert.Equal("Blusher/sai_hong_3.png Blusher/sai_hong_3.png", Pics(v.leftBlusher, v.rightBlusher));
        StandIn.Click(ui.secondBar.Find("OkBtn").gameObject);
        // OK must finish the tool within 3.
        Assert.True(StandIn.RunUntil(() => blusher.isToolFinished, 3));
    }

    [Fact]
    public void EyeShadowPopupStagesPicksAndBothEyesTakeThemOnClose()
    {
        Play();
        LevelFrame.DragOnto(eye, eyes);
        var p = Popup<MakeUpEyePopup>();
        // The colour icons live under the popup's second content area.
        Assert.Same(p.secondContent, p.proporColorIcon.parent);
        Pick(p, "btnClose");
        // Closing without a pick must neither finish the tool nor paint the eyes.
        Assert.False(eye.isToolFinished);
        Assert.Null(v.leftEyeShadowPropor.sprite);

        // Closing without a pick leaves the brush usable: a second stroke opens the popup again.
        LevelFrame.DragOnto(eye, eyes);
        p = Popup<MakeUpEyePopup>();
        // Each item suffix n loads picture n + 1. For example, ProporColor_1 loads propor_color2
        // and Eyelash_2 loads jie_mao_3.
        Pick(p, "ProporColor_1", "HighlightTab", "Highlight_2", "FigureTab", "Figure_0", "EyelashTab", "Eyelash_2");
        string want = "EyeShadow/ProporColor/propor_color2.png EyeShadow/Highlight/highlight3.png EyeShadow/Figure/figure1.png EyeShadow/Eyelash/jie_mao_3.png";
        Assert.Equal(want, Pics(p.proporColor, p.highlight, p.figure, p.eyelash));
        // Picks show only in the popup; the eyes keep nothing until it closes.
        Assert.Null(v.leftEyelash.sprite);
        Pick(p, "btnClose");
        Assert.True(eye.isToolFinished);
        // Closing copies all four layers to both eyes.
        Assert.Equal(want, Pics(v.leftEyeShadowPropor, v.leftEyeShadowHighlight, v.leftEyeShadowFigure, v.leftEyelash));
        Assert.Equal(want, Pics(v.rightEyeShadowPropor, v.rightEyeShadowHighlight, v.rightEyeShadowFigure, v.rightEyelash));
    }

    [Fact]
    public void LipstickPopupStagesPicksAndTheMouthTakesThemOnClose()
    {
        Play();
        LevelFrame.DragOnto(lip, mouth);
        var p = Popup<MakeUpMouthPopup>();
        // Suffix n loads picture n + 1 here too: ProporColor_2 loads colour 3, Highlight_0 loads
        // highlight 1, and Figure_1 loads figure 2.
        Pick(p, "ProporColor_2", "HighlightTab", "Highlight_0", "FigureTab", "Figure_1");
        // A name whose suffix is not a number makes ChangeFigure throw FormatException.
        Assert.Throws<FormatException>(() => p.ChangeFigure(new GameObject("Figure_x")));
        string want = "Lipstick/ProporColor/propor_color3.png Lipstick/Highlight/highlight1.png Lipstick/Figure/figure2.png";
        Assert.Equal(want, Pics(p.proporColor, p.highlight, p.figure));
        Pick(p, "btnClose");
        Assert.True(lip.isToolFinished);
        Assert.Equal(want, Pics(v.lipstickPropor, v.lipstickHighlight, v.lipstickFigure));
    }

    [Fact]
    public void FourFinishedToolsLightTheClothesWhichEndTheLevel()
    {
        Play();
        var hole = ui.firstBar.Find("Circle/Hole4").GetComponent<Image>();
        // Finishes the tools directly, skipping their gestures.
        foreach (var t in new[] { clown, blusher, eye }) t.FinishTool();
        Assert.Equal(Color.gray, hole.color);
        lip.FinishTool();
        Assert.Equal(Color.white, hole.color);
        Assert.True(clothes.GetComponent<Image>().raycastTarget);
        Assert.Equal(Color.white, clothes.transform.GetChild(0).GetComponent<Image>().color);

        // Waits for the unlock to settle before dragging the clothes.
        StandIn.Run(3);
        LevelFrame.DragOnto(clothes, body);
        Assert.True(StandIn.RunUntil(() => clothes.isToolFinished, 2));
        // The character zooms to 0.45 at (0.3, 2, 0) as the clothes are applied.
        Assert.Equal(0.45f, chr.localScale.x, 3);
        Assert.Equal(new Vector3(0.3f, 2, 0), chr.localPosition);
        StandIn.Step(2);
        Assert.Equal("Clothes/cloth_1.png", Pics(v.cloth));
        // Dressing leaves only h0 to h3 of the body slots active.
        Assert.Equal("h0 h1 h2 h3", Active(chr.Find("princessLevel4/slots")));
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 8));
        // The map opens with level 5 unlocked.
        Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
    }
}
