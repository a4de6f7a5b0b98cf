/*
 * Selects a fallback button once the EventSystem has had no active selection for SelectDelay
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectDefaultButton : MonoBehaviour {
	public Button SelectIfNoSelection;
	public float SelectDelay;
	float t;

	void Update() {
		if(EventSystem.current == null) {
			return;
		}

		var curSelected = EventSystem.current.currentSelectedGameObject;
		if(curSelected != null && curSelected.activeInHierarchy) {
			t = SelectDelay;
		} else if((t -= Time.deltaTime) <= 0) { 
			SelectIfNoSelection.Select();
		}
	}
}
