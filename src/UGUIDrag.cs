using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a UI tool with the pointer. While a drag is live and sendHoverEvent is set, it sends
/// onHoverMethodName with the Collider2D[] under triggerPos to its own object every frame, and
/// onHoverOutMethodName once when nothing is under it any more. Releasing (or OnEndDrag(null))
/// ends the drag once and tweens the tool back to where the drag started.
/// </summary>
public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private Transform m_dragTarget;
    [SerializeField] private Transform m_triggerPos;
    [SerializeField] private bool m_canDrag = true;

    public bool sendHoverEvent;
    public string onHoverMethodName = "OnToolHover";
    public string onHoverOutMethodName = "OnToolHoverOut";
    public float backTime = 0.3f;

    public event Action<UGUIDrag, PointerEventData> OnBeginDragAction;
    public event Action<UGUIDrag, PointerEventData> OnDragAction;
    public event Action<UGUIDrag, PointerEventData> OnEndDragAction;
    public event Action<UGUIDrag> OnTweenStartAction;
    public event Action<UGUIDrag> OnTweenOverAction;
    /// <summary>
    /// Every subscriber must agree before a drag begins.
    /// </summary>
    public event Func<PointerEventData, bool> DragValidCheckEvent;

    private bool m_isDragging;
    private bool m_stopped;        // the live drag no longer follows or hovers
    private bool m_hovering;
    private bool m_hasHome;
    private Vector3 m_homeLocal;
    private Vector3 m_grabOffset;
    private Tween m_backTween;

    /// <summary>
    /// The moved transform; its own transform unless set.
    /// </summary>
    public Transform dragTarget
    {
        get { return m_dragTarget != null ? m_dragTarget : transform; }
        set { m_dragTarget = value; }
    }

    /// <summary>
    /// The point that hovers targets; the drag target unless set.
    /// </summary>
    public Transform triggerPos
    {
        get { return m_triggerPos != null ? m_triggerPos : dragTarget; }
        set { m_triggerPos = value; }
    }

    /// <summary>
    /// Setting it false stops the live drag at once: the tool no longer follows or hovers, and
    /// setting it true again does not resume that drag.
    /// </summary>
    public bool canDrag
    {
        get { return m_canDrag; }
        set
        {
            m_canDrag = value;
            if (!value && m_isDragging)
                m_stopped = true;
        }
    }

    public bool isDragging
    {
        get { return m_isDragging; }
    }

    /// <summary>
    /// dragTarget minus triggerPos in world space: add it to a point to bring the trigger there.
    /// </summary>
    public Vector3 orginToTriggerOffset
    {
        get { return dragTarget.position - triggerPos.position; }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enabled || !m_canDrag)
            return;
        if (DragValidCheckEvent != null)
        {
            foreach (Func<PointerEventData, bool> check in DragValidCheckEvent.GetInvocationList())
            {
                if (!check(eventData))
                    return;
            }
        }

        // A drag that catches the tool on its way back keeps the original home.
        if (m_backTween != null)
        {
            m_backTween.Kill();
            m_backTween = null;
        }
        else
        {
            m_homeLocal = dragTarget.localPosition;
            m_hasHome = true;
        }

        m_isDragging = true;
        m_stopped = false;
        m_hovering = false;
        m_grabOffset = dragTarget.position - PointerWorld(eventData);

        if (OnBeginDragAction != null)
            OnBeginDragAction(this, eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_isDragging || m_stopped || !m_canDrag || eventData == null)
            return;
        dragTarget.position = PointerWorld(eventData) + m_grabOffset;
        if (OnDragAction != null)
            OnDragAction(this, eventData);
    }

    /// <summary>
    /// Ends the drag once; callers may pass null. A drag stopped by canDrag = false or by
    /// BackPosition does not return again, but its end is still reported.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!m_isDragging)
            return;
        bool goBack = m_canDrag && !m_stopped;
        m_isDragging = false;
        m_stopped = false;
        m_hovering = false;

        if (OnEndDragAction != null)
            OnEndDragAction(this, eventData);
        if (goBack)
            BackPosition();
    }

    /// <summary>
    /// Tweens the tool back to where its last drag started (where it stood, if never dragged),
    /// between OnTweenStartAction and OnTweenOverAction.
    /// </summary>
    public void BackPosition()
    {
        if (m_isDragging)
            m_stopped = true;
        if (!m_hasHome)
        {
            m_homeLocal = dragTarget.localPosition;
            m_hasHome = true;
        }

        if (OnTweenStartAction != null)
            OnTweenStartAction(this);

        if (m_backTween != null)
            m_backTween.Kill();
        Tween tween = null;
        tween = dragTarget.DOLocalMove(m_homeLocal, backTime).OnComplete(() =>
        {
            if (m_backTween == tween)
                m_backTween = null;
            if (OnTweenOverAction != null)
                OnTweenOverAction(this);
        });
        m_backTween = tween;
    }

    void Update()
    {
        if (!m_isDragging || m_stopped || !m_canDrag || !sendHoverEvent)
            return;
        var hits = CollidersUnder(triggerPos, dragTarget);
        if (hits.Length > 0)
        {
            m_hovering = true;
            SendMessage(onHoverMethodName, hits);
        }
        else if (m_hovering)
        {
            m_hovering = false;
            SendMessage(onHoverOutMethodName);
        }
    }

    void OnDisable()
    {
        m_hovering = false;
    }

    /// <summary>
    /// The pointer in the world: the canvas is a camera canvas, so UI tools and sprites share the
    /// main camera's world units.
    /// </summary>
    private Vector3 PointerWorld(PointerEventData eventData)
    {
        Vector3 p = eventData != null ? new Vector3(eventData.position.x, eventData.position.y, 0) : Input.mousePosition;
        if (Camera.main != null)
            p = Camera.main.ScreenToWorldPoint(p);
        p.z = dragTarget.position.z;
        return p;
    }

    /// <summary>
    /// Enabled colliders under a transform's position, leaving out the dragged object's own.
    /// </summary>
    internal static Collider2D[] CollidersUnder(Transform at, Transform dragged)
    {
        var result = new List<Collider2D>();
        foreach (var col in Physics2D.OverlapPointAll(at.position, -1))
        {
            if (col != null && !IsUnder(col.transform, dragged))
                result.Add(col);
        }
        return result.ToArray();
    }

    private static bool IsUnder(Transform t, Transform root)
    {
        for (; t != null; t = t.parent)
        {
            if (t == root)
                return true;
        }
        return false;
    }
}
