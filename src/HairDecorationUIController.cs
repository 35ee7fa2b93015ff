/*
 * Controls the hair level's tool bars: it hides the three second-level icon bars on wake, unlocks
 * tools in stages (hanami unlocks tool 1, comb unlocks tool 2 onward), and handles tool
 * completion. FinishTool is subscribed to finishToolAction while enabled and finishes whichever
 * tool owns the bar shown first in the second content; after five finished tools it zooms the
 * character out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HairDecorationUIController : LevelUIController
{
	[Header("Icon Bar")]
	public RectTransform highlightIconsBar;
	public RectTransform fringeIconsBar;
	public RectTransform hairBowIconsBar;
	public BaseTool combTool;
	public BaseTool highlightTool;
	public BaseTool fringeTool;
	public BaseTool hairBowTool;

	Image[] circles;
	protected override void OnEnable ()
	{
		base.OnEnable ();
		finishToolAction += FinishTool;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		finishToolAction -= FinishTool;
	}

	protected override void Awake ()
	{
		base.Awake ();
		// The circle images are indexed in step with tools, so there must be at least as many
		// circles as tools.
		circles = GameObject.Find ("Canvas/Left_Anchor/FirstBar/Circle").GetComponentsInChildren<Image> ();
		highlightIconsBar.gameObject.SetActive (false);
		fringeIconsBar.gameObject.SetActive (false);
		hairBowIconsBar.gameObject.SetActive (false);
	}

	public void UnlockDecorations(){
		UnlockToolIcons (highlightIconsBar);
		UnlockToolIcons (fringeIconsBar);
		UnlockToolIcons (hairBowIconsBar);
	}

	void UnlockToolIcons(Transform icons){
		if (icons) {
			foreach (var item in icons.GetComponentsInChildren<ToolIconButton>(true)) {
				item.Unlock (false);
			}
		}
	}

	public void HanamiToolFinished()
	{
		circles [1].color = Color.white;
		tools [1].GetComponent<Image> ().raycastTarget = true;
		tools [1].transform.GetChild (0).GetComponent<Image> ().color = Color.white;
	}

	public void CombToolFinished()
	{
		for (int i = 2; i < tools.Length; i++) {
			circles[i].color = Color.white;
			tools [i].GetComponent<Image> ().raycastTarget = true;
			tools [i].transform.GetChild (0).GetComponent<Image> ().color = Color.white;
		}
	}
	void FinishTool()
	{
		// The bar placed first in the second content identifies which tool the finish belongs to.
		if (m_secondContent.GetChild(0) == highlightIconsBar.transform) {
			highlightTool.FinishTool();
		} else if(m_secondContent.GetChild(0) == fringeIconsBar.transform) {
			fringeTool.FinishTool();
		} else if(m_secondContent.GetChild(0) == hairBowIconsBar.transform) {
			hairBowTool.FinishTool();
		} 
		if (toolsFinishedCount == 5) {
			HairDecorationPageManager.Instance.pageViewController.character.DOScale (Vector3.one*0.47f,0.8f);
			HairDecorationPageManager.Instance.pageViewController.character.DOLocalMove (new Vector2 (-0.44f, 0.75f), 0.8f);
		}
	}
}
