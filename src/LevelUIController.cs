/*
 * Runs a level's tool UI: a first bar of tools that slides in through ShowUI, a second bar that
 * borrows a panel while a tool is in use, and progress driven by tool-done messages. Start counts
 * the BaseTool components under toolsBar. Each new tool name received through
 * BaseTool.EVENT_TOOL_DONE raises the finished count and plays a progress effect. Once the count
 * equals the tool count and isFinishedShowOtherContent is false, LevelDone is scheduled, which
 * saves map progress, invokes finishLevelAction and loads the next scene. Most show methods raise
 * a BlockLayer that is removed when their animation is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelUIController : MonoBehaviour {

    /// <summary>
    /// Awake finds this under secondBar. ShowSecondBar clears it before parenting a panel, so it
    /// normally holds one panel at a time.
    /// </summary>
    [SerializeField]
    protected RectTransform m_secondContent;

    public RectTransform firstBar;
    public RectTransform secondBar;
    public RectTransform btnMap;
    public RectTransform btnMoreGame;
    public RectTransform btnProgress;
    public Transform toolsBar;

    public Action finishToolAction;
    public Action finishLevelAction;

    /// <summary>
    /// When true, finishing every tool no longer schedules LevelDone, and the level end is left to
    /// whoever calls DelayLevelDone.
    /// </summary>
    public bool isFinishedShowOtherContent;

    /// <summary>
    /// Keyed by the name sent with the done message, so the same name reported twice counts once.
    /// </summary>
    private Dictionary<string, bool> toolsFinishedDic = new Dictionary<string, bool>();

    /// <summary>
    /// 工具，名字词典
    /// </summary>
    public Dictionary<BaseTool, string> toolNameDic = new Dictionary<BaseTool, string>();

    private BaseTool[] m_tools;

    private int m_toolsCount;

    /// <summary>
    /// The public setter changes this count without touching toolsFinishedDic, so both must be kept
    /// in step by hand.
    /// </summary>
    private int m_toolsFinishedCount;

	public BaseTool[] tools
	{
		get
		{
			return this.m_tools;
		}
	}

	public int toolsCount
	{
		get
		{
			return this.m_toolsCount;
		}
	}

	public int toolsFinishedCount
	{
		get
		{
			return this.m_toolsFinishedCount;
		}
		set
		{
			this.m_toolsFinishedCount = value;
		}
	}

    private bool m_isLevelDone;

    public bool isLevelDone
    {
        get { return m_isLevelDone; }
    }

    /// <summary>
    /// The listener is active only while the component is enabled, so done messages sent while it
    /// is disabled are never counted.
    /// </summary>
    protected virtual void OnEnable()
    {
        Messenger.AddListener<string>(BaseTool.EVENT_TOOL_DONE, OnToolDone);
    }

    protected virtual void OnDisable()
    {
        Messenger.RemoveListener<string>(BaseTool.EVENT_TOOL_DONE, OnToolDone);
    }

    /// <summary>
    /// Runs before Start and any ShowSecondBar, so m_secondContent is ready and the second bar
    /// starts hidden. Without secondBar, m_secondContent keeps its serialized value.
    /// </summary>
    protected virtual void Awake()
    {
        if (secondBar)
        {
            m_secondContent = secondBar.Find("ScrollBar/Viewport/Content") as RectTransform;
            secondBar.gameObject.SetActive(false);
        }
    }

    //解锁教程
    public void UnlockLevels()
    {
        // Searches firstBar rather than toolsBar, inactive children included, and unlocks only
        // tools tagged Full_Level.
        BaseTool[] toolsAry = firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (BaseTool tool in toolsAry)
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }            
        }
    }

    void Start ()
    {
	    InitTools();
        InitBtns();
	}

    private void InitBtns()
    {
        EventTriggerListener.Get(btnMap.gameObject).OnClick += OnClickBtn;
    }

    private void InitTools()
    {
        // Inactive tools are included, so a hidden tool must also finish before the level can end.
        // Tools added after Start are not counted.
        m_toolsCount = toolsBar.transform.GetComponentsInChildren<BaseTool>(true).Length;
        m_tools = toolsBar.transform.GetComponentsInChildren<BaseTool>(true);
        foreach (BaseTool tool in m_tools)
        {
            toolNameDic[tool] = tool.gameObject.name;
        }
        Debug.Log("ToolCount====" + m_toolsCount);
    }

    /// <summary>
    /// Each child is first pushed 200 left, the bar tweens to x 85, then the children slide back
    /// one by one 0.1 s apart. With 5 children that stagger takes 0.5 s before the extra 0.5 s
    /// wait. The block is lifted as soon as the last three button tweens start, not when they end.
    /// </summary>
    public virtual IEnumerator ShowUI()
    {
        BlockLayer.Show("BlockLayer2");

        firstBar.gameObject.SetActive(true);
        for (int i = 0; i < firstBar.childCount; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            Vector2 anchoredPosition = child.anchoredPosition;
            anchoredPosition.x -= 200;
            child.anchoredPosition = anchoredPosition;
        }
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.1f);
        // 初始动画
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();

        for (int i = 0; i < firstBar.childCount; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.3f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common3", 1, 0.3f);
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);


        btnMap.DOAnchorPosY(-75, 0.2f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.1f);

        btnMoreGame.DOAnchorPosY(-180, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.5f);

        btnProgress.DOAnchorPosX(-80, 0.2f).SetEase(Ease.OutBack).SetDelay(0.5f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);

        BlockLayer.Remove();
    }

    /// <summary>
    /// DOKill stops any tween still running on the bar, so a show and a hide never fight over its x
    /// position.
    /// </summary>
    public void HideFirstBar()
    {
        firstBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);
        firstBar.DOAnchorPosX(-110, 0.8f).SetDelay(0.9f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });
    }

    public void ShowFirstBar()
    {
        BlockLayer.Show("BlockLayer2");

        firstBar.gameObject.SetActive(true);
        firstBar.DOKill();

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.9f);
        firstBar.DOAnchorPosX(85, 0.8f).SetDelay(0.9f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove();
        });
    }

    /// <summary>
    /// Moves the panel into the scroll content one panel height up (sizeDelta.y 300 puts it at y
    /// 300) and sizes the content to match. The panel's first child must carry a Toggle. The 2 s
    /// delay lets HideFirstBar's 0.9 s delay plus 0.8 s slide finish first. Then the block lifts
    /// and the panel drops to y 0.
    /// </summary>
    public void ShowSecondBar(RectTransform bar)
    {
        BlockLayer.Show("BlockLayer2");

        ClearSecondBarContent(); // 清空第二栏
        HideFirstBar();
        secondBar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);
        bar.SetParent(m_secondContent);
        bar.localScale = Vector3.one;
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y);
        m_secondContent.sizeDelta = new Vector2(m_secondContent.sizeDelta.x, bar.sizeDelta.y);
        m_secondContent.anchoredPosition = Vector2.zero;
        bar.GetChild(0).GetComponent<Toggle>().isOn = true;

        secondBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 2f);
        secondBar.DOAnchorPosX(85, 0.7f).SetDelay(2).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove();
            bar.DOKill();
            bar.DOAnchorPosY(0, 0.75f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
            });
        });
    }

    /// <summary>
    /// ShowFirstBar starts at once while this bar slides out. finishToolAction and the panel return
    /// wait for the slide to end, 0.4 s of delay plus 0.4 s of motion.
    /// </summary>
    public void HideSecondeBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.3f);

        secondBar.DOKill();
        secondBar.DOAnchorPosX(-120, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.gameObject.SetActive(false);
            if (finishToolAction != null)
            {
                finishToolAction();
            }
            ClearSecondBarContent();
        });
        ShowFirstBar();
    }

    /// <summary>
    /// Returns the borrowed panel to this object, parks it at (2000, 2000) and hides it so a later
    /// ShowSecondBar can reuse it. Only the first child is handled.
    /// </summary>
    private void ClearSecondBarContent()
    {
        if (m_secondContent.childCount > 0)
        {
            RectTransform child = m_secondContent.GetChild(0) as RectTransform;
            child.SetParent(transform);
            child.anchoredPosition = new Vector2(2000f, 2000f);
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the first report of a name counts, and the progress effect plays for each one. Example:
    /// with 3 tools, the third distinct name makes the count 3 and, unless
    /// isFinishedShowOtherContent is set, LevelDone runs 2.5 s later.
    /// </summary>
    protected virtual void OnToolDone(string toolName)
    {
        if (isToolFinished(toolName))
        {
            return;
        }

        Debug.Log("toolDone------>" + toolName);
        toolsFinishedDic[toolName] = true;
        m_toolsFinishedCount++;

        DelayShowProgressChangeEffect(0.5f);

        if (!isFinishedShowOtherContent)  
        {
            if (m_toolsFinishedCount == m_toolsCount)
            {
                //防止DragPluggable的重叠处理，重叠完毕后播放金币动画，调用关卡完成
                DelayLevelDone(2.5f);
            }
        }
    }

    public bool isToolFinished(string toolName)
    {
        if (toolsFinishedDic.ContainsKey(toolName) && toolsFinishedDic[toolName])
        {
            return true;
        }
        return false;
    }


    public void DelayLevelDone(float delay)
    {
        BlockLayer.Show("BlockLayer2");
        StartCoroutine(LevelDone(delay));
    }

    /// <summary>
    /// Only levels below 6 raise the saved map level, and only when it is lower than the next
    /// level. Example: finishing level 3 with 3 saved stores 4, while a saved 5 is left alone.
    /// Level 6 loads the ending scene; every other level loads the map.
    /// </summary>
    IEnumerator LevelDone(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (UnlockManager.currentLv < 6 && UnlockManager.instance.GetUnlockMapLevel() < UnlockManager.currentLv + 1)
        {
            BasePageManager.sharedData["UnlockedMap"] = UnlockManager.currentLv + 1;
            UnlockManager.instance.SetUnlockMapLevel(UnlockManager.currentLv + 1);
        }
        if (finishLevelAction != null)
        {
            finishLevelAction();
        }

        // Screen x at half width and y 0 places the particles at the bottom centre of the view.
        ParticleManager.ParticlePlay("LevelFinishParticle", this.transform, Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2,0,0)));
        AudioManager.Instance.PlaySoundEffect("Effect/MagicWand");

		if (UnlockManager.currentLv == 6)
		{
			Loading.Create(MyScenesConfigs.EndingScene, 3f);
		}
		else
		{
			Loading.Create(MyScenesConfigs.MapScene, 3f);
		}

        //记录完成关卡次数
        UnlockManager.instance.SaveLvCompleteCount();
    }


    /// <summary>
    /// btnMap is the only button InitBtns registers. The switch also accepts HomeBtn, and any other
    /// name is ignored.
    /// </summary>
    private void OnClickBtn(GameObject go, PointerEventData eventData)
    {
        switch (go.name)
        {
            case "HomeBtn":
                ClickHome();
                break;
            case "MapBtn":
                ClickMap();
                break;
        }
    }


    private void ClickMap()
    {
        // Opens a confirm dialog with empty text and a font 5 points larger. Only a true answer
        // loads the map scene.
        ConfirmPopUpController confirmPopUp = ConfirmPopUpController.CreateAlert();
        confirmPopUp.txtInfo.fontSize += 5;
        confirmPopUp.Show(string.Empty, delegate(bool obj)
        {
            if (obj)
            {
                Loading.Create(MyScenesConfigs.MapScene, 1f);
            }
        });
    }

    private void ClickHome()
    {
        Loading.Create(MyScenesConfigs.HomeScene, 1f);
    }


    /// <summary>
    /// Shows ProgressPopup with btnProgress, then points ProgressPopup's static uiController at
    /// this controller.
    /// </summary>
    public void ShowProgressPopup(Transform btn)
    {
        BasePopUp.Show<ProgressPopup>("ProgressPopup", btnProgress);
        ProgressPopup.uiController = this;
    }

    public void DelayShowProgressChangeEffect(float delay)
    {
        StartCoroutine(ShowProgressChangeEffect(delay));
    }

    /// <summary>
    /// The sound plays at once, while the spin and particle wait for the delay. DOKill cancels an
    /// earlier spin, and OnComplete resets the angles to zero. The particle prefab comes from
    /// Resources and is parented to the root object named Canvas before being moved onto the
    /// button.
    /// </summary>
    IEnumerator ShowProgressChangeEffect(float delay)
    {
        AudioManager.Instance.PlaySoundEffect("UI/magic", 1, 0.5f);
        yield return new WaitForSeconds(delay);
        btnProgress.DOKill();
        btnProgress.DORotate(new Vector3(0, 0, 360), 0.5f, RotateMode.FastBeyond360).OnComplete(() =>
        {
            btnProgress.eulerAngles = Vector3.zero;
        });
        GameObject particle = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("particles_tools_settlement"));
        particle.transform.SetParent(GameObject.Find("/Canvas").transform, false);
        particle.transform.position = btnProgress.transform.position;
    }
}
