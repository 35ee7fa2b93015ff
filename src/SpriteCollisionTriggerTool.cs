/*
 * Makes a sprite-based drag tool react to a set of target 2D colliders. Start disables the
 * colliders, subscribes to the SpriteDrag begin, end and tween-back actions, registers the hover
 * handler names and records the target's original sprite. A drag begin swaps in usedSprite, starts
 * sounds and particles, enables the colliders and hides the shadow. Hovering a collider plays a
 * sound, stores it as hoverCollider2D and raises onHover. Drag end reverses this except the
 * shadow, which is shown again only when the tool tweens back.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class SpriteCollisionTriggerTool : MonoBehaviour {

	public Sprite usedSprite;

    public GameObject shadow;

	public Collider2D[] cols;

	protected SpriteDrag m_drag;
    public bool sendHoverOnce;

    /// <summary>
    /// Set by a sent hover. In this class it is cleared only on tween-back and OnDisable, so with
    /// sendHoverOnce a drag that ends without tweening back sends no hover on the next drag.
    /// </summary>
    protected bool m_isSendedHover;

	private Collider2D m_hoverCollider2D;

	[SerializeField]
	protected UnityEvent m_onHover = new UnityEvent();
	public UnityEvent onHover
	{
		get { return m_onHover; }
	}

	[SerializeField]
	protected UnityEvent m_onBeginDrag = new UnityEvent();
	public UnityEvent onBeginDrag
	{
		get { return m_onBeginDrag; }
	}

	[SerializeField]
	protected UnityEvent m_onEndDrag = new UnityEvent();
	public UnityEvent onEndDrag
	{
		get { return m_onEndDrag; }
	}
	protected SpriteRenderer m_render;

	protected Sprite m_default;

	public Collider2D hoverCollider2D
	{
		get{ return m_hoverCollider2D; }
	}

	public Sprite defaultSprite
	{
		get{ return m_default; }
	}

	public string beginDragSoundPath;

	public string draggingSoundPath;

	public string hoverSoundPath;

	public string endDragSoundPath;

	public string startDragSoundTipPath;

	public ParticleSystem dragingParticle;

	public Transform tips;

	public Transform draggingTips;

	protected virtual void Start () 
	{
		foreach (Collider2D col in cols)
		{
			col.enabled = false;	
		}

		m_drag = GetComponent<SpriteDrag>();
		m_drag.OnBeginDragAction += OnBeginDragAction;
		m_drag.OnEndDragAction += OnEndDragAction;
		m_drag.sendHoverEvent = true;
		m_drag.onHoverMethodName = "OnToolHover";
		m_drag.onHoverOutMethodName = "OnToolHoverOut";
        m_drag.OnTweenBackAction += OnTweenBackAction;
		// Without a drag target, the object's own transform is used. The sprite recorded next is
		// therefore the one drag end restores.
		if (m_drag.dragTarget == null)
			m_drag.dragTarget = m_drag.transform;
		m_render = m_drag.dragTarget.GetComponent<SpriteRenderer>();
		if (m_render)
		{
			m_default = m_render.sprite;
		}
	}

    protected virtual void OnTweenBackAction(SpriteDrag obj)
    {
        if (draggingTips)
        {
            draggingTips.gameObject.SetActive(false);
        }
        if (shadow)
        {
            shadow.SetActive(true);
        }
        m_isSendedHover = false;
    }
    protected virtual void OnToolHover(GameObject target){

	}

	/// <summary>
	/// Without sendHoverOnce, each hovered collider found in cols plays the looping hover sound and
	/// raises onHover. The last match in hoverObjs is the one left in hoverCollider2D. With
	/// sendHoverOnce, the sound is a one-shot effect, since only looping music is stopped by path
	/// on hover-out.
	/// </summary>
	protected virtual void OnToolHover(Collider2D[] hoverObjs){

        if (sendHoverOnce && m_isSendedHover)
            return;
		foreach (Collider2D col in hoverObjs)
		{
			foreach (Collider2D c in cols)
			{
				if (col == c)
				{
					if (!string.IsNullOrEmpty(hoverSoundPath))
					{
                        if (sendHoverOnce)
                        {
                            AudioManager.Instance.PlaySoundEffect(hoverSoundPath, 1);
                        }
                        else
                        {
						    AudioManager.Instance.PlayMusic(hoverSoundPath, 1, true);
					    }
                    }
					m_hoverCollider2D = c;
					m_onHover.Invoke();
                    m_isSendedHover = true;
					break;
				}
			}
			// A once-only hover is sent for the first match alone.
			if (sendHoverOnce && m_isSendedHover)
				break;
		}
	}

	protected virtual void OnToolHoverOut()
	{
		if (!string.IsNullOrEmpty(hoverSoundPath))
		{
			AudioManager.Instance.StopMusicByPath(hoverSoundPath);
		}
		m_hoverCollider2D = null;
	}

	protected virtual void OnBeginDragAction(SpriteDrag drag)
	{
		if (dragingParticle)
			dragingParticle.Play();
		if (draggingTips)
		{
			draggingTips.gameObject.SetActive(true);
		}  
		if (tips)
		{
			tips.gameObject.SetActive(false);
		}
		if (!string.IsNullOrEmpty(beginDragSoundPath))
		{
			AudioManager.Instance.PlaySoundEffect(beginDragSoundPath, 1);
		}
		if (!string.IsNullOrEmpty(draggingSoundPath))
		{
			AudioManager.Instance.PlayMusic(draggingSoundPath, 1, true);
		}
		if (!string.IsNullOrEmpty(startDragSoundTipPath))
		{
			AudioManager.Instance.PlayMusic(startDragSoundTipPath, 1, false);
		}
		foreach (Collider2D col in cols)
		{
			if(col) col.enabled = true;
		}
	    if (shadow)
	    {
	        shadow.SetActive(false);
	    }
		if (m_render && usedSprite!=null)
		{
			m_render.sprite = usedSprite;
		}
		m_onBeginDrag.Invoke();
	}

	protected virtual void OnEndDragAction(SpriteDrag drag)
	{
		if (dragingParticle)
			dragingParticle.Stop();
		if (draggingTips)
		{
			draggingTips.gameObject.SetActive(false);
		}
		if (!string.IsNullOrEmpty(hoverSoundPath))
		{
			AudioManager.Instance.StopMusicByPath(hoverSoundPath);
		}
		if (!string.IsNullOrEmpty(draggingSoundPath))
		{
			AudioManager.Instance.StopMusicByPath(draggingSoundPath);
		}
		if (!string.IsNullOrEmpty(endDragSoundPath))
		{
			AudioManager.Instance.PlaySoundEffect(endDragSoundPath, 1);
		}
		foreach (Collider2D col in cols)
		{
			if(col) col.enabled = false;
		}
		// Also clears the hover collider and stops the hover music by path. A hover still in
		// progress when the drag ends is therefore closed here.
		OnToolHoverOut();

		if (m_render)
		{
			m_render.sprite = m_default;
		}

		m_hoverCollider2D = null;
		m_onEndDrag.Invoke();

	}

	/// <summary>
	/// Clears the once flag and then runs the full drag-end cleanup. Disabling mid-drag leaves
	/// colliders off, sounds stopped and the default sprite back.
	/// </summary>
	void OnDisable()
	{
        m_isSendedHover = false;
        OnEndDragAction(null);
	}
}
