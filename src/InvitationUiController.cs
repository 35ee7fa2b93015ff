/*
 * Holds the invitation level's UI: five icon bars and five matching tools. While enabled,
 * FinishTool is the base class's finish action. It finds the active tool by which bar is the first
 * child of m_secondContent, finishes that tool and then checks whether all five are done to hand
 * over to the pigeon view. UnlockDecorations unlocks the icons in every bar.
 */
using UnityEngine;

public class InvitationUiController : LevelUIController
{
    public RectTransform colorIconsBar;
    public RectTransform styleIconsBar;
    public RectTransform shadeIconsBar;
    public RectTransform characterIconsBar;
    public RectTransform sealIconsBar;
    public BaseTool colorTool;
    public BaseTool styleTool;
    public BaseTool shadeTool;
    public BaseTool characterTool;
    public BaseTool sealTool;

    protected override void OnEnable()
    {
        base.OnEnable();
        finishToolAction = FinishTool;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        finishToolAction -= FinishTool;
    }

    public void UnlockDecorations()
    {
        UnlockToolIcons(colorIconsBar);
        UnlockToolIcons(styleIconsBar);
        UnlockToolIcons(shadeIconsBar);
        UnlockToolIcons(characterIconsBar);
        UnlockToolIcons(sealIconsBar);
    }

    private void UnlockToolIcons(Transform icons)
    {
        // An unassigned bar is skipped.
        if (icons)
        {
            // Passing true includes inactive children, so icons in hidden bars are unlocked too.
            foreach (var icon in icons.GetComponentsInChildren<ToolIconButton>(true))
            {
                icon.Unlock(false);
            }
        }
    }

    private void FinishTool()
    {
        // m_secondContent needs at least one child here. If no bar matches, no tool finishes, but
        // the five-tool check still runs.
        if (m_secondContent.GetChild(0) == colorIconsBar)
        {
            colorTool.FinishTool();
        }else if (m_secondContent.GetChild(0) == styleIconsBar)
        {
            styleTool.FinishTool();
        }else if (m_secondContent.GetChild(0) == shadeIconsBar)
        {
            shadeTool.FinishTool();
        }else if (m_secondContent.GetChild(0) == characterIconsBar)
        {
            characterTool.FinishTool();
        }else if (m_secondContent.GetChild(0) == sealIconsBar)
        {
            sealTool.FinishTool();
        }
        GoToPigeonView();
    }

    private void GoToPigeonView()
    {
        // The switch happens once the base count equals 5, one per tool, and then the first bar is
        // hidden.
        if (toolsFinishedCount == 5)
        {
            InvitationPageManager.Instance.pageViewController.ChangeView();
            firstBar.gameObject.SetActive(false);
        }
    }
}
