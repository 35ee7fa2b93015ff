using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Code-side click and pointer-down callbacks for any UI object. Only these two handlers are
/// implemented, so drags still reach parent scroll views.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    public delegate void PointerDelegate(GameObject go, PointerEventData eventData);

    public PointerDelegate OnClick;
    public PointerDelegate OnDown;

    public static EventTriggerListener Get(GameObject go)
    {
        var listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
            listener = go.AddComponent<EventTriggerListener>();
        return listener;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnClick != null)
            OnClick(gameObject, eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnDown != null)
            OnDown(gameObject, eventData);
    }
}
