/*
 * Drives the eye-makeup popup: each tool bar slides into a shared strip, and each swatch press
 * loads a new sprite into one of four preview layers. Awake hides all four bars. OnShow opens the
 * base-colour bar first, and later bar swaps go through ShowSecondBar. Any change sets a flag; on
 * close that flag decides whether the eye-shadow tool is marked finished and the previews are
 * copied onto the character through the page view controller.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class MakeUpEyePopup : BasePopUp
{

	[Space]
	public RectTransform secondContent;

	public RectTransform proporColorIcon;
	public RectTransform highlightIcon;
	public RectTransform figureIcon;
	public RectTransform eyelashIcon;

	public UnityEngine.UI.Image headBg;

	public SpriteRenderer proporColor;
	public SpriteRenderer highlight;
	public SpriteRenderer figure;
	public SpriteRenderer eyelash;

	/// <summary>
	/// Starts false; the first swatch change sets it, and it is read only by OnClose.
	/// </summary>
	bool m_isMakeUpEye;
	void Awake()
	{
		proporColorIcon.gameObject.SetActive(false);
		highlightIcon.gameObject.SetActive(false);
		figureIcon.gameObject.SetActive(false);
		eyelashIcon.gameObject.SetActive(false);
	}

	protected override void OnUnlockContents()
	{
		UnlockToolIcons(proporColorIcon);
		UnlockToolIcons(highlightIcon);
		UnlockToolIcons(figureIcon);
		UnlockToolIcons(eyelashIcon);
	}

	protected override void OnShow()
	{
		base.OnShow();
		// The base-colour bar is the one shown when the popup opens.
		ShowSecondBar(proporColorIcon);
		AudioManager.Instance.PlaySoundEffect("Voice/Level4/sparkle eyes");
	}

	/// <summary>
	/// Keeps at most one bar in secondContent. The bar starts 30% of its own width to the right and
	/// eases back to x 0 after 0.1 s; for a 400-wide bar it starts at x 120. secondContent is
	/// resized to the bar's width.
	/// </summary>
	public void ShowSecondBar(RectTransform bar)
	{
		ClearSecondBarContent();
		bar.gameObject.SetActive(true);
		bar.SetParent(secondContent);
		bar.localScale = Vector3.one;
		bar.anchoredPosition = new Vector2(bar.sizeDelta.x * 0.3f, 0);
		secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
		secondContent.anchoredPosition = Vector2.zero;
		// Stops a slide still running from an earlier call so two tweens don't fight over the
		// position.
		bar.DOKill();
		bar.DOAnchorPosX(0, 1f).SetDelay(0.1f).SetEase(Ease.OutBack);
	}
	/// <summary>
	/// Only child 0 is parked, which holds because ShowSecondBar never leaves more than one bar in
	/// the strip.
	/// </summary>
	void ClearSecondBarContent()
	{
		if (secondContent.childCount > 0)
		{
			var temp = secondContent.GetChild(0) as RectTransform;
			temp.SetParent(transform);
			// Moved far off screen and deactivated, so the bar can be reparented again on a later
			// call.
			temp.anchoredPosition = new Vector2(2000, 2000);
			temp.gameObject.SetActive(false);
		}
	}
	public void ChangeEyelash(GameObject go)
	{
		if (!m_isMakeUpEye)
		{
			m_isMakeUpEye = true;
		}
		// The swatch index is the digits after the last underscore, plus one; "item_2" gives 3 and
		// loads jie_mao_3.png. With no underscore the whole name is parsed, and any non-numeric
		// text throws FormatException.
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/EyeShadow/Eyelash/jie_mao_" + index + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, eyelash));

		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}
	public void ChangeEyeShadowProporColor(GameObject go)
	{
		if (!m_isMakeUpEye)
		{
			m_isMakeUpEye = true;
		}
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/EyeShadow/ProporColor/propor_color" + index + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, proporColor));
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	public void ChangeEyeShadowHighlight(GameObject go)
	{
		if (!m_isMakeUpEye)
		{
			m_isMakeUpEye = true;
		}
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/EyeShadow/Highlight/highlight" + index + ".png";
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		StartCoroutine(LoadSpriteAndReplace(path, highlight));
		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	public void ChangeEyeShadowFigure(GameObject go)
	{
		if (!m_isMakeUpEye)
		{
			m_isMakeUpEye = true;
		}
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/EyeShadow/Figure/figure" + index + ".png";
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		StartCoroutine(LoadSpriteAndReplace(path, figure));
		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	protected override void OnClose()
	{
		base.OnClose();
		// With no change made, the tool is left unfinished and the character keeps its current
		// sprites.
		if (m_isMakeUpEye)
		{
			PrincessMakeUpPageManager.Instance.uiController.eyeShadowTool.FinishTool();
			PrincessMakeUpPageManager.Instance.pageViewController.RefreshEyeStyle(this);
		}
	}
}
