/*
 * Runs a popup in which the player taps five big gems and four small gems. The first tap hides the
 * pulsing hand hint. Each tap flies that gem to its matching counter through a tween sequence. The
 * counter is incremented and its remaining count updated only when the sequence completes. The
 * completion that brings both totals to full closes the popup after 1 s; on close, the crown
 * page's gem bar and small gem are shown.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GemPopUp : BasePopUp {

    public Sprite[] gems;

    public Transform hand;

    public Transform bottomBigGem;
    public Transform bottomSmallGem;

    private int m_smallGem;
    private int m_bigGem;
    private Transform m_bottomGem;
    private bool m_isHandShow = true;

    protected override void OnShow() {
        base.OnShow();
        hand.gameObject.SetActive(true);
        hand.DOScale(Vector3.one * 0.6f, 0.8f).SetLoops(-1, LoopType.Yoyo);
        AudioManager.Instance.PlaySoundEffect("Voice/Level2/treasure", 1f, 0f);
    }

    public void OnClickGem(Transform gem) {
        // Taps are ignored only once both totals are reached. Gems still in flight have not been
        // counted yet, so taps made during a flight are still accepted.
        if (m_bigGem == 5 && m_smallGem == 4) {
            Debug.Log("return");
            return;
        }
        // The touch scaling on the tapped gem is turned off so it does not react while it is
        // flying.
        gem.GetComponent<UITouchScale>().enabled = false;
        if (m_isHandShow) {
            m_isHandShow = false;
            hand.gameObject.SetActive(false);
        }

        // If the tag matches neither case, m_bottomGem keeps the counter chosen on the previous
        // tap.
        if (gem.tag == "BigGem") {
            m_bottomGem = bottomBigGem;
        } else if (gem.tag == "SmallGem") {
            m_bottomGem = bottomSmallGem;
        }

        // This gem's counter, kept for its completion even if another gem is tapped meanwhile.
        Transform bottomGem = m_bottomGem;
        // The sequence runs move (0.5 s), spin (0.2 s), grow (0.2 s) and shrink to zero (0.2 s),
        // so the gem is counted 1.1 s after the tap.
        Sequence seq = DOTween.Sequence();
        AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0.5f);
        ParticleSystem particle = ParticleManager.ParticlePlay("StepParticle", transform, gem.transform.position);
        particle.transform.localScale = Vector3.one;
        seq.Append(gem.DOMove(m_bottomGem.position, 0.5f));
        seq.Append(gem.DOLocalRotate(new Vector3(0f, 0f, 360f), 0.2f, RotateMode.FastBeyond360));
        seq.Append(gem.DOScale(Vector3.one * 1.2f, 0.2f));
        seq.Append(gem.DOScale(Vector3.zero, 0.2f)).Play().OnComplete(() => {
            if (gem.tag == "BigGem") {
                gem.GetComponent<Image>().sprite = gems[0];
                m_bigGem++;
                // The text shows how many remain: after the second big gem it reads 5 − 2 = 3.
                bottomBigGem.Find("Text").GetComponent<Text>().text = (5 - m_bigGem).ToString();
            } else if (gem.tag == "SmallGem") {
                gem.GetComponent<Image>().sprite = gems[1];
                m_smallGem++;
                bottomSmallGem.Find("Text").GetComponent<Text>().text = (4 - m_smallGem).ToString();
            }
            gem.GetComponent<Image>().SetNativeSize();
            Destroy(gem.gameObject);
            ParticleManager.ParticlePlay("SelectParticle", bottomGem, bottomGem.position);
            // Only the completion that makes both counts full reaches this branch, so the close
            // listener is added once.
            if (m_bigGem == 5 && m_smallGem == 4) {
                CloseDelay(1f);
                ParticleManager.ParticlePlay("PopupParticle", transform, transform.position);
                AudioManager.Instance.PlaySoundEffect("Effect/theStarsFlash", 1f, 0f);
                // The listener runs when the popup finishes closing and passes control to the
                // crown page's UI.
                onCloseEvent.AddListener(() => {
                    CrownPageManager.Instance.uiController.ShowGemBar();
                    CrownPageManager.Instance.pageViewController.smallGem.gameObject.SetActive(true);
                    AudioManager.Instance.PlaySoundEffect("Voice/Level2/crown", 1f, 0.5f);
                });
            }
        });

    }
}
