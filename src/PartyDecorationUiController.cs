/*
 * Holds the decoration level's tools and their icon bars. It subscribes to the base controller's
 * finish actions while enabled. Finishing a tool finishes the one whose bar is shown, and
 * finishing the level captures the screen.
 */
using UnityEngine;

public class PartyDecorationUiController : LevelUIController
{
   
    public BaseTool curtainTool;
    public BaseTool floorTool;
    public BaseTool columnTool;
    public BaseTool lightTool;
    public RectTransform curtainIconsBar;
    public RectTransform floorIconsBar;
    public RectTransform columnIconsBar;
    public ScreenCaptureRect screenCaptureRect;
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps re-enabling from adding duplicate
    /// handlers.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        finishToolAction += FinishTool;
        finishLevelAction += FinishLevel;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        finishToolAction -= FinishTool;
        finishLevelAction -= FinishLevel;
    }

    public void UnlockDecorations()
    {
        UnlockToolIcons(curtainIconsBar);
        UnlockToolIcons(floorIconsBar);
        UnlockToolIcons(columnIconsBar);
    }

    /// <summary>
    /// Includes inactive children, so icons in hidden bars are unlocked too; a null bar is skipped.
    /// </summary>
    private void UnlockToolIcons(Transform icons)
    {
        if (icons != null)
        {
            foreach (var item in icons.GetComponentsInChildren<ToolIconButton>(true))
            {
                item.Unlock(false); 
            }
        }
    }

    /// <summary>
    /// Picks the tool whose icon bar is the first child of m_secondContent; if none matches,
    /// nothing is finished.
    /// </summary>
    void FinishTool()
    {
        if (m_secondContent.GetChild(0) == curtainIconsBar)
        {
            curtainTool.FinishTool();
        }
        else if (m_secondContent.GetChild(0) == floorIconsBar)
        {
            floorTool.FinishTool();
        }
        else if (m_secondContent.GetChild(0) == columnIconsBar)
        {
            columnTool.FinishTool();
        }
    }

    private void FinishLevel()
    {
        screenCaptureRect.Capture();
    }
}
