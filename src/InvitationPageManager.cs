/*
 * Runs the invitation level page. Init fixes the current level at 1, counts one more level entry
 * and loads the backgrounds, and the unlock callbacks go to the UI controller. After loading, the
 * story board plays, and the UI reveal starts only once it closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InvitationPageManager : GamePageManager
{
    public static InvitationPageManager Instance;
    public InvitationPageViewController pageViewController;
    public InvitationUiController uiController;

    private void Awake()
    {
        // Other level scripts reach this page's two controllers through this static reference.
        Instance = this;
    }

    protected override void Init()
    {
        UnlockManager.currentLv = 1;
        MapPageManager.lvInCount++;
        pageViewController.Init();
    }

    protected override void OnUnlockContents()
    {
        uiController.UnlockDecorations();
    }

    protected override void OnUnlockLevels()
    {
        uiController.UnlockLevels();
    }
    
    protected override void OnLoadingRemoved()
    {
        StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story1.png", "Story/LevelStory/storyboard1.png", "Voice/Level1/storyboard1", 6f).onCloseEvent.AddListener(() =>
        {
            // The coroutine runs on the UI controller's own object.
            uiController.StartCoroutine(uiController.ShowUI());
        });
    }
}
