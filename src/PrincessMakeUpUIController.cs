/*
 * Level UI layer: it holds the tools, and it unlocks the blusher icons. It enables the clothes
 * tool once four tools are done and finishes the blusher tool on the shared finish action. The
 * handler is added in OnEnable and removed in OnDisable, so it stays attached at most once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PrincessMakeUpUIController : LevelUIController
{
	public RectTransform blusherIconsBar;

	public BaseTool blusherTool;
	public BaseTool eyeShadowTool;
	public BaseTool eyelashTool;
	public BaseTool liptickTool;
	public BaseTool clothesTool;

	protected override void OnEnable()
	{
		base.OnEnable();
		finishToolAction += FinishTool;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		finishToolAction -= FinishTool;
	}
	public void UnlockDecorations()
	{
		UnlockToolIcons(blusherIconsBar);
	}
	void UnlockToolIcons(Transform icons)
	{
		if (icons)
		{
			// Passing true includes inactive icons, so hidden bars unlock too.
			foreach (var item in icons.GetComponentsInChildren<ToolIconButton>(true))
			{
				item.Unlock(false);
			}
		}
	}
	public void ClothesToolEnable()
	{
		// Applies only at exactly four finished tools; the clothes tool is taken as the last entry
		// of tools.
		if (toolsFinishedCount == 4)
		{
			var holeIcons = GameObject.Find("Canvas/Left_Anchor/FirstBar/Circle").GetComponentsInChildren<Image>();
			holeIcons[holeIcons.Length - 1].color = Color.white;

			tools[tools.Length - 1].GetComponent<Image>().raycastTarget = true;
			tools[tools.Length - 1].transform.GetChild(0).GetComponent<Image>().color = Color.white;
		}
	}
	void FinishTool()
	{
		// The blusher tool finishes only while the blusher bar sits first in the second strip.
		if (m_secondContent.GetChild(0) == blusherIconsBar)
		{
			blusherTool.FinishTool();
		}
	}
}
