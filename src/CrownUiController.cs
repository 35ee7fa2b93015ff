/*
 * Drives the slide-in and slide-out animations of this level's UI panels with DOTween.
 * ShowFirstSmallBar is a coroutine: the small bar slides in, its children follow one by one, and
 * then the progress bar drops in. The hide methods slide panels off screen; HideProgressBar
 * destroys the slider when its tween ends. ChestToolEnable brightens and unlocks the last tool
 * once five tools are finished. ShowGemBar raises the gem bar while the first bar slides out and
 * is deactivated.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CrownUiController : LevelUIController {

    public RectTransform firstSmallBar;
    public Slider progressSlider;
    public RectTransform gemBar;

    public BaseTool chestTool;

    public IEnumerator ShowFirstSmallBar() {
        BlockLayer.Show("BlockLayer2");
        firstSmallBar.gameObject.SetActive(true);
        // Each child is pushed 200 left before the bar moves, so the +200 tween below returns it
        // to where it started and the net change is zero.
        for (int i = 0; i < firstSmallBar.childCount; i++) {
            RectTransform rect = firstSmallBar.GetChild(i) as RectTransform;
            Vector2 position = rect.anchoredPosition;
            position.x -= 200f;
            rect.anchoredPosition = position;
        }
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.1f);
        // Yielding on WaitForCompletion holds the coroutine until the bar has reached x = 85, so
        // the children only start moving after the bar has settled.
        yield return firstSmallBar.DOAnchorPosX(85f, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        for (int i = 0; i < firstSmallBar.childCount; i++) {
            RectTransform rect = firstSmallBar.GetChild(i) as RectTransform;
            // Child tweens are started without waiting for them. The 0.1 s pause between starts
            // staggers them: three children start at 0, 0.1 and 0.2 s, and their 0.3 s tweens
            // overlap.
            rect.DOAnchorPosX(rect.anchoredPosition.x + 200f, 0.3f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common3", 1f, 0.3f);
            yield return new WaitForSeconds(0.1f);
        }
        // The block layer is removed only after the last child has started, and then the progress
        // bar is brought in.
        BlockLayer.Remove(0f);
        ShowProgressBar();
    }

    public void HideFirstSmallBar() {
        // Running tweens on the bar are killed first, so a slide-in still in progress does not
        // fight the slide-out.
        firstSmallBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);
        firstSmallBar.DOAnchorPosX(-110f, 0.8f).SetDelay(0.9f).SetEase(Ease.InBack);
    }

    private void ShowProgressBar() {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0f);
        (progressSlider.transform as RectTransform).DOAnchorPosY(-100f, 0.65f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// The slider is destroyed once it is off screen, so after this call it can no longer be shown
    /// or hidden.
    /// </summary>
    public void HideProgressBar() {
        (progressSlider.transform as RectTransform)
            .DOAnchorPosY(50f, 0.65f)
            .SetDelay(0.5f)
            .SetEase(Ease.InBack)
            .OnComplete(() => {
                Destroy(progressSlider.gameObject);
            });
    }

    public void ChestToolEnable() {
        // The check is for exactly five finished tools. It assumes the last Image under the path
        // and the last tool are the chest's.
        if (toolsFinishedCount == 5) {
            Image[] images = GameObject.Find("Canvas/Left_Anchor/FirstBar/Circle").GetComponentsInChildren<Image>();
            images[images.Length - 1].color = Color.white;
            tools[tools.Length - 1].GetComponent<Image>().raycastTarget = true;
            tools[tools.Length - 1].transform.GetChild(0).GetComponent<Image>().raycastTarget = true;
            tools[tools.Length - 1].transform.GetChild(0).GetComponent<Image>().color = Color.white;
        }
    }

    public void ShowGemBar() {
        gemBar.DOAnchorPosY(220f, 0.5f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0f);
        // The first bar is deactivated only after it has slid off screen.
        firstBar.DOAnchorPosX(-110f, 0.5f).SetEase(Ease.InBack).OnComplete(() => {
            firstBar.gameObject.SetActive(false);
        });
    }
}
