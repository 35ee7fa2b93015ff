/*
 * Counts how long a dragged tool stays over one of its target colliders and fires
 * onStayCollisionEvt once that time reaches stayTime. The tool is placed by OnToolHover, which
 * overrides the parent's hover handling. Update then adds frame time while the tool is in place.
 * Hover-out, drag end or toolLeavePlace clear the placement, reset the timer, stop the in-place
 * sound and reverse the skeleton animation. The in-place state, the timer and the sound id are
 * shared across these calls, so each leave must follow an enter for the sound and animation to
 * pair up.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public class CollisionStayTool : CollisionTriggerTool
{

	private bool m_isToolInPlace;

	private bool m_isToolDone;

    private float m_stayTime;

    public float stayTime = 1;

    public string toolInSoundPath = string.Empty;

    public bool toolInSoundLoop = true;

    public string toolDoneSoundPath = string.Empty;

    private string m_toolInSoundId = string.Empty;

	public bool isToolInPlace
	{
		get { return m_isToolInPlace; }
	}

	[SerializeField]
	protected UnityEvent m_onStayCollision = new UnityEvent();
	public UnityEvent onStayCollisionEvt
	{
		get { return m_onStayCollision; }
	}
		
	/// <summary>
	/// Example with stayTime 1 and frames of 0.4 s: the timer reads 0.4, 0.8, then 1.2, so the
	/// event fires on the third frame. The timer goes back to 0 and the extra 0.2 is dropped. The
	/// event then repeats every stayTime seconds while the tool stays in place, unless an override
	/// of oneTimeDone sets m_isToolDone.
	/// </summary>
	protected virtual void Update ()
    {
        if (!m_isToolDone && m_isToolInPlace)
        {
            m_stayTime += Time.deltaTime;
            if (m_stayTime >= stayTime)
            {
                m_stayTime = 0;
                oneTimeDone();
            }
        }
	}

    protected override void Start()
    {
        base.Start();
        resetTool();
    }

    /// <summary>
    /// Replaces the parent's hover logic, so sendHoverEvtOnce and onHoverCollisionsEvt play no part
    /// here. Only enabled colliders that are also in colliders count. Once one is taken,
    /// canToolInPlace returns false, so later matches in the same call or later calls change
    /// nothing until the tool leaves.
    /// </summary>
    protected override void OnToolHover(Collider2D[] hoverObjs)
    {
        foreach (Collider2D col in hoverObjs)
        {
            if (col.enabled)
            {
                foreach (Collider2D c in colliders)
                {
                    if (col == c)
                    {
                        if (canToolInPlace())
                        {
                            currentCollider = col;
                            toolInPlace(col.transform.position);
                        }
                        // This break only leaves the inner loop. The outer loop goes on, but the
                        // in-place flag already blocks further placement.
                        break;
                    }
                }
            }
        }
    }

    protected override void OnToolHoverOut()
    {
        toolLeavePlace();
    }

    protected override void OnDragToolEnd(UGUIDrag drag, UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);
        toolLeavePlace();
    }

    protected virtual bool canToolInPlace()
    {
        if (!m_isToolInPlace)
            return true;
        return false;
    }

    protected virtual void toolInPlace(Vector3 colliderPos)
    {
        m_isToolInPlace = true;
        // The sound starts only when no id is held, so repeated placement cannot stack copies of
        // the loop. toolLeavePlace stops it by this id.
        if (m_toolInSoundId.Equals(string.Empty) && !toolInSoundPath.Equals(string.Empty))
        {
            m_toolInSoundId = AudioManager.Instance.PlayMusic(toolInSoundPath, 1, toolInSoundLoop, false);
        }
        if (toolSkeleton != null)
        {
            changeToolAnim(true, true);
        }
        if (hoverParticle && !hoverParticle.isPlaying)
        {
            hoverParticle.enableEmission = true;
            hoverParticle.Play();
        }
    }

    public virtual void toolLeavePlace()
    {
        m_isToolInPlace = false;
        // Leaving discards any partial stay time, so the full stayTime must be spent in one
        // continuous stay.
        resetTool();
        currentCollider = null;
        if (!m_toolInSoundId.Equals(string.Empty))
        {
            AudioManager.Instance.StopMusicByGUID(m_toolInSoundId);
            m_toolInSoundId = string.Empty;
        }
        if (toolSkeleton != null)
        {
            changeToolAnim(false, true);
        }
        if (hoverParticle)
            hoverParticle.Stop();
    }

	protected virtual void oneTimeDone()
	{
        m_onStayCollision.Invoke();
	}

    protected void resetTool()
    {
        m_isToolDone = false;
	    m_stayTime = 0;
    }
}
