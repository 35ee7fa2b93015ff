/*
 * Button that moves a ScrollRect by a tenth of its normalized range per click, using a 0.4s tween
 * and a click sound.
 */
using UnityEngine;

using UnityEngine.UI;
using DG.Tweening;

public class ScrollButtonController : MonoBehaviour
{

    public enum Direction
    {
        LeftBtn,
        RightBtn,
        TopBtn,
        DownBtn
    }

    public ScrollRect scrollRect;

    public Direction direction;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickBtn);
    }

    /// <summary>
    /// The sound plays on every click, but nothing moves when the ScrollRect is missing or
    /// disabled, or already sits at the limit it would move toward. Example: at horizontal position
    /// 0.3, LeftBtn tweens to 0.2 over 0.4s.
    /// </summary>
    void OnClickBtn()
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common", 1.0f, 0);
        if (scrollRect && scrollRect.enabled)
        {
            if (direction == Direction.LeftBtn)
            {
                if (scrollRect.horizontalNormalizedPosition > 0f)
                {
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition - 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.RightBtn)
            {
                if (scrollRect.horizontalNormalizedPosition < 1f)
                {
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition + 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.TopBtn)
            {
                if (scrollRect.verticalNormalizedPosition > 0f)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition - 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.DownBtn)
            {
                if (scrollRect.verticalNormalizedPosition < 1f)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition + 0.1f, 0.4f);
                }
            }
        }
    }
}
