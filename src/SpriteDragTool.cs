/*
 * Adds feedback to a SpriteDrag: a swapped sprite, particles, tips and sounds while dragging. It
 * can keep the drag target inside a zone and raise onDragMove whenever the target moves far enough
 * between drag updates. Start subscribes the three handlers. Drag begin records the renderer, the
 * default sprite and the starting position that OnDragAction compares against. Drag end restores
 * the sprite and stops the dragging sound and particle.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Events;

public class SpriteDragTool : MonoBehaviour
{
    protected SpriteDrag m_drag;
    public Sprite usedSprite;
    public string beginDragSoundPath;
    public string draggingSoundPath;
    public string hoverSoundPath;
    public string startDragSoundTipPath;
    public ParticleSystem dragingParticle;
    public Transform tips;
    public Transform draggingTips;

    [Header("Drager Settting")]
    public Collider2D dragZone;

    /// <summary>
    /// Target position at the previous drag update or at drag begin. It is the reference point for
    /// the moveDistance test.
    /// </summary>
    private Vector2 m_dragPos;
    private Sprite m_defaultSprite;
    private SpriteRenderer m_sr;

    [SerializeField]
    protected UnityEvent m_onDragMove = new UnityEvent();
    public UnityEvent onDragMove
    {
        get { return m_onDragMove; }
    }

    public float moveDistance = 0.02f;

    private string m_hoverSoundId = string.Empty;

    protected virtual void Start () 
    {
        m_drag = GetComponent<SpriteDrag>();
        m_drag.OnBeginDragAction += OnBeginDragAction;
        m_drag.OnEndDragAction += OnEndDragAction;
        m_drag.OnDragAction += OnDragAction;
    }

    /// <summary>
    /// The position is first clamped to the zone's axis-aligned world bounds, so the tool cannot
    /// leave the box even if dragZone is rotated. The move test then uses the clamped position.
    /// </summary>
    protected virtual void OnDragAction(SpriteDrag drag)
    {
        if (dragZone)
        {
            Vector3 pos = m_drag.dragTarget.position;
            Bounds b = dragZone.bounds;
            pos.x = Mathf.Clamp(pos.x, b.min.x, b.max.x);
            pos.y = Mathf.Clamp(pos.y, b.min.y, b.max.y);
            m_drag.dragTarget.position = pos;
        }

        Vector2 tpos = m_drag.dragTarget.position;

        // The distance is measured from the last update, not from the drag start, because
        // m_dragPos is overwritten every call. With moveDistance 0.02, moving 0.03 in one update
        // fires onDragMove. Moving 0.01 per update never fires, however far the target travels.
        if (Vector2.Distance(tpos, m_dragPos) > moveDistance)
        {
            m_onDragMove.Invoke();
            if (!string.IsNullOrEmpty(hoverSoundPath) && m_hoverSoundId.Equals(string.Empty))
            {
                // The hover sound is started as a loop, but ClearHoverSound stops it after 0.5 s.
                // No new one starts while its id is held.
                m_hoverSoundId = AudioManager.Instance.PlayMusic(hoverSoundPath, 1, true, false);
                StartCoroutine(ClearHoverSound());
            }
        }
        m_dragPos = tpos;
    }

    IEnumerator ClearHoverSound()
    {
        yield return new WaitForSeconds(0.5f);
        if (!m_hoverSoundId.Equals(string.Empty))
        {
            AudioManager.Instance.StopMusicByGUID(m_hoverSoundId);
            m_hoverSoundId = string.Empty;
        }
    }

    protected virtual void OnBeginDragAction(SpriteDrag drag)
    {
        // The renderer and default sprite are read again on each drag begin, so a sprite changed
        // between drags is the one restored at the end.
        m_sr = m_drag.dragTarget.GetComponent<SpriteRenderer>();
        if (m_sr)
        {
           m_defaultSprite = m_sr.sprite;
        }

        if (usedSprite != null && m_sr)
        {
            m_sr.sprite = usedSprite;
        }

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

        // Resetting the reference here keeps the first drag update from measuring against where
        // the previous drag ended.
        m_dragPos = m_drag.dragTarget.position;
    }

    protected virtual void OnEndDragAction(SpriteDrag drag)
    {
        // The default is restored only when a used sprite was swapped in.
        if (usedSprite != null && m_sr)
        {
            m_sr.sprite = m_defaultSprite;
        }
        if (dragingParticle)
            dragingParticle.Stop();
        if (draggingTips)
        {
            draggingTips.gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(draggingSoundPath))
        {
            AudioManager.Instance.StopMusicByPath(draggingSoundPath);
        }
    }

    void OnDisable()
    {
        OnEndDragAction(null);
        // ClearHoverSound stops with this object, so the looping hover sound is cut here.
        if (!m_hoverSoundId.Equals(string.Empty))
        {
            AudioManager.Instance.StopMusicByGUID(m_hoverSoundId);
            m_hoverSoundId = string.Empty;
        }
    }
}
