/*
 * Gives a UI element press feedback. Pointer down fires onTouchDown. A click plays a scale tween
 * on target and then fires onTouchClick. The click sound plays on either down or click, chosen by
 * downPlaySound. CheckEnable gates both events on this component being enabled and on any Button
 * or Toggle found on target in Start being interactable and enabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    public Transform target;

    private UnityEngine.UI.Button m_btn;

    private UnityEngine.UI.Toggle m_Toggle;

    public Vector3 baseScale = Vector3.one;

    public float changeScale = 0.14f;

    /// <summary>
    /// clickSound 
    /// </summary>
    public string clickSound = "UI/button_common";
    public float during = 0.5f;
    public bool animable = true;
    public UnityEvent onTouchDown;
    public UnityEvent onTouchClick;
    public bool onlyScale = false;
    public bool downPlaySound = false;
    /// <summary>
    /// The components are looked up once here on target, so assigning another target later still
    /// checks the old ones.
    /// </summary>
    private void Start()
    {
        if (!target) target = transform;
        m_btn = target.GetComponent<UnityEngine.UI.Button>();
        m_Toggle = target.GetComponent<UnityEngine.UI.Toggle>();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!CheckEnable()) return;
        onTouchDown.Invoke();

        if (downPlaySound)
        {
            if (!string.IsNullOrEmpty(clickSound))
                AudioManager.Instance.PlaySoundEffect(clickSound);
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!CheckEnable()) return;
        if (animable)
            Anim();

        // For each press exactly one of the two handlers plays the sound, and an empty clickSound
        // plays nothing.
        if (!downPlaySound)
        {
            if (!string.IsNullOrEmpty(clickSound))
                AudioManager.Instance.PlaySoundEffect(clickSound);
        }
        onTouchClick.Invoke();
    }

    bool CheckEnable()
    {
        if (!enabled) return false;
        if (m_Toggle != null)
        {
            if (!m_Toggle.IsInteractable() || !m_Toggle.enabled)
            {
                return false;
            }
        }
        if (m_btn != null)
        {
            if (!m_btn.IsInteractable() || !m_btn.enabled)
            {
                return false;
            }
        }

        return true;
    }

    public void Anim()
    {
        if (onlyScale)
        {
            Sequence ss = DOTween.Sequence();
            ss.Append(target.DOScale(baseScale * (1 + changeScale), during / 2.0f));
            // The rest scale uses z 1 rather than baseScale.z; the grow step scales all three
            // axes.
            ss.Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during / 2.0f));
            ss.Play();
        } else
        {
            Sequence ss = DOTween.Sequence();
            // A product at or below zero means one axis is mirrored or zero. Shrinking both axes
            // first then makes the magnitudes stretch as in the unmirrored case. Example: base (1,
            // 1) with changeScale 0.14 goes (1.14, 0.86), then (0.86, 1.14), then back. Base (−1,
            // 1) goes (−1.14, 0.86), then (−0.86, 1.14). The total is during/4 twice plus
            // during/3, about 0.42 s for a during of 0.5.
            if (baseScale.x * baseScale.y > 0)
            {
                ss.Append(target.DOScale(new Vector3(baseScale.x + changeScale, baseScale.y - changeScale, 1), during / 4));
                ss.Append(target.DOScale(new Vector3(baseScale.x - changeScale, baseScale.y + changeScale, 1), during / 4));
            } else
            {
                ss.Append(target.DOScale(new Vector3(baseScale.x - changeScale, baseScale.y - changeScale, 1), during / 4));
                ss.Append(target.DOScale(new Vector3(baseScale.x + changeScale, baseScale.y + changeScale, 1), during / 4));
            }

            ss.Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during / 3f));
            ss.Play().OnComplete(() => {
            });
        }
    }
}
