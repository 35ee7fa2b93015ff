/*
 * Tool and UI components are exercised in xUnit facts, and every fact builds its own small scene
 * through Load. Each fact then drives frames, time and pointer input with the GameTest helpers
 * before asserting on positions, sounds, events and object lifetime. The canvas field is the one
 * piece of shared state. It is set while Load's scene builder runs, so any build delegate that
 * parents objects to canvas relies on Load having made the stage first. The Tool and Fx helpers
 * keep tool and effect setup uniform across facts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.StandIn;
using Dir = ScrollButtonController.Direction;

// Tool and component jobs the level scenes do not cover, each on a small scene.
public class ToolTests : GameTest
{
    /// <summary>
    /// Stage root for each scene, assigned inside the scene builder that Load registers; it is
    /// unset until that builder runs.
    /// </summary>
    RectTransform canvas;

    /// <summary>
    /// IPage stub that records every index passed to ShowPage, so the page-view fact can check that
    /// each page was shown exactly once.
    /// </summary>
    class Page : MonoBehaviour, IPage
    {
        public List<int> shown = new List<int>();
        public void ShowPage(int index) => shown.Add(index);
    }

    /// <summary>
    /// Registers the common prefabs and a scene whose builder makes the stage before calling build,
    /// then loads that scene. This order lets build parent objects to canvas. Two frames pass
    /// before control returns, so the fact starts from a scene that has already updated.
    /// </summary>
    void Load(Action build)
    {
        Prefabs.RegisterCommon();
        RegisterScene("S", () => { canvas = Prefabs.Stage(out _); build(); });
        LoadScene("S");
        Step(2);
    }


    /// <summary>
    /// World-to-screen conversion through the main camera; the z of the result is dropped when it
    /// becomes a Vector2, leaving pixel coordinates for pointer input aimed at world objects.
    /// </summary>
    static Vector2 Scr(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    /// <summary>
    /// Builds a 100x100 UI tool with UGUIDrag and T, plus an 80x80 child icon set as
    /// tool_default_Image; the bounce and edge-flip checks read that icon's transform, not the
    /// tool's.
    /// </summary>
    static T Tool<T>(string name, Transform parent, Vector2 pos) where T : BaseTool
    {
        var go = Prefabs.UI(name, parent, pos, new Vector2(100, 100));
        go.AddComponent<UGUIDrag>();
        var t = go.AddComponent<T>();
        t.tool_default_Image = Prefabs.UI("icon", go.transform, Vector2.zero, new Vector2(80, 80)).GetComponent<Image>();
        return t;
    }


    [Fact]
    public void ATapBouncesTheToolDragsFlipItVoiceTwiceAndHideHintsAndFinishingReportsOnce()
    {
        BaseTool t = null;
        GameObject tip = null;
        int clicks = 0, finishes = 0;
        var done = new List<string>();
        Load(() =>
        {
            t = Tool<BaseTool>("1Brush", canvas, new Vector2(0, -250));
            t.enableClickAnim = t.canEdgeFlip = true;
            t.clickToolSoundPath = "UI/shiny";
            t.startDragVoicePath = "UI/magic";
            tip = Prefabs.UI("tip", canvas, new Vector2(100, 0), new Vector2(10, 10));
            tip.SetActive(false);
            t.draggingTips = new[] { tip.transform };
            AddPersistentListener(t.onToolClick, () => clicks++);
            AddPersistentListener(t.onToolFinish, () => finishes++);
        });
        var icon = t.tool_default_Image.rectTransform;
        var drag = t.GetComponent<UGUIDrag>();
        // A tap plays the click sound, raises onToolClick once and disables both the drag and the
        // tool until the bounce ends.
        Click(t.gameObject);
        Assert.True(clicks == 1 && Sounds("UI/shiny") == 1 && !drag.enabled && !t.enabled);
        var ys = new List<float>();
        for (int i = 0; i < 12; i++)
        {
            Step();
            ys.Add(icon.anchoredPosition.y);
            // This second tap lands mid-bounce, while the tool is disabled, so clicks must still
            // be 1 afterwards.
            if (i == 3) Click(t.gameObject);
        }
        // The icon rises to 25 in the first six frames and to 12.5 in the next six, a second
        // bounce at half height from the single counted tap, and it ends back at 0.
        Assert.Equal(25, ys.Take(6).Max(), 1);
        Assert.Equal(12.5f, ys.Skip(6).Max(), 1);
        Assert.True(icon.anchoredPosition.y == 0 && clicks == 1 && drag.enabled && t.enabled);

        Vector2 home = ScreenPointOf(t.gameObject);
        // Three drags, 1.5 s apart: the start-drag voice plays on the first two and not the third,
        // while the dragging tip shows every time. The third drag stays held for the flip and
        // tip-timeout checks below.
        for (int n = 1; n <= 3; n++)
        {
            Run(1.5f);
            BeginDrag(t.gameObject, home);
            Assert.Equal(n < 3 ? 1 : 0, Sounds("UI/magic"));
            Assert.True(tip.activeSelf);
            Step();
            if (n < 3) EndDrag();
        }
        // Screen x 10 and 500 leave the icon mirrored (scale x −1), while x 1015, near the right
        // edge, turns it back to 1.
        foreach (var (x, flip) in new[] { (10f, -1f), (500f, -1f), (1015f, 1f) })
        {
            DragTo(new Vector2(x, 300));
            Step();
            Assert.Equal(flip, icon.localScale.x);
        }
        // The tip is still shown 2.7 s into the held drag and hidden by 2.9 s.
        Run(2.7f);
        Assert.True(tip.activeSelf);
        Run(0.2f);
        Assert.False(tip.activeSelf);
        EndDrag();

        // FinishTool is called twice, but the done message (carrying the tool's name),
        // onToolFinish and the finish particle under canvas each occur once.
        Action<string> onDone = done.Add;
        Messenger.AddListener(BaseTool.EVENT_TOOL_DONE, onDone);
        t.FinishTool();
        t.FinishTool();
        Step();
        Messenger.RemoveListener(BaseTool.EVENT_TOOL_DONE, onDone);
        Assert.Equal(new[] { "1Brush" }, done);
        Assert.Equal(1, finishes);
        Assert.Single(canvas.Cast<Transform>(), c => c.name.StartsWith("ToolFinishParticle"));
    }

    [Fact]
    public void ASidewaysSwipeOnAStillToolTurnsThePageAndAnUpwardDragMovesTheTool()
    {
        PageView pv = null;
        var pages = new Page[2];
        BaseTool still = null, free = null;
        Load(() =>
        {
            // A 1024-wide view with a 2048-wide content holding two page-sized children side by
            // side, so turning to page 1 moves content x from 0 to −1024.
            var view = Prefabs.UI("PageView", canvas, Vector2.zero, new Vector2(1024, 768));
            pv = view.AddComponent<PageView>();
            pv.content = (RectTransform)Prefabs.UI("content", view.transform, Vector2.zero, new Vector2(2048, 768), false).transform;
            for (int i = 0; i < 2; i++)
                pages[i] = Prefabs.UI("Page" + i, pv.content, new Vector2(i * 1024, 0), new Vector2(1024, 768), false).AddComponent<Page>();
            still = Tool<BaseTool>("1Still", pages[0].transform, new Vector2(-200, -250));
            free = Tool<BaseTool>("2Free", pages[0].transform, new Vector2(200, -250));
        });
        Vector2 q = ScreenPointOf(free.gameObject);
        // The drag is mostly upward (300 up, 60 left), so the free tool follows the pointer
        // vertically and the page view does not turn.
        Drag(free.gameObject, q, q + new Vector2(-60, 300), 6);
        Assert.Equal(q.y + 300, ScreenPointOf(free.gameObject).y, 0);
        Run(0.5f);
        Assert.Equal(0, pv.currentPage);
        Assert.Equal(0, pv.content.anchoredPosition.x, 1);

        // With dragging disabled, the same kind of gesture turned sideways (300 left) reaches the
        // page view and turns to page 1; each page's ShowPage is called once, page 0 then page 1.
        still.SetDragEnable(false);
        Vector2 p = ScreenPointOf(still.gameObject);
        Drag(still.gameObject, p, p + new Vector2(-300, 0), 6);
        Run(0.4f);
        Assert.Equal(1, pv.currentPage);
        Assert.Equal(-1024, pv.content.anchoredPosition.x, 1);
        Assert.Equal(new[] { 0 }, pages[0].shown);
        Assert.Equal(new[] { 1 }, pages[1].shown);
    }

    [Fact]
    public void AStayToolFiresEveryStayTimeWhileHeldAndStopsOnLeavingOrRelease()
    {
        CollisionStayTool st = null;
        BoxCollider2D t1 = null, t2 = null;
        ParticleSystem ps = null;
        GameObject skel = null;
        int fires = 0, ends = 0;
        Load(() =>
        {
            // The scene gets an Indicators object whose tipsPrefab is the ToolTips resource.
            new GameObject("Indicators").AddComponent<Indicators>().tipsPrefab = Resources.Load<ToolTips>("ToolTips");
            t1 = LevelFrame.Target("t1", null, new Vector3(2, 0, 0));
            t2 = LevelFrame.Target("t2", null, new Vector3(-2, 0, 0));
            st = Tool<CollisionStayTool>("1Stay", canvas, new Vector2(0, -300));
            st.colliders = new Collider2D[] { t1, t2 };
            st.toolInSoundPath = "UI/ticking";
            st.hoverParticle = ps = Prefabs.W("hover", st.transform, Vector3.zero).AddComponent<ParticleSystem>();
            ps.playOnAwake = false;
            ps.loop = true;
            skel = Prefabs.UI("skeleton", st.transform, Vector2.zero, new Vector2(80, 80), false);
            skel.AddComponent<SkeletonGraphic>();
            skel.SetActive(false);
            st.toolSkeleton = skel.transform;
            st.animName = "work";
            AddPersistentListener(st.onStayCollisionEvt, () => fires++);
            AddPersistentListener(st.onToolEnd, () => ends++);
        });
        // Held on a target: the tool reports in place, the ticking sound is playing, and the
        // skeleton and hover particle are active; stopped is the exact opposite of each check.
        Func<bool> looping = () => st.isToolInPlace && Sounds("UI/ticking") == 1 && skel.activeSelf && ps.isPlaying;
        Func<bool> stopped = () => !st.isToolInPlace && Sounds("UI/ticking") == 0 && !skel.activeSelf && !ps.isPlaying;
        BeginDrag(st.gameObject, ScreenPointOf(st.gameObject));
        DragTo(Scr(t1.transform.position));
        Step();
        Assert.True(looping());
        // The first fire comes between 0.9 s and 1.05 s after arriving, then one more each second
        // while the tool stays on the target.
        Run(0.9f);
        Assert.Equal(0, fires);
        Run(0.15f);
        Assert.Equal(1, fires);
        Run(1);
        Assert.Equal(2, fires);

        // Moving off both targets stops everything within two frames without firing.
        DragTo(new Vector2(512, 150));
        Step(2);
        Assert.True(stopped());
        // Arriving on the second target restarts the timer from zero: no fire at 0.85 s, one by
        // 1.15 s.
        DragTo(Scr(t2.transform.position));
        Run(0.85f);
        Assert.True(fires == 2 && looping());
        Run(0.3f);
        Assert.Equal(3, fires);

        // Release stops the loop at once; onToolEnd is raised once and no further fires come
        // during the next 2 s.
        EndDrag();
        Step();
        Assert.True(stopped());
        Run(2);
        Assert.True(fires == 3 && ends == 1);
    }

    [Fact]
    public void ASpriteDragToolStaysInItsZoneReportsLongMovesAndShowsTheUsedSprite()
    {
        SpriteDragTool sdt = null;
        SpriteRenderer sr = null;
        Sprite old = null;
        int moves = 0;
        Load(() =>
        {
            // The 4x2 zone centred at the origin bounds the sponge to x in [−2, 2] and y in [−1,
            // 1].
            var zone = Prefabs.W("Zone", null, new Vector3(0, 0, 1)).AddComponent<BoxCollider2D>();
            zone.size = new Vector2(4, 2);
            var go = Prefabs.W("Sponge", null, Vector3.zero);
            sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = old = Prefabs.BlankSprite(100);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<SpriteDrag>();
            sdt = go.AddComponent<SpriteDragTool>();
            sdt.usedSprite = Prefabs.BlankSprite(100);
            sdt.dragZone = zone;
            sdt.hoverSoundPath = "UI/shiny";
            AddPersistentListener(sdt.onDragMove, () => moves++);
        });
        Action<float, float> moveTo = (x, y) => { MousePosition = Scr(new Vector3(x, y, 0)); Step(); };
        SetMouseButton(0, true);
        // Pressing and moving swaps in usedSprite. A 0.01 move is not reported as a move, but a
        // 0.29 move is.
        moveTo(0.2f, 0.1f);
        Assert.Same(sdt.usedSprite, sr.sprite);
        moveTo(0.21f, 0.1f);
        Assert.Equal(0, moves);
        moveTo(0.5f, 0.1f);
        Assert.Equal(1, moves);
        // The sponge keeps its grab offset: it moves by the pointer delta since the press, 0.5 −
        // 0.2 = 0.3, not to the pointer itself.
        Assert.Equal(0.3f, sr.transform.position.x, 2);
        // A pointer at (6, 4) is clamped to the zone corner (2, 1), and that clamped move still
        // counts as a move.
        moveTo(6, 4);
        Assert.Equal(new Vector3(2, 1, 0), sr.transform.position);
        Assert.Equal(2, moves);
        // Release restores the original sprite and leaves the sponge where it was dropped.
        SetMouseButton(0, false);
        Step();
        Assert.Same(old, sr.sprite);
        Assert.Equal(new Vector3(2, 1, 0), sr.transform.position);
        // Turned off while its looping hover sound plays: the sound stops too.
        SetMouseButton(0, true);
        moveTo(0, 0);
        Assert.True(Playing("UI/shiny"));
        sdt.gameObject.SetActive(false);
        Run(1);
        Assert.False(Playing("UI/shiny"));
    }

    [Fact]
    public void ScrollButtonsStepTheScrollRectByATenthInsideItsRangeAndAlwaysClick()
    {
        ScrollRect sr = null;
        var btn = new Dictionary<Dir, GameObject>();
        Load(() =>
        {
            var sv = Prefabs.UI("ScrollView", canvas, Vector2.zero, new Vector2(600, 400));
            sr = sv.AddComponent<ScrollRect>();
            sr.content = (RectTransform)Prefabs.UI("Content", sv.transform, Vector2.zero, new Vector2(2000, 2000)).transform;
            foreach (Dir d in Enum.GetValues(typeof(Dir)))
            {
                // Buttons are laid out 200 px apart by their enum index.
                var c = Prefabs.Button(d.ToString(), canvas, new Vector2(-300 + 200 * (int)d, -300), null).gameObject.AddComponent<ScrollButtonController>();
                c.scrollRect = sr;
                c.direction = d;
                btn[d] = c.gameObject;
            }
        });
        // Each press waits 1.1 s first and expects exactly one button sound, including presses
        // that cannot move the view.
        Action<Dir, float> press = (d, wait) =>
        {
            Run(1.1f);
            Click(btn[d]);
            Assert.Equal(1, Sounds("UI/button_common"));
            Run(wait);
        };
        // Left at position 0 stays at 0, because the step is clamped to the scroll range.
        press(Dir.LeftBtn, 0.5f);
        Assert.Equal(0, sr.horizontalNormalizedPosition);
        // The step is animated: 0.2 s after the press the position is only partway, and it settles
        // at 0.1 by 0.45 s.
        press(Dir.RightBtn, 0.2f);
        Assert.InRange(sr.horizontalNormalizedPosition, 0.01f, 0.09f);
        Run(0.25f);
        Assert.Equal(0.1f, sr.horizontalNormalizedPosition, 4);
        // The top button leaves the vertical position at 0.9 after 0.45 s.
        press(Dir.TopBtn, 0.45f);
        Assert.Equal(0.9f, sr.verticalNormalizedPosition, 4);
    }

    [Fact]
    public void TouchScaleSquashesOnClickAndIgnoresDisabledOrGreyedControls()
    {
        UITouchScale a = null, b = null, tg = null;
        int clicks = 0;
        Load(() =>
        {
            a = Prefabs.TouchButton("A", canvas, new Vector2(-200, 0), () => clicks++);
            a.gameObject.AddComponent<Button>();
            b = Prefabs.TouchButton("B", canvas, Vector2.zero, () => clicks++);
            b.gameObject.AddComponent<Button>().enabled = false;
            tg = Prefabs.TouchButton("T", canvas, new Vector2(200, 0), () => clicks++);
            tg.gameObject.AddComponent<Toggle>().interactable = false;
        });
        // A tap on an enabled button clicks, plays the sound and squashes the scale past 1.13 and
        // below 0.87 within 13 frames, ending exactly at one.
        Click(a.gameObject);
        Assert.True(clicks == 1 && Sounds("UI/button_common") == 1);
        var xs = new List<float>();
        for (int i = 0; i < 13; i++)
        {
            Step();
            xs.Add(a.transform.localScale.x);
        }
        Assert.True(xs.Max() > 1.13f && xs.Min() < 0.87f);
        Assert.Equal(Vector3.one, a.transform.localScale);
        Run(1.1f);

        // A disabled Button and a non-interactable Toggle give no click, no sound and no scale
        // change.
        Click(b.gameObject);
        Click(tg.gameObject);
        Step(3);
        Assert.True(clicks == 1 && Sounds("UI/button_common") == 0);
        Assert.True(b.transform.localScale == Vector3.one && tg.transform.localScale == Vector3.one);
    }

    [Fact]
    public void AParticleIsDestroyedOnceEveryChildSystemHasStopped()
    {
        // The root system lasts 0.5 s and its child 1.2 s. Because the root stops first, the
        // effect must live until the longer child ends.
        RegisterPrefab("Effect/Sparks", () =>
        {
            var go = Prefabs.Particle("Sparks");
            go.GetComponent<ParticleSystem>().duration = 0.5f;
            Prefabs.W("long", go.transform, Vector3.zero).AddComponent<ParticleSystem>().duration = 1.2f;
            return go;
        });
        Load(() => { });
        var fx = ParticleManager.ParticlePlay("Effect/Sparks", canvas, Vector3.zero).gameObject;
        Run(1.1f);
        // The effect still exists at 1.1 s and is gone by 1.3 s; Unity's overloaded == makes a
        // destroyed object compare equal to null.
        Assert.True(fx != null);
        Run(0.2f);
        Assert.True(fx == null);
    }

    /// <summary>
    /// Makes an effect under its own holder object, aimed at one screen anchor, and sliding in from
    /// the left.
    /// </summary>
    static UIEffect Fx(string name, UIEffect.TargetType type)
    {
        var e = Prefabs.W(name, new GameObject(name + "Holder").transform, Vector3.zero).AddComponent<UIEffect>();
        e.targetType = type;
        e.appearDirection = UIEffect.AppearDirection.Left;
        return e;
    }

    [Fact]
    public void EffectsSlideToTheirAnchorAndDisAppearUISendsTheEnabledOnesAway()
    {
        UIEffect e1 = null, kept = null, off = null, bare = null;
        ViewEffect ve = null;
        int veGone = 0;
        Load(() =>
        {
            e1 = Fx("e1", UIEffect.TargetType.TOP_LEFT);
            e1.targetOffset = new Vector2(1, -1);
            e1.delay = 0.5f;
            e1.disappearDelay = 0.3f;
            kept = Fx("kept", UIEffect.TargetType.BOTTOM);
            kept.showDisAppearEffect = false;
            off = Fx("off", UIEffect.TargetType.RIGHT);
            bare = Prefabs.W("bare", null, Vector3.zero).AddComponent<UIEffect>();
            var root = Prefabs.UI("RateUs", canvas, Vector2.zero, new Vector2(1024, 768));
            ve = root.AddComponent<ViewEffect>();
            ve.effectTarget = Prefabs.UI("content", root.transform, Vector2.zero, new Vector2(400, 300)).transform;
            ve.mask = root.GetComponent<Image>();
        });
        ve.OnDisAppearEnd += () => veGone++;
        // Top-left screen corner plus e1's offset (1, −1), with z 10.
        Vector3 anchor = Native2dScreenUtil.GetScreenTopLeft() + new Vector3(1, -1, 10);
        // Before its 0.5 s delay ends, e1 sits one unit left of the anchor; by 1.0 s it has
        // arrived.
        Run(0.4f);
        Assert.Equal(anchor.x - 1, e1.transform.position.x, 2);
        Run(0.6f);
        Assert.Equal(anchor, e1.transform.position);
        // With no delay, the view's mask fades up to half alpha by 0.9 s.
        ve.delayShow(0);
        Run(0.9f);
        Assert.Equal(0.5f, ve.mask.color.a, 2);
        off.enabled = false;
        var still = new[] { kept.transform.position, off.transform.position };

        // OnDisAppearEnd is raised during the DisAppearUI call itself, while the mask fades to 0
        // within 0.28 s.
        Effect.DisAppearUI();
        Assert.Equal(1, veGone);
        // e1 holds still through its 0.3 s disappear delay, then slides back left.
        Run(0.28f);
        Assert.Equal(anchor, e1.transform.position);
        Assert.Equal(0, ve.mask.color.a, 2);
        Run(0.3f);
        Assert.InRange(e1.transform.position.x, anchor.x - 1, anchor.x - 0.01f);
        Run(0.3f);
        // By 0.88 s, e1, the view and the default effect bare are destroyed. kept, which has the
        // disappear effect off, and the disabled off both stay where they were.
        Assert.True(e1 == null && ve == null && bare == null);
        Assert.Equal(still, new[] { kept.transform.position, off.transform.position });
    }

    [Fact]
    public void ChangeAnimationNeverRepeatsTheLastOneThenLoopsCute()
    {
        SkeletonAnimation girl = null;
        PageViewController view = null;
        Load(() =>
        {
            girl = Prefabs.W("Girl", null, Vector3.zero).AddComponent<SkeletonAnimation>();
            view = new GameObject("View").AddComponent<PageViewController>();
        });
        // A null seed lets the first pick be compared against "no previous animation".
        var picks = new List<string> { null };
        for (int i = 0; i < 60; i++)
        {
            // Each call starts a non-looping animation that differs from the one before. Over 60
            // calls the picks cover exactly these five names.
            view.ChangeAnimation(girl);
            Assert.False(girl.state.GetCurrent(0).Loop);
            Assert.NotEqual(picks.Last(), girl.AnimationName);
            picks.Add(girl.AnimationName);
            Step();
        }
        Assert.Equal(new[] { "buttefly", "expect", "look up", "surprise", "unhappy" }, picks.Skip(1).Distinct().OrderBy(s => s));
        // About a second after the last pick, the looping "cute" animation has taken over.
        Run(1.05f);
        Assert.Equal("cute", girl.AnimationName);
        Assert.True(girl.state.GetCurrent(0).Loop);
    }
}
