/*
 * Rate prompt built from the Resources prefab RateUs under a given parent. Start wires
 * pointer-down on the cancel and ok buttons, plays the ViewEffect show after the effect's delay,
 * and registers the dialog with PopUpManager. Ok also calls PluginManager.RateUs and
 * UnlockManager.SaveRateused. Either button then fires the close callback, plays the close sound
 * and starts the ViewEffect disappear.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RateUS : SoundView {

	private ViewEffect m_viewEffect;
	public event Action OnCloseCallBack;
	private bool m_clickEnable = true;
	public static void ShowRateUS(Transform parent,Action callBack = null){
		GameObject rateus = Instantiate (Resources.Load<GameObject>("RateUs"));
		rateus.transform.SetParent (parent, false);
		if (callBack != null) {
			RateUS rateUs = rateus.GetComponent<RateUS> ();
			rateUs.OnCloseCallBack += callBack;
		}
	}

	void Start(){
		EventTriggerListener.Get (transform.Find ("content/btn_cancel").gameObject).OnDown += delegate(GameObject go, UnityEngine.EventSystems.PointerEventData eventData) {
			OnClickCancel();	
		};
		EventTriggerListener.Get (transform.Find ("content/btn_ok").gameObject).OnDown += delegate(GameObject go, UnityEngine.EventSystems.PointerEventData eventData) {
			OnClickOk();	
		};
		m_viewEffect = this.GetComponent<ViewEffect> ();
		m_viewEffect.delayShow (m_viewEffect.delay);
		OpenSound ();
		PopUpManager.Instance.addView (this.transform);
	}

	void OnDestroy(){
		PopUpManager.Instance.removeView (this.transform);
	}

	public void OnClickCancel(){
		clickAction (0);
	}

	public void OnClickOk(){
		clickAction (1);
		UnlockManager.instance.SaveRateused ();
	}

	/// <summary>
	/// m_clickEnable lets only the first click act; actionType 1 means ok and 0 means cancel.
	/// </summary>
	private void clickAction(int actionType){
		if (!m_clickEnable)
			return;
		m_clickEnable = false;

		if(actionType == 1){
			PluginManager.Instance.RateUs ();
		}
		if (OnCloseCallBack != null) {
			OnCloseCallBack ();
		}
		close ();
	}

	/// <summary>
	/// The dialog is not destroyed here; closing only plays the ViewEffect disappear.
	/// </summary>
	private void close(){
		CloseSound ();
		m_viewEffect.disAppear ();
	}
}
