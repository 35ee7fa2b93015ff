/*
 * Drives a draggable tool icon in a UI scene. It links pointer input, a sibling UGUIDrag component
 * and an optional parent PageView, so a drag either moves the tool or scrolls the page. Start
 * caches the image's rest pose and subscribes to the drag callbacks. Those callbacks swap sprites,
 * tween the top and bottom images, play and stop sounds, and show or hide tips. Tools can be
 * locked behind a video or IAP prompt through UnlockManager; tools sharing a groupId are locked
 * and unlocked together. FinishTool fires a one-time completion event.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;
using Spine;
using UnityEngine.EventSystems;

#region ... BaseTool
public class BaseTool : MonoBehaviour, IPointerClickHandler, IDragHandler, IEndDragHandler, IBeginDragHandler, ICanvasRaycastFilter
{
    public const string EVENT_TOOL_DONE = "event_tool_done";

    /// <summary>
    /// Static slot shared by every instance; nothing in this class reads or writes it.
    /// </summary>
    public static BaseTool currentTool;

    public bool keepStatus;
	public string id;

    public string groupId;
    public LockType lockType;
    [Header("Unlock Settting")]
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Level;
    public Sprite iapUnlockSprite;
    public Sprite adUnlockSprite;
    public Material unlockMat;
    /// <summary>
    /// Local offset of the lock badge. SetLocked multiplies it by lockImgScale, so (10, 20) with
    /// scale 2 places the badge at (20, 40).
    /// </summary>
    public Vector2 lockImgPos;
    public float lockImgScale = 1f;

    [Header("Images")]
    public Image tool_default_Image;
    public Image tool_bottom_img;
    public Sprite tool_used_sprite;
    public Image tool_top_img;
    /// <summary>
    /// Added to the top image's cached local position when a drag begins, so the top piece slides
    /// away from the tool by this amount.
    /// </summary>
    public Vector2 offSet;

    public Transform toolSkeleton;
    public string animName;
    public bool dragBeginAnimShow = false;
 
    [Header("Anim")]
    public bool enableClickAnim = false;    // enable jump Anim
    public float jumpHeight = 25f;          // click jump height
    public float rotateAngle = 15f;         // drag tool rotate angle
    [Header("Edge Flip")]
    public bool canEdgeFlip = false;
    /// <summary>
    /// Width in screen pixels of the left and right bands where FlipTool mirrors or restores the
    /// tool image.
    /// </summary>
    public float edgeDistance = 20f;
    /// <summary>
    /// Called with this tool when a non-looping skeleton animation raises its Complete event.
    /// </summary>
    public Action<BaseTool> animationFinishAction;

    [Header("Sound AudioClip")]
    public AudioClip clickToolSound;
    public AudioClip startDragSound;
    public AudioClip startDragVoice;
    public AudioClip dragingToolSound;
    public AudioClip endDragSound;

   
    public string clickToolSoundPath;
    /// <summary>
    /// Each sound has a clip field and a path field; the clip wins when both are set, and the path
    /// is the fallback.
    /// </summary>
    public string startDragSoundPath = "Tools/Common/start_drag";
    public string startDragVoicePath;
    public string dragingToolSoundPath;
    public string endDragSoundPath = "Tools/Common/end_drag";
    public string toolAnimSoundPath;
    public string toolFinishSoundPath;

    [Header("Tips")]
    public GameObject dragDestroyTip;
    public GameObject dragHideTip;
    public GameObject draggingTip;
    public Transform[] draggingTips;
    /// <summary>
    /// Seconds after a drag begins before HideTips turns the dragging tips off; zero or less keeps
    /// them until the drag ends.
    /// </summary>
    public float hideDragginTipsTime = 3f;

    [Header("Call Functions")]
    [SerializeField]
    protected UnityEvent m_OnToolPreStart = new UnityEvent();
    public UnityEvent onToolPreStart
    {
        get { return m_OnToolPreStart; }
    }
    [SerializeField]
    protected UnityEvent m_OnToolStart = new UnityEvent();
    public UnityEvent onToolStart
    {
        get { return m_OnToolStart; }
    }
    [SerializeField]
    protected UnityEvent m_OnToolEnd = new UnityEvent();
    public UnityEvent onToolEnd
    {
        get { return m_OnToolEnd; }
    }

    [SerializeField]
    protected UnityEvent m_OnToolClick = new UnityEvent();
    public UnityEvent onToolClick
    {
        get { return m_OnToolClick; }
    }

    public UnityEvent onToolFinish = new UnityEvent();

    protected Sprite m_tool_default_sprite;
    public Sprite cacheDefaultSprite
    {
        get { return m_tool_default_sprite; }
    }

    protected UGUIDrag m_drag;
    public UGUIDrag drager
    {
        get { return m_drag; }
    }

    protected UnityEngine.UI.PageView m_pageView;
    /// <summary>
    /// Rest pose of tool_default_Image captured in Start. ResetAnim, PlayJumpAnim, PlayRotateAnim
    /// and FlipTool all return to or build on these values.
    /// </summary>
    protected Vector3 m_cacheToolScale;
    protected Vector3 m_cacheDefaultPos;
    public Vector3 cacheDefaultPos
    {
        get { return m_cacheDefaultPos; }
    }

    protected Vector3 m_cacheDefaultRotate;
    public Vector3 cacheDefaultRotate
    {
        get { return m_cacheDefaultRotate; }
    }
    /// <summary>
    /// Handle returned by PlayMusic for the looping drag sound. StopSounds stops it and clears it,
    /// and null means nothing is playing.
    /// </summary>
    protected string m_dragingToolSoundId;
    protected Vector3 m_cacheTopImgPos;
    public Vector3 cacheTopImagPos
    {
        get { return m_cacheTopImgPos; }
    }
    protected Vector3 m_cacheTopImgRotate;

    protected Image m_lockImg;
    public Image lockImg
    {
        get { return m_lockImg; }
        set { m_lockImg = value; }
    }

    /// <summary>
    /// Set by SetLocked on the other members of the same group, pointing them at the member that
    /// holds the lock badge.
    /// </summary>
    BaseTool m_groupTool;
    public BaseTool groupTool
    {
        set { m_groupTool = value; }
    }

    protected string m_toolName;
    public string toolName
    {
        get { return m_toolName; }
    }
    protected bool m_isToolFinished;
    public bool isToolFinished
    {
        get { return m_isToolFinished; }
    }
    /// <summary>
    /// True while the tool itself is being dragged or tweened back. While it is true,
    /// IsRaycastLocationValid rejects hits and OnEndDrag sends the page view back to its current
    /// page instead of ending a swipe.
    /// </summary>
    protected bool m_isDragTool;
    /// <summary>
    /// Counts drag starts so the start-drag voice plays only on the first two drags.
    /// </summary>
    private int m_VoiceTime;
    /// <summary>
    /// Set by OnBeginDrag and cleared by OnEndDrag or SetDragEnable(false). OnDrag ignores events
    /// while it is false.
    /// </summary>
    protected bool m_isDown;
    /// <summary>
    /// An empty string marks that no tool-animation loop sound is playing; changeToolAnim tests for
    /// exactly that value.
    /// </summary>
    protected string m_toolAnimSoundId = string.Empty;

    /// <summary>
    /// Caches the rest pose before subscribing to drag callbacks, which read it. The lock check
    /// runs last because SetLocked must be able to disable the UGUIDrag found here.
    /// </summary>
    protected virtual void Start()
    {
        m_toolName = gameObject.name;

        if (string.IsNullOrEmpty(id))
        {
            id = "tool_" + gameObject.name;
        }

        if (tool_default_Image)
        {
            m_cacheDefaultPos = tool_default_Image.rectTransform.anchoredPosition;
            m_cacheToolScale = tool_default_Image.transform.localScale;
            m_cacheDefaultRotate = tool_default_Image.transform.localEulerAngles;
            m_tool_default_sprite = tool_default_Image.sprite;
        }
        if (tool_top_img)
        {
            m_cacheTopImgPos = tool_top_img.transform.localPosition;
            m_cacheTopImgRotate = tool_top_img.transform.localEulerAngles;
        }
        m_pageView = GetComponentInParent<UnityEngine.UI.PageView>();

        m_drag = GetComponent<UGUIDrag>();
        if (m_drag)
        {
            m_drag.OnBeginDragAction += OnDragToolBegin;
            m_drag.OnEndDragAction += OnDragToolEnd;
            m_drag.OnDragAction += OnDragTool;
            m_drag.OnTweenOverAction += OnDragToolTweenOver;
            m_drag.OnTweenStartAction += OnDragToolTweenStart;
        }

        if (lockType != LockType.None)
        {
            bool isUnlocked = UnlockManager.instance.GetToolUnlockStatus(this);
            if (!isUnlocked)
            {
                SetLocked();
            }
        }
    }

    /// <summary>
    /// Reports whether a video badge applies. A tool that has its own badge checks its ad sprite. A
    /// grouped tool without a badge looks for a group member under the same parent that has both a
    /// badge and an ad sprite.
    /// </summary>
    public bool IsAdsUnlockType()
    {
        if (m_lockImg)
        {
            if (adUnlockSprite != null)
                return true;
        }
        else if (!string.IsNullOrEmpty(groupId))
        {
            BaseTool[] tools = transform.parent.GetComponentsInChildren<BaseTool>();
            foreach (BaseTool tool in tools)
            {
                if (tool != this && tool.groupId == groupId && tool.lockImg != null && tool.adUnlockSprite != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Opens the mini IAP popup and registers OnUnlock as the callback for a successful video
    /// unlock of this tool's id.
    /// </summary>
    private void ShowVideoAlert()
    {
        IapPopUp popUp = BasePopUp.Show<IapPopUp>("MiniIapPopup");
        popUp.shopType = iapShopType;
        popUp.SetVideoUnlockCallback(id,OnUnlock);
    }

    private void ShowIapPopUp()
    {
        // Loads the IapPopUp prefab from Resources and reparents it under the object tagged
        // "Canvas", then resets its scale and position so it sits centred at native size.
        Transform iapPopUp = (Instantiate(Resources.Load("IapPopUp")) as GameObject).transform;
        iapPopUp.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
        iapPopUp.localScale = Vector3.one;
        iapPopUp.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Runs after a video unlock. It saves the unlock, plays a key sound, and spawns a particle at
    /// the tool for 0.8 s. It then pulses the tool: a scale of 1 grows to 1.2 over 0.2 s and
    /// returns to 1 over another 0.2 s.
    /// </summary>
    private void OnUnlock()
    {
        Unlock();

        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock", 1f);
        Transform myTransform = (Instantiate(Resources.Load("IconParticle")) as GameObject).transform;
        myTransform.transform.SetParent(GameObject.Find("Canvas").transform);
        myTransform.transform.localScale = transform.localScale;
        myTransform.transform.position = transform.position;
        Destroy(myTransform.gameObject, 0.8f);
        
        Sequence seq = DOTween.Sequence();
        seq.Append(transform.DOScale(transform.localScale.x + 0.2f, 0.2f));
        seq.Append(transform.DOScale(transform.localScale.x, 0.2f));
        seq.Play();
    }

    /// <summary>
    /// Persists the unlock before changing visuals, so the next Start sees the tool as unlocked and
    /// does not call SetLocked.
    /// </summary>
    public void Unlock()
    {
        UnlockManager.instance.SaveToolUnlock(this);
        SetUnlocked();
    }

    /// <summary>
    /// Reverses SetLocked. The badge is destroyed only when an ad sprite exists, because SetLocked
    /// creates a badge only in that case. Dragging is re-enabled on this tool and on every group
    /// member under the same parent.
    /// </summary>
    public void SetUnlocked()
    {
        if (adUnlockSprite != null && m_lockImg)
        {
            Destroy(m_lockImg.gameObject);
            m_lockImg = null;
        }

        if (m_drag)
        {
            m_drag.enabled = true;
        }


        if (!string.IsNullOrEmpty(groupId))
        {
            BaseTool[] tools = transform.parent.GetComponentsInChildren<BaseTool>();
            foreach (BaseTool tool in tools)
            {
                if (tool != this && tool.groupId == groupId)
                {
                    var dragTool = tool.GetComponent<UGUIDrag>();
                    if (dragTool)
                    {
                        dragTool.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the badge only once, and only when an ad sprite is set. An ungrouped tool parents
    /// the badge to itself; a grouped tool parents it to the shared parent, so one badge covers the
    /// whole group. Every other group member loses dragging and records this tool as its groupTool.
    /// </summary>
    public void SetLocked()
    {
        if (adUnlockSprite != null && !m_lockImg)
        {
            GameObject lockImgGo = new GameObject("lockImg");
            m_lockImg = lockImgGo.AddComponent<Image>();
            // The badge must not block raycasts, so that OnPointerClick on the tool still receives
            // the tap that opens the unlock prompt.
            m_lockImg.raycastTarget = false;
            m_lockImg.sprite = adUnlockSprite;

            if (string.IsNullOrEmpty(groupId))
            {
                m_lockImg.rectTransform.SetParent(transform);
            }
            else
            {
                m_lockImg.rectTransform.SetParent(transform.parent);
            }
            m_lockImg.transform.localPosition = lockImgPos * lockImgScale;
            m_lockImg.transform.localScale = Vector3.one * lockImgScale;
            m_lockImg.SetNativeSize();
        }

        if (!string.IsNullOrEmpty(groupId))
        {
            BaseTool[] tools = transform.parent.GetComponentsInChildren<BaseTool>();
            foreach (BaseTool tool in tools)
            {
                if (tool != this && tool.groupId == groupId)
                {
                    var dragTool = tool.GetComponent<UGUIDrag>();
                    if (dragTool)
                    {
                        dragTool.enabled = false;
                    }
                    tool.groupTool = this;
                }
            }
        }

        if (m_drag)
        {
            m_drag.enabled = false;
        }
    }
    #region IPointerEvent implementations

    /// <summary>
    /// Accepts a drag only when the pointer moves upward within 60 degrees of vertical. A move of
    /// 10 right and 10 up gives -atan2(-10, -10) = 135 degrees, which is accepted. A move of 10
    /// right and 2 up gives about 169 degrees, which is rejected.
    /// </summary>
    protected virtual bool DragValidCheck(PointerEventData eventData)
    {
        float ang = -Mathf.Atan2((eventData.pressPosition.y - eventData.position.y), (eventData.pressPosition.x - eventData.position.x)) * 180 / Mathf.PI;
        if (eventData.delta.y > 0 && ang > 30 && ang < 150)
        {
            return true;
        }

        return false;
    }


    public virtual void ResetStatus()
    {

    }
    
    public virtual void InitStatus()
    {

    }

    /// <summary>
    /// Called by UGUIDrag when the tool starts moving. It handles tips, the used sprite, tweens,
    /// the start and loop sounds, the voice counter, the tip timer and the optional skeleton
    /// animation, in that order. The pre-start event fires before any of this and the start event
    /// near the end.
    /// </summary>
    protected virtual void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        m_OnToolPreStart.Invoke();
        if (dragDestroyTip)
        {
            Destroy(dragDestroyTip);
        }
        if (draggingTip)
        {
            draggingTip.SetActive(true);
        }
        if(dragHideTip)
        {
            dragHideTip.SetActive(false);
        }
        if(draggingTips != null)
        {
            foreach(var item in draggingTips)
            {
                if(item)
                {
                    item.gameObject.SetActive(true);
                }
            }
        }

        if (tool_used_sprite)
        {
            tool_default_Image.sprite = tool_used_sprite;
            tool_default_Image.SetNativeSize();
        }

        if (tool_bottom_img)
        {
            // Kills any running fade first, so a fade-in left over from the last tween-over cannot
            // fight this fade-out.
            tool_bottom_img.DOKill();

            tool_bottom_img.DOFade(0, 0.5f);
        }

        if (tool_top_img)
        {
            // Spins the top image twice while it slides by offSet; the move's completion kills the
            // spin and zeroes its world rotation.
            tool_top_img.transform.DOLocalRotate(new Vector3(0, 0, 360), 0.2f, RotateMode.FastBeyond360).SetLoops(2);
            tool_top_img.transform.DOLocalMove(new Vector3(m_cacheTopImgPos.x + offSet.x, m_cacheTopImgPos.y + offSet.y, 0), 0.5f).OnComplete(() =>   {
                tool_top_img.transform.DOKill();
                tool_top_img.transform.eulerAngles = Vector3.zero;
            } );
        }

        m_isDragTool = true;

        if (startDragSound)
        {
            AudioManager.Instance.PlaySoundEffect(startDragSound, 1f);
        }
        else if (!string.IsNullOrEmpty(startDragSoundPath)) 
        {
            AudioManager.Instance.PlaySoundEffect(startDragSoundPath, 1f);
        }

        if (dragingToolSound)
        {
            m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSound, 1f, true, false);
        }
        else if(!string.IsNullOrEmpty(dragingToolSoundPath))
        {
            m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSoundPath, 1f, true, false);
        }

        if (startDragVoice)
        {
            AudioManager.Instance.PlayMusic(startDragVoice, 1f, false, false);
        }
        else if(!string.IsNullOrEmpty(startDragVoicePath))
        {
            AudioManager.Instance.PlayMusic(startDragVoicePath, 1f, false, false);
        }
        // Counts up on every drag start. After the second drag both voice sources are cleared, so
        // neither the clip nor the path plays again.
        m_VoiceTime++;
        if(m_VoiceTime >=2 )
        {
            startDragVoice = null;
            startDragVoicePath = null;
        }

        m_OnToolStart.Invoke();
        if(hideDragginTipsTime > 0)
        {
            // Cancels the pending HideTips first, so repeated drags restart the countdown rather
            // than stacking several calls.
            CancelInvoke("HideTips");
            Invoke("HideTips", hideDragginTipsTime);
        }
        if (dragBeginAnimShow)
        {
            changeToolAnim(true, true);
        }
    }

    void HideTips()
    {
        if (draggingTip)
        {
            draggingTip.SetActive(false);
        }
        if (draggingTips != null)
        {
            foreach (var item in draggingTips)
            {
                if (item)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
    }

    protected virtual void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        FlipTool();
    }

    /// <summary>
    /// Mirrors the tool on the X axis near screen edges. With edgeDistance 20 on a 1080-pixel
    /// screen, x &lt; 20 flips it, x &gt; 1060 restores the cached scale, and positions in between
    /// keep the current facing.
    /// </summary>
    protected virtual void FlipTool()
    {
        //change tool scale
        if (canEdgeFlip)
        {
            if (Input.mousePosition.x < edgeDistance)
            {
                tool_default_Image.transform.localScale = new Vector3(-m_cacheToolScale.x, m_cacheToolScale.y, m_cacheToolScale.z);
            }
            else if (Input.mousePosition.x > (Screen.width - edgeDistance))
            {
                tool_default_Image.transform.localScale = m_cacheToolScale;
            }
        }
    }

    /// <summary>
    /// With a page view, m_isDragTool stays true after the drag is released and the page snaps
    /// back. OnDragToolTweenOver clears it later, so raycasts pass through the tool during the
    /// return tween. Without a page view the flag clears at once.
    /// </summary>
    protected virtual void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        HideDraggingTip();

        m_isDragTool = true;
        if (m_pageView)
        {
            m_pageView.GotoPage(m_pageView.currentPage, true);
        }
        else
        {
            m_isDragTool = false;
        }


        m_OnToolEnd.Invoke();

        StopSounds();

        
        if(dragBeginAnimShow)
        {
            changeToolAnim(false, true);
        }

        if (tool_top_img)
        {
            tool_top_img.transform.DOKill();

            // Kills the top image's earlier tweens and eases it back to its cached position over
            // 0.8 s, then zeroes its rotation.
            tool_top_img.transform.DOLocalMove(m_cacheTopImgPos, 0.8f) .OnComplete(() => {
                tool_top_img.transform.DOKill();
                tool_top_img.transform.eulerAngles = Vector3.zero;
            } );
        }
    }

    public void HideDraggingTip()
    {
        if (draggingTip)
        {
            draggingTip.SetActive(false);
        }
        if (draggingTips != null)
        {
            foreach (var item in draggingTips)
            {
                if (item)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Stops only the looping drag sound started in OnDragToolBegin; the one-shot start and end
    /// effects are left to finish.
    /// </summary>
    public void StopSounds()
    {
        if (!string.IsNullOrEmpty(m_dragingToolSoundId))
        {
            AudioManager.Instance.StopMusicByGUID(m_dragingToolSoundId);
            m_dragingToolSoundId = null;
        }
    }

    /// <summary>
    /// Fires when UGUIDrag begins tweening the tool back, so the end-drag sound matches the return
    /// motion rather than the release.
    /// </summary>
    protected virtual void OnDragToolTweenStart(UGUIDrag drag)
    {
       

       if (endDragSound)
        {
            AudioManager.Instance.PlaySoundEffect(endDragSound, 1f);
        }
        else if (!string.IsNullOrEmpty(endDragSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(endDragSoundPath, 1f);
        }
    }

    /// <summary>
    /// Runs when the return tween finishes. It restores the sprite cached in Start, fades the
    /// bottom image back in, clears m_isDragTool and turns raycasts back on for the drag graphic.
    /// </summary>
    protected virtual void OnDragToolTweenOver(UGUIDrag drag)
    {
        if (tool_used_sprite)
        {
            tool_default_Image.sprite = m_tool_default_sprite;
            tool_default_Image.SetNativeSize();
        }

        if (tool_bottom_img)
        {
            tool_bottom_img.DOFade(1, 0.5f);
        }

        m_isDragTool = false;
		m_drag.GetComponent<Graphic>().raycastTarget = true;
    }

    /// <summary>
    /// A locked tool (a badge exists and the lock type is not None) plays a button sound. It opens
    /// the popup that matches the lock type, but only when the badge shows that lock's sprite and
    /// no drag is in progress.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (m_lockImg != null && lockType != LockType.None)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            if (lockType == LockType.Video && m_lockImg.sprite == adUnlockSprite)
            {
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
        }
        else
        {
            // A slight drag still counts as a tap. For example, a frame delta of 0.5 px with the
            // pointer 8 px from the press point passes, while 15 px from the press point does not.
            if (!eventData.dragging || (eventData.delta.magnitude < 1.1f && Vector2.Distance(eventData.pressPosition, eventData.position) < 12f ) )
            {
                if(m_drag && m_drag.enabled && enableClickAnim)
                    PlayJumpAnim();

                if(clickToolSound)
                {
                    AudioManager.Instance.PlayMusic(clickToolSound, 1f, false, false);
                }
                else if(!string.IsNullOrEmpty(clickToolSoundPath)) 
                {
                    AudioManager.Instance.PlayMusic(clickToolSoundPath, 1f, false, false);
                }
                OnClickTool();
            }
            // Ends any swipe the page view may have begun from this press, even when the tap was
            // accepted.
            if (m_pageView)
            {
                m_pageView.OnEndDrag(eventData);
            }
        }
    }

    /// <summary>
    /// Forwards the drag to the page view while UGUIDrag is not moving the tool, so a swipe that
    /// starts on a tool still scrolls the pages. m_isDragTool then mirrors UGUIDrag's own dragging
    /// state.
    /// </summary>
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!m_isDown) return;
        m_isDragTool = false;

        if (!m_drag)
        {
            if (m_pageView)
            {
                m_pageView.OnDrag(eventData);
            }
        }
        else
        {
            if (!m_drag.isDragging)
            {
                if (m_pageView)
                {
                    m_pageView.OnDrag(eventData);
                }
            }

            m_isDragTool = m_drag.isDragging;
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Ignores a second begin-drag while a press is already tracked, so the page view is not
        // restarted in the middle of a gesture.
        if (m_isDown) return;
        m_isDown = true;
        if (m_pageView)
        {
            m_pageView.OnBeginDrag(eventData);
        }
    }

    /// <summary>
    /// If the tool itself was dragged, the page snaps back to the current page. Otherwise the swipe
    /// ends normally and may change pages.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (m_pageView)
        {
            if (m_isDragTool)
            {
                m_pageView.GotoPage(m_pageView.currentPage, true);
            }
            else
            {
                m_pageView.OnEndDrag(eventData);
            }
        }

        m_isDown = false;
    }

    #endregion

    /// <summary>
    /// 工具点击后的操作
    /// 用于处理每个工具点击的与拖拽不同的功能
    /// </summary>
    protected virtual void OnClickTool()
    {
        m_OnToolClick.Invoke();
    }

    /// <summary>
    /// Disables UGUIDrag and this component for the 0.4 s jump: up by jumpHeight, back down, up by
    /// half, back down. Completion turns both back on. The bottom image blinks between alphas 0.2
    /// and 1 in step with the jump.
    /// </summary>
    public virtual void PlayJumpAnim()
    {
        if (m_drag)
        {
            m_drag.enabled = false;
        }
        this.enabled = false;
        Sequence seq = DOTween.Sequence();

        float y = m_cacheDefaultPos.y;
        seq.Append(tool_default_Image.rectTransform.DOAnchorPosY(y + jumpHeight, 0.1f));
        seq.Append(tool_default_Image.rectTransform.DOAnchorPosY(y, 0.1f));
        seq.Append(tool_default_Image.rectTransform.DOAnchorPosY(y + jumpHeight / 2f, 0.1f));
        seq.Append(tool_default_Image.rectTransform.DOAnchorPosY(y, 0.1f));
        seq.OnComplete(() =>
        {
            if (m_drag)
            {
                m_drag.enabled = true;
            }
            this.enabled = true;
        });
        seq.Play();

        if(tool_bottom_img)
        {
            Sequence seq2 = DOTween.Sequence();
            seq2.Append(tool_bottom_img.DOFade(0.2f, 0.1f));
            seq2.Append(tool_bottom_img.DOFade(1f, 0.1f));
            seq2.Append(tool_bottom_img.DOFade(0.2f, 0.1f));
            seq2.Append(tool_bottom_img.DOFade(1f, 0.1f));
            seq2.Play();
        }
    }

    /// <summary>
    /// The rotation loops forever between +rotateAngle and -rotateAngle, so it runs until ResetAnim
    /// kills the image's tweens.
    /// </summary>
    public virtual void PlayRotateAnim()
    {
        tool_default_Image.rectTransform.DOKill();
        tool_default_Image.rectTransform.DOAnchorPosY(m_cacheDefaultPos.y + jumpHeight, 0.5f) ;
        tool_default_Image.rectTransform.DOLocalRotate(new Vector3(0, 0, rotateAngle), 0.25f, RotateMode.Fast).OnComplete(() =>
        {
            tool_default_Image.rectTransform.DOLocalRotate(new Vector3(0, 0, -rotateAngle), 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        });

        if (tool_bottom_img)
        {
            tool_bottom_img.DOKill();
            tool_bottom_img.DOFade(0, 0.5f);
        }
    }

    /// <summary>
    /// Kills the image's tweens and eases position, rotation and scale back to the pose cached in
    /// Start. The bottom image fades back to full alpha.
    /// </summary>
    public virtual void ResetAnim()
    {

        if (tool_default_Image)
        {
            tool_default_Image.rectTransform.DOKill();
            tool_default_Image.rectTransform.DOAnchorPos(m_cacheDefaultPos, 0.5f);
            tool_default_Image.rectTransform.DOLocalRotate(m_cacheDefaultRotate, 0.25f, RotateMode.Fast);
            tool_default_Image.rectTransform.DOScale(m_cacheToolScale, 0.5f);
        }

        if (tool_bottom_img)
        {
            tool_bottom_img.DOKill();
            tool_bottom_img.DOFade(1, 0.5f);
        }
    }

    /// <summary>
    /// Swaps the static image for the skeleton object or back. The empty-string check on
    /// m_toolAnimSoundId keeps at most one loop sound running, and hiding the skeleton stops that
    /// sound. Without a skeleton the call does nothing.
    /// </summary>
    public void changeToolAnim(bool _showAnim, bool loop = true)
    {
        if (toolSkeleton == null) return;

        if (_showAnim)
        {
            tool_default_Image.gameObject.SetActive(false);
            toolSkeleton.gameObject.SetActive(true);
            playToolAnimation(loop);
            if (!string.IsNullOrEmpty(toolAnimSoundPath) && m_toolAnimSoundId.Equals(string.Empty))
            {
                m_toolAnimSoundId = AudioManager.Instance.PlayMusic(toolAnimSoundPath, 1f, true, false);
            }
        }
        else
        {
            tool_default_Image.gameObject.SetActive(true);
            toolSkeleton.gameObject.SetActive(false);
            if (!m_toolAnimSoundId.Equals(string.Empty))
            {
                AudioManager.Instance.StopMusicByGUID(m_toolAnimSoundId);
                m_toolAnimSoundId = string.Empty;
            }
        }
    }

    /// <summary>
    /// Checks for a SkeletonAnimation first and then a SkeletonGraphic. Looping sets track 0 to
    /// animName. A non-looping call starts no track; it only subscribes a Complete handler that
    /// calls animationFinishAction, and each such call adds one more handler.
    /// </summary>
    protected void playToolAnimation(bool loop = true)
    {
        var anim = toolSkeleton.GetComponent<SkeletonAnimation>();

        if (anim != null)
        {
            if (loop)
            {
                anim.state.SetAnimation(0, animName, loop);
            }
            else
            {
                anim.state.Complete += delegate(TrackEntry track) {
                    if(animationFinishAction != null)
                    {
                        animationFinishAction(this);
                    }
                };
            }
            return;
        }

        var animGraphic = toolSkeleton.GetComponent<SkeletonGraphic>();
        if (animGraphic != null)
        {
            if (loop)
            {
                animGraphic.AnimationState.SetAnimation(0, animName, loop);
            }
            else
            {
                animGraphic.AnimationState.Complete += delegate (TrackEntry track) {
                    if (animationFinishAction != null)
                    {
                        animationFinishAction(this);
                    }
                };
            }
            return;
        }
    }

    /// <summary>
    /// Sets the skeleton's time scale to 0 to pause or 1 to resume, using the same component order
    /// as playToolAnimation.
    /// </summary>
    protected void pauseToolAnimation(bool pause)
    {
        float speed = 1.0f;
        if (pause)
        {
            speed = 0.0f;
        }

        var anim = toolSkeleton.GetComponent<SkeletonAnimation>();
        if (anim != null)
        {
            anim.timeScale = speed;
            return;
        }

        var animGraphic = toolSkeleton.GetComponent<SkeletonGraphic>();
        if (animGraphic != null)
        {
            animGraphic.timeScale = speed;
            return;
        }
        
    }

    /// <summary>
    /// Toggles raycast hits on this object's Graphic.
    /// </summary>
    public virtual void SetTouchEnable(bool value)
    {
        GetComponent<Graphic>().raycastTarget = value;
    }

    public bool GetTouchEnable()
    {
        return GetComponent<Graphic>().raycastTarget;
    }

    /// <summary>
    /// Turning dragging off also clears m_isDown, so OnDrag stops forwarding to the page view until
    /// the next begin-drag. Turning it on resets the drag flag and makes the drag graphic
    /// raycastable again.
    /// </summary>
    public virtual void SetDragEnable(bool value)
    {
        if (!value)
        {
            if (m_drag)
            {
                m_drag.canDrag = false;
            }
            m_isDown = false;
        }
        else
        {
            if (m_drag)
            {
                m_isDragTool = false;
                m_drag.canDrag = true;
                m_drag.GetComponent<Graphic>().raycastTarget = true;
            }
        }
    }

    /// <summary>
    /// Implements the canvas raycast filter that Unity consults before reporting a hit on this
    /// object.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (m_isDragTool)
        {
            //在拖拽状态下 界面的假物体取tool的射线
            return false;
        }
        return true;
    }

    /// <summary>
    /// Needs a UGUIDrag. It acts only during an active drag: it disables further dragging and sends
    /// the tool back to its start position.
    /// </summary>
    public void CancelDrag()
    {
        if (m_drag.isDragging)
        {
            SetDragEnable(false);
            m_drag.BackPosition();
        }
    }

    /// <summary>
    /// The m_isToolFinished guard limits the event, sound, onToolFinish call and particle to one
    /// run per instance. The event carries toolName, which is the GameObject name captured in
    /// Start.
    /// </summary>
    public virtual void FinishTool()
    {
        if (!m_isToolFinished)
        {
            m_isToolFinished = true;
            Messenger.DispatchEvent<string>(EVENT_TOOL_DONE, toolName);
            if (!string.IsNullOrEmpty(toolFinishSoundPath))
            {
                AudioManager.Instance.PlaySoundEffect(toolFinishSoundPath, 1f);
            }
            onToolFinish.Invoke();
            ParticleManager.ParticlePlay("ToolFinishParticle", GameObject.Find("Canvas").transform, GameObject.Find("Canvas").transform.position);
        }
    }

    /// <summary>
    /// Removes the drag callbacks from the UGUIDrag found in Start, so it does not call into a
    /// destroyed tool.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (m_drag)
        {
            m_drag.DragValidCheckEvent -= DragValidCheck;
            m_drag.OnBeginDragAction -= OnDragToolBegin;
            m_drag.OnEndDragAction -= OnDragToolEnd;
            m_drag.OnDragAction -= OnDragTool;
            m_drag.OnTweenOverAction -= OnDragToolTweenOver;
            m_drag.OnTweenStartAction -= OnDragToolTweenStart;
        }
    }

    /// <summary>
    /// None skips the unlock check in Start. Iap and Video choose which prompt OnPointerClick opens
    /// for a locked tool.
    /// </summary>
    public enum LockType
    {
        None,
        Iap,
        Video,
    }
}
#endregion
