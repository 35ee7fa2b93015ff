/*
 * A modal yes/no popup: CreateAlert instantiates the ConfirmPopUp resource under the root Canvas,
 * and Show sets the text, fades the mask in, grows the container and subscribes the callback. A
 * YES or NO click stores the answer and calls Close, which plays the closing tweens. When the mask
 * fade ends, the callbacks receive the answer and are cleared, and the popup object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ConfirmPopUpController : MonoBehaviour {
	public static ConfirmPopUpController instance;
	public Image mask;
	public RectTransform container;
	public Text txtInfo;
	private bool m_result;

	public event System.Action<bool> OnCallBack;

	void Awake()
	{
		instance = this;
		// The mask starts transparent and the container at zero scale, so Show's tweens open from
		// a hidden state.
		Color c =this.mask.color;
		c.a = 0;
		this.mask.color = c;
		this.container.localScale = Vector3.zero;
	}

    public void Show(string info, System.Action<bool> callBack)
    {
		if (!string.IsNullOrEmpty (info))
			this.txtInfo.text = info;
		Messenger.DispatchEvent(GameManager.EVENT_POPUP);

		this.container.localScale = Vector3.zero;
		// This uses +=, so callbacks from repeated Show calls add up and all get the same answer.
		OnCallBack += callBack;
		mask.DOFade (0.5f, 0.25f);

		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open",1f,0.5f);
		this.container.DOScale (Vector3.one, 0.7f).SetEase (Ease.OutQuart).SetDelay (0.5f);
    }

	public void OnClickYES()
	{
		// Close clears enabled, so a second click while closing is ignored.
		if(enabled){
			m_result = true;
			this.Close ();
		}
	}

	public void OnClickNO()
	{
		if(enabled){
			m_result = false;
			this.Close ();
		}
	}

	private void Close()
	{
		this.enabled = false;
		foreach(Button btn in this.GetComponentsInChildren<Button>()){
			btn.enabled =false;
		}
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close",1f,0.5f);
		this.container.DOScale (0f, 0.7f).SetDelay (0.5f).SetEase (Ease.InQuart);
		// The mask fade ends about 1.3s after the click (1s delay plus 0.3s), which is after the
		// container has shrunk at 1.2s.
		mask.DOFade (0, 0.3f).SetDelay(1f).OnComplete (() => {
			if(OnCallBack != null)
				OnCallBack.Invoke(m_result);
			OnCallBack = null;
			GameObject.Destroy (this.gameObject);
		});
	}

	public static ConfirmPopUpController CreateAlert(){
        RectTransform prefab = Resources.Load<RectTransform>("ConfirmPopUp");
		
        if (prefab)
        {
			RectTransform popUp = GameObject.Instantiate(prefab);
            popUp.SetParent(GameObject.Find("/Canvas").transform);
            popUp.localScale = Vector3.one;
            popUp.localPosition = Vector3.zero;
			return popUp.GetComponent<ConfirmPopUpController> ();
        }
		// Returns null if the prefab is not found, so callers must check before calling Show.
		return null;
	}

	void OnDestroy()
	{
		instance = null;
	}
}
