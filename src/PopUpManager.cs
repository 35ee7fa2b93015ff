/*
 * Lazily created singleton that tracks open pop-up transforms in a list and raises OnAdded and
 * OnRemoved; RateUS and RateUsWhy add themselves in Start and remove themselves in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopUpManager {

	private PopUpManager(){}

	public event Action<Transform> OnRemoved;
	public event Action<Transform> OnAdded;
	private static PopUpManager m_instance = null;
	public static PopUpManager Instance{
		get{
			if(m_instance == null)
			{
				m_instance = new PopUpManager();
			}
			return m_instance;
		}
	}

	private List<Transform> viewList = new List<Transform> ();

	/// <summary>
	/// Empties the list without raising OnRemoved.
	/// </summary>
	public void removeAll()
	{
		viewList.Clear ();
	}

	public void removeView(Transform view)
	{
		// Breaking right after Remove stops the foreach from continuing over the changed list; a
		// view that is not listed raises nothing.
		foreach (Transform trans in viewList) {
			if (trans == view) {
				viewList.Remove (view);
				if (OnRemoved != null) {	
					OnRemoved(view);			
				}

				break;
			}
		}

	}

	public void addView(Transform view)
	{
		viewList.Add (view);
		if (OnAdded != null) {	
			OnAdded(view);			
		}
	}

	public int getViewCount(){
		return viewList.Count;
	}
}
