/*
 * Popup that shows the current level's tools as icons and ticks off the finished ones. Both passes
 * read the static uiController, which must be set before the popup starts, and the level number
 * from UnlockManager.currentLv. Icons are loaded in OnStart, and the check marks animate in
 * OnShow.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProgressPopup : BasePopUp
{
    /// <summary>
    /// Number of Tool1 to Tool9 slots in the layout; slots beyond the level's tool count get
    /// hidden.
    /// </summary>
    public const int maxToolCount = 9;

    public static LevelUIController uiController;
    protected override void OnStart()
    {
        base.OnStart();
        ShowTools(uiController, UnlockManager.currentLv);
    }

    protected override void OnShow()
    {
        base.OnShow();
        this.ShowDoneImage(uiController, UnlockManager.currentLv);
    }

    /// <summary>
    /// 显示具体Tool信息
    /// </summary>
    /// <param name="currentLevel"></param>
    public void ShowTools(LevelUIController uiController, int currentLevel)
    {
        int toolIndex = 1;
        foreach (var tool in uiController.tools)
        {
            var toolImageTrans = transform.Find("Content/Tool" + toolIndex + "/IconTool");
            // Only the name's first character picks the icon, so a name starting with "3" in level
            // 2 loads ToolIcon/Level2/tool3.png.
            string toolOrder = uiController.toolNameDic[tool].Substring(0, 1);
            string spritePath = "ToolIcon/Level" + currentLevel + "/tool" + toolOrder + ".png";
            Image toolImage = toolImageTrans.GetComponent<Image>();
            toolImage.sprite = null;
            StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, spritePath, toolImage, () =>
            {
                toolImage.SetNativeSize();
            }));
            toolIndex++;
        }

        //工具数量不足9.
        for (int i = toolIndex - 1; i < maxToolCount; i++)
        {
            var toolTrans = transform.Find("Content/Tool" + (i + 1));
            toolTrans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 点击过的显示对号
    /// </summary>
    /// <param name="currentLevel"></param>
    private void ShowDoneImage(LevelUIController uiController, int currentLevel)
    {
        int index = 0;
        float scaleTime = 0.25f;
        float waitTime = 0.15f;
        for (int i = 0; i < uiController.tools.Length; i++)
        {
            bool finish = uiController.isToolFinished(uiController.toolNameDic[uiController.tools[i]]);
            var doneTrans = transform.Find("Content/Tool" + (i + 1) + "/IconDone");
            if (finish)
            {
                // index counts only finished tools, so the ticks stagger 0.15 s apart: the third
                // finished tool pops at 0.3 s, and its sound is delayed the same.
                doneTrans.DOScale(1, scaleTime).SetEase(Ease.OutBack).SetDelay(waitTime * index);
                AudioManager.Instance.PlaySoundEffect("UI/ticking", 1, waitTime * index);
                index++;
            }
        }
    }
}
