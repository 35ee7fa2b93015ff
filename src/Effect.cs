/*
 * Base class for show and disappear effects. Subclasses override show and disAppear, and call
 * showEnd and disAppearEnd to raise OnShowEnd and OnDisAppearEnd. delayShow and delayDisAppear run
 * these either at once or after a coroutine wait. While enabled, each instance listens for the
 * message that DisAppearUI dispatches, and then runs disAppear after disappearDelay unless
 * showDisAppearEffect is off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class Effect : MonoBehaviour {
	public const string EVENT_UI_DISAPPEAR_EFFECT = "event_ui_disappear_effect";
	public Transform effectTarget;
	public float delay;
	public float disappearDelay;
	public bool autoShow = true;
	public bool showDisAppearEffect = true;

	public event System.Action OnShowEnd;
	public event System.Action OnDisAppearEnd;
	protected virtual void OnEnable()
	{
		Messenger.AddListener (EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	protected virtual void OnDisable()
	{
		Messenger.RemoveListener (EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	public static void DisAppearUI()
	{
		Messenger.DispatchEvent (EVENT_UI_DISAPPEAR_EFFECT);
	}

	void OnDisAppear()
	{
		if (!showDisAppearEffect)
			return;
		delayDisAppear (disappearDelay);
	}

	protected virtual void Start () {

	}

	public virtual void show()
	{

	}

	public void delayShow(float time)
	{
		// Delays of 0.01s or less run at once instead of starting a coroutine.
		if (time > 0.01) {
			StartCoroutine (doDelayShow (time));
		} else {
			show();
		}
	}

	IEnumerator doDelayShow(float time)
	{
		yield return new WaitForSeconds(time);
		show();
	}

	public virtual void disAppear()
	{
		
	}

	public void delayDisAppear(float time)
	{
		if (time > 0.01) {
			StartCoroutine (doDelayDisAppear (time));
		} else {
			disAppear();
		}
	}

	IEnumerator doDelayDisAppear(float time)
	{
		yield return new WaitForSeconds(time);
		disAppear();
	}

	protected void showEnd()
	{
		if (OnShowEnd != null)
			OnShowEnd ();
	}

	protected void disAppearEnd()
	{
		if (OnDisAppearEnd != null)
			OnDisAppearEnd ();		
	}

}
