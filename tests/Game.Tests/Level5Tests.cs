/*
 * Plays the party-decoration level in a scene that Build assembles: a room of targets in world
 * units, a screen capture of that room, five tools and three icon bars. Load waits past the
 * storyboard until the frame is shown and free. Grab starts a UI drag on a tool, and Hold moves it
 * so that the tool's trigger point, not its pivot, lands on a world point for a number of frames.
 * The tests cover the rake's hover counts per cobweb, the three variant tools, the light popup's
 * candle, light and match stages, the saving of the room when the last tool finishes, and
 * ScreenCaptureRect on its own.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class Level5Tests : GameTest
{
    PartyDecoractionPageViewController view;
    PartyDecorationUiController ui;
    BaseTool[] tools;
    /// <summary>
    /// The five cobweb targets, which the rake is expected to remove one by one.
    /// </summary>
    Collider2D[] webs;

    // Level5: the room in world units, the frame with five tools and three icon bars.
    void Build()
    {
        // The stage camera is also the capture's render camera.
        var canvas = Prefabs.Stage(out Camera cam);
        var v = view = Prefabs.W("View", null, Vector3.zero).AddComponent<PartyDecoractionPageViewController>();
        var room = Prefabs.W("Room", v.transform, Vector3.zero).transform;
        Collider2D T(string n, float x, float y) => LevelFrame.Target(n, room, new Vector3(x, y, 0));
        SpriteRenderer S(string n, float x, float y) => T(n, x, y).GetComponent<SpriteRenderer>();
        // Adds a K component to a new child, which defaults to the view when no parent is given.
        K P<K>(string n, Transform parent = null) where K : Component => Prefabs.W(n, parent ?? v.transform, Vector3.zero).AddComponent<K>();
        v.bg = P<SpriteRenderer>("Bg", room);
        v.leftCurtain = S("LeftCurtain", -4, 2);
        v.rightCurtain = S("RightCurtain", 4, 2);
        v.leftColumn = S("LeftColumn", -3, -1.5f);
        v.rightColumn = S("RightColumn", 3, -1.5f);
        v.floor = S("Floor", 0, -3.5f);
        v.lightImg = S("LightImg", 0, 3.5f);
        v.darkMask = P<SpriteRenderer>("DarkMask", room);
        // The room starts dimmed at alpha 0.6. The light test expects alpha 0 once the room is
        // lit.
        v.darkMask.color = new Color(0, 0, 0, 0.6f);
        v.curtainParticle = P<ParticleSystem>("CurtainParticle");
        v.columnParticle = P<ParticleSystem>("ColumnParticle");
        v.floorParticle = P<ParticleSystem>("FloorParticle");
        // Web0 to Web4 sit at x = i − 2, which gives −2, −1, 0, 1, 2 at y = 1.
        webs = Enumerable.Range(0, 5).Select(i => T("Web" + i, i - 2, 1)).ToArray();
        var cap = P<ScreenCaptureRect>("ScreenCapture");
        cap.renderCamera = cam;
        cap.isSaveToFile = true;
        // A 6×4 capture size; the last-tool test expects a 600×400 PNG, 100 pixels per unit here.
        cap.captureSize = new Vector2(6, 4);
        cap.captureList = new[] { room };
        ui = canvas.gameObject.AddComponent<PartyDecorationUiController>();
        ui.screenCaptureRect = cap;
        LevelFrame.Build(ui, canvas);
        Collider2D C(Component c) => c.GetComponent<Collider2D>();
        // The array order matches the bar order, indexes 0 to 4. The curtain and the column each
        // have two colliders, one per side.
        tools = new[] {
            LevelFrame.Tool(ui, "1Rake", 0, v.OnRakeToolHover, webs),
            ui.curtainTool = LevelFrame.Tool(ui, "2Curtain", 1, v.OnCurtainToolHover, C(v.leftCurtain), C(v.rightCurtain)),
            ui.columnTool = LevelFrame.Tool(ui, "3Column", 2, v.OnColumnToolHover, C(v.leftColumn), C(v.rightColumn)),
            ui.floorTool = LevelFrame.Tool(ui, "4Floor", 3, v.OnFloorToolHover, C(v.floor)),
            ui.lightTool = LevelFrame.Tool(ui, "5Light", 4, v.OnLightToolHover, C(v.lightImg)) };
        // Icons are named n1 to n3, and a click passes the name's last digit. For example,
        // "Floor3" gives '3' − '0' = 3.
        RectTransform Bar(string n, Action<int> change) => LevelFrame.IconBar(canvas, n + "IconsBar",
            new[] { n + 1, n + 2, n + 3 }, b => change(b.name[b.name.Length - 1] - '0'));
        ui.curtainIconsBar = Bar("Curtain", v.ChangeCurtain);
        ui.columnIconsBar = Bar("Column", v.ChangeColumn);
        ui.floorIconsBar = Bar("Floor", v.ChangeFloor);
        var m = Prefabs.W("PageManager", null, Vector3.zero).AddComponent<PartyDecorationPageManager>();
        m.pageViewController = v;
        m.uiController = ui;
        m.preLoadTextures = new[] { Prefabs.Asset("BackGround/lv5.png") };
    }

    // Loads the level (unlocked today) and waits out the storyboard until the frame is shown and free.
    void Load()
    {
        Prefabs.RegisterCommon();
        Prefabs.RegisterLevel5();
        StandIn.RegisterScene("Level5", Build);
        StandIn.RegisterScene("MapScene", () => { });
        UnlockManager.instance.SaveMapSceneUnlocked("Level5");
        StandIn.LoadScene("Level5");
        // Done when nothing blocks and the progress button's anchored x has dropped below −79.99,
        // within RunUntil's limit of 20.
        Assert.True(StandIn.RunUntil(() => !Blocked() && ui.btnProgress.anchoredPosition.x < -79.99f, 20));
    }


    static void Grab(Component t) => StandIn.BeginDrag(t.gameObject, StandIn.ScreenPointOf(t.gameObject));

    // Moves the dragged tool so its trigger point is on the world point, for the given frames.
    static void Hold(Component t, Vector3 world, int frames = 1)
    {
        // Adding the tool's offset from its origin to its trigger point means the trigger point,
        // not the pivot, covers the world point.
        Vector2 to = Camera.main.WorldToScreenPoint(world + t.GetComponent<UGUIDrag>().orginToTriggerOffset);
        for (int i = 0; i < frames; i++) { StandIn.DragTo(to); StandIn.Step(); }
    }

    [Fact]
    public void RakeShrinksEachCobwebAt20HoverFramesRemovesItAt40AndTheFifthFinishesTheTool()
    {
        Load();
        var rake = tools[0];
        Grab(rake);
        foreach (var web in webs)
        {
            var at = web.transform.position;
            // Nineteen frames leave the web whole. Nineteen plus twenty frames halve it, and the
            // fortieth frame removes it.
            Hold(rake, at, 19);
            Assert.Equal(1f, web.transform.localScale.x);
            Hold(rake, at, 20);
            Assert.Equal(0.5f, web.transform.localScale.x, 3);
            Hold(rake, at);
            Assert.True(web == null);
        }
        // Removing the fifth web ends the drag and finishes the tool.
        Assert.False(rake.drager.isDragging);
        Assert.True(rake.isToolFinished);
    }

    [Fact]
    public void CurtainColumnAndFloorLoadVariantOneOpenTheirBarAndAnIconLoadsItsVariant()
    {
        Prefabs.MarkArt("PartyDecoration");
        Load();
        // Path stems for each tool; the suffix is the variant. For example, floor variant 1 is
        // "Floor/floor_1.png".
        var pics = new[] { "Curtain/curtain", "Column/column", "Floor/floor_" };
        {
            var sides = new[] { new[] { view.leftCurtain, view.rightCurtain }, new[] { view.leftColumn, view.rightColumn }, new[] { view.floor } };
            var bars = new[] { ui.curtainIconsBar, ui.columnIconsBar, ui.floorIconsBar };
            for (int i = 0; i < 3; i++)
            {
                // Dropping a tool on its first target is enough: every side takes variant 1.
                LevelFrame.DragOnto(tools[i + 1], sides[i][0]);
                StandIn.Run(0.5f);
                Assert.All(sides[i], s => Assert.Equal("PartyDecoration/" + pics[i] + "1.png", Prefabs.Art(s.sprite)));
                Assert.True(bars[i].gameObject.activeSelf && bars[i].parent.name == "Content");
                Assert.True(StandIn.RunUntil(() => !Blocked(), 5));
                // Icon index 2 loads variant 3 on every side, and OK then finishes the tool.
                StandIn.Click(bars[i].GetChild(2).gameObject);
                StandIn.Run(0.3f);
                Assert.All(sides[i], s => Assert.Equal("PartyDecoration/" + pics[i] + "3.png", Prefabs.Art(s.sprite)));
                StandIn.Click(ui.secondBar.Find("OkBtn").gameObject);
                StandIn.Run(2.5f);
                Assert.True(tools[i + 1].isToolFinished);
            }
        }
        // The rake and light were not used, so exactly the three variant tools count as finished.
        Assert.Equal(3, ui.toolsFinishedCount);
        // An object with no SpriteRenderer gets nothing, and nothing throws.
        view.StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, "PartyDecoration/" + pics[0] + "2.png", view.gameObject));
        StandIn.Step(2);
    }

    static void Strike(Transform match, LightPopup lp)
    {
        Grab(match);
        // Eleven frames from matchPoint1 to matchPoint2, in steps of one tenth of the way.
        for (int k = 0; k <= 10; k++) Hold(match, Vector3.Lerp(lp.matchPoint1.position, lp.matchPoint2.position, k / 10f));
    }

    [Fact]
    public void LightPopupTakesCandlesThenLightsThenAStruckMatchLightsNineFlamesAndTheRoom()
    {
        Load();
        LevelFrame.DragOnto(tools[4], view.lightImg);
        var lp = Object.FindObjectOfType<LightPopup>();
        // The count appears at 9, once for each candle.
        Assert.True(StandIn.RunUntil(() => lp.numText.gameObject.activeSelf, 4));
        Assert.Equal("9", lp.numText.text);
        string count = "";
        for (int i = 1; i <= 9; i++)
        {
            var c = lp.container.Find("Candle" + i);
            Grab(c);
            // Each candle dropped on the plate lowers the count by one, from 8 down to 0.
            Hold(c, lp.plate.position);
            count += lp.numText.text;
        }
        StandIn.Run(1);
        Assert.False(lp.plate.gameObject.activeSelf);
        Assert.True(lp.candle.gameObject.activeSelf);
        // Once all the candles are placed, the plate gives way to the candle view and the count
        // resets to 9 for lighting.
        Assert.Equal("9", lp.numText.text);
        var light = lp.container.Find("Light");
        foreach (Transform slot in lp.candle)
        {
            Grab(light);
            // Each slot lit lowers the count again, which makes the string 876543210 twice.
            Hold(light, slot.position);
            count += lp.numText.text;
        }
        Assert.Equal("876543210876543210", count);
        Assert.All(lp.candle.GetComponentsInChildren<Image>(), im => Assert.True(im.enabled));
        StandIn.Run(1.2f);
        Assert.False(lp.candle.gameObject.activeSelf);
        Assert.True(lp.match.gameObject.activeSelf);

        var match = lp.match.GetChild(0);
        var flames = lp.fire.GetComponentsInChildren<ParticleSystem>();
        Grab(match);
        Hold(match, (lp.matchPoint1.position + lp.matchPoint2.position) / 2);
        // A stroke that starts halfway, not at matchPoint1, must not light the match.
        Hold(match, lp.matchPoint2.position);
        Assert.False(lp.firePartcle.gameObject.activeSelf);
        Strike(match, lp);
        Assert.True(lp.firePartcle.isPlaying);
        for (int i = 0; i < 4; i++) Hold(match, flames[i].transform.position);
        // Releasing the drag puts the match's fire out.
        StandIn.EndDrag();
        StandIn.Step();
        Assert.False(lp.firePartcle.isPlaying);
        Grab(match);
        // An unstruck match held over a flame for three frames must not light it.
        Hold(match, flames[4].transform.position, 3);
        Assert.False(flames[4].isPlaying);
        Strike(match, lp);
        for (int i = 4; i < 9; i++) Hold(match, flames[i].transform.position);
        // The second stroke lights the remaining five, so all nine flames are playing.
        Assert.All(flames, f => Assert.True(f.isPlaying));

        // The popup closes by itself. The room then loses its dark mask and the light sprite
        // shows.
        Assert.True(StandIn.RunUntil(() => lp == null, 5));
        StandIn.Run(1.2f);
        Assert.Equal(0f, view.darkMask.color.a, 3);
        Assert.NotNull(view.lightImg.sprite);
        Assert.True(tools[4].isToolFinished);
    }

    [Fact]
    public void FinishingTheLastToolSavesTheRoomAsLv6PngAndOpensTheMapWithLevel6()
    {
        Load();
        // Finishing every tool except the floor leaves the floor's OK as the last step.
        foreach (var t in new[] { tools[0], tools[1], tools[2], tools[4] }) t.FinishTool();
        LevelFrame.DragOnto(tools[3], view.floor);
        Assert.True(StandIn.RunUntil(() => !Blocked(), 5));
        StandIn.Click(ui.secondBar.Find("OkBtn").gameObject);
        Assert.True(StandIn.RunUntil(() => StandIn.SceneName == "MapScene", 12));
        var png = new Texture2D(2, 2);
        // The room capture is saved as lv6.png in the persistent data folder, 600×400 from the 6×4
        // capture size.
        Assert.True(png.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/lv6.png")));
        Assert.Equal((600, 400), (png.width, png.height));
        Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());
    }

    [Fact]
    public void CaptureNeedsTargetsPutsEveryLayerBackScalesOutputsOnceAndFirstPercentIsOne()
    {
        Prefabs.Stage(out Camera cam);
        var cap = Prefabs.W("Capture", null, Vector3.zero).AddComponent<ScreenCaptureRect>();
        cap.renderCamera = cam;
        // With no capture targets, Capture returns null.
        Assert.Null(cap.Capture());
        var room = Prefabs.W("Room", null, Vector3.zero);
        var label = Prefabs.W("Label", room.transform, Vector3.zero);
        // A child on the UI layer, used to check that the capture puts every layer back
        // afterwards.
        label.layer = LayerMask.NameToLayer("UI");
        cap.AddCaptureTarget(room.transform);
        cap.captureSize = Vector2.one;
        cap.outPutSprite = Prefabs.W("Out", null, Vector3.zero).AddComponent<SpriteRenderer>();
        cap.outPutSprites = new[] { Prefabs.W("Outs", null, Vector3.zero).AddComponent<SpriteRenderer>() };
        var shot = cap.Capture();
        // A 1×1 capture size gives 100 pixels.
        Assert.Equal(100, shot.width);
        cap.Capture();
        // The second shot replaces the first everywhere, and the first is freed.
        Assert.True(shot == null && cap.outPutSprites[0].sprite.texture == cap.outPutSprite.sprite.texture);
        // After capturing, the room is back on layer 0 and the label is back on UI.
        Assert.Equal((0, LayerMask.NameToLayer("UI")), (room.layer, label.layer));
        // The output sprite is expected to take an x scale of 1000/768.
        Assert.Equal(1000f / 768, cap.outPutSprite.transform.localScale.x, 3);
        // The first transparency reading for "web" is expected to be 1.
        Assert.Equal(1f, cap.CaculateTransparentPercent("web"));
    }
}
