/*
 * A UIEffect preset that drops its target in from 9 units above over 0.8 s with a back ease,
 * fading an optional mask to half opacity on show. Awake runs before the base Start, so these
 * values replace inspector settings before positions are worked out, and show waits for an outside
 * call.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ViewEffect : UIEffect
{
    private void Awake()
    {
        autoShow = false;
        appearDirection = AppearDirection.Up;
        targetType = TargetType.CURRENT;
        appearOffset = 9;
        tweenTime = 0.8f;
    }

    protected override void Start()
    {
        base.Start();
        if (mask != null)
        {
            Color color = mask.color;
            color.a = 0;
            mask.color = color;
        }
    }

    public Image mask;

    /** 
     * @brief 动画显示
     * */
    public override void show()
    {
        if (mask != null)
        {
            mask.DOFade(0.5f, 0.25f);
        }
        effectTarget.DOLocalMove(targetPos, tweenTime).SetEase(Ease.OutBack).OnComplete(() => {
            showEnd();
        });
    }

    /** 
     * @brief 动画消失
     * */
    public override void disAppear()
    {
        base.disAppear();
        if (mask != null)
        {
            mask.DOFade(0f, 0.25f);
        }
        // disAppearEnd runs at once, while the move and the mask fade are still playing.
        disAppearEnd();
    }
}
