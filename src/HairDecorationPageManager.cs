/*
 * Manages the page for level 3. Awake publishes the instance, Init records the current level,
 * counts the entry and subscribes FinishLevel to the UI's finish action. After loading, a scene
 * lock is shown, then a storyboard, and the UI starts when the storyboard closes. On finish, the
 * character is kept across scene loads in sharedData. OnDisable hides the kept character and
 * unsubscribes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HairDecorationPageManager : GamePageManager {

    public HairDecorationUIController uicontroller;
    public HairDecorationPageViewController pageViewController;

    public static HairDecorationPageManager Instance;

    private bool m_isFinishLevel = false;

    void Awake() {
        Instance = this;
    }

    protected override void Init() {
        UnlockManager.currentLv = 3;
        MapPageManager.lvInCount++;
        pageViewController.Init();
        // This subscription is removed in OnDisable.
        uicontroller.finishLevelAction += FinishLevel;
    }

    protected override void OnUnlockContents() {
        uicontroller.UnlockDecorations();
    }

    protected override void OnUnlockLevels() {
        uicontroller.UnlockLevels();
    }

    protected override void OnLoadingRemoved() {
        // The callbacks nest in order: scene lock, then storyboard, and only when the storyboard
        // closes do the UI coroutine and first bar start.
        ShowSceneLock(MyScenesConfigs.LevelScenes[2], () => {
            StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story3.png", "Story/LevelStory/storyboard3.png", "Voice/Level3/storyboard3", 5.2f).onCloseEvent.AddListener(() => {
                uicontroller.StartCoroutine(uicontroller.ShowUI());
                uicontroller.ShowFirstBar();
            });
        });
    }

    void FinishLevel() {
        m_isFinishLevel = true;
        // Any character kept from an earlier finish is destroyed before this one is stored, so
        // only one kept copy exists.
        if (sharedData.ContainsKey("CharacterLevel3")) {
            Destroy(sharedData["CharacterLevel3"] as GameObject);
        }
        // The character is unparented because DontDestroyOnLoad only works on root objects.
        pageViewController.character.parent = null;
        DontDestroyOnLoad(pageViewController.character.gameObject);
        sharedData["CharacterLevel3"] = pageViewController.character.gameObject;
    }

    void OnDisable() {
        // After a finish the character outlives the scene, so it is left alive but inactive.
        if (m_isFinishLevel) {
            pageViewController.character.gameObject.SetActive(false);
        }
        uicontroller.finishLevelAction -= FinishLevel;
    }
}
