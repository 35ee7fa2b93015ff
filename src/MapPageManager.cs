/*
 * Manages the map scene: Awake stores the static Instance, Init prepares the view, and after
 * loading the UI and view animations start. When the previous scene was the story scene, they wait
 * until a notice storyboard closes. lvInCount is static, so it survives scene loads; the level
 * page managers in this document increment it.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class MapPageManager : GamePageManager
{
    public static int lvInCount = 0;
    public MapPageViewController viewController;
    public MapUIController uiController;

    public static MapPageManager Instance = null;

    private void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        viewController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        if (Loading.prevSceneName == MyScenesConfigs.StoryScene)
        {
            StoryBoardPopup.ShowStoyBoard("Story/LevelStory/notice.png", string.Empty,"Voice/StartStory/map", 9).onCloseEvent.AddListener(()=>
            {
                StartCoroutine(uiController.ShowUI());
                StartCoroutine(viewController.ShowAnim());
            });
        }
        else
        {
            StartCoroutine(uiController.ShowUI());
            StartCoroutine(viewController.ShowAnim());
        }

        // Offers the rating popup on every third level entry (3, 6, 9…) unless GetRateused reports
        // it already used; a count of 0 never triggers it.
        if (lvInCount > 0 && (lvInCount % 3 == 0) && !UnlockManager.instance.GetRateused())
        {
            RateUsWhy.ShowRateUsWhy(GameObject.Find("/Canvas").transform);
        }

    }


}
