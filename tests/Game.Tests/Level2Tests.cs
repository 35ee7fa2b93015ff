/*
 * Builds the crown level in code and plays it on StandIn's clock. Enter registers the scenes and
 * reaches Level2 from the map through Loading. Build wires the stone, four frame tools whose
 * targets are columns of colliders under newCrown, a chest that lights once they finish, and five
 * gems for the sockets. Ready unlocks the level and waits out the storyboard, and FinishStone and
 * Clear replay each tool's hovers so later tests start from a known stage. The tests cover the
 * lock with its reward video, the stone steps, each tool's finish, the chest with its gem popup
 * ending the level, and the one-day video unlock.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level2 (crown).
public class Level2Tests : GameTest
{
    CrownUiController ui;
    CrownPageViewController view;
    /// <summary>
    /// These are set by Build on each scene load. The gems and the sockets share index i.
    /// </summary>
    CollisionTriggerTool stone, towel, hammer, welding, drill, chest;
    CollisionTriggerTool[] gems = new CollisionTriggerTool[5];
    Transform parts, dirts, seams, holes, sockets;
    BoxCollider2D stoneCol, lid;
    Image chestSlot;

    void Build()
    {
        var canvas = Prefabs.Stage(out _);
        var v = Prefabs.W("View", null, Vector3.zero);
        view = v.AddComponent<CrownPageViewController>();
        // The stone's first picture, and a sheet from Resources, empty unless a test points Resources at the art.
        view.preLoadTextures = new[] { Prefabs.Asset("Crown/Rough/yuan_shi1.png", BasePageManager.AssetType.UISprite), Prefabs.Asset("Crown/Rough", BasePageManager.AssetType.Sprites) };
        // Only the sheet is read from Resources; the stone picture keeps the default folder.
        view.preLoadTextures[1].folder = BasePageManager.AssetPath.Resources;
        // at places a named child of View at (x, y).
        Func<string, float, float, Transform> at = (n, x, y) => Prefabs.W(n, v.transform, new Vector3(x, y)).transform;
        view.bg = at("bg", 0, 0).gameObject.AddComponent<SpriteRenderer>();
        view.crown = at("crown", -3, 0);
        view.cushion = at("cushion", -3, -3);
        view.smallGem = at("smallGem", 0, 4);
        view.newCrown = at("newCrown", 0, 0);
        stoneCol = LevelFrame.Target("stone", v.transform, new Vector3(3, 0));
        view.stone = stoneCol.GetComponent<SpriteRenderer>();
        // Each column is a named box under newCrown holding n targets. Its x keeps the columns
        // apart.
        parts = Column("parts", 5, -2.5f);
        dirts = Column("dirts", 5, -1.5f);
        seams = Column("seams", 5, -0.5f);
        holes = Column("holes", 9, 0.5f);
        // Each seam gets ends p1 and p2 at ±0.25, and the welding check waits for the gun's
        // trigger point to reach p2.
        foreach (Transform s in seams) { Prefabs.W("p1", s, new Vector3(-0.25f, 0)); Prefabs.W("p2", s, new Vector3(0.25f, 0)); }
        sockets = Prefabs.W("sockets", view.newCrown, Vector3.zero).transform;
        // A socket's x is the matching gem's anchored x times 10/768. For example, i = 0 gives
        // about -2.60, at y -4.3.
        for (int i = 0; i < 5; i++) LevelFrame.Target("socket" + i, sockets, new Vector3((-200 + 100 * i) * 10f / 768, -4.3f), 0.6f);
        lid = LevelFrame.Target("lid", view.newCrown, new Vector3(4.5f, 3));
        foreach (var t in new[] { view.cushion, view.smallGem, view.newCrown }) t.gameObject.SetActive(false);

        ui = canvas.gameObject.AddComponent<CrownUiController>();
        LevelFrame.Build(ui, canvas);
        var left = ui.firstBar.parent;
        // firstSmallBar holds only the stone and is moved to be the first child of the left
        // anchor. toolsBar is pointed at each group's bar before its tools are made and is reset
        // to the left anchor at the end.
        ui.firstSmallBar = (RectTransform)Prefabs.UI("FirstSmallBar", left, new Vector2(-110, 0), new Vector2(150, 700), false).transform;
        ui.firstSmallBar.SetSiblingIndex(0);
        ui.toolsBar = ui.firstSmallBar;
        stone = LevelFrame.Tool(ui, "1Stone", 0, view.OnStoneToolHover, stoneCol);
        StandIn.AddPersistentListener(stone.onHoverOutEvt, view.StoneColorout);
        ui.toolsBar = ui.firstBar;
        var circle = Prefabs.UI("Circle", ui.firstBar, new Vector2(0, 330), new Vector2(120, 20), false);
        // Six dots are made, but only the last one is kept as chestSlot, grey until the chest
        // lights.
        for (int i = 0; i < 6; i++) chestSlot = Prefabs.UI("Dot" + i, circle.transform, new Vector2(-50 + 20 * i, 0), new Vector2(12, 12)).GetComponent<Image>();
        chestSlot.color = Color.gray;
        towel = Frame("2Towel", 1, dirts, view.OnTowelToolHover);
        hammer = Frame("3Hammer", 2, parts, view.OnHammerToolHover);
        welding = Frame("4Welding", 3, seams, view.OnWeldingGunTool);
        drill = Frame("5Drill", 4, holes, view.onDrillToolHover);
        // The chest starts grey, with raycasts off on both its button and its icon, so it takes no
        // pointer input until it is enabled.
        chest = LevelFrame.Tool(ui, "6Chest", 5, view.OnChestToolHover, lid);
        chest.GetComponent<Image>().raycastTarget = false;
        var icon = chest.transform.GetChild(0).GetComponent<Image>();
        icon.raycastTarget = false; icon.color = Color.gray;
        ui.chestTool = chest;
        // The stone and the frame tools in slots 1 to 4 each call ChestToolEnable when they
        // finish. The gems use slot 0 and so add no listener.
        StandIn.AddPersistentListener(stone.onToolFinish, ui.ChestToolEnable);
        ui.toolsBar = ui.gemBar = (RectTransform)Prefabs.UI("GemBar", canvas, new Vector2(0, -237), new Vector2(600, 120), false).transform;
        for (int i = 0; i < 5; i++)
        {
            // Each gem lies in GemBar at the same anchored x its socket was derived from, has
            // every socket as a target, and gets a blank sprite that the socket later takes.
            gems[i] = Frame((i + 1) + "Gem", 0, sockets, view.OnGemHover);
            ((RectTransform)gems[i].transform).anchoredPosition = new Vector2(-200 + 100 * i, 0);
            gems[i].GetComponent<Image>().sprite = Prefabs.BlankSprite(8);
        }
        ui.toolsBar = left;
        ui.firstBar.gameObject.SetActive(false);
        ui.firstSmallBar.gameObject.SetActive(false);
        ui.progressSlider = Prefabs.UI("ProgressSlider", canvas, new Vector2(0, 450), new Vector2(300, 30)).AddComponent<Slider>();

        var mgr = new GameObject("CrownPageManager").AddComponent<CrownPageManager>();
        mgr.pageViewController = view; mgr.uiController = ui;
        mgr.preLoadTextures = new[] { Prefabs.Asset("BackGround/lv2.png") };
    }

    Transform Column(string name, int n, float x)
    {
        var box = Prefabs.W(name, view.newCrown, Vector3.zero).transform;
        // Targets spread evenly from y 4 down to -4. For n = 5 the centres are 3.2, 1.6, 0, -1.6
        // and -3.2.
        for (int i = 0; i < n; i++) LevelFrame.Target(name + i, box, new Vector3(x, 4 - 8f / n * (i + 0.5f)), 0.6f);
        return box;
    }

    CollisionTriggerTool Frame(string name, int slot, Transform box, Action<CollisionTriggerTool> hover)
    {
        var tool = LevelFrame.Tool(ui, name, slot, hover);
        tool.collidersContainer = box;
        if (slot > 0 && slot < 5) StandIn.AddPersistentListener(tool.onToolFinish, ui.ChestToolEnable);
        return tool;
    }

    static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(); }
    /// <summary>
    /// Whole minutes from ticks: ticks × 1e-7 gives seconds, then ÷ 60 gives minutes. 1440 of these
    /// make the one-day window tested below.
    /// </summary>
    static int Now() { return (int)(DateTime.Now.Ticks * 1e-7f / 60f); }

    void Enter()
    {
        Prefabs.RegisterCommon();
        Prefabs.RegisterLevel2();
        StandIn.RegisterScene("MapScene", () => { });
        StandIn.RegisterScene("Level2", Build);
        StandIn.LoadScene("MapScene");
        // Loading moves to Level2 over 1.5 s, so running 1.6 s lands in the new scene.
        Loading.Create("Level2", 1.5f);
        StandIn.Run(1.6f);
    }

    // Enters unlocked and waits out the storyboard and the small bar.
    void Ready()
    {
        // Saving the unlock before entering keeps the lock screen from appearing.
        UnlockManager.instance.SaveMapSceneUnlocked("Level2");
        Enter();
        StandIn.RunUntil(() => Find<StoryBoardPopup>() != null, 3f);
        Settle(12f);
    }

    void Settle(float max)
    {
        StandIn.RunUntil(() => Find<StoryBoardPopup>() == null && !Blocked(), max);
        StandIn.Run(1f);
    }

    void Hover(CollisionTriggerTool tool, Component target, int calls)
    {
        // Two extra steps after the drag let the hover results land before the caller reads them.
        LevelFrame.DragOnto(tool, target, calls - 1);
        StandIn.Step(2);
    }

    void FinishStone()
    {
        Hover(stone, stoneCol, 80);
        // The stone takes 80 hovers to reach its first tint, one more for step 2 and 81 for each
        // of steps 3 to 5, with 1.2 s between steps.
        for (int step = 2; step <= 5; step++) { Hover(stone, stoneCol, step == 2 ? 1 : 81); StandIn.Run(1.2f); }
        StandIn.Run(2f);
        Settle(5f);
    }

    // Plays a frame tool on every target of its container; seen must hold on some frame of each.
    void Clear(CollisionTriggerTool tool, Transform box, int calls, int done, Func<Collider2D, bool> seen = null)
    {
        // Each target's wait ends when its collider is destroyed and nothing blocks. seen is
        // sampled on every frame of that wait, and the tool must not count as finished before the
        // last target.
        foreach (var t in box.GetComponentsInChildren<Collider2D>())
        {
            Assert.False(tool.isToolFinished);
            bool saw = seen == null;
            Hover(tool, t, calls);
            Assert.True(StandIn.RunUntil(() => { saw = saw || (t != null && seen(t)); return t == null && !Blocked(); }, 3f));
            Assert.True(saw);
            StandIn.Run(0.5f);
        }
        Assert.True(tool.isToolFinished);
        Assert.Equal(done, ui.toolsFinishedCount);
    }

    [Fact]
    public void LockedLevelOpensAfterTheRewardVideoThenTheStoryboardAndTheBars()
    {
        // Without an unlock, a Full_Level shop appears over the lock screen. Pressing all-level
        // and then the video while no reward is ready leaves the level locked.
        Enter();
        StandIn.Run(4f);
        var mini = Find<IapPopUp>();
        Assert.NotNull(Find<ScenLockedController>());
        Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);
        Assert.True(mini.container.localScale.x > 0.99f && mini.btnVideo.gameObject.activeInHierarchy);
        StandIn.Press(mini.btnAllLevel.gameObject);
        StandIn.Press(mini.btnVideo.gameObject);
        StandIn.Run(1f);
        Assert.NotNull(Find<ScenLockedController>());

        // Once a reward is ready and reported, the lock and the shop close, Level2 is stamped with
        // the current minute, and the storyboard follows.
        PluginManager.Instance.RewardReady = true;
        StandIn.Press(mini.btnVideo.gameObject);
        PluginManager.Instance.ReportReward();
        StandIn.Run(2.5f);
        Assert.Null(Find<ScenLockedController>());
        Assert.Null(Find<IapPopUp>());
        Assert.True(PlayerPrefs.GetInt("Level2") >= Now() - 1);
        Assert.True(StandIn.RunUntil(() => Find<StoryBoardPopup>() != null, 3f));
        Assert.False(ui.firstSmallBar.gameObject.activeSelf);

        Settle(12f);
        // After the storyboard the small bar is open at x 85, the slider sits at y -100 and the
        // crown at x 0.4.
        Assert.Equal(85f, ui.firstSmallBar.anchoredPosition.x, 1);
        Assert.Equal(-100f, ((RectTransform)ui.progressSlider.transform).anchoredPosition.y, 1);
        Assert.Equal(0.4f, view.crown.localPosition.x, 2);
    }

    [Fact]
    public void StoneHoversStepTheRoughStoneUntilItTurnsIntoTheNewCrown()
    {
        Ready();
        Assert.NotNull(view.stone.sprite);
        Hover(stone, stoneCol, 80);
        // After the first 80 hovers the stone is tinted to g 0.7 with the slider still at 0. Each
        // later step swaps the sprite and sets the slider to step/6 (2/6 ≈ 0.333), with the last
        // step giving 1.
        Assert.Equal(0.7f, view.stone.color.g, 3);
        Assert.Equal(0f, ui.progressSlider.value);
        var shown = view.stone.sprite;
        for (int step = 2; step <= 5; step++)
        {
            Hover(stone, stoneCol, step == 2 ? 1 : 81);
            Assert.NotNull(view.stone.sprite);
            Assert.NotSame(shown, view.stone.sprite);
            shown = view.stone.sprite;
            Assert.Equal(step < 5 ? step / 6f : 1f, ui.progressSlider.value, 3);
            StandIn.Run(1.2f);
        }
        StandIn.Run(2f);
        Settle(5f);

        // Once the stone is done its renderer hides and newCrown shows. The slider is destroyed,
        // the small bar goes back to -110, firstBar comes in to 85 and btnMap moves to y -75.
        Assert.True(stone.isToolFinished);
        Assert.Equal(1, ui.toolsFinishedCount);
        Assert.False(view.stone.gameObject.activeSelf);
        Assert.True(view.newCrown.gameObject.activeSelf);
        Assert.Equal(0.4f, view.cushion.localPosition.x, 2);
        Assert.True(ui.progressSlider == null);
        Assert.Equal(-110f, ui.firstSmallBar.anchoredPosition.x, 1);
        Assert.Equal(85f, ui.firstBar.anchoredPosition.x, 1);
        Assert.Equal(-75f, ui.btnMap.anchoredPosition.y, 1);
    }

    [Fact]
    public void TowelHammerWeldingAndDrillEachFinishAtTheirCount()
    {
        Ready();
        FinishStone();
        var patch = dirts.GetChild(0).GetComponent<SpriteRenderer>();
        Hover(towel, patch, 22);
        Assert.Equal(0.12f, patch.color.a, 3);
        // 22 hovers leave the first patch at alpha 0.12. Clear then gives every patch 23 hovers.
        Clear(towel, dirts, 23, 2);
        // Hammer, welding and drill each clear a target with one hover. With the stone counted as
        // 1, done climbs from 2 to 5 as each tool ends.
        Clear(hammer, parts, 1, 3, t => Math.Abs(t.transform.localScale.x - 0.8f) < 0.01f);
        Clear(welding, seams, 1, 4, t => Vector2.Distance(welding.drager.triggerPos.position, t.transform.Find("p2").position) < 0.05f);
        Clear(drill, holes, 1, 5, t => t.GetComponent<SpriteRenderer>().color.a < 0.01f);
        // Drilled holes lose their colliders, but all nine renderers remain.
        Assert.Equal(9, holes.GetComponentsInChildren<SpriteRenderer>().Length);
    }

    [Fact]
    public void FiveToolsLightTheChestWhoseGemsAndSocketsEndTheLevel()
    {
        // Pointing Resources at the streaming assets lets the Rough sheet load for this run.
        StandIn.ResourcesPath = StandIn.StreamingAssetsPath;
        Ready();
        FinishStone();
        Clear(towel, dirts, 23, 2);
        Clear(hammer, parts, 1, 3);
        Clear(welding, seams, 1, 4);
        // Finishing welding is not enough to light the chest. Only the drill turns the dot white
        // and lets the chest take input.
        Assert.NotEqual(Color.white, chestSlot.color);
        Assert.False(chest.GetComponent<Image>().raycastTarget);
        Clear(drill, holes, 1, 5);
        Assert.Equal(Color.white, chestSlot.color);
        Assert.True(chest.GetComponent<Image>().raycastTarget);

        Hover(chest, lid, 1);
        var popup = Find<GemPopUp>();
        StandIn.Run(2.5f);
        Assert.True(popup.hand.gameObject.activeSelf);
        var counts = "";
        // Gems are pressed in child order. Each reaches its counter within 0.52 s and is destroyed
        // 0.8 s later. The counters start at five big and four small and count down, with the big
        // ones first.
        foreach (var gem in popup.GetComponentsInChildren<UITouchScale>().Where(g => g.tag.EndsWith("Gem")).ToArray())
        {
            var counter = gem.CompareTag("BigGem") ? popup.bottomBigGem : popup.bottomSmallGem;
            StandIn.Press(gem.gameObject);
            StandIn.Run(0.52f);
            Assert.True(Vector2.Distance(gem.transform.position, counter.position) < 0.01f);
            StandIn.Run(0.8f);
            Assert.True(gem == null);
            counts += popup.bottomBigGem.Find("Text").GetComponent<Text>().text + popup.bottomSmallGem.Find("Text").GetComponent<Text>().text + " ";
        }
        Assert.False(popup.hand.gameObject.activeSelf);
        Assert.Equal("44 34 24 14 04 03 02 01 00 ", counts);
        Assert.True(StandIn.RunUntil(() => Find<GemPopUp>() == null, 5f));
        StandIn.Run(1f);
        // Once the popup closes, gemBar rises to y 220, firstBar hides and smallGem shows.
        Assert.Equal(220f, ui.gemBar.anchoredPosition.y, 1);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Assert.True(view.smallGem.gameObject.activeSelf);

        var socketList = sockets.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < 5; i++)
        {
            var sprite = gems[i].GetComponent<Image>().sprite;
            Assert.False(chest.isToolFinished);
            // Gem i dropped on socket i is destroyed and its sprite passes to the socket. The
            // chest finishes only with the fifth gem, making six tools.
            Hover(gems[i], socketList[i], 1);
            StandIn.Run(1.2f);
            Assert.True(gems[i] == null);
            Assert.Same(sprite, socketList[i].sprite);
        }
        Assert.True(chest.isToolFinished);
        Assert.Equal(6, ui.toolsFinishedCount);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 10f));
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        // Over the whole run, no log line may contain Destroying assets.
        Assert.DoesNotContain(StandIn.Logs, l => l.Contains("Destroying assets"));
    }

    [Fact]
    public void SceneLockHoldsADayAfterAVideoUnlockAndNeverForBoughtLevels()
    {
        // locked enters again from the map and reports whether the lock screen is up after one
        // second.
        Func<bool> locked = () => { Enter(); StandIn.Run(1f); return Find<ScenLockedController>() != null; };
        // A video unlock 1439 minutes ago is still within the day. One 1440 minutes ago is not.
        PlayerPrefs.SetInt("Level2", Now() - 1439);
        Assert.False(locked());
        Assert.NotNull(Find<StoryBoardPopup>());
        PlayerPrefs.SetInt("Level2", Now() - 1440);
        Assert.True(locked());
        StandIn.Run(3f);
        StandIn.Press(Find<IapPopUp>().btnAllLevel.gameObject);
        // Buying all_level clears the lock, and the storyboard follows.
        PluginManager.Instance.ReportPurchase(UnlockManager.all_level);
        Assert.True(StandIn.RunUntil(() => Find<StoryBoardPopup>() != null, 3f));
        Assert.Null(Find<ScenLockedController>());

        // With the stamp removed, the level stays open on the purchase alone. The five scenes
        // after the first in LevelScenes report unlocked both before and after full_version is
        // set.
        PlayerPrefs.DeleteKey("Level2");
        Assert.False(locked());
        var levels = MyScenesConfigs.LevelScenes.Skip(1).Take(5).ToArray();
        Assert.All(levels, l => Assert.True(UnlockManager.instance.GetMapSceneUnlockStatus(l)));
        PlayerPrefs.SetInt(UnlockManager.full_version, 1);
        Assert.All(levels, l => Assert.True(UnlockManager.instance.GetMapSceneUnlockStatus(l)));
    }
}
