// Stand-in for Unity's UI (UnityEngine.UI: Graphic, Image, RawImage, Text, Selectable, Button,
// Toggle, ToggleGroup, Slider, ScrollRect) plus UnityEngine.CanvasGroup and ICanvasRaycastFilter:
// the state the game's scripts read and write, and the click behaviour of Button and Toggle
// (a group keeps one of its toggles on). Nothing is drawn.
// UI objects sit in the world like sprites (a camera canvas): a screen point is mapped through
// Camera.main and tested against a graphic's world rect, its world position +- rect size * lossyScale
// around its pivot. A scene with no main camera keeps UI in screen pixels (an overlay canvas).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;
        private Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Sizes the RectTransform to the graphic's own pixel size, when it has one.
        public virtual void SetNativeSize() { }

        // World rect: world position +- rect size * lossyScale around the pivot (rotation ignored).
        internal bool ContainsWorldPoint(Vector2 point)
        {
            RectTransform rt = rectTransform;
            if (rt == null) return false;
            Vector3 pos = rt.position;
            Vector3 scale = rt.lossyScale;
            Vector2 size = rt.rect.size;
            Vector2 pivot = rt.pivot;
            float w = size.x * scale.x, h = size.y * scale.y;
            float x0 = pos.x - w * pivot.x, y0 = pos.y - h * pivot.y;
            float xMin = Math.Min(x0, x0 + w), xMax = Math.Max(x0, x0 + w);
            float yMin = Math.Min(y0, y0 + h), yMax = Math.Max(y0, y0 + h);
            return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public override void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            Rect r = m_Sprite.rect;
            rectTransform.sizeDelta = new Vector2(r.width, r.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize = 14;
    }

    public class Selectable : MonoBehaviour
    {
        private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual bool IsInteractable() { return m_Interactable; }

        // Whether a pointer event should act: active, enabled and interactable.
        protected bool AcceptsPointer()
        {
            return isActiveAndEnabled && IsInteractable();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!AcceptsPointer()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        // The inspector's group (a set of icons of which one is chosen), or null.
        public ToggleGroup group;

        // Setting a different value raises onValueChanged. In an active group, turning this one on
        // first turns the group's other active toggles off; the last one on stays on unless the
        // group allows switching off.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                bool grouped = group != null && group.isActiveAndEnabled && isActiveAndEnabled;
                if (grouped && !value && !group.allowSwitchOff && !group.AnyOtherOn(this)) return;
                m_IsOn = value;
                if (grouped && value) group.SwitchOthersOff(this);
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) { m_IsOn = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!AcceptsPointer()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;

        internal bool AnyOtherOn(Toggle except)
        {
            foreach (Toggle t in Object.FindObjectsOfType<Toggle>())
                if (t != except && t.group == this && t.isActiveAndEnabled && t.isOn) return true;
            return false;
        }

        internal void SwitchOthersOff(Toggle on)
        {
            foreach (Toggle t in Object.FindObjectsOfType<Toggle>())
                if (t != on && t.group == this && t.isActiveAndEnabled && t.isOn) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float m_Value;

        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        // Clamped to [minValue, maxValue]; a change raises onValueChanged.
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Math.Max(minValue, Math.Min(maxValue, value));
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // Scroll positions are plain numbers (DOTween's DOHorizontal/DOVerticalNormalizedPos set them);
    // the content is not laid out or moved by drags here.
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;

        private float m_HorizontalNormalizedPosition;
        private float m_VerticalNormalizedPosition = 1f;

        public float horizontalNormalizedPosition
        {
            get { return m_HorizontalNormalizedPosition; }
            set { m_HorizontalNormalizedPosition = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(m_HorizontalNormalizedPosition, m_VerticalNormalizedPosition); }
            set { m_HorizontalNormalizedPosition = value.x; m_VerticalNormalizedPosition = value.y; }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
