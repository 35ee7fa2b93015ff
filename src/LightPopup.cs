/*
 * Runs a three-stage lighting minigame inside a popup, with numText counting down what is left in
 * each stage. Placing nine candles on the plate brings in the candle stage. Nine hits there bring
 * in the match stage. Hovers in the match stage strike the match by dragging from one match point
 * to the other, then light nine wicks. Each stage's ninth hit slides the finished object out and
 * the next one in. The strike and lit state lives in m_targetPoint, m_checkEnable and
 * m_lightEnable: OnMacthHover sets it, OnHoverOut clears the strike, and OnEndTool clears both.
 * After the ninth wick the popup closes and the party page gets its new light.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LightPopup : BasePopUp
{
    public Transform plate;

    public Transform match;
    public Transform candle;
    public Text numText;

    public Transform hand;
    public Transform fire;
    public Transform matchBox;
    public Transform matchPoint1;
    public Transform matchPoint2;

    /// <summary>
    /// Candles placed on the plate so far; the counter shows 9 minus this value.
    /// </summary>
    private int m_candleCount = 0;
    /// <summary>
    /// Hits made in the candle stage; it drives the same 9-minus countdown.
    /// </summary>
    private int m_lightCount = 0;

    /// <summary>
    /// World-space radius within which the tool's trigger point counts as touching a match point.
    /// </summary>
    private float m_distance = 0.2f;

    private CollisionTriggerTool m_lightTool;

    public ParticleSystem firePartcle;


    /// <summary>
    /// The match point the strike must reach, which is always the one opposite the point where the
    /// drag began; null when no strike is in progress.
    /// </summary>
    private Transform m_targetPoint;
    /// <summary>
    /// True once a drag has started within m_distance of either match point.
    /// </summary>
    private bool m_checkEnable = false;
    /// <summary>
    /// True after a completed strike has lit the match; from then on, hovers light wicks.
    /// </summary>
    private bool m_lightEnable = false;
    /// <summary>
    /// Wicks lit so far; the ninth ends the popup.
    /// </summary>
    private int m_lightCandleCount = 0;


    /// <summary>
    /// Slides the plate to local x 0 over 0.5 s. Only after it arrives do the looping hand hint and
    /// the shaking counter appear, so the hint points at a plate that is already in place.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlaySoundEffect("Voice/Level5/candle",1, 0);
        plate.gameObject.SetActive(true);
        plate.DOLocalMoveX(0,0.5f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            hand.gameObject.SetActive(true);
            hand.DOMove(plate.position, 1).SetLoops(-1);

            numText.gameObject.SetActive(true);
            ShakeAnim(numText.transform);
        });
    }
    /// <summary>
    /// Kills the hand's tweens before hiding it so the infinite DOMove loop started in OnShow or by
    /// the match hint does not keep running.
    /// </summary>
    public void HideHand()
    {
        if (hand.gameObject.activeSelf)
        {
            hand.DOKill();
            hand.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Append returns the sequence itself, so SetLoops(5) repeats the whole right-left swing: 0.3 s
    /// per swing, 1.5 s in all. The final reset puts the rotation back to zero after the last -18
    /// degree step.
    /// </summary>
    private void ShakeAnim(Transform target)
    {
        Sequence squence = DOTween.Sequence();
        squence.Append(target.DOLocalRotate(new Vector3(0, 0, 18), 0.15f));
        squence.Append(target.DOLocalRotate(new Vector3(0, 0, -18), 0.15f)).SetLoops(5);
        squence.Play().OnComplete(() => { target.localEulerAngles = Vector3.zero; });
    }

    /// <summary>
    /// The plate child with the same name as the dragged candle is shown, and the dragged copy is
    /// destroyed. After the fourth candle, for example, the text reads 5. On the ninth, the plate
    /// leaves and the counter is reset to "9" for the candle stage while the candle slides in.
    /// </summary>
    public void OnCandleHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        var target = plate.Find(tool.gameObject.name);
        target.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("Effect/Water Drop", 1, 0);
        ParticleManager.ParticlePlay("StepParticle", target, target.position);
        Destroy(tool.gameObject);
        m_candleCount++;
        numText.text = (9 - m_candleCount).ToString();
        if (m_candleCount == 9)
        {
            plate.DOLocalMoveX(-800, 0.5f).SetEase(Ease.InSine).OnComplete(() =>
            {
                plate.gameObject.SetActive(false);
                numText.text = "9";
                ShakeAnim(numText.transform);
            });
            candle.gameObject.SetActive(true);
            candle.DOLocalMoveX(0, 0.8f).SetEase(Ease.OutSine);
        }
    }

    /// <summary>
    /// Ends the drag and subscribes OnToolBack so the tool's default image comes back when it has
    /// tweened home. Destroying the hit collider component, while its Image is enabled, keeps that
    /// spot from counting twice.
    /// </summary>
    public void OnLightHover(CollisionTriggerTool tool)
    {
        tool.tool_default_Image.gameObject.SetActive(false);
        tool.drager.OnEndDrag(null);
        tool.drager.OnTweenOverAction += OnToolBack;
        tool.currentCollider.transform.GetComponent<Image>().enabled = true;
        
        m_lightCount++;
        m_lightTool = tool;
        AudioManager.Instance.PlaySoundEffect("Effect/Water Drop", 1, 0);
        ParticleManager.ParticlePlay("StepParticle", tool.currentCollider.transform, tool.currentCollider.transform.position);
        Destroy(tool.currentCollider);
        numText.text = (9 - m_lightCount).ToString();
        // At nine hits the candle leaves and hides the counter. The match then slides in, and the
        // hand hint loops from matchPoint1 to matchPoint2 to show the strike motion.
        if (m_lightCount == 9)
        {
            candle.DOLocalMoveX(-800, 0.5f).SetEase(Ease.InSine).OnComplete(() =>
            {
                candle.gameObject.SetActive(false);
                numText.gameObject.SetActive(false);

            });
            match.gameObject.SetActive(true);
            match.DOLocalMoveX(0, 0.8f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                hand.gameObject.SetActive(true);
                hand.position = matchPoint1.position;
                hand.DOMove(matchPoint2.position, 1).SetLoops(-1);
            });
        }
    }

    /// <summary>
    /// Relies on m_lightTool, which holds the tool from the latest OnLightHover call.
    /// </summary>
    private void OnToolBack(UGUIDrag drag)
    {
        m_lightTool.tool_default_Image.gameObject.SetActive(true);
    }

    /// <summary>
    /// One hover can pass through three phases in order: start a strike near either match point,
    /// then spark and test for the opposite point, then light wicks once the match is lit.
    /// </summary>
    public void OnMacthHover(CollisionTriggerTool tool)
    {
        if (!m_checkEnable)
        {
            CheckDragBegin(tool.drager.triggerPos.position);
        }

        if (m_checkEnable)
        {
            ParticleManager.ParticlePlay("Spark", this.transform, tool.drager.triggerPos.position);
            // Reaching the opposite point lights the match and clears the strike state. It also
            // points the tool's collider container at fire, so the following hovers test against
            // the wick colliders.
            if (CheckHitTarget(tool.drager.triggerPos))
            {
                AudioManager.Instance.PlaySoundEffect("Tools/match",1f);
                firePartcle.gameObject.SetActive(true);
                firePartcle.Play();
                m_targetPoint = null;
                m_checkEnable = false;
                m_lightEnable = true;
                tool.collidersContainer = fire;
                tool.UpdateContainer();
            }
        }

        // Any collider other than the one named "Col" is treated as a wick: its particle plays and
        // its collider is destroyed so each wick counts once.
        if (m_lightEnable && tool.currentCollider.gameObject.name != "Col")
        {
            tool.currentCollider.transform.GetComponent<ParticleSystem>().Play();
            tool.currentCollider.enabled = false;
            Destroy(tool.currentCollider);
            m_lightCandleCount++;
            // On the ninth wick the popup closes after 1 s. The close listener fades the page's
            // dark mask, swaps in the light sprite and finishes the page's light tool.
            if (m_lightCandleCount == 9)
            {
                StartCoroutine(PopupFinish(tool));
                CloseDelay(1);
                onCloseEvent.AddListener(() =>
                {
                    PartyDecorationPageManager.Instance.pageViewController.darkMask.DOFade(0, 0.5f).SetDelay(0.5f);
                    PartyDecorationPageManager.Instance.pageViewController.ChangeLight();
                    
                    PartyDecorationPageManager.Instance.uiController.lightTool.FinishTool();
                });
            }

        }
    }

    /// <summary>
    /// Waits 0.3 s, ends the drag and plays the celebration effects, and stops the flame. After 1.3
    /// s more it hides the wick container.
    /// </summary>
    IEnumerator PopupFinish(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.3f);
        tool.drager.OnEndDrag(null);
        ParticleManager.ParticlePlay("PopupParticle", transform, transform.position);
        AudioManager.Instance.PlaySoundEffect("Effect/theStarsFlash");
        if (firePartcle.isPlaying)
        {
            firePartcle.Stop();
        }
        yield return new WaitForSeconds(1.3f);
        fire.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both points are tested, so a trigger 0.1 from matchPoint1 targets matchPoint2. If the
    /// trigger is within 0.2 of both points, the second test wins and the target becomes
    /// matchPoint1.
    /// </summary>
    private void CheckDragBegin(Vector3 toolTriggerPos)
    {
        bool isDistanceFormPoint1 = Vector3.Distance(matchPoint1.position, toolTriggerPos) <
                                    m_distance;

        if (isDistanceFormPoint1)
        {
            m_targetPoint = matchPoint2;
            m_checkEnable = true;
        }
        bool isDistanceFormPoint2 = Vector3.Distance(matchPoint2.position, toolTriggerPos) <
                                    m_distance;
        if (isDistanceFormPoint2)
        {
            m_targetPoint = matchPoint1;
            m_checkEnable = true;
        }
    }

    /// <summary>
    /// Returns false when no strike has begun; otherwise true only within m_distance of the target
    /// point.
    /// </summary>
    private bool CheckHitTarget(Transform triggerPos)
    {

        if ( m_targetPoint == null)
        {
            return  false;
        }
        if (Vector3.Distance(m_targetPoint.position, triggerPos.position) < m_distance)
        {
           return true;
        }
        return false;
    }

    

    /// <summary>
    /// Puts the tool's collider container back to matchBox and clears the lit state, so the next
    /// drag must strike again. m_lightCandleCount is kept, so wicks already lit still count.
    /// </summary>
    public void OnEndTool(CollisionTriggerTool tool)
    {
        m_checkEnable = false;
        m_lightEnable = false;
        m_targetPoint = null;
        if (firePartcle.isPlaying)
        {
            firePartcle.Stop();
        }
        tool.collidersContainer = matchBox;
        tool.UpdateContainer();
    }

    /// <summary>
    /// Leaving the collider cancels a strike in progress but leaves an already lit match lit.
    /// </summary>
    public void OnHoverOut()
    {
        m_checkEnable = false;
        m_targetPoint = null;
    }
}
