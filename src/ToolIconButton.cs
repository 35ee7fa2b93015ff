/*
 * Turns a UI element into a tool icon that can be locked behind an in-app purchase or a rewarded
 * video. On Start it hooks an optional Toggle, asks UnlockManager whether the icon is unlocked,
 * and if not adds a lock image child and makes the toggle non-interactable. A click on a locked
 * icon opens the matching purchase or video popup. A successful video unlock runs OnUnlock, which
 * clears the lock, saves the unlock and plays a small effect. When unlocked, onClickEvent fires on
 * click if there is no Toggle, or on the toggle's off-to-on change if there is one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;


public class ToolIconButton : MonoBehaviour, IPointerClickHandler
{
    [Header("Unlock Setting")]
    public string id;

    public LockType lockType;

    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Decora;

    public Sprite iapUnlockSprite;

    public Sprite adUnlockSprite;

    public Material unlockMat;

    public Vector2 lockImgPos;

    public float lockImgScale = 1;

    [Header("Call Funtions")]
    [SerializeField]
    private UnityEvent m_onClick = new UnityEvent();
    public UnityEvent onClickEvent
    {
        get { return m_onClick; }
    }

    private Toggle m_tg;

    /// <summary>
    /// Last value seen from the toggle. It lets OnToggleChange tell a real switch-on from a repeat.
    /// </summary>
    private bool m_tg_default;

    private Image m_lockImg;

	// Use this for initialization
	void Start () {
        m_tg = GetComponent<Toggle>();
        if (m_tg)
        {
            m_tg.onValueChanged.AddListener(OnToggleChange);
            m_tg_default = m_tg.isOn;
        }

        if (lockType != LockType.None)
        {
            // Any lock type other than Iap, so Video, gets the ad sprite. OnPointerClick later
            // compares against that sprite.
            Sprite tsprite = lockType == LockType.Iap ? iapUnlockSprite : adUnlockSprite;

            if (!UnlockManager.instance.GetSideIconUnlockStatus(this))
            {
                GameObject g = new GameObject("lockImg");
                m_lockImg = g.AddComponent<Image>();
                m_lockImg.raycastTarget = false;
                m_lockImg.sprite = tsprite;
                m_lockImg.material = unlockMat;
                m_lockImg.rectTransform.SetParent(transform);
                // The small negative z keeps the lock image just in front of the icon in local
                // space.
                m_lockImg.transform.localPosition = new Vector3(lockImgPos.x, lockImgPos.y, -0.01f);
                m_lockImg.transform.localScale = Vector3.one * lockImgScale;
                m_lockImg.SetNativeSize();
                if (m_tg)
                    m_tg.interactable = false;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (m_lockImg != null && lockType != LockType.None)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            if (lockType == LockType.Video && m_lockImg.sprite == adUnlockSprite)
            {
                // Clicks that end a drag, for example a scroll, do not open a popup.
                if (!eventData.dragging)
                {
                    ShowVideoAlert();
                }
            }
            else if (lockType == LockType.Iap && m_lockImg.sprite == iapUnlockSprite)
            {
                if (!eventData.dragging)
                {
                    ShowIapPopUp();
                }
            }
        } else {
            // With a Toggle, the click event comes only through OnToggleChange, so it is not also
            // raised here.
            if(m_tg==null)
                onClickEvent.Invoke();
        }
    }

    void ShowVideoAlert()
    {
        IapPopUp iap = BasePopUp.Show<IapPopUp>("MiniIapPopup");
        iap.shopType = iapShopType;
        iap.SetVideoUnlockCallback(id, OnUnlock);
    }

    void ShowIapPopUp()
    {
        // The popup is loaded by resource name and placed under the object tagged Canvas, at the
        // origin with unit scale. No unlock callback is attached on this path.
        var popup = Instantiate(Resources.Load<Transform>("IapPopUp"));
        popup.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
        popup.localScale = Vector3.one;
        popup.localPosition = Vector3.zero;
    }

    void OnUnlock()
    {
        Unlock();
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
        Transform particle = Instantiate(Resources.Load<Transform>("IconParticle"));
        particle.transform.SetParent(transform);
        particle.transform.localScale = Vector3.one;
        particle.transform.localPosition = Vector3.zero;
        Destroy(particle.gameObject, 1);
        // The scale is read when the tweens are built. With a scale of 1, the icon grows to 1.2
        // over 0.2 s and then returns to 1 over 0.2 s.
        Sequence s = DOTween.Sequence();
        s.Append(transform.DOScale(transform.localScale.x + 0.2f, 0.2f));
        s.Append(transform.DOScale(transform.localScale.x, 0.2f));
        s.Play();
    }

    /// <summary>
    /// Passing false clears the lock visuals without recording the unlock again with UnlockManager.
    /// </summary>
    public void Unlock(bool save = true)
    {
        if (save)
        {
            UnlockManager.instance.SaveSideIconUnlock(this);
        }
        if (m_lockImg)
            Destroy(m_lockImg.gameObject);
        if (m_tg)
            m_tg.interactable = true;
        m_lockImg = null;
    }

    void OnToggleChange(bool isOn)
    {
        // Example with the toggle starting on: turning it off only updates the stored value, and
        // turning it on again raises onClickEvent.
        if (isOn && m_tg_default!=isOn)
        {
            onClickEvent.Invoke();
        }
        
        m_tg_default = isOn;
    }

    public enum LockType
    {
        None,
        Iap,
        Video
    }
}
