/*
 * Drives the lipstick popup in the same way: a shared strip holds one of three tool bars, and each
 * swatch loads a sprite into the matching preview layer. Awake hides the bars, and OnShow opens
 * the base-colour bar with a voice line. Swatch presses set m_isMakeUp. OnClose uses that flag to
 * finish the lipstick tool and hand the previews to the view controller's RefreshMouthStyle.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MakeUpMouthPopup : BasePopUp
{
	[Space]

	public RectTransform secondContent;
	public RectTransform proporColorIcon;
	public RectTransform highlightIcon;
	public RectTransform figureIcon;

	public UnityEngine.UI.Image headBg;

	public SpriteRenderer proporColor;
	public SpriteRenderer highlight;
	public SpriteRenderer figure;

	/// <summary>
	/// Set by the first swatch change; OnClose skips finishing the tool while it is false.
	/// </summary>
	bool m_isMakeUp;
	void Awake()
	{
		proporColorIcon.gameObject.SetActive(false);
		highlightIcon.gameObject.SetActive(false);
		figureIcon.gameObject.SetActive(false);
	}

	protected override void OnUnlockContents()
	{
		UnlockToolIcons(proporColorIcon);
		UnlockToolIcons(highlightIcon);
		UnlockToolIcons(figureIcon);
	}

	protected override void OnShow()
	{
		base.OnShow();
		ShowSecondBar(proporColorIcon);
		AudioManager.Instance.PlaySoundEffect("Voice/Level4/lipstick");
	}

	/// <summary>
	/// Parks the current bar, then slides the new one in from 30% of its width to the right to x 0
	/// over 1 s with an overshoot ease.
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
		bar.DOKill();
		bar.DOAnchorPosX(0, 1f).SetDelay(0.1f).SetEase(Ease.OutBack);
	}
	/// <summary>
	/// Assumes the strip holds at most one bar, as ShowSecondBar keeps it.
	/// </summary>
	void ClearSecondBarContent()
	{
		if (secondContent.childCount > 0)
		{
			var temp = secondContent.GetChild(0) as RectTransform;
			temp.SetParent(transform);
			temp.anchoredPosition = new Vector2(2000, 2000);
			temp.gameObject.SetActive(false);
		}
	}

	public void ChangeProporColor(GameObject go)
	{
		if (!m_isMakeUp)
		{
			m_isMakeUp = true;
		}
		// Reads the digits after the last underscore and adds one, so "color_0" loads
		// propor_color1.png; a name ending in non-digits throws.
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/Lipstick/ProporColor/propor_color" + index + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, proporColor));
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	public void ChangeHighlight(GameObject go)
	{
		if (!m_isMakeUp)
		{
			m_isMakeUp = true;
		}
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/Lipstick/Highlight/highlight" + index + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, highlight));
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	public void ChangeFigure(GameObject go)
	{
		if (!m_isMakeUp)
		{
			m_isMakeUp = true;
		}
		int index = int.Parse(go.name.Substring(go.name.LastIndexOf("_") + 1)) + 1;
		string path = "PrincessMakeUp/Lipstick/Figure/figure" + index + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, figure));
		AudioManager.Instance.PlaySoundEffect("UI/shiny");

		ParticleManager.ParticlePlay("ReplaceParticle", this.transform, headBg.transform.position);
	}

	protected override void OnClose()
	{
		base.OnClose();
		// Only a popup where something changed marks the lipstick tool done and pushes its sprites
		// onto the character.
		if (m_isMakeUp)
		{
			PrincessMakeUpPageManager.Instance.uiController.liptickTool.FinishTool();
			PrincessMakeUpPageManager.Instance.pageViewController.RefreshMouthStyle(this);
		}
	}
}
