/*
 * After half a second, shows both buttons and hooks the home button to load the home scene; each
 * ShowUI call adds another click handler.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class MapUIController : MonoBehaviour 
{
	public UIEffect btnMoreGame;
	public UIEffect btnHome;

	public IEnumerator ShowUI()
	{
		yield return new WaitForSeconds (0.5f);
		btnMoreGame.show ();
		btnHome.show ();
		EventTriggerListener.Get(btnHome.gameObject).OnClick += OnHomeBtnClick;
	}

	private void OnHomeBtnClick(GameObject go, PointerEventData eventData)
	{
		Loading.Create(MyScenesConfigs.HomeScene, 1f);
	}
}
