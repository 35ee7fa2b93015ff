/*
 * Base for a game scene's page that runs preloading, unlock messages, ads and the loading screen
 * in a fixed order. Start subscribes to PluginManager ad events, publishes itself as
 * gamePageInstance and calls StartPreLoad. When preloading completes, it registers the unlock
 * listeners, calls Init, then removes the loading screen, after which it sends the scene's screen
 * event and calls OnLoadingRemoved. OnDestroy undoes each subscription.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;

public abstract class GamePageManager : BasePageManager
{

	public static GamePageManager gamePageInstance;

	protected virtual void Start()
	{
		PluginManager.Instance.OnAdsShowHandler += OnAdsShowHandler;
		PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemoveHandler;
		gamePageInstance = this;
		StartPreLoad();
	}

	private void OnAdsShowHandler(AdType at)
	{
		if (at == AdType.PopupPanel)
		{
			// A popup ad freezes game time; the matching remove handler sets it back to 1.
			Time.timeScale = 0;
		}
	}

	private void OnAdsRemoveHandler(AdType at)
	{
		if (at == AdType.PopupPanel)
		{
			Time.timeScale = 1;
		}
	}

	protected override void PreLoadComplete()
	{
		base.PreLoadComplete();

		// These listeners exist only after preloading, so unlock messages sent earlier do not
		// reach this page.
		Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
		Init();
		RemoveLoading();

	}

	protected void RemoveLoading()
	{
		if (Loading.current)
		{
			Loading.current.OnRemoved += (loading) =>
			{
				// Reads nextScene when the loading screen reports its removal, then hands over to
				// the subclass.
				EventHelper.sendEventByScene(Loading.current.nextScene);
				OnLoadingRemoved();
			};

			Loading.current.Remove();
		}
		else
		{
			OnLoadingRemoved();
		}
	}

	/// <summary>
	/// 当场景开始运行
	/// </summary>
	protected abstract void Init();

	/// <summary>
	/// 当加载界面移除的时候调用
	/// </summary>
	protected abstract void OnLoadingRemoved();


	/// <summary>
	/// 解锁类似的配件
	/// </summary>
	protected virtual void OnUnlockContents() { }

	/// <summary>
	/// 解锁等级
	/// </summary>
	protected virtual void OnUnlockLevels() { }

	public void ShowSceneLock(string sceneId, Action onLockRemoved)
	{
		var seceneUnlocked = UnlockManager.instance.GetMapSceneUnlockStatus(sceneId);
		// If the scene is already unlocked, the callback runs at once and no overlay is made.
		if (seceneUnlocked)
		{
			if (onLockRemoved != null)
			{
				onLockRemoved();
			}
			return;
		}

		Transform prefab = Resources.Load<Transform>("SceneLocked");
		Transform item = Instantiate(prefab);
		ScenLockedController controller = item.GetComponent<ScenLockedController>();
		controller.unlockId = sceneId;
		controller.removed = onLockRemoved;

		// Needs a GameObject tagged Canvas. The overlay is placed first among its children, so it
		// draws behind later siblings.
		Transform canvasTransform = GameObject.FindWithTag("Canvas").transform;
		item.transform.SetParent(canvasTransform);
		item.transform.SetAsFirstSibling();
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
	}

	protected override void OnDestroy()
	{
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
		PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHandler;
		PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
		base.OnDestroy();
	}


}
