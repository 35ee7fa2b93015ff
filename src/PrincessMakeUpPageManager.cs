/*
 * Page entry point: it exposes itself through a static Instance for popups and the view
 * controller. It sets the level counters, prepares the view, and after the loading screen shows
 * the scene lock, then a storyboard. Closing the storyboard starts the tool UI.
 */
using UnityEngine;
using UnityEngine.Events;

public class PrincessMakeUpPageManager : GamePageManager
{
	/// <summary>
	/// Overwritten by each Awake, so it points at the most recently awoken manager.
	/// </summary>
	public static PrincessMakeUpPageManager Instance;

	public PrincessMakeUpPageViewController pageViewController;
	public PrincessMakeUpUIController uiController;

	void Awake()
	{
		Instance = this;
	}
	protected override void Init()
	{
		UnlockManager.currentLv = 4;
		MapPageManager.lvInCount++;
		pageViewController.Init();
	}

	protected override void OnLoadingRemoved()
	{
		ShowSceneLock(MyScenesConfigs.LevelScenes[3], () =>
		{
			StoryBoardPopup.ShowStoyBoard("Story/LevelStory/story4.png",
				"Story/LevelStory/storyboard4.png",
				"Voice/Level4/storyboard4", 10f).onCloseEvent.AddListener(() =>
				{
					// Run on uiController, so the coroutine stops if that object is disabled.
					uiController.StartCoroutine(uiController.ShowUI());
					uiController.ShowFirstBar();
				});
		});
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
