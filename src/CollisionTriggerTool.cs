/*
 * Connects a UGUI drag tool to a set of target 2D colliders and reports when the dragged tool
 * hovers over any of them. Start and every drag begin and end refresh colliders from
 * collidersContainer when one is set. Drag begin turns the colliders on, starts the dragging
 * particle, resets the hover count and shows one indicator per collider. The drag component calls
 * OnToolHover and OnToolHoverOut, which drive the hover particle, a short hover sound and the two
 * UnityEvents. Drag end, OnDisable and ResetStatus undo that state.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class CollisionTriggerTool : BaseTool 
{
    [Header("Collision Trigger Tool")]
    public bool sendHoverEvtOnce;

    public Collider2D[] colliders;

    public Transform collidersContainer;

    public ParticleSystem dragingParticle;

    public ParticleSystem hoverParticle;

    public string hoverSoundPath;

    /// <summary>
    /// Counts matched hovers since the last drag begin or ResetStatus. With sendHoverEvtOnce, any
    /// value above zero blocks further hover events.
    /// </summary>
    protected int m_sendCount;

    private Collider2D m_currentCollider;

    private string m_hoverSoundId = string.Empty;

    public bool IsShowToolTips = true;

    public ToolTips toolTipsPrefab;

    public Collider2D currentCollider
    {
        get { return m_currentCollider; }
        set { m_currentCollider = value; }
    }

	[SerializeField]
    protected UnityEvent m_onHoverCollisions = new UnityEvent();
	public UnityEvent onHoverCollisionsEvt
	{
		get
		{
			return m_onHoverCollisions;
		}
	}

	[SerializeField]
    protected UnityEvent m_onHoverOut = new UnityEvent();
	public UnityEvent onHoverOutEvt
	{
		get
		{
			return m_onHoverOut;
		}
	}
		
	protected override void Start ()
	{
        base.Start();
        // The drag component is handed these handler names as strings, so renaming OnToolHover or
        // OnToolHoverOut would silently cut the link.
        if (m_drag)
        {
            m_drag.sendHoverEvent = true;
            m_drag.onHoverMethodName = "OnToolHover";
            m_drag.onHoverOutMethodName = "OnToolHoverOut";
        }
        if(collidersContainer!=null)
        {
            colliders = collidersContainer.GetComponentsInChildren<Collider2D>();
        }
	}
    public void UpdateContainer()
    {
        if (collidersContainer != null)
        {
            colliders = collidersContainer.GetComponentsInChildren<Collider2D>();
        }
    }
    /// <summary>
    /// Every collider in hoverObjs is checked against every entry of colliders. m_currentCollider
    /// is set to the first match in hoverObjs order, and any later matches only keep isCollided
    /// true. A call with no match changes nothing and sends no event.
    /// </summary>
    protected virtual void OnToolHover(Collider2D[] hoverObjs)
    {
        if (sendHoverEvtOnce && m_sendCount > 0)
            return;
        if (colliders != null && colliders.Length > 0)
        {
            bool isCollided = false;
            foreach (Collider2D col in hoverObjs)
            {
                foreach (Collider2D c in colliders)
                {
                    if (col == c)
                    {
                        if (!isCollided)
                        {
                            m_currentCollider = col;
                        }
                        isCollided = true;
                    }
                }
            }
            if (isCollided)
            {
                if (hoverParticle && !hoverParticle.isPlaying)
                {
                    hoverParticle.enableEmission = true;
                    hoverParticle.Play();
                }
                if (!string.IsNullOrEmpty(hoverSoundPath))
                {
                    // While an id is held, no new hover sound starts. The coroutine frees the id
                    // after 0.5 s, so rapid re-hovers within that window stay silent.
                    if (m_hoverSoundId.Equals(string.Empty) || m_hoverSoundId == null)
                    {
                        m_hoverSoundId = AudioManager.Instance.PlayMusic(hoverSoundPath, 1, false, false);
                        StartCoroutine(ClearHoverSound());
                    }
                }
                // The count goes up on every matched call, not only the first. That is why
                // sendHoverEvtOnce only needs to test for more than zero.
                m_sendCount++;
                m_onHoverCollisions.Invoke();
            }
        }
    }
    /// <summary>
    /// Cuts the hover sound off 0.5 s after it starts, whatever its length.
    /// </summary>
    IEnumerator ClearHoverSound()
    {
        yield return new WaitForSeconds(0.5f);
        if (!m_hoverSoundId.Equals(string.Empty))
        {
            AudioManager.Instance.StopMusicByGUID(m_hoverSoundId);
            m_hoverSoundId = string.Empty;
        }
    }
    protected virtual void OnToolHoverOut()
    {
        if (hoverParticle)
            hoverParticle.Stop();
        m_onHoverOut.Invoke();
    }

    protected override void  OnDragToolBegin(UGUIDrag drag, UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnDragToolBegin(drag, eventData);
        // The colliders are refreshed before they are enabled, so children added to the container
        // since the last drag are switched on too.
        UpdateContainer();
        if (colliders != null && colliders.Length > 0 && colliders != null)
        {
            foreach (Collider2D c in colliders)
            {
                if (c)
                    c.enabled = true;
            }
        }
        if (dragingParticle)
            dragingParticle.Play();
        // Clearing the count lets a once-only hover fire again on each new drag.
        m_sendCount = 0;

        if (IsShowToolTips)
        {
            showIndicators();
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);
        if (dragingParticle)
            dragingParticle.Stop();

        if (hoverParticle && hoverParticle.isPlaying)
        {
            hoverParticle.Stop();
        }

        if (IsShowToolTips)
        {
            removeIndicators();
        }

        UpdateContainer();
    }

    /// <summary>
    /// The colliders are turned off unless keepStatus is set, and hovering over them stops matching
    /// enabled-collider checks such as showIndicator's.
    /// </summary>
    public override void ResetStatus()
    {
        if (!keepStatus)
        {
            foreach (Collider2D c in colliders)
            {
                if (c)
                    c.enabled = false;
            }
        }
        m_sendCount = 0;
    }

    private void OnDisable()
    {
        OnDragToolEnd(null, null);
        // ClearHoverSound stops with this object, so the hover sound is cut and its id freed here.
        if (!m_hoverSoundId.Equals(string.Empty))
        {
            AudioManager.Instance.StopMusicByGUID(m_hoverSoundId);
            m_hoverSoundId = string.Empty;
        }
    }

    public override void InitStatus()
    {
        
    }

    public void showIndicators()
    {
        foreach (Collider2D col in colliders)
        {
            showIndicator(col);
        }
    }

    /// <summary>
    /// The indicator is placed at the collider's bounds centre and named after its GameObject, and
    /// removeIndicator takes that same name. Disabled colliders and inactive objects get none.
    /// Because showIndicators runs after OnDragToolBegin enables the colliders, only inactive
    /// objects are skipped then.
    /// </summary>
    public void showIndicator(Collider2D col)
    {
        if (IsShowToolTips && col.enabled && col.gameObject.activeSelf)
        {

            Indicators.Instance.showIndicator(col.bounds.center, col.gameObject.name, ToolTips.Direction.FACE_DEFAULT, toolTipsPrefab);
        }
    }

    public void removeIndicators()
    {
        Indicators.Instance.removeIndicators();
    }

    public void removeIndicator(string indicatorName)
    {
        Indicators.Instance.removeIndicator(indicatorName);
    }
}
