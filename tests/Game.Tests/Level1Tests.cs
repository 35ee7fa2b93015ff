/*
 * Builds the invitation level in code on StandIn's scene hook and plays it on StandIn's clock. The
 * constructor registers the Level1 builder. Build then wires the view, the five part tools with
 * their icon bars, the pigeons and the page manager, and keeps them in fields so the tests can act
 * on them once the scene has loaded. The tests load the scene, wait out the storyboard and the
 * sliding frame, and drive drags and clicks. WaitFrame and Dress hold the timing each step needs,
 * and one test reaches the private pigeon shuffle by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Level 1 (the invitation) in the level frame.
public class Level1Tests : GameTest
{
    /// <summary>
    /// Index k names the same part in every per-part array: the target name, the tool name suffix,
    /// the icon-bar prefix and the art folder.
    /// </summary>
    static readonly string[] Kinds = { "Color", "Style", "Shade", "Character", "Seal" };
    InvitationPageViewController view;
    InvitationUiController ui;
    /// <summary>
    /// These arrays are filled only when LoadScene runs Build. tools, parts and bars share index k
    /// with Kinds, while pigeons and invs share the pigeon index 0..3.
    /// </summary>
    CollisionTriggerTool[] tools = new CollisionTriggerTool[5];
    SpriteRenderer[] parts = new SpriteRenderer[5];
    RectTransform[] bars = new RectTransform[5];
    Animator[] pigeons = new Animator[4];
    Transform[] invs = new Transform[4];

    /// <summary>
    /// xUnit creates a new instance for each test, so each test registers the scenes afresh.
    /// Removing UnlockedMap from the static sharedData keeps one test's unlock from leaking into
    /// the next.
    /// </summary>
    public Level1Tests()
    {
        Prefabs.MarkArt("Invitation");
        Prefabs.RegisterCommon();
        StandIn.RegisterScene("Level1", Build);
        StandIn.RegisterScene("MapScene", () => { });
        BasePageManager.sharedData.Remove("UnlockedMap");
    }

    static SpriteRenderer SR(string name, Transform parent, Vector3 pos)
    {
        return Prefabs.W(name, parent, pos).AddComponent<SpriteRenderer>();
    }

    void Build()
    {
        // Stage returns the canvas and hands out the camera that the screen capture later renders
        // with.
        var canvas = Prefabs.Stage(out Camera cam);
        var v = view = new GameObject("View").AddComponent<InvitationPageViewController>();
        v.view1 = Prefabs.W("View1", v.transform, Vector3.zero).transform;
        v.view2 = Prefabs.W("View2", v.transform, Vector3.zero).transform;
        v.bg1 = SR("Bg1", v.view1, new Vector3(0, 0, 5));
        v.bg2 = SR("Bg2", v.view2, new Vector3(0, 0, 5));
        v.invitation = Prefabs.W("Invitation", v.view1, new Vector3(2, 0, 0)).transform;
        // The parts form a column: colour at y 1.5, style and shade side by side at x -1 and 1
        // with y 0, character at y -1 and seal at y -2.2. Each part gets its own z of -0.1·k.
        float[] ys = { 1.5f, 0, 0, -1, -2.2f };
        var cols = new Collider2D[5];
        for (int k = 0; k < 5; k++)
        {
            cols[k] = LevelFrame.Target(Kinds[k], v.invitation, new Vector3(k == 1 ? -1 : k == 2 ? 1 : 0, ys[k], -0.1f * k));
            parts[k] = cols[k].GetComponent<SpriteRenderer>();
        }
        v.color = parts[0]; v.style = parts[1]; v.shade = parts[2]; v.character = parts[3]; v.seal = parts[4];
        var heal = Prefabs.W("Heal", v.invitation, new Vector3(0, 0, -1));
        // The Heal animator is set so a true Rotate leads to EnvelopeRotate, and the five-tool
        // test checks for that state after the last tool.
        heal.AddComponent<Animator>().SetTransition("Rotate", true, "EnvelopeRotate", 1.5f);
        heal.SetActive(false);
        v.heal = heal.transform;
        var portrait = SR("Portrait", v.view1, new Vector3(-2, 0, -1));
        portrait.gameObject.SetActive(false);
        v.portrait = portrait.transform;
        // The capture renders view.invitation through the stage camera into the hidden Portrait
        // renderer. The five-tool test expects Portrait to turn active with a sprite.
        var cap = v.screenCaptureRect = Prefabs.W("ScreenCapture", v.view1, new Vector3(2, 0, 0)).AddComponent<ScreenCaptureRect>();
        cap.renderCamera = cam;
        cap.outPutSprite = portrait;
        cap.captureList = new[] { v.invitation };
        v.styleReplaceParticle = Prefabs.Particle("StyleParticle").GetComponent<ParticleSystem>();
        v.sealReplaceParticle = Prefabs.Particle("SealParticle").GetComponent<ParticleSystem>();
        v.characterReplaceParticle = Prefabs.Particle("CharacterParticle").GetComponent<ParticleSystem>();
        for (int k = 0; k < 4; k++)
        {
            // All four pigeons start hidden at (0, 2) and each invitation starts at x 9. Each
            // invitation's trigger tool lists only its own pigeon's collider, so a drop counts
            // only on the matching bird.
            var p = SR("Pigeon" + (k + 1), v.view2, new Vector3(0, 2, 0)).gameObject;
            pigeons[k] = p.AddComponent<Animator>();
            pigeons[k].SetTransition("state", 1, "up", 0.8f);
            p.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            p.SetActive(false);
            var inv = SR("Invitation" + (k + 1), v.view2, new Vector3(9, -2.5f, -0.5f)).gameObject;
            inv.AddComponent<BoxCollider2D>().size = new Vector2(1, 1.4f);
            inv.AddComponent<SpriteDrag>();
            var tool = inv.AddComponent<SpriteCollisionTriggerTool>();
            tool.cols = new Collider2D[] { p.GetComponent<Collider2D>() };
            // The handler is given the tool itself, which is how it learns which of the four
            // invitations hovered.
            StandIn.AddPersistentListener(tool.onHover, () => v.OnInvitationHover(tool));
            invs[k] = inv.transform;
        }
        v.pigeons = pigeons;
        v.invitation1 = invs[0]; v.invitation2 = invs[1]; v.invitation3 = invs[2]; v.invitation4 = invs[3];
        v.shadow = SR("Shadow", v.view2, new Vector3(0, 1, 1));
        v.shadow.color = new Color(1, 1, 1, 0);
        v.view2.gameObject.SetActive(false);

        ui = canvas.gameObject.AddComponent<InvitationUiController>();
        // This starts true. The count test turns it off after load to show that counting and the
        // level end still happen.
        ui.isFinishedShowOtherContent = true;
        LevelFrame.Build(ui, canvas);
        Action<CollisionTriggerTool>[] hovers = { v.OnColorToolHover, v.OnStyleToolHover, v.OnShadingToolHover, v.OnCharacterToolHover, v.OnSealToolHover };
        Action<int>[] changes = { v.ChangeColor, v.ChangeStyle, v.ChangeShading, v.ChangeCharacter, v.ChangeSeal };
        for (int k = 0; k < 5; k++)
        {
            // The handler is copied into a per-iteration local so each icon-bar lambda captures
            // its own handler, not the shared loop variable k.
            var change = changes[k];
            tools[k] = LevelFrame.Tool(ui, (k + 1) + Kinds[k], k, hovers[k], cols[k]);
            // Icon names end in a digit at index 4, so b.name[4] - '0' turns Icon2 into 2, the
            // same 1-based variant that Pic uses.
            bars[k] = LevelFrame.IconBar(canvas, Kinds[k] + "IconsBar", new[] { "Icon1", "Icon2", "Icon3" }, b => change(b.name[4] - '0'));
        }
        ui.colorTool = tools[0]; ui.styleTool = tools[1]; ui.shadeTool = tools[2]; ui.characterTool = tools[3]; ui.sealTool = tools[4];
        ui.colorIconsBar = bars[0]; ui.styleIconsBar = bars[1]; ui.shadeIconsBar = bars[2]; ui.characterIconsBar = bars[3]; ui.sealIconsBar = bars[4];

        var m = new GameObject("PageManager").AddComponent<InvitationPageManager>();
        m.pageViewController = v;
        m.uiController = ui;
        m.preLoadTextures = new[] { Prefabs.Asset("BackGround/lv1_1.png"), Prefabs.Asset("BackGround/lv1_2.png") };
    }

    /// <summary>
    /// Maps the sprite on part k back to its art path, or null while the part is blank, as the drag
    /// test expects before any drop.
    /// </summary>
    string Shown(int k) { return Prefabs.Art(parts[k].sprite); }
    /// <summary>
    /// For example, Pic(1, 2) gives Invitation/Style/style2.png.
    /// </summary>
    static string Pic(int k, int n) { return "Invitation/" + Kinds[k] + "/" + Kinds[k].ToLower() + n + ".png"; }
    /// <summary>
    /// Lists the names of the hint objects currently under the Indicators singleton.
    /// </summary>
    static string[] Tips() { return Indicators.Instance.transform.Cast<Transform>().Select(t => t.name).ToArray(); }

    // Waits until the frame has slid in after the storyboard and nothing blocks the player.
    void WaitFrame()
    {
        // 85 is firstBar's open x (it waits at -110 during the storyboard). 20 s covers the
        // storyboard, and one more second lets the tool buttons settle.
        Assert.True(StandIn.RunUntil(() => Math.Abs(ui.firstBar.anchoredPosition.x - 85) < .01f && ui.firstBar.gameObject.activeSelf && !Blocked(), 20f));
        StandIn.Run(1f);
    }

    // Drags tool k onto its part, waits for its icon bar, picks icon n and presses OK.
    void Dress(int k, int n)
    {
        LevelFrame.DragOnto(tools[k], parts[k]);
        Assert.True(StandIn.RunUntil(() => !Blocked(), 4f));
        StandIn.Run(1f);
        // A fresh drop always shows variant 1 before any icon is clicked.
        Assert.Equal(Pic(k, 1), Shown(k));
        StandIn.Click(bars[k].GetChild(n - 1).gameObject);
        StandIn.Run(0.3f);
        Assert.Equal(Pic(k, n), Shown(k));
        StandIn.Click(GameObject.Find("Canvas/Left_Anchor/SecondBar/OkBtn"));
        StandIn.Run(1f);
        Assert.True(tools[k].isToolFinished);
    }

    [Fact]
    public void FrameSlidesInAfterStoryboard_ToolOpensItsIcons_OkFinishesIt_ProgressMarksIt_MapConfirms()
    {
        StandIn.LoadScene("Level1");
        StandIn.Run(1f);
        var story = Object.FindObjectOfType<StoryBoardPopup>();
        Assert.NotNull(story);
        // While the storyboard is up, firstBar waits off to the side at x -110.
        Assert.Equal(-110, ui.firstBar.anchoredPosition.x, 2);
        Assert.True(StandIn.RunUntil(() => story == null, 12f));
        WaitFrame();
        Assert.All(tools, t => Assert.Equal(0, ((RectTransform)t.transform).anchoredPosition.x, 2));

        LevelFrame.DragOnto(tools[0], parts[0]);
        Assert.True(StandIn.RunUntil(() => !Blocked(), 4f));
        // After a drop, secondBar slides to x 85 and the colour icons are reparented under Content
        // with the first toggle on.
        Assert.Equal(85, ui.secondBar.anchoredPosition.x, 2);
        Assert.Equal("Content", bars[0].parent.name);
        Assert.True(bars[0].GetChild(0).GetComponent<Toggle>().isOn);
        Assert.Equal(Pic(0, 1), Shown(0));
        StandIn.Click(GameObject.Find("Canvas/Left_Anchor/SecondBar/OkBtn"));
        StandIn.Run(1f);
        Assert.True(tools[0].isToolFinished);
        Assert.Equal(1, ui.toolsFinishedCount);
        Assert.False(ui.secondBar.gameObject.activeSelf);

        WaitFrame();
        // The progress popup reads tool names from toolNameDic, so this rename changes only the
        // fifth slot's icon lookup.
        ui.toolNameDic[tools[4]] = "0Seal";
        StandIn.Click(ui.btnProgress.gameObject);
        StandIn.Run(3f);
        var pp = Object.FindObjectOfType<ProgressPopup>().transform;
        // Nine slots exist, but only five are active. IconDone has scale 1 only for the colour
        // tool finished above.
        for (int i = 1; i <= 9; i++)
        {
            var slot = pp.Find("Content/Tool" + i);
            Assert.Equal(i <= 5, slot.gameObject.activeSelf);
            // Tool 5's icon (tool0.png) is missing: its slot stays empty.
            if (i <= 5) Assert.Equal(i < 5, slot.Find("IconTool").GetComponent<Image>().sprite != null);
            Assert.Equal(i == 1 ? 1 : 0, slot.Find("IconDone").localScale.x, 2);
        }
        StandIn.Click(pp.Find("container/btnClose").gameObject);
        Assert.True(StandIn.RunUntil(() => pp == null && !Blocked(), 3f));

        StandIn.Click(ui.btnMap.gameObject);
        StandIn.Run(1.5f);
        StandIn.Click(Object.FindObjectOfType<ConfirmPopUpController>().container.Find("btnYes").gameObject);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 4f));
    }

    [Fact]
    public void FiveToolsDressTheInvitation_EnvelopeTurns_FourPigeonsCarryIt_Level2Opens()
    {
        StandIn.LoadScene("Level1");
        WaitFrame();
        for (int k = 0; k < 5; k++)
        {
            // 2 + k % 2 picks icons 2, 3, 2, 3, 2, so both non-default choices are exercised. No
            // WaitFrame follows the last tool because firstBar hides.
            Dress(k, 2 + k % 2);
            if (k < 4) WaitFrame();
        }
        Assert.Equal(5, ui.toolsFinishedCount);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Assert.True(StandIn.RunUntil(() => view.portrait.gameObject.activeSelf, 3f));
        Assert.True(view.heal.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("EnvelopeRotate"));
        Assert.NotNull(view.portrait.GetComponent<SpriteRenderer>().sprite);
        Assert.True(StandIn.RunUntil(() => pigeons.Any(p => p.gameObject.activeSelf), 4f));
        // The four invitations line up at these x positions once the pigeons appear, rounded to
        // two places.
        Assert.Equal(new[] { -1.87f, -0.6f, 0.64f, 2.05f }, invs.Select(t => (float)Math.Round(t.position.x, 2)));

        var order = new List<int>();
        for (int round = 0; round < 4; round++)
        {
            // Each round exactly one pigeon shows. Its index is recorded, its own invitation is
            // dragged onto it in 8 steps, and then the pigeon must switch to state 1 and both
            // objects must be destroyed.
            Assert.True(StandIn.RunUntil(() => pigeons.Count(p => p != null && p.gameObject.activeSelf) == 1, 3f));
            int p = Array.FindIndex(pigeons, a => a != null && a.gameObject.activeSelf);
            order.Add(p);
            StandIn.Run(1f);
            StandIn.Drag(invs[p].gameObject, StandIn.ScreenPointOf(invs[p].gameObject), StandIn.ScreenPointOf(pigeons[p].gameObject), 8);
            StandIn.Step();
            Assert.Equal(1, pigeons[p].GetInteger("state"));
            Assert.True(StandIn.RunUntil(() => pigeons[p] == null && invs[p] == null, 2f));
        }
        // Four distinct indices over four rounds means every pigeon came exactly once.
        Assert.Equal(4, order.Distinct().Count());
        // Completion raises lv_complete_count from 0 to 1 and UnlockMapLevel from its default of 1
        // to 2, and also puts 2 in sharedData.
        Assert.True(StandIn.RunUntil(() => PlayerPrefs.GetInt("lv_complete_count", 0) == 1, 1.5f));
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockMapLevel", 1));
        Assert.Equal(2, BasePageManager.sharedData["UnlockedMap"]);
        // The scene stays Level1 for at least 2.8 s after these writes and must switch within the
        // next 0.5 s.
        StandIn.Run(2.8f);
        Assert.Equal("Level1", StandIn.SceneName);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 0.5f));
    }

    [Fact]
    public void DragShowsAHintAtTheTarget_HandledOrReleasedDragsRemoveIt_ReleasedAwayToolReturnsUnfinished()
    {
        StandIn.LoadScene("Level1");
        WaitFrame();
        var style = (RectTransform)tools[1].transform;
        Vector2 home = style.anchoredPosition, from = StandIn.ScreenPointOf(style.gameObject);
        StandIn.BeginDrag(style.gameObject, from);
        StandIn.Step();
        Assert.Equal(new[] { "Style" }, Tips());
        Assert.True(Vector2.Distance(Indicators.Instance.transform.GetChild(0).position, parts[1].transform.position) < 0.3f);
        var tip = Indicators.Instance.GetComponentInChildren<ToolTips>();
        // Counting playing tweens shows that the two repeated showIndicator calls start none.
        // After them the tip's z rotation still reads 45.
        int bobs = DG.Tweening.DOTween.TotalPlayingTweens();
        tip.showIndicator(Vector3.zero, ToolTips.Direction.FACE_BOTTOM_RIGHT, "Style");
        tip.showIndicator(Vector3.zero, ToolTips.Direction.FACE_DEFAULT, "Style");
        Assert.Equal((45, bobs), (Math.Round(tip.transform.eulerAngles.z), DG.Tweening.DOTween.TotalPlayingTweens()));
        // The drag is released at an offset of (300, -200), away from the style part. The hint
        // goes at once, the tool is back home within a second, nothing is counted, no icon bar
        // opens and the part stays blank.
        StandIn.DragTo(from + new Vector2(300, -200));
        StandIn.Step();
        StandIn.EndDrag();
        StandIn.Step();
        Assert.Empty(Tips());
        StandIn.Run(1f);
        Assert.Equal(home, style.anchoredPosition);
        Assert.Equal(0, ui.toolsFinishedCount);
        Assert.False(ui.secondBar.gameObject.activeSelf);
        Assert.Null(Shown(1));

        // The false leaves this drag open, and the closing EndDrag releases it. While it is still
        // held over the part the hint is already gone and style1 shows.
        LevelFrame.DragOnto(tools[1], parts[1], 5, false);
        Assert.Empty(Tips());
        Assert.Equal(Pic(1, 1), Shown(1));
        StandIn.EndDrag();
    }

    [Fact]
    public void AToolCountsOnce_TheLastCountedToolEndsTheLevel_TheMapLevelNeverDrops()
    {
        // These stored values sit above what the level would set. UnlockMapLevel must stay 3,
        // while lv_complete_count still goes from 5 to 6.
        PlayerPrefs.SetInt("UnlockMapLevel", 3);
        PlayerPrefs.SetInt("lv_complete_count", 5);
        StandIn.LoadScene("Level1");
        WaitFrame();
        ui.isFinishedShowOtherContent = false;
        // Repeated FinishTool calls and a repeated event_tool_done for the same tool still add
        // only one.
        tools[0].FinishTool();
        tools[0].FinishTool();
        Messenger.DispatchEvent<string>("event_tool_done", tools[0].name);
        Assert.Equal(1, ui.toolsFinishedCount);
        foreach (var t in tools) t.FinishTool();
        Assert.Equal(5, ui.toolsFinishedCount);
        // With the map level not raised, sharedData gets no UnlockedMap. The level still ends and
        // moves to the map.
        StandIn.Run(2.6f);
        Assert.Equal(3, PlayerPrefs.GetInt("UnlockMapLevel", 1));
        Assert.Equal(6, PlayerPrefs.GetInt("lv_complete_count", 0));
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 3.5f));
    }

    [Fact]
    public void PigeonOrderIsAlwaysAPermutationOfTheFour()
    {
        var v = new GameObject("View").AddComponent<InvitationPageViewController>();
        // RandomNum and m_pigeonOrder are private instance members, so they are reached by
        // reflection on a bare view that has no scene built.
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        var seen = new HashSet<string>();
        for (int i = 0; i < 200; i++)
        {
            typeof(InvitationPageViewController).GetMethod("RandomNum", Private).Invoke(v, null);
            var order = (int[])typeof(InvitationPageViewController).GetField("m_pigeonOrder", Private).GetValue(v);
            Assert.Equal(new[] { 0, 1, 2, 3 }, order.OrderBy(x => x));
            seen.Add(string.Join("", order));
        }
        // Across 200 draws, more than 12 of the 24 possible orders must appear.
        Assert.True(seen.Count > 12);
    }
}
