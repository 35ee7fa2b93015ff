/*
 * Scene singleton that spawns ToolTips as its own children and removes them again; Instance is
 * cleared when this object is destroyed.
 */
using UnityEngine;

public class Indicators : MonoBehaviour {
	public ToolTips tipsPrefab;
	public static Indicators Instance;
	void Awake()
	{
		Instance = this;
	}

	void OnDestroy(){
		Instance = null;
	}

	/// <summary>
	/// The prefab argument wins over tipsPrefab, and with neither nothing is shown; FACE_DEFAULT
	/// calls the tooltip overload that takes no direction.
	/// </summary>
	public  void showIndicator(Vector3 pos, string name, ToolTips.Direction dire = ToolTips.Direction.FACE_DEFAULT, ToolTips prefab = null){
		ToolTips tips = null;
		if (prefab != null) {
			tips = prefab;
		} else if (tipsPrefab != null) {
			tips = tipsPrefab;
		}
		if (tips == null) {
			return;
		}
		ToolTips t = Instantiate (tips);
		t.transform.SetParent (this.transform, false);
		if (dire == ToolTips.Direction.FACE_DEFAULT) {
			t.showIndicator (pos, name);
		} else {
			t.showIndicator (pos, dire, name);
		}
	}

	public  void removeIndicators(){
		for (var i = 0; i < this.transform.childCount; i++) {
			var child = this.transform.GetChild (i).gameObject;
			Destroy (child);
		}
	}

	/// <summary>
	/// Destroys only the first child whose name matches.
	/// </summary>
	public  void removeIndicator(string indicatorName){
		for (var i = 0; i < this.transform.childCount; i++) {
			var child = this.transform.GetChild (i).gameObject;
			if(child.name.Equals(indicatorName)){
				Destroy (child);
				break;
			}
		}
	}
}
