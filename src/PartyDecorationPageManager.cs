/*
 * Manages level 5, the decoration level: Init sets the current level to 5, counts a level entry
 * for the map's rating prompt and sets the background. After loading, a scene lock for
 * LevelScenes[4] leads into the storyboard, whose closing shows the UI. Unlock hooks forward to
 * the UI controller.
 */
using UnityEngine;

public class PartyDecorationPageManager : GamePageManager
{
    public PartyDecoractionPageViewController pageViewController;
    public PartyDecorationUiController uiController;
    public static PartyDecorationPageManager Instance;
    void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        UnlockManager.currentLv = 5;
        MapPageManager.lvInCount ++;
        pageViewController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ShowSceneLock(MyScenesConfigs.LevelScenes[4],(() =>
        {
            StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story5.png", "Story/LevelStory/storyboard5.png", "Voice/Level5/storyboard5",7.5f).onCloseEvent.AddListener(() =>
            {
                // The coroutine runs on uiController, so its lifetime follows that object rather
                // than this manager.
                uiController.StartCoroutine(uiController.ShowUI());
            });
        }));
    }

    protected override void OnUnlockContents()
    {
        uiController.UnlockDecorations();
    }

    protected override void OnUnlockLevels()
    {
        uiController.UnlockLevels();
    }
}
