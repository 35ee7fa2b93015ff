/*
 * Plays an intro storybook. After loading, a coroutine plays the cover voice, rotates the cover
 * and calls ShowNextBtn. Each ShowNextBtn call advances m_storyIndex, shows a pulsing Next button
 * and prepares onNext, which stops the current voice. The button's touch listener flips the page
 * through AutoFlip, and FlipFinished then shows the button again and plays the voice for the new
 * index. When the index reaches 6, the flip listener is removed, and onNext zooms and fades the
 * panel out and then loads the map scene.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;

public class StoryPageManager : GamePageManager
{
    private int m_storyIndex = 1;
    public USpriteUGUI coverBack;
    public USpriteUGUI coverFront;
    public Image bg;
    public Image bookBottom;
    public Book book;
	public GameObject leftNext;
	public RectTransform panel;
	public RectTransform btnNext;
	public Action onNext;
	public Animator coverAnim;
	private string m_storySoundId;

	void OnEnable(){
		book.flipFinished += FlipFinished;
		this.btnNext.GetComponent<UITouchScale>().onTouchClick.AddListener(this.book.GetComponent<AutoFlip>().FlipRightPage);
	}
	void OnDisable(){
		book.flipFinished -= FlipFinished;
	}

	protected override void Init()
	{
		this.bg.sprite = loadedSprite["BackGround/story.png"];
		coverBack.sprite = loadedSprite["Story/StartStory/cover_back.png"];
        coverFront.sprite = loadedSprite["Story/StartStory/cover.png"];
		bookBottom.sprite = loadedSprite["Story/StartStory/bottom.png"];
	}
		
	protected override void OnLoadingRemoved(){
		StartCoroutine(ShowCoverAnim());
	}
		

    IEnumerator ShowCoverAnim()
    {
		yield return new WaitForSeconds(0.5f);
		// Plays story1. ShowNextBtn below raises the index to 2, so the call after it plays story2
		// and keeps its id.
		AudioManager.Instance.PlayMusic("Voice/StartStory/story"+m_storyIndex);

		yield return new WaitForSeconds(2f);
        this.coverAnim.SetBool("rotate",true);

        yield return new WaitForSeconds(2f);
        coverAnim.transform.SetParent(bookBottom.transform);
		ShowNextBtn();
		this.m_storySoundId = AudioManager.Instance.PlayMusic("Voice/StartStory/story" + m_storyIndex);
    }

    void FlipFinished()
    {
		if(m_storyIndex==7)
			return;
		// The first flip ends with the index at 2, and that is when leftNext is made visible.
		if(this.m_storyIndex==2){
			leftNext.SetActive(true);
		}
		ShowNextBtn();
		m_storySoundId = AudioManager.Instance.PlayMusic("Voice/StartStory/story" + m_storyIndex);
    }

    public void ShowNextBtn()
    {
        btnNext.gameObject.SetActive(true);
        btnNext.localScale = Vector3.zero;
        btnNext.DOScale(Vector3.one, 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            // After the pop-in, the button pulses between 1 and 1.2 scale with no end, until
            // OnClickNext kills its tweens.
            btnNext.DOScale(Vector3.one * 1.2f, 1f).SetLoops(-1, LoopType.Yoyo);
        });
        m_storyIndex++;
		// At index 6 the flip listener is removed so the last click does not turn a page, and
		// onNext skips the book sound.
		if(m_storyIndex == 6)
			btnNext.GetComponent<UITouchScale>().onTouchClick.RemoveAllListeners();
		onNext=()=>{
			if(m_storyIndex!=6)
				AudioManager.Instance.PlaySoundEffect("Effect/book");
			// Stops the voice of the current page so it does not play over the next one.
			if(m_storySoundId != null)
			{
                AudioManager.Instance.StopMusicByGUID(m_storySoundId);
                m_storySoundId = null;
            }
			if(m_storyIndex == 6){
				this.panel.DOLocalMove(new Vector3(-80f,-300f,0f),1.2f);
				this.panel.DOScale(Vector3.one*1.8f,1.2f);
				this.panel.GetComponent<CanvasGroup>().DOFade(0f,0.5f).SetDelay(0.9f).OnComplete(()=>{
					Loading.Create(MyScenesConfigs.MapScene,0.5f);
				});
			}
        };
    }

    public void OnClickNext()
    {
		btnNext.DOKill();
		if(onNext!=null){
			onNext.Invoke();
		}
		// onNext is cleared so each prepared action runs once, until ShowNextBtn sets it again.
		onNext=null;
        btnNext.gameObject.SetActive(false);
    }
}
