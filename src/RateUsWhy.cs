/*
 * Second rate prompt with why and ok buttons, loaded from the Resources prefab RateUsWhy and
 * registered with PopUpManager like RateUS. Only the first press acts. Why opens the RateUS dialog
 * under the root Canvas object, while ok calls PluginManager.RateUs and
 * UnlockManager.SaveRateused. Either way the close callback fires, the close sound plays and this
 * object is destroyed at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RateUsWhy : SoundView {

	private ViewEffect m_viewEffect;
	public event Action OnCloseCallBack;
	private bool m_clickEnable = true;
	public static void ShowRateUsWhy(Transform parent,Action callBack = null){
		GameObject rateus = Instantiate (Resources.Load<GameObject>("RateUsWhy"));
		rateus.transform.SetParent (parent, false);
		if (callBack != null) {
			RateUsWhy rateUs = rateus.GetComponent<RateUsWhy> ();
			rateUs.OnCloseCallBack += callBack;
		}
	}

	void Start(){
		EventTriggerListener.Get (transform.Find ("content/btn_why").gameObject).OnDown += delegate(GameObject go, UnityEngine.EventSystems.PointerEventData eventData) {
			OnClickWhy();	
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

	public void OnClickWhy(){
		clickAction (0);
	}

	public void OnClickOk(){
		clickAction (1);
		UnlockManager.instance.SaveRateused ();
	}

	private void clickAction(int actionType){
		if (!m_clickEnable)
			return;
		m_clickEnable = false;

		if(actionType == 0){
			// RateUS is shown with no callback, so closing it does not notify this dialog's
			// caller.
			RateUS.ShowRateUS (GameObject.Find("/Canvas").transform,null);	
		}else if (actionType == 1) {
			PluginManager.Instance.RateUs ();
		}
		if (OnCloseCallBack != null) {
			OnCloseCallBack ();
		}
		close ();
	}

	private void close(){
		CloseSound ();
		Destroy (this.gameObject);
	}
}
