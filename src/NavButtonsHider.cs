/*
 * Each time the component is enabled, it shows the left and right navigation buttons only when
 * more than one memory is saved, and hides them otherwise. Either button may be unassigned.
 */
using UnityEngine;

public class NavButtonsHider : MonoBehaviour {
	public GameObject LeftButton;
	public GameObject RightButton;

	void OnEnable() {
		if(SaveDataMgr.Inst.Memories.Count <= 1) {
			if(LeftButton != null) {
				LeftButton.SetActive(false);
			}
			if(RightButton != null) { 
				RightButton.SetActive(false);
			}
		} else {
			if(LeftButton != null) {
				LeftButton.SetActive(true);
			}
			if(RightButton != null) {
				RightButton.SetActive(true);
			}
		}
	}
}
