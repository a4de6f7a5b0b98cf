/*
 * Drops a chest, plays its opening animation, then credits and shows a bonus amount before hiding
 * itself again. GivePlayerBonus activates the object and starts deliverBonus, which resets the
 * chest's texture offset and position and waits for its rigidbody to sleep. It then steps the
 * texture through its frames in animateOpen, credits the player and waits for WinningsDisplay to
 * finish animating.
 */
using UnityEngine;
using System.Collections;

public class BonusChest : MonoBehaviour {
	
	public Camera ViewCam;
	public BigWinDisplay WinningsDisplay;
	public Rigidbody2D Chest;
	public float FinalDelay;
	public AudioSource PlayForWinnings;
	public AudioSource PlayOnBeginOpen;
	
	private Vector3 startPos;
	
	void Awake() {
		startPos = Chest.transform.position;
	}
	
	public void GivePlayerBonus(BigInteger amount) {
		
		// The object stays active for the whole delivery, so a call made during one is ignored.
		if (gameObject.activeSelf) return;
		
		int facebookBonusAmount = 0;
		
		gameObject.SetActive(true);
		StartCoroutine(deliverBonus(amount, facebookBonusAmount));
	}
	
	IEnumerator deliverBonus (BigInteger amount, int facebookBonusAmount) {
	
		Renderer rend = Chest.GetComponent<Renderer>();
		rend.material.mainTextureOffset = Vector2.zero;
		
		Chest.position = Chest.transform.position = startPos;
		Chest.gameObject.SetActive(true);
		// The chest falls from the start height but lines up horizontally with the camera when one
		// is set.
		Chest.position = new Vector2(ViewCam==null ? startPos.x : ViewCam.transform.position.x, startPos.y);
		
		while (!Chest.IsSleeping()) yield return null;
		
		if (PlayOnBeginOpen != null) PlayOnBeginOpen.Play();
		
		yield return StartCoroutine(animateOpen(rend.material, .14f));
		
		UnityEngine.UI.Text fbText = null;
		foreach (Transform tform in WinningsDisplay.GetComponentsInChildren<Transform>(true)) {
			if (tform.gameObject.name.ToLowerInvariant().Contains("facebook")) {
				fbText = tform.GetComponent<UnityEngine.UI.Text>();
				break;
			}
		}
		if (fbText!=null) {
			// With the amount fixed at zero the Facebook text is hidden, though its text is still
			// filled in.
			fbText.gameObject.SetActive(facebookBonusAmount > 0);
			fbText.text = "Facebook Bonus!  +" + CashDisplay.FormatCash(facebookBonusAmount, true);
		}
		
		if (PlayForWinnings != null) PlayForWinnings.Play();
		
		yield return null; 
		yield return null; // Wait another frame for the light script to pick up changes (e.g. cash display that we just set)
		LightsManager lights = WinningsDisplay.GetComponentInChildren<LightsManager>();
		if (lights != null) {
			lights.RecalculateLayout();
		}
		doAddBonus(amount+facebookBonusAmount);
		WinningsDisplay.DisplayAmount = amount;
		WinningsDisplay.Animate();
		
		while (WinningsDisplay.IsAnimating) {
			yield return null;
		}
		
		if (PlayForWinnings != null) PlayForWinnings.Stop();
		
		yield return new WaitForSeconds(FinalDelay);
		
		Chest.gameObject.SetActive(false);
		
		gameObject.SetActive(false);
	}
	
	IEnumerator animateOpen(Material mat, float frameTime) {

			Vector2 uvSize = mat.mainTextureScale;
			WaitForSeconds wfs = new WaitForSeconds(frameTime);
			Vector2 uv = Vector2.zero;
			// The 1.05 absorbs float error: a scale of 0.2 gives 5.25, so 5 frames; offset 0 is
			// the first frame and the loop adds the other four, ending at 0.8.
			int count = (int) (1.05f / uvSize.x);
			for (int i=1; i<count; i++) {
			
				uv.x += uvSize.x;
				
				mat.mainTextureOffset = uv;
				
				yield return wfs;
			}
			
	}
	
	void doAddBonus(BigInteger amount) {
	
		if (SaveDataMgr.Inst!=null && SaveDataMgr.Inst.PlayerState!=null) {
			SaveDataMgr.Inst.PlayerState.AddBonus(amount, true);
		}
	}
}
