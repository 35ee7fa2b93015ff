/*
 * Manages level 6, the party scene. It counts a level entry for the map's rating prompt and sets
 * up the view. After the scene lock for LevelScenes[5] and the storyboard close, it shows the UI
 * and starts the cutscene.
 */
using UnityEngine;

public class PartyPageManager : GamePageManager
{
    public static PartyPageManager Instance;
    public PartyUIController uiController;
    
    public PartyPageViewController pageViewController;

    private void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        MapPageManager.lvInCount ++;
        pageViewController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ShowSceneLock(MyScenesConfigs.LevelScenes[5], (() =>
        {
            StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story6.png", "Story/LevelStory/storyboard6.png", "Voice/Level6/storyboard6",5.3f).onCloseEvent.AddListener(() =>
            {
                uiController.ShowUI();
                StartCoroutine(pageViewController.ShowAnim());
            });
        }));
    }
}
