/*
 * Slides a target into a resting place and back out with DOTween. Start works out the resting
 * point, either a screen anchor or the target's own position plus targetOffset. It then offsets a
 * start point from it by appearDirection and puts the target there. show tweens the target to the
 * resting point, and disAppear tweens it to a point chosen by disAppearType and can then remove
 * it. Both points are computed once in Start and reused by show, disAppear and subclasses through
 * the protected properties.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIEffect : Effect
{
    /** 
     * @brief 动画方向
     * */
    public enum AppearDirection
    {
        None, Left, Right, Center, Up
    }

    /** 
     * @brief 目标类型
     * 
     * */
    public enum TargetType
    {
        None, CURRENT, CENTER, TOP, BOTTOM, LEFT, RIGHT, TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT
    }

    /** 
     * @brief 消失方向
     * 
     * */
    public enum DisAppearType
    {
        None, AppearPoint, OppositeAppearPoint
    }

    /** 
     * @brief 动画显示方向
     * */
    public AppearDirection appearDirection;
    /** 
     * @brief 动画消失方向
     * 
     * */
    public DisAppearType disAppearType = DisAppearType.AppearPoint;

    /** 
     * @brief 显示目标类型
     * 
     * 
     * */
    public TargetType targetType;

    /** 
     * @brief 目标点偏移量
     * 
     * */
    public Vector2 targetOffset = Vector2.zero;

    /** 
     * @brief 动画点偏移量
     * 
     * */
    public float appearOffset = 1;

    /** 
     * @brief 显示动画的Key
     * */
    public Ease easeShow = Ease.InBack;

    /** 
     * @brief 消失动画的Key
     * */
    public Ease easeDisappear;

    /** 
     * @brief 显示时间
     * */
    public float tweenTime = 0.5f;

    /** 
     * @brief 消失时间
     * */
    public float tweenTimeDisappear = 0.5f;

    /** 
     * @brief 是否移动返回效果
     * */
    public bool showMoveBackEffect = false;

    /** 
     * @brief 是否显示结束后移除显示
     * */
    public bool disAppearAffterEffect = true;

    /** 
     * @brief 动画的目标坐标
     * */
    Vector3 m_targetPos;

    /** 
     * @brief 动画显示的坐标
     * */
    Vector3 m_appearPos;

    /** 
     * @brief 动画的目标坐标
     * */
    protected Vector3 targetPos
    {
        get { return m_targetPos; }
    }

    /** 
     * @brief 动画显示的坐标
     * */
    protected Vector3 appearPos
    {
        get { return m_appearPos; }
    }

    /// <summary>
    /// effectTarget must be resolved before the positions are computed, since both read its
    /// position. Moving it to the start point here keeps it off to the side until show runs.
    /// </summary>
    protected override void Start()
    {
        if (effectTarget == null)
        {
            // 没设置目标就默认是自己
            effectTarget = this.transform;
        }
        m_targetPos = getTargetPosition();
        m_appearPos = getAppearPosition(m_targetPos);

        effectTarget.position = m_appearPos;
        if (autoShow)
        {
            delayShow(delay);
        }
    }

    /** 
     * @brief 获取动画的显示坐标
     * */
    private Vector3 getAppearPosition(Vector3 targetPos)
    {
        // None leaves the start point equal to the resting point, so show has nothing to move.
        // Example: Left with appearOffset 1 and a target at x 3 starts at x 2. Center puts x and y
        // at world 0 whatever the target is.
        Vector3 appearPos = targetPos;
        switch (appearDirection)
        {
            case AppearDirection.Left: {
                    appearPos.x = targetPos.x - appearOffset;
                    break;
                }
            case AppearDirection.Right: {
                    appearPos.x = targetPos.x + appearOffset;
                    break;
                }

            case AppearDirection.Center: {
                    appearPos.x = 0;
                    appearPos.y = 0;
                    break;
                }

            case AppearDirection.Up: {
                    appearPos.y = targetPos.y + appearOffset;
                    break;
                }
        }
        return appearPos;
    }

    /** 
     * @brief 获取目标坐标
     * */
    private Vector3 getTargetPosition()
    {
        // None and any unlisted value fall to default and keep the current position, just like
        // CURRENT.
        Vector3 targetPos = effectTarget.position;

        switch (targetType)
        {
            case TargetType.CURRENT: {
                    targetPos = effectTarget.position; ;
                }
                break;

            case TargetType.CENTER: {
                    targetPos = Native2dScreenUtil.GetScreenCenter();
                }
                break;


            case TargetType.TOP: {
                    targetPos = Native2dScreenUtil.GetScreenTopCenter();
                }
                break;

            case TargetType.BOTTOM: {
                    targetPos = Native2dScreenUtil.GetScreenBottomCenter();
                }
                break;

            case TargetType.LEFT: {
                    targetPos = Native2dScreenUtil.GetScreenMiddleLeft();
                }
                break;

            case TargetType.RIGHT: {
                    targetPos = Native2dScreenUtil.GetScreenMiddleRight();
                }
                break;

            case TargetType.TOP_LEFT: {
                    targetPos = Native2dScreenUtil.GetScreenTopLeft();
                }
                break;

            /** 
             * @brief 目标右上
             * */
            case TargetType.TOP_RIGHT: {
                    targetPos = Native2dScreenUtil.GetScreenTopRight();
                }
                break;

            /** 
             * @brief 目标左下
             * */
            case TargetType.BOTTOM_LEFT: {
                    targetPos = Native2dScreenUtil.GetScreenBottomLeft();
                }
                break;

            /** 
             * @brief 目标右下
             * */
            case TargetType.BOTTOM_RIGHT: {
                    targetPos = Native2dScreenUtil.GetScreenBottomRight();
                }
                break;

            default: {
                    break;
                }
        }
        targetPos.x = targetPos.x + targetOffset.x;
        targetPos.y = targetPos.y + targetOffset.y;
        // z always comes from the target itself, so anchors and offsets only decide x and y.
        targetPos.z = effectTarget.position.z;
        return targetPos;
    }

    /** 
     * @brief 显示动画
     * */
    public override void show()
    {
        // With overshoot on, the target goes on past the resting point by 10% of the travel over
        // 0.2 s, then returns in 0.1 s, and showEnd waits for all three moves. Example: start x 2
        // and rest x 3 give diff 1, so it passes to x 3.1 and back, taking tweenTime + 0.3 s.
        if (showMoveBackEffect)
        {
            Vector3 finalPos = m_targetPos;
            Vector3 diff = (m_targetPos - m_appearPos);

            finalPos = m_targetPos + new Vector3(diff.x * 0.1f, diff.y * 0.1f, 0);
            Sequence ss = DOTween.Sequence();
            ss.Append(effectTarget.DOMove(m_targetPos, tweenTime).SetEase(easeShow));
            ss.Append(effectTarget.DOMove(finalPos, 0.2f));
            ss.Append(effectTarget.DOMove(m_targetPos, 0.1f));
            ss.Play().OnComplete(() => { showEnd(); });
        } else
        {
            effectTarget.DOMove(m_targetPos, tweenTime).SetEase(easeShow).OnComplete(() => { showEnd(); });
        }
    }

    /** 
     * @brief 获取消失动画坐标
     * */
    Vector3 getDisAppearPosition(Vector3 appearPos, Vector3 targetPos)
    {
        // For None the end point is the current position, so the tween only waits out
        // tweenTimeDisappear before its completion step.
        Vector3 disAppearPos = effectTarget.position;
        switch (disAppearType)
        {
            /** 
             * @brief 消失动画目标为显示动画的中心点
             * */
            case DisAppearType.AppearPoint: {
                    disAppearPos = appearPos;
                    break;
                }
            /** 
             * @brief 消失动画目标为显示动画的对称点
             * */
            case DisAppearType.OppositeAppearPoint: {
                    // Mirrors the start point through the resting point. Example: start x 2 and
                    // rest x 3 send it out toward x 4.
                    Vector3 diff = (targetPos - appearPos);
                    disAppearPos = targetPos + diff;
                    break;
                }
            default: {
                    break;
                }
        }
        return disAppearPos;
    }

    /** 
     * @brief 消失动画
     * */
    public override void disAppear()
    {
        Vector3 disAppearPos = getDisAppearPosition(m_appearPos, m_targetPos);
        // The object is hidden and destroyed only after the move finishes, and only when
        // disAppearAffterEffect is set.
        effectTarget.DOMove(disAppearPos, tweenTimeDisappear).SetEase(easeDisappear).OnComplete(() => {
            if (disAppearAffterEffect)
            {
                effectTarget.gameObject.SetActive(false);
                // Destroys the parent, not the target; a target at the root goes itself.
                Destroy(effectTarget.parent ? effectTarget.parent.gameObject : effectTarget.gameObject);
            }
        });
    }
}
