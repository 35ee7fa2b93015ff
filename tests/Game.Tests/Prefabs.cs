/*
 * Builds in code the scene objects and Resources prefabs the game scripts expect, and lays them
 * out in canvas pixels or world positions. UI and W create the objects, Button and TouchButton
 * wire click actions through StandIn.AddPersistentListener, and Popup and PopupRoot give every
 * BasePopUp its mask, container, preload list and empty events. The Register methods hand StandIn
 * factories keyed by prefab name, so each load builds a fresh object graph. MarkArt and Art share
 * s_ArtWidths: MarkArt swaps a folder's pictures for squares of distinct widths, and Art maps a
 * loaded sprite back to its file through its texture width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The editor's assets as the scripts load them: helpers that lay out objects, and every prefab
// under Resources, built the way the inspector wires them.
public static class Prefabs
{
    // A UI object in canvas pixels under its parent.
    public static GameObject UI(string name, Transform parent, Vector2 pos, Vector2 size, bool image = true)
    {
        // A RectTransform is added before parenting so the object is laid out in canvas pixels
        // from the start.
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        // With false the local layout is kept, so pos and size stay in the parent's pixels
        // whatever its scale.
        if (parent != null) rt.SetParent(parent, false);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        if (image) go.AddComponent<Image>();
        return go;
    }

    // A world object at a local position.
    public static GameObject W(string name, Transform parent, Vector3 pos)
    {
        // Plain Transform; pos is local to parent, or world when parent is null.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go;
    }

    public static BasePageManager.Asset Asset(string path, BasePageManager.AssetType type = BasePageManager.AssetType.Sprite)
    {
        // The type defaults to Sprite, the kind the tests read back through
        // BasePageManager.loadedSprite.
        return new BasePageManager.Asset { path = path, type = type };
    }

    /// <summary>
    /// A 120×80 button with a UITouchScale. Both events are created fresh, and click is attached
    /// only when it is non-null.
    /// </summary>
    public static UITouchScale TouchButton(string name, Transform parent, Vector2 pos, Action click)
    {
        var t = UI(name, parent, pos, new Vector2(120, 80)).AddComponent<UITouchScale>();
        t.onTouchDown = new UnityEvent();
        t.onTouchClick = new UnityEvent();
        if (click != null) StandIn.AddPersistentListener(t.onTouchClick, click);
        return t;
    }

    /// <summary>
    /// A 120×80 UGUI Button; click is attached as a persistent listener when it is non-null.
    /// </summary>
    public static Button Button(string name, Transform parent, Vector2 pos, Action click)
    {
        var b = UI(name, parent, pos, new Vector2(120, 80)).AddComponent<Button>();
        if (click != null) StandIn.AddPersistentListener(b.onClick, click);
        return b;
    }

    // The mask and container every BasePopUp has, and the events the inspector leaves empty.
    public static void Popup(BasePopUp p, params BasePageManager.Asset[] preload)
    {
        p.mask = UI("mask", p.transform, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
        p.container = (RectTransform)UI("container", p.transform, Vector2.zero, new Vector2(700, 500), false).transform;
        // An empty array and fresh events, so code that loops over them or invokes them finds
        // something there.
        p.animDisables = new Graphic[0];
        p.preLoadTextures = preload;
        p.onStartEvent = new UnityEvent();
        p.onShowEvent = new UnityEvent();
        p.onCloseEvent = new UnityEvent();
    }

    public static T PopupRoot<T>(string name) where T : BasePopUp
    {
        // A parentless 1024×768 root without an Image, with the common popup parts added.
        var p = UI(name, null, Vector2.zero, new Vector2(1024, 768), false).AddComponent<T>();
        Popup(p);
        return p;
    }

    // Camera, event system and the "Canvas" laid out as a Screen Space - Camera canvas: UI children in
    // canvas pixels, 10/768 world units each with the camera's size 5.
    public static RectTransform Stage(out Camera cam)
    {
        var camGo = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks up; LevelFrame.DragOnto and the
        // screen-point maths go through it.
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        cam = camGo.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = UI("Canvas", null, Vector2.zero, Vector2.zero, false);
        // Tagged "Canvas" and put on the UI layer, so code that finds the canvas by tag or layer
        // finds this object.
        canvas.tag = "Canvas";
        canvas.layer = LayerMask.NameToLayer("UI");
        CameraCanvas((RectTransform)canvas.transform);
        return (RectTransform)canvas.transform;
    }

    // A root overlay laid out like the canvas (the block layers are instantiated with no parent).
    public static void CameraCanvas(RectTransform rt)
    {
        // World units per canvas pixel. For example, with Screen.height 768, k = 10 / 768 ≈
        // 0.0130, so the full screen height spans 10 units.
        float k = 2f * 5f / Screen.height;
        rt.position = Vector3.zero;
        // Sized to the screen in pixels; together with the scale the rect fills the camera view,
        // centred on the world origin.
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        rt.localScale = new Vector3(k, k, k);
    }

    /// <summary>
    /// Relative art path → the square width MarkArt gave that file; cleared on each MarkArt call.
    /// </summary>
    static readonly Dictionary<string, int> s_ArtWidths = new Dictionary<string, int>();

    // The placeholder pictures are all alike: this points the game at a copy of its art in which the
    // pictures under the folder are squares of their own sizes (101, 102, ... in name order), so
    // Art(sprite) tells which file a sprite came from.
    public static void MarkArt(string folder)
    {
        // Copies the whole tree under StreamingAssets into "art" under the persistent data path.
        string src = StandIn.StreamingAssetsPath, dst = Path.Combine(StandIn.PersistentDataPath, "art");
        s_ArtWidths.Clear();
        // Ordinal order fixes the numbering, so the same folder always gives each file the same
        // width.
        foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            string rel = Path.GetRelativePath(src, f).Replace('\\', '/'), to = Path.Combine(dst, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            // Files outside the folder and files that are not .png are copied as they are.
            if (!rel.StartsWith(folder + "/") || !rel.EndsWith(".png")) { File.Copy(f, to); continue; }
            // The first matching file gets 101, the second 102, and so on, because the count grows
            // by one with each entry.
            s_ArtWidths[rel] = 101 + s_ArtWidths.Count;
            File.WriteAllBytes(to, new Texture2D(s_ArtWidths[rel], s_ArtWidths[rel]).EncodeToPNG());
        }
        // Both paths are redirected, the FileUtil one with a trailing slash, so game code that
        // joins onto either reads the copy.
        StandIn.StreamingAssetsPath = dst;
        FileUtil.streamingAssetPath = dst + "/";
    }

    // The art path (under StreamingAssets) of a sprite loaded from the art MarkArt marked last, or null.
    public static string Art(Sprite sprite)
    {
        // A width with no entry, such as the 4-pixel saved picture, gives the default pair, whose
        // Key is null.
        return sprite == null ? null : s_ArtWidths.FirstOrDefault(a => a.Value == sprite.texture.width).Key;
    }

    public static Sprite BlankSprite(int size)
    {
        // A square sprite of the given size, pivot in the middle, 100 pixels per unit.
        return Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
    }

    public static GameObject Particle(string name)
    {
        var go = new GameObject(name);
        // A one-second system with ParticleAutoDestroy, for effects the scripts spawn and forget.
        go.AddComponent<ParticleSystem>().duration = 1f;
        go.AddComponent<ParticleAutoDestroy>();
        return go;
    }

    // Every prefab the shared machinery loads (block layers, popups of the frame, the store, the rate
    // prompts, particles, tips).
    public static void RegisterCommon()
    {
        // Both block layers are parentless overlays covering the camera view with a fully
        // transparent Image.
        foreach (var n in new[] { "BlockLayer2", "BlockLayer" })
        {
            // Each factory closes over its own name, so every prefab is built with the name it was
            // registered under.
            string name = n;
            StandIn.RegisterPrefab(name, () =>
            {
                var go = UI(name, null, Vector2.zero, Vector2.zero);
                CameraCanvas((RectTransform)go.transform);
                go.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                go.AddComponent<BlockLayer>();
                return go;
            });
        }
        // Every effect prefab is the same bare one-second particle object, named after its key.
        foreach (var n in new[] { "ToolFinishParticle", "LevelFinishParticle", "SelectParticle", "StepParticle", "ReplaceParticle", "PopupParticle", "Spark", "particles_tools_settlement", "IconParticle" })
        {
            string name = n;
            StandIn.RegisterPrefab(name, () => Particle(name));
        }
        StandIn.RegisterPrefab("ToolTips", () =>
        {
            var go = new GameObject("ToolTips");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<ToolTips>();
            return go;
        });
        StandIn.RegisterPrefab("StoryBoardPopup", () =>
        {
            // bg and txtInfo are both RawImages in the container.
            var p = PopupRoot<StoryBoardPopup>("StoryBoardPopup");
            p.bg = UI("bg", p.container, Vector2.zero, new Vector2(600, 400), false).AddComponent<RawImage>();
            p.txtInfo = UI("txtInfo", p.container, Vector2.zero, new Vector2(600, 100), false).AddComponent<RawImage>();
            return p.gameObject;
        });
        StandIn.RegisterPrefab("ConfirmPopUp", () =>
        {
            // Built without PopupRoot: only the mask, the container, the text and the two buttons
            // are wired.
            var c = UI("ConfirmPopUp", null, Vector2.zero, new Vector2(1024, 768), false).AddComponent<ConfirmPopUpController>();
            c.mask = UI("mask", c.transform, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
            c.container = (RectTransform)UI("container", c.transform, Vector2.zero, new Vector2(500, 300), false).transform;
            c.txtInfo = UI("txtInfo", c.container, new Vector2(0, 50), new Vector2(400, 100), false).AddComponent<Text>();
            c.txtInfo.text = "Are you sure you want to go to the map?";
            // Base font size; Level6 expects it to read 35 once the popup is shown.
            c.txtInfo.fontSize = 30;
            // The tests find these two buttons by name with GameObject.Find.
            Button("btnYes", c.container, new Vector2(-100, -80), c.OnClickYES);
            Button("btnNo", c.container, new Vector2(100, -80), c.OnClickNO);
            return c.gameObject;
        });
        StandIn.RegisterPrefab("ProgressPopup", () =>
        {
            var p = PopupRoot<ProgressPopup>("ProgressPopup");
            var content = UI("Content", p.transform, Vector2.zero, new Vector2(600, 400), false);
            // Nine tool slots at x = -300 + i·60, from -240 to 240. Each slot's done icon starts
            // at scale zero.
            for (int i = 1; i <= 9; i++)
            {
                var tool = UI("Tool" + i, content.transform, new Vector2(-300 + i * 60, 0), new Vector2(50, 50), false);
                UI("IconTool", tool.transform, Vector2.zero, new Vector2(50, 50));
                UI("IconDone", tool.transform, Vector2.zero, new Vector2(30, 30)).transform.localScale = Vector3.zero;
            }
            Button("btnClose", p.container, new Vector2(300, 200), p.Close);
            return p.gameObject;
        });
        StandIn.RegisterPrefab("SceneLocked", () =>
        {
            // Mask, a full-screen lock button and a map button; the lock button is also stored on
            // the controller.
            var c = UI("SceneLocked", null, Vector2.zero, new Vector2(1024, 768), false).AddComponent<ScenLockedController>();
            c.mask = UI("mask", c.transform, Vector2.zero, new Vector2(1024, 768)).GetComponent<Image>();
            c.lockBtn = Button("lockBtn", c.transform, Vector2.zero, c.OnClickLock).transform;
            Button("mapBtn", c.transform, new Vector2(-440, 300), c.OnClickMap);
            return c.gameObject;
        });
        // The full store and the mini store share one builder and differ only in shop type and
        // background.
        StandIn.RegisterPrefab("IapPopUp", () => Store("IapPopUp", IapPopUp.IapShopType.All));
        StandIn.RegisterPrefab("MiniIapPopup", () => Store("MiniIapPopup", IapPopUp.IapShopType.Full_Level));
        StandIn.RegisterPrefab("RateUsWhy", () => Rate<RateUsWhy>("RateUsWhy", "btn_why"));
        StandIn.RegisterPrefab("RateUs", () => Rate<RateUS>("RateUs", "btn_cancel"));
    }

    static GameObject Store(string name, IapPopUp.IapShopType type)
    {
        var p = PopupRoot<IapPopUp>(name);
        p.shopType = type;
        // Only IapShopType.All counts as the full store; any other type gets the mini background
        // and field.
        bool full = type == IapPopUp.IapShopType.All;
        p.preLoadTextures = new[] { Asset(full ? "BackGround/store.png" : "BackGround/store_mini.png") };
        var bg = UI(full ? "shopBg" : "miniShopBg", p.container, Vector2.zero, new Vector2(700, 500)).GetComponent<Image>();
        if (full) p.shopBg = bg; else p.miniShopBg = bg;
        var c = p.container;
        p.btnFullVersion = TouchButton("btnFullVersion", c, new Vector2(-200, 100), p.OnClickGetFullVersion);
        p.btnAllLevel = TouchButton("btnAllLevel", c, new Vector2(0, 100), p.OnClickGetAllLevel);
        p.btnAllContent = TouchButton("btnAllContent", c, new Vector2(200, 100), p.OnClickGetAllContent);
        p.btnNoAds = TouchButton("btnNoAds", c, new Vector2(-200, -100), p.OnClickGetNoAds);
        p.btnRestore = TouchButton("btnRestore", c, new Vector2(0, -100), p.OnClickRestore);
        p.btnVideo = TouchButton("btnVideo", c, new Vector2(200, -100), p.OnClickVideo);
        // The store and close buttons are wired but not stored on the popup.
        TouchButton("btnStore", c, new Vector2(-300, -200), p.OnClickStore);
        TouchButton("btnClose", c, new Vector2(300, 200), p.Close);
        return p.gameObject;
    }

    /// <summary>
    /// A rate prompt: mask, content, a second button named by other, and btn_ok. T is added once
    /// the children exist, then a ViewEffect pointed at content and mask.
    /// </summary>
    static GameObject Rate<T>(string name, string other) where T : Component
    {
        var root = UI(name, null, Vector2.zero, new Vector2(1024, 768), false);
        var mask = UI("mask", root.transform, Vector2.zero, new Vector2(1024, 768));
        var content = UI("content", root.transform, Vector2.zero, new Vector2(600, 400));
        UI(other, content.transform, new Vector2(-120, -120), new Vector2(150, 70));
        UI("btn_ok", content.transform, new Vector2(120, -120), new Vector2(150, 70));
        root.AddComponent<T>();
        var fx = root.AddComponent<ViewEffect>();
        fx.effectTarget = content.transform;
        fx.mask = mask.GetComponent<Image>();
        return root;
    }

    // The prefabs only Level2 loads (GemPopup).
    public static void RegisterLevel2()
    {
        // Two blank 8-pixel gem sprites and a hidden hand.
        StandIn.RegisterPrefab("GemPopup", () =>
        {
            var p = PopupRoot<GemPopUp>("GemPopup");
            p.gems = new[] { BlankSprite(8), BlankSprite(8) };
            p.hand = UI("hand", p.container, new Vector2(0, 120), new Vector2(60, 60)).transform;
            p.hand.gameObject.SetActive(false);
            // Counters start at "5" and "4", the number of gems tagged BigGem and SmallGem below.
            p.bottomBigGem = GemCounter("bottomBigGem", p.container, -150, "5");
            p.bottomSmallGem = GemCounter("bottomSmallGem", p.container, 150, "4");
            // Nine gems at x = -240 + i·60. Indices 0–4 are BigGem and 5–8 SmallGem. Each click
            // passes that gem's own transform.
            for (int i = 0; i < 9; i++)
            {
                var gem = TouchButton("Gem" + i, p.container, new Vector2(-240 + i * 60, 40), null);
                gem.tag = i < 5 ? "BigGem" : "SmallGem";
                var g = gem.transform;
                StandIn.AddPersistentListener(gem.onTouchClick, () => p.OnClickGem(g));
            }
            return p.gameObject;
        });
    }

    static Transform GemCounter(string name, Transform parent, float x, string count)
    {
        // A counter 80 px square at y -180 whose child Text holds the count.
        var c = UI(name, parent, new Vector2(x, -180), new Vector2(80, 80));
        UI("Text", c.transform, Vector2.zero, new Vector2(40, 40), false).AddComponent<Text>().text = count;
        return c.transform;
    }

    // The Level3 popups: hair style picker and braid.
    public static void RegisterLevel3()
    {
        StandIn.RegisterPrefab("HairStylePopup", () =>
        {
            var p = PopupRoot<HairStylePopup>("HairStylePopup");
            p.hair = UI("hair", p.container, Vector2.zero, new Vector2(600, 200), false).transform;
            p.hairs = new Image[4];
            // Four hair buttons at x -225, -75, 75 and 225, all starting at scale zero, so they
            // are invisible until scaled up.
            for (int i = 0; i < 4; i++)
            {
                var b = Button("Hair" + (i + 1), p.hair, new Vector2(-225 + 150 * i, 0), null);
                b.transform.localScale = Vector3.zero;
                StandIn.AddPersistentListener(b.onClick, () => p.OnClickHairIcon(b.transform));
                p.hairs[i] = b.GetComponent<Image>();
            }
            Button("close", p.container, new Vector2(320, 220), p.Close);
            return p.gameObject;
        });
        StandIn.RegisterPrefab("HairKnitPopup", () =>
        {
            var p = PopupRoot<HairKnitPopUp>("HairKnitPopup");
            p.preLoadTextures = new[] { Asset("HairDecoration/HairUp/hair_up1.png") };
            var hair = UI("hair", p.container, Vector2.zero, new Vector2(300, 400), false);
            p.hair = hair.AddComponent<SpriteRenderer>();
            // The collider matches the 300×400 hair rect, so the knit tool can hover anywhere on
            // the hair.
            var col = hair.AddComponent<BoxCollider2D>();
            col.size = new Vector2(300, 400);
            p.tool = UI("tool", p.container, new Vector2(280, -150), new Vector2(100, 100)).transform;
            UI("Icon", p.tool, Vector2.zero, new Vector2(100, 100));
            p.tool.gameObject.AddComponent<UGUIDrag>();
            var t = p.tool.gameObject.AddComponent<CollisionTriggerTool>();
            // The knit tool's only target is the hair collider.
            t.colliders = new Collider2D[] { col };
            StandIn.AddPersistentListener(t.onHoverCollisionsEvt, () => p.OnHoverHair(t));
            // The tool starts hidden.
            p.tool.gameObject.SetActive(false);
            return p.gameObject;
        });
    }

    // Level 4's popups.
    public static void RegisterLevel4()
    {
        StandIn.RegisterPrefab("MakeUpEyePopup", () =>
        {
            var p = PopupRoot<MakeUpEyePopup>("MakeUpEyePopup");
            // The eye popup has four bars on tabs 0–3; the mouth popup has three on tabs 0–2.
            p.headBg = MakeUpHead(p, out p.secondContent);
            p.proporColorIcon = MakeUpBar(p, "ProporColor", 0, p.ShowSecondBar, p.ChangeEyeShadowProporColor);
            p.highlightIcon = MakeUpBar(p, "Highlight", 1, p.ShowSecondBar, p.ChangeEyeShadowHighlight);
            p.figureIcon = MakeUpBar(p, "Figure", 2, p.ShowSecondBar, p.ChangeEyeShadowFigure);
            p.eyelashIcon = MakeUpBar(p, "Eyelash", 3, p.ShowSecondBar, p.ChangeEyelash);
            return p.gameObject;
        });
        StandIn.RegisterPrefab("MakeUpMouthPopup", () =>
        {
            var p = PopupRoot<MakeUpMouthPopup>("MakeUpMouthPopup");
            p.headBg = MakeUpHead(p, out p.secondContent);
            p.proporColorIcon = MakeUpBar(p, "ProporColor", 0, p.ShowSecondBar, p.ChangeProporColor);
            p.highlightIcon = MakeUpBar(p, "Highlight", 1, p.ShowSecondBar, p.ChangeHighlight);
            p.figureIcon = MakeUpBar(p, "Figure", 2, p.ShowSecondBar, p.ChangeFigure);
            return p.gameObject;
        });
    }

    // Close button, bar holder and the head whose SpriteRenderers (proporColor, ...) show the picks.
    static Image MakeUpHead(BasePopUp p, out RectTransform secondContent)
    {
        Button("btnClose", p.container, new Vector2(300, 220), p.Close);
        secondContent = (RectTransform)UI("secondContent", p.container, new Vector2(0, -180), new Vector2(400, 120), false).transform;
        var head = UI("headBg", p.container, new Vector2(0, 60), new Vector2(300, 240));
        // Reflection over the popup's public fields: each field of type SpriteRenderer gets its
        // own child of the head, named after the field, and is assigned to it.
        foreach (var f in p.GetType().GetFields())
            if (f.FieldType == typeof(SpriteRenderer)) f.SetValue(p, W(f.Name, head.transform, Vector3.zero).AddComponent<SpriteRenderer>());
        return head.GetComponent<Image>();
    }

    /// <summary>
    /// A bar of three pick buttons placed off screen at (2000, 2000), plus a tab button whose click
    /// hands the bar to show.
    /// </summary>
    static RectTransform MakeUpBar(BasePopUp p, string name, int tab, Action<RectTransform> show, Action<GameObject> pick)
    {
        var bar = (RectTransform)UI(name + "Icons", p.container, new Vector2(2000, 2000), new Vector2(390, 120), false).transform;
        // Icons at x -130, 0 and 130. Each click passes its own GameObject to pick.
        for (int k = 0; k < 3; k++)
        {
            var icon = Button(name + "_" + k, bar, new Vector2(-130 + 130 * k, 0), null).gameObject;
            StandIn.AddPersistentListener(icon.GetComponent<Button>().onClick, () => pick(icon));
        }
        // Tabs stack down the left at y = 180 − 90·tab: tab 0 at 180, tab 3 at -90.
        Button(name + "Tab", p.container, new Vector2(-300, 180 - 90 * tab), () => show(bar));
        return bar;
    }

    // LightPopup: plate, candle row, match box and match, flames, candle, light and match tools.
    public static void RegisterLevel5()
    {
        StandIn.RegisterPrefab("LightPopup", () =>
        {
            var p = PopupRoot<LightPopup>("LightPopup");
            var c = p.container;
            // Plate and candle row start off screen at x 800.
            p.plate = UI("Plate", c, new Vector2(800, 100), new Vector2(500, 120)).transform;
            var plate = LightBox(p.plate.gameObject, new Vector2(500, 120));
            p.candle = UI("Candles", c, new Vector2(800, 100), new Vector2(760, 80), false).transform;
            p.fire = UI("Fire", c, new Vector2(0, 140), new Vector2(760, 40), false).transform;
            var slots = new Collider2D[9];
            // For each i the slot and the flame share x = -320 + i·80, from -320 to 320, so flame
            // i sits above slot i. Plate candles sit at -200 + i·50 and start hidden.
            for (int i = 0; i < 9; i++)
            {
                var x = new Vector2(-320 + i * 80, 0);
                UI("Candle" + (i + 1), p.plate, new Vector2(-200 + i * 50, 0), new Vector2(40, 80)).SetActive(false);
                slots[i] = LightBox(UI("Slot" + (i + 1), p.candle, x, new Vector2(60, 60)), new Vector2(60, 60));
                // The slot keeps its collider but draws nothing.
                slots[i].GetComponent<Image>().enabled = false;
                var flame = LightBox(UI("Flame" + (i + 1), p.fire, x, new Vector2(30, 30), false), new Vector2(30, 30)).gameObject.AddComponent<ParticleSystem>();
                // The flames stay off until code plays them, then keep looping.
                flame.playOnAwake = false;
                flame.loop = true;
                // Candle tools sit along y -280 and target only the plate. Starting a drag calls
                // HideHand.
                var candle = LightTool("Candle" + (i + 1), c, new Vector2(-320 + i * 80, -280), p.OnCandleHover, plate);
                StandIn.AddPersistentListener(candle.onToolStart, p.HideHand);
            }
            p.candle.gameObject.SetActive(false);
            // The light tool's targets are all nine slot colliders.
            LightTool("Light", c, new Vector2(420, -280), p.OnLightHover, slots);
            p.matchBox = UI("MatchBox", c, new Vector2(-250, -120), new Vector2(240, 50)).transform;
            LightBox(UI("Col", p.matchBox, Vector2.zero, new Vector2(240, 50), false), new Vector2(240, 50));
            // Two points 100 units either side of the match box's centre.
            p.matchPoint1 = W("Point1", p.matchBox, new Vector3(-100, 0, 0)).transform;
            p.matchPoint2 = W("Point2", p.matchBox, new Vector3(100, 0, 0)).transform;
            p.match = UI("Match", c, new Vector2(800, -120), new Vector2(100, 100), false).transform;
            // No target list here: the match hovers whatever colliders sit under the match box.
            var match = LightTool("MatchTool", p.match, new Vector2(150, 0), p.OnMacthHover);
            match.collidersContainer = p.matchBox;
            var tip = UI("Tip", match.transform, new Vector2(0, 60), Vector2.one, false);
            // The match's trigger is its tip, 60 px above the tool's centre, and the fire particle
            // is parented to that tip.
            match.GetComponent<UGUIDrag>().triggerPos = tip.transform;
            p.firePartcle = W("MatchFire", tip.transform, Vector3.zero).AddComponent<ParticleSystem>();
            p.firePartcle.loop = true;
            p.firePartcle.gameObject.SetActive(false);
            StandIn.AddPersistentListener(match.onToolEnd, () => p.OnEndTool(match));
            StandIn.AddPersistentListener(match.onHoverOutEvt, p.OnHoverOut);
            p.match.gameObject.SetActive(false);
            p.numText = UI("Num", c, new Vector2(0, 280), new Vector2(80, 60), false).AddComponent<Text>();
            // The count starts at "9", one for each candle.
            p.numText.text = "9";
            p.numText.gameObject.SetActive(false);
            p.hand = UI("Hand", c, new Vector2(200, -200), new Vector2(60, 60), false).transform;
            p.hand.gameObject.SetActive(false);
            return p.gameObject;
        });
    }

    /// <summary>
    /// Adds a BoxCollider2D of the given size; the size is in the object's local units, here canvas
    /// pixels.
    /// </summary>
    static Collider2D LightBox(GameObject go, Vector2 size)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        return box;
    }

    /// <summary>
    /// A 40×80 dragged tool with an icon image; it reports hovers over its targets to hover.
    /// Passing no targets leaves the colliders array empty.
    /// </summary>
    static CollisionTriggerTool LightTool(string name, Transform parent, Vector2 pos, Action<CollisionTriggerTool> hover, params Collider2D[] targets)
    {
        var go = UI(name, parent, pos, new Vector2(40, 80));
        go.AddComponent<UGUIDrag>();
        var tool = go.AddComponent<CollisionTriggerTool>();
        tool.tool_default_Image = UI("Icon", go.transform, Vector2.zero, new Vector2(40, 80)).GetComponent<Image>();
        tool.colliders = targets;
        StandIn.AddPersistentListener(tool.onHoverCollisionsEvt, () => hover(tool));
        return tool;
    }
}
