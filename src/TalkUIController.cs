/*
 * Dialog box that pops in, optionally loads a portrait, and types out text. The caller then calls
 * ShowNextBtn to offer a pulsing Next button, whose click runs onNext once and clears it. Hide
 * shrinks the box and deactivates the whole object. Reset empties and hides the box, text,
 * portrait and Next button, and it runs on Awake and after Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TalkUIController : SoundView
{
    public RectTransform dialogBox;
    public Image portrait;
    public RectTransform nextBtn;
    public Text text;
    public TypewriterEffect typeEffect;
    public Graphic mask;

    public System.Action onNext;

    #region Init
    void Awake()
    {
        Reset();
    }

    public void Reset()
    {
        dialogBox.gameObject.SetActive(false);
        text.text = string.Empty;
        text.gameObject.SetActive(false);
        portrait.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(false);
    }
    #endregion

    public void ShowDialog(string portraitUrl, string textInfo, string soundUrl = null)
    {
        OpenSound();

        dialogBox.gameObject.SetActive(true);

        // Scale is zeroed and earlier tweens are killed, so a call during a pop-in or hide
        // restarts the pop-in from nothing.
        dialogBox.transform.localScale = Vector3.zero;
        dialogBox.DOKill();
        dialogBox.DOScale(1, 0.5f).SetEase(Ease.OutBack);

        portrait.DOKill();
        portrait.transform.localScale = Vector3.zero;

        mask.gameObject.SetActive(true);

        // With a portrait, the text waits for the image to load, then 1 s of delay plus the 0.3 s
        // portrait scale; without one, it starts right away.
        if (portraitUrl != string.Empty)
        {
            StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, portraitUrl, portrait, () =>
            {
                portrait.gameObject.SetActive(true);
                portrait.rectTransform.DOScale(Vector3.one, 0.3f).SetDelay(1.0f).OnComplete(() =>
                {
                    text.gameObject.SetActive(true);
                    text.text = textInfo;
                    typeEffect.StartEffect();
                });
            }));
        }
        else
        {
            text.gameObject.SetActive(true);
            text.text = textInfo;
            typeEffect.StartEffect();
        }
    }

    #region HideAndNext
    public void ShowNextBtn()
    {
        nextBtn.gameObject.SetActive(true);
        nextBtn.transform.localScale = Vector3.zero;
        nextBtn.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            nextBtn.DOScale(Vector3.one * 1.2f, 1.0f).SetLoops(-1, LoopType.Yoyo);
            // The click listener is added only after the pop-in, so taps during it do nothing;
            // the one from an earlier dialog is dropped first.
            nextBtn.GetComponent<UITouchScale>().onTouchClick.RemoveListener(OnClickNext);
            nextBtn.GetComponent<UITouchScale>().onTouchClick.AddListener(OnClickNext);
        });
    }

    public void Hide()
    {
        CloseSound();

        mask.gameObject.SetActive(false);
        dialogBox.DOKill();
        // Reset and deactivation wait for the 0.5 s shrink, so the box stays visible while it
        // closes.
        dialogBox.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            Reset();
            transform.gameObject.SetActive(false);
        });
    }

    private void OnClickNext()
    {
        // Stops the endless pulse tween before the button is hidden.
        nextBtn.DOKill();
        nextBtn.gameObject.SetActive(false);
        if (null != onNext)
        {
            onNext();
        }
        // Cleared after the call, so each dialog's handler runs at most once.
        onNext = null;
    }
    #endregion
}
