using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a world sprite with the pointer. It polls the pointer itself: a press whose topmost
/// collider on dragRayCastMask is this object (and, with dragCheckUGUI, not over UI) starts a drag.
/// Hover messages work as in UGUIDrag, measured at the drag target. On release the sprite stays
/// where it was dropped, unless backToStart is set.
/// </summary>
public class SpriteDrag : MonoBehaviour
{
    [SerializeField] private Transform m_dragTarget;
    [SerializeField] private bool m_canDrag = true;

    public Camera rayCastCamera;
    public int dragRayCastMask = -1;
    public bool dragCheckUGUI = true;
    public float dragOffsetZ;
    /// <summary>
    /// Puts the target's origin at the pointer plus dragOffset instead of keeping the grab offset.
    /// </summary>
    public bool isDragOriginPoint;
    public Vector2 dragOffset;
    public bool backToStart;
    public float backTime = 0.3f;

    public bool sendHoverEvent;
    public string onHoverMethodName = "OnToolHover";
    public string onHoverOutMethodName = "OnToolHoverOut";

    public event Action<SpriteDrag> OnBeginDragAction;
    public event Action<SpriteDrag> OnDragAction;
    public event Action<SpriteDrag> OnEndDragAction;
    public event Action<SpriteDrag> OnTweenBackAction;

    private bool m_isDragging;
    private bool m_stopped;
    private bool m_hovering;
    private Vector3 m_grabOffset;
    private Vector3 m_startLocal;
    private float m_startZ;
    private Tween m_backTween;

    public Transform dragTarget
    {
        get { return m_dragTarget != null ? m_dragTarget : transform; }
        set { m_dragTarget = value; }
    }

    /// <summary>
    /// Setting it false stops the live drag at once; the release is still reported.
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

    void Update()
    {
        if (!m_isDragging)
        {
            if (Input.GetMouseButtonDown(0) && m_canDrag && IsPressed())
                BeginDrag();
            return;
        }

        if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
        {
            EndDrag();
            return;
        }

        if (m_stopped || !m_canDrag)
            return;

        Vector3 pos = PointerWorld();
        if (isDragOriginPoint)
        {
            pos.x += dragOffset.x;
            pos.y += dragOffset.y;
        }
        else
        {
            pos += m_grabOffset;
        }
        pos.z = m_startZ + dragOffsetZ;
        dragTarget.position = pos;

        // Handlers may clamp or rescale the target; nothing here touches it again this frame.
        if (OnDragAction != null)
            OnDragAction(this);
        SendHover();
    }

    private bool IsPressed()
    {
        if (dragCheckUGUI && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return false;

        var hits = Physics2D.OverlapPointAll(PointerWorld(), dragRayCastMask);
        if (hits == null || hits.Length == 0)
            return false;

        // The nearest collider to the camera (smallest z) takes the press; ties go to the first.
        Collider2D top = null;
        foreach (var col in hits)
        {
            if (col != null && (top == null || col.transform.position.z < top.transform.position.z))
                top = col;
        }
        for (var t = top != null ? top.transform : null; t != null; t = t.parent)
        {
            if (t == transform)
                return true;
        }
        return false;
    }

    private void BeginDrag()
    {
        if (m_backTween != null)
        {
            m_backTween.Kill();
            m_backTween = null;
        }
        else
        {
            m_startLocal = dragTarget.localPosition;
        }
        m_isDragging = true;
        m_stopped = false;
        m_hovering = false;
        m_startZ = dragTarget.position.z;
        m_grabOffset = dragTarget.position - PointerWorld();

        if (OnBeginDragAction != null)
            OnBeginDragAction(this);
    }

    private void EndDrag()
    {
        bool goBack = backToStart && m_canDrag && !m_stopped;
        m_isDragging = false;
        m_stopped = false;
        m_hovering = false;

        // Back to the depth it had before the drag lifted it.
        Vector3 pos = dragTarget.position;
        pos.z = m_startZ;
        dragTarget.position = pos;

        // Handlers may destroy this component or its object.
        if (OnEndDragAction != null)
            OnEndDragAction(this);

        if (goBack && this != null)
        {
            Tween tween = null;
            tween = dragTarget.DOLocalMove(m_startLocal, backTime).OnComplete(() =>
            {
                if (m_backTween == tween)
                    m_backTween = null;
                if (OnTweenBackAction != null)
                    OnTweenBackAction(this);
            });
            m_backTween = tween;
        }
    }

    private void SendHover()
    {
        if (!sendHoverEvent)
            return;
        var hits = UGUIDrag.CollidersUnder(dragTarget, dragTarget);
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

    private Vector3 PointerWorld()
    {
        var cam = rayCastCamera != null ? rayCastCamera : Camera.main;
        Vector3 p = Input.mousePosition;
        if (cam != null)
            p = cam.ScreenToWorldPoint(p);
        p.z = dragTarget.position.z;
        return p;
    }

    void OnDisable()
    {
        m_isDragging = false;
        m_stopped = false;
        m_hovering = false;
    }
}
