/*
 * Prepares the level 2 page: Init marks level 2 as current, counts another map entry and
 * initializes the view. When loading is removed, it requests a scene lock whose callback shows a
 * storyboard; closing that storyboard starts the first small bar and shows the page.
 */
using UnityEngine;
using DG.Tweening;
public class CrownPageManager : GamePageManager {

    public CrownPageViewController pageViewController;
    public CrownUiController uiController;
    public static CrownPageManager Instance;



    void Awake()
    {
        // A later instance's Awake overwrites this static reference.
        Instance = this;
    }


    protected override void Init(){
        UnlockManager.currentLv = 2;
        MapPageManager.lvInCount++;
        pageViewController.Init();
    }


    protected override void OnUnlockLevels(){
        uiController.UnlockLevels();
    }


    protected override void OnLoadingRemoved()
    {
        ShowSceneLock(MyScenesConfigs.LevelScenes[1], () =>
        {
            StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story2.png","Story/LevelStory/storyboard2.png",
                                                "Voice/Level2/storyboard2",5.6f).onCloseEvent.AddListener(
                                                ()=>
                                                {
                                                    uiController.StartCoroutine(uiController.ShowFirstSmallBar());
                                                    pageViewController.Show();
                                                });  
        });
        // Preloading starts as soon as the scene lock is requested, not inside its callback.
        pageViewController.StartPreLoad();
        
    }

}
