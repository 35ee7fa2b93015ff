/*
 * Runs the home screen. Init sets the background and freezes the logo animation, and
 * OnLoadingRemoved starts the intro. In the intro, wicth slides in, the music changes, the couple
 * plays its looping "terrified" clip, the logo plays and the play button pops in and starts
 * rocking. A block layer covers the screen for the whole intro, and the button listeners are
 * attached only at its end, so no tap can land early. Clicks from every button go through one
 * handler that picks the action by the GameObject's name. Escape opens a quit confirmation, and a
 * flag keeps more than one from opening.
 */
using System.Collections;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HomePageManager : GamePageManager
{
    public Transform btnPlay;
    public Transform btnPlayRotate;
    public Transform btnPrivacy;
    public Transform btnRateUs;
    public Transform btnReset;
    public Transform btnStore;
    public SkeletonAnimation couple;

    public SpriteRenderer bg;
    public AudioClip replaceMusic;
    public SkeletonGraphic logo;
    /// <summary>
    /// True while the quit alert is open. The callback clears it whatever the answer, so Escape
    /// works again after either choice.
    /// </summary>
    private bool m_showQuitDialog;

    /// <summary>
    /// Static, so it outlives reloads of this scene. Only the first home visit in a run sends the
    /// scene event.
    /// </summary>
    private static bool m_isFirstShow = true;

    public Transform wicth;

    protected override void Init()
    {
        bg.sprite = loadedSprite["BackGround/home.png"];
        // A time scale of 0 holds the logo still until ShowUI sets it back to 1.
        logo.AnimationState.TimeScale = 0;
    }

    protected override void OnLoadingRemoved()
    {
        // Removed at the end of ShowUI, about 3 + 2 + 1.5 + 2 + 1 = 9.5 seconds later, just after
        // InitBtns attaches the listeners.
        BlockLayer.Show("BlockLayer2");
        StartCoroutine(ShowAnim());
        if (m_isFirstShow) EventHelper.sendEventByScene(MyScenesConfigs.HomeScene);
        m_isFirstShow = false;
    }

    private IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(3);

        wicth.DOLocalMoveX(2.38f, 2.0f).OnComplete(delegate
        {
            AudioManager.Instance.PlayBgMusic(replaceMusic, true);
            couple.state.SetAnimation(0, "terrified", true);
            StartCoroutine(ShowUI());
        });
    }

    private IEnumerator ShowUI()
    {
        yield return new WaitForSeconds(1.5f);
        var logoPos = logo.rectTransform.anchoredPosition;
        // Only y changes; x keeps its current anchored value.
        logoPos.y = 300;
        logo.rectTransform.anchoredPosition = logoPos;
        AudioManager.Instance.PlaySoundEffect(SoundConfigs.Voice_Logo, 1f, 1f);
        logo.AnimationState.TimeScale = 1;
        // The handler is attached to the track entry playing now. When that entry completes while
        // "appear" is current, the logo switches to the looping "keep" clip; other clip names are
        // ignored.
        logo.AnimationState.GetCurrent(0).Complete += track =>
        {
            if (logo.AnimationState.GetCurrent(0).Animation.name.Equals("appear")) logo.AnimationState.SetAnimation(0, "keep", true);
        };

        yield return new WaitForSeconds(2);
        btnPlay.gameObject.SetActive(true);
        btnPlay.DOScale(Vector3.one, 0.8f).SetEase(Ease.OutBack);

        var seq = DOTween.Sequence();
        seq.Append(btnPlayRotate.DOLocalRotate(new Vector3(0, 0, 80), 3));
        // Append returns the sequence itself, so SetLoops(-1) makes the whole 80° then -80° swing,
        // 6 seconds a cycle, repeat forever.
        seq.Append(btnPlayRotate.DOLocalRotate(new Vector3(0, 0, -80), 3)).SetLoops(-1);
        seq.Play();
        yield return new WaitForSeconds(1);
        InitBtns();
        BlockLayer.Remove();
    }

    private void InitBtns()
    {
        EventTriggerListener.Get(btnPlay.gameObject).OnClick += OnClickBtn;
        EventTriggerListener.Get(btnPrivacy.gameObject).OnClick += OnClickBtn;
        EventTriggerListener.Get(btnRateUs.gameObject).OnClick += OnClickBtn;
        EventTriggerListener.Get(btnStore.gameObject).OnClick += OnClickBtn;
        EventTriggerListener.Get(btnReset.gameObject).OnClick += OnClickBtn;
        EventTriggerListener.Get(GameObject.Find("Canvas/LogoClickZone")).OnClick += OnClickBtn;
    }

    /// <summary>
    /// Routing is by GameObject name, so the scene objects must carry exactly these names. Any
    /// other name does nothing.
    /// </summary>
    private void OnClickBtn(GameObject go, PointerEventData eventData)
    {
        switch (go.name)
        {
            case "PlayBtn": OnClickPlay(); break;
            case "RateUsBtn": OnClickRateUs(); break;
            case "StoreBtn": OnClickStore(); break;
            case "PrivacyBtn": OnClickPrivacy(); break;
            case "ResetBtn": OnClickReset(); break;
            case "LogoClickZone": OnClickLogo(); break;
        }
    }

    private void OnClickPlay()
    {
        AudioManager.Instance.PlaySoundEffect(SoundConfigs.Voice_Play, 1f, 0);
        btnPlay.GetComponentInChildren<Particle2DUGUI>().Play();
        Loading.Create(MyScenesConfigs.StoryScene, 1.6f);
    }

    private void OnClickRateUs()
    {
        RateUsWhy.ShowRateUsWhy(GameObject.Find("/Canvas").transform);
    }

    private void OnClickStore()
    {
        BasePopUp.Show<IapPopUp>("IapPopUp", btnStore);
    }

    private void OnClickPrivacy()
    {
        Application.OpenURL(AppConfigs.Privacy_Url);
    }

    private void OnClickReset()
    {
        var confirmPopUpController = ConfirmPopUpController.CreateAlert();
        // The font is made 5 larger for this alert only, after the alert is created and before it
        // is shown.
        confirmPopUpController.txtInfo.fontSize = confirmPopUpController.txtInfo.fontSize + 5;
        confirmPopUpController.Show("Are you sure reset \nall progress?", delegate(bool obj)
        {
            // Progress is reset only when the player confirms.
            if (obj) UnlockManager.instance.ResetMapLevel();
        });
    }

    private void OnClickLogo()
    {
        // The voice is stopped before it plays, so repeated taps restart it instead of layering
        // copies.
        AudioManager.Instance.StopSoundEffect(SoundConfigs.Voice_Logo);
        AudioManager.Instance.PlaySoundEffect(SoundConfigs.Voice_Logo, 1, 0.5f);
    }

    private void Update()
    {
        // 监听返回键
        if (Input.GetKeyDown(KeyCode.Escape) && !m_showQuitDialog)
        {
            // The flag is set before the alert is created, so a second Escape in the same moment
            // cannot open another one.
            m_showQuitDialog = true;
            var confirmPopUp = ConfirmPopUpController.CreateAlert();
            confirmPopUp.Show("Are you sure you want to quit this game?", result =>
            {
                m_showQuitDialog = false;
                if (result)
                    PluginManager.Instance.QuitGame();
            });
        }
    }
}
