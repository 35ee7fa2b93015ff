/*
 * Overlay for a locked map scene that stretches over its parent, fades in a dark mask, pops in a
 * pulsing lock button and opens an IAP popup offering a video unlock. A video unlock saves the
 * scene as unlocked before removing the overlay, while an "event_unlock_level" message removes it
 * directly. Removal shrinks the lock, fades the mask, fires removed and destroys the object.
 * Instance refers to the most recently started overlay until one is removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScenLockedController : MonoBehaviour
{
    public static ScenLockedController Instance;
    private Tween m_yoyoTween;
    public Image mask;
    public Transform lockBtn;
    [HideInInspector]
    public string unlockId;

    public System.Action removed;

    /// <summary>
    /// Designed lock scale, read before the lock is zeroed so the pop-in and the pulse have a
    /// target size.
    /// </summary>
    private Vector3 m_LockSc;

    IEnumerator Start()
    {
        (transform as RectTransform).offsetMin = new Vector2(0, 0);
        (transform as RectTransform).offsetMax = new Vector2(0, 0);

        Instance = this;

        m_LockSc = lockBtn.localScale;

        mask.color = new Color(0, 0, 0, 0);
        lockBtn.localScale = Vector3.zero;
        // Clicks are ignored until the intro has finished and the first popup has opened.
        lockBtn.GetComponent<Button>().enabled = false;
        yield return mask.DOFade(0.7f, 0.25f).WaitForCompletion();
        yield return lockBtn.DOScale(m_LockSc, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();

        // Pulses to 110% endlessly; OnClickLock treats this tween being non-null as meaning the
        // lock is still active.
        m_yoyoTween = lockBtn.transform.DOScale(m_LockSc * 1.1f, 1f).SetLoops(-1, LoopType.Yoyo);

        yield return new WaitForSeconds(0.25f);
        ShowVideoAlert();
        
        lockBtn.GetComponent<Button>().enabled = true;

        // Subscribed only after the intro. Remove and OnDestroy unsubscribe.
        Messenger.AddListener("event_unlock_level", Remove);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("event_unlock_level", Remove);
    }

    private void ShowVideoAlert()
    {
        string prefab = "MiniIapPopup";
        Transform miniObj = GameObject.Instantiate<Transform>(Resources.Load<Transform>(prefab)) as Transform;
        miniObj.SetParent(transform.parent);
        miniObj.localScale = Vector3.one;
        miniObj.localPosition = Vector3.zero;
        IapPopUp iapPopUp = miniObj.GetComponent<IapPopUp>();
        iapPopUp.shopType = IapPopUp.IapShopType.Full_Level;
        iapPopUp.SetVideoUnlockCallback(unlockId, OnUnlock);     //这里的unlockId是地图的mapPath
    }

    private void OnUnlock()
    {
        UnlockManager.instance.SaveMapSceneUnlocked(unlockId);
        Remove();
    }

    /// <summary>
    /// 跳转关卡
    /// </summary>
    public void OnClickMap()
    {
        Loading.Create("MapScene");
    }

    public void OnClickLock()
    {
        if (!this.enabled)
        {
            return;
        }

        // m_yoyoTween is null after Remove, so clicks during the removal animation do nothing.
        if (m_yoyoTween != null)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            ShowVideoAlert();
        }
    }

    public void Remove()
    {
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
        Messenger.RemoveListener("event_unlock_level", Remove);

        this.enabled = false;
        m_yoyoTween.Kill();
        m_yoyoTween = null;
        lockBtn.GetComponent<Button>().interactable = false;
        lockBtn.DOScale(0f, 0.4f).SetEase(Ease.InBack);
        // The mask begins fading at 0.3 s, near the end of the 0.4 s shrink, and the callback and
        // destruction follow when it completes.
        mask.DOFade(0f, 0.25f).SetDelay(0.3f).OnComplete(() =>
        {
            if (null != removed)
            {
                removed();
            }
            Destroy(this.gameObject);
            Instance = null;
        });
    }

}
