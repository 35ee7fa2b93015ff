using System;
using UnityEngine;
using UnityEngine.UI;

// The level screen's frame as levels 1-5 hold it: the bars, the map,
// more-games and progress buttons, the tools and their icon bars, and the tips.
public static class LevelFrame
{
    // Lays out the frame on the canvas for the scene's LevelUIController. Tools go under ui.toolsBar.
    public static void Build(LevelUIController ui, Transform canvas)
    {
        var left = Prefabs.UI("Left_Anchor", canvas, new Vector2(-512, 0), Vector2.zero, false);
        ui.firstBar = (RectTransform)Prefabs.UI("FirstBar", left.transform, new Vector2(-110, 0), new Vector2(150, 700), false).transform;
        ui.toolsBar = ui.firstBar;
        ui.secondBar = (RectTransform)Prefabs.UI("SecondBar", left.transform, new Vector2(-120, 0), new Vector2(150, 700), false).transform;
        var scroll = Prefabs.UI("ScrollBar", ui.secondBar, Vector2.zero, new Vector2(150, 600), false);
        var viewport = Prefabs.UI("Viewport", scroll.transform, Vector2.zero, new Vector2(150, 600), false);
        Prefabs.UI("Content", viewport.transform, Vector2.zero, new Vector2(150, 600), false);
        Prefabs.Button("OkBtn", ui.secondBar, new Vector2(0, -330), ui.HideSecondeBar);
        ui.btnMap = (RectTransform)Prefabs.UI("MapBtn", canvas, new Vector2(-440, 460), new Vector2(100, 100)).transform;
        ui.btnMoreGame = (RectTransform)Prefabs.UI("MoreGameBtn", canvas, new Vector2(-320, 460), new Vector2(100, 100)).transform;
        var right = Prefabs.UI("Right_Anchor", canvas, new Vector2(512, 0), Vector2.zero, false);
        ui.btnProgress = (RectTransform)Prefabs.Button("ProgressBtn", right.transform, new Vector2(140, 300), null).transform;
        StandIn.AddPersistentListener(ui.btnProgress.GetComponent<Button>().onClick, () => ui.ShowProgressPopup(ui.btnProgress));
        // After the canvas: the tools' OnDisable needs Indicators.Instance while the scene unloads.
        new GameObject("Indicators").AddComponent<Indicators>().tipsPrefab = Resources.Load<ToolTips>("ToolTips");
    }

    // A bar tool dragged with UGUIDrag whose trigger point (40 px above its centre) hovers the targets.
    public static CollisionTriggerTool Tool(LevelUIController ui, string name, int slot, Action<CollisionTriggerTool> onHover, params Collider2D[] targets)
    {
        var go = Prefabs.UI(name, ui.toolsBar, new Vector2(0, 270 - slot * 110), new Vector2(100, 100));
        var icon = Prefabs.UI("Icon", go.transform, Vector2.zero, new Vector2(100, 100));
        var drag = go.AddComponent<UGUIDrag>();
        drag.triggerPos = Prefabs.UI("TriggerPoint", go.transform, new Vector2(0, 40), Vector2.one, false).transform;
        var tool = go.AddComponent<CollisionTriggerTool>();
        tool.tool_default_Image = icon.GetComponent<Image>();
        tool.colliders = targets;
        if (onHover != null) StandIn.AddPersistentListener(tool.onHoverCollisionsEvt, () => onHover(tool));
        return tool;
    }

    // A world target with a box collider.
    public static BoxCollider2D Target(string name, Transform parent, Vector3 pos, float size = 0.8f)
    {
        var go = Prefabs.W(name, parent, pos);
        go.AddComponent<SpriteRenderer>();
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        return box;
    }

    // An icon bar (off screen, inactive) of toggles in one group, each a ToolIconButton calling pick.
    public static RectTransform IconBar(Transform canvas, string name, string[] icons, Action<ToolIconButton> pick)
    {
        var bar = Prefabs.UI(name, canvas, new Vector2(2000, 2000), new Vector2(120, 400), false);
        var group = bar.AddComponent<ToggleGroup>();
        for (int i = 0; i < icons.Length; i++)
        {
            var icon = Prefabs.UI(icons[i], bar.transform, new Vector2(0, 150 - i * 120), new Vector2(100, 100));
            icon.AddComponent<Toggle>().group = group;
            var button = icon.AddComponent<ToolIconButton>();
            StandIn.AddPersistentListener(button.onClickEvent, () => pick(button));
        }
        bar.SetActive(false);
        return (RectTransform)bar.transform;
    }

    // Drags a bar tool so its trigger point ends on the target, holding it there for the given frames
    // (then releases it unless release is false).
    public static void DragOnto(BaseTool tool, Component target, int holdFrames = 5, bool release = true)
    {
        var from = StandIn.ScreenPointOf(tool.gameObject);
        Vector2 to = Camera.main.WorldToScreenPoint(target.transform.position);
        var drag = tool.GetComponent<UGUIDrag>();
        if (drag != null && drag.triggerPos != null)
            to -= (Vector2)Camera.main.WorldToScreenPoint(drag.triggerPos.position) - from;
        StandIn.BeginDrag(tool.gameObject, from);
        for (int i = 1; i <= 10; i++)
        {
            StandIn.DragTo(Vector2.Lerp(from, to, i / 10f));
            StandIn.Step();
        }
        for (int i = 0; i < holdFrames; i++)
        {
            StandIn.DragTo(to);
            StandIn.Step();
        }
        if (!release) return;
        StandIn.EndDrag();
        StandIn.Step();
    }
}
