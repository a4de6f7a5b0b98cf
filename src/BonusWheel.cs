using UnityEngine;
using System.Collections;

/// <summary>
/// Prize wheel made of BaseSliceValues slices arranged around Radius, scaled by the current bet,
/// spun by physics and slowed by the drag logic in Update.
/// </summary>
public class BonusWheel : MonoBehaviour
{
	public GameObject CloneSource; // Clone this object for slices.
	public Rigidbody2D RotatingWheel;
	public float AngDragWhileSlowing; // The angular drag once SecsOfFreeSpin have passed, above StoppingCutoffSpeed.  Set higher to slow the wheel faster while it's stopping.
	public float AngDragWhileStopping; // The angular drag at full closeness below StoppingCutoffSpeed.  Set lower to slow the wheel slower while it's stopping.
	public float StoppingCutoffSpeed;
	public Transform PointerRoot;
	public float PointerDisplacementAngle;
	public int[] BaseSliceValues;
	public float Radius;
	public float OffsetAngle = 0;
	public float SpinDelaySecs;
	public float SpinInitialSpeed;
	public float SecsOfFreeSpin;
	public GameObject[] HideOnSpin;
	public BigWinDisplay WinningsDisplay;
	public ParticleSystem PSystem;
	public float ParticlesDuration;
	public AudioSource SfxClicking;
	public AudioSource SfxShowWinnings;
	public int debugMultiplier;

	
	GameObject[] slices;
	
	bool started;
	float t;
	bool shown = true;
	float delay;
	
	public BigInteger[] SliceValues {
		get;
		private set;
	}
	
	public int SelectedIndex {
		get {
			
			float diffAngle = 360f / BaseSliceValues.Length;
			// Adds half a slice so each slice's range is centred on it, and adds 360 to keep the
			// value positive before the modulo. For example, with 8 slices the wedge is 45, so
			// angles between -22.5 and 22.5 fall in one slice.
			float fudgedAngle = (LocalizedAngle + diffAngle/2 - OffsetAngle + 360) % 360;
			// Reversed because the slices are laid out counter-clockwise while the angle grows the
			// other way, and rounded up; the final modulo folds 1.0 back to index 0.
			return Mathf.CeilToInt((1 - fudgedAngle / 360f) * BaseSliceValues.Length) % BaseSliceValues.Length;
		}
	}
	
	public void Spin() {
		
		if (started) return;
		
		// The bet is cast to int for the multiplier; there is no cap on bets that do not fit.
		int multiplier = LobbyScreen.Inst==null || LobbyScreen.Inst.Machine==null ? 1 : (int) LobbyScreen.Inst.Machine.BetAmount;
		
		init(multiplier);	
		
		// Assigns delay and, with no delay, starts the spin at once; otherwise Update starts it
		// when the delay runs out.
		if ((delay = SpinDelaySecs) <= 0) setSpinVelocity();
		
		t = 0; shown = false;
		started = true;
		
		if (SfxClicking != null) SfxClicking.Play();
		
		for (int i=0; i < HideOnSpin.Length; ++i) {
			HideOnSpin[i].gameObject.SetActive(false);
		}
	}
	
	float LocalizedAngle {
		get {
			// Subtracts the parent's rotation so the angle is measured relative to the wheel's
			// frame; adding 1440 keeps the value positive for rotations down to -1440.
			return (RotatingWheel.rotation + 1440f - RotatingWheel.transform.parent.rotation.eulerAngles.z) % 360;
		}
	}
	
	void OnMouseDown() {
		Spin();
	}
	
	void OnEnable() {
		if (!started) {
			for (int i=0; i < HideOnSpin.Length; ++i) {
				HideOnSpin[i].gameObject.SetActive(true);
			}
			// The prizes shown on opening are those of the current bet.
			init(LobbyScreen.Inst==null || LobbyScreen.Inst.Machine==null ? 1 : (int) LobbyScreen.Inst.Machine.BetAmount);
		}
	}
	
	void OnDisable() {
		started = false;
	}
	
	void setSpinVelocity() {
		// Speed is between 0.4 and 1.6 times SpinInitialSpeed; the negative sign spins the wheel
		// clockwise.
		RotatingWheel.angularVelocity = (Random.value * 1.2f + .4f) * -SpinInitialSpeed;
	}
	
	void Update () {
		
		if (SliceValues == null) return;
		
		if (started) {
			
			if (delay > 0) {
				if ((delay -= Time.deltaTime) <= 0) {
					setSpinVelocity();
				}
			} else {
				// Wraps the rotation to 0..360 so it cannot grow without limit as the wheel turns.
				float r = (1440 + RotatingWheel.rotation) % 360;
				RotatingWheel.rotation = r;
				
				// Arrow slows to stop being animated when the wheel stops
				if (RotatingWheel.angularVelocity == 0) {
					PointerRoot.localRotation = Quaternion.identity;
					
					// on stop: Show winnings stuff.
					if (WinningsDisplay != null) {
						if (!shown) {
							shown = true;
							if (SaveDataMgr.Inst!=null)
								SaveDataMgr.Inst.PlayerState.AddBonus(SliceValues[SelectedIndex], false);
							WinningsDisplay.DisplayAmount = SliceValues[SelectedIndex];
							WinningsDisplay.Animate();
							StartCoroutine(runParticles());
						} else 
						{
							if (WinningsDisplay.IsAnimating) {
								if(SfxShowWinnings != null && !SfxShowWinnings.isPlaying)
								{
									SfxShowWinnings.Play();
								}
							} else {
								Debug.Log("Wheel deactivating...");
								if(SfxShowWinnings != null && SfxShowWinnings.isPlaying)
								{
									SfxShowWinnings.Stop();
								}
								started = false; 
								shown = false;
								// Disabling the object also clears started through OnDisable.
								gameObject.SetActive(false);
							}
						}
					}
					
					return;
				}
				
				float localAngle = LocalizedAngle;
				int wheelIndex = SelectedIndex;
				int invertedIndex = BaseSliceValues.Length - wheelIndex - 1;
				float sliceAngle360 = 360f / BaseSliceValues.Length;
				// The pointer needs to be at the proper place so that the play is told the truth about the wheel position right away.
				// Calculate the zero zone before this possibility
				float targetAngle = (sliceAngle360 * (invertedIndex + 1) - OffsetAngle) % 360;
				// 1 when at target, 0 when targeting most distant angle
				float normalizedCloseness = 1 - 2 * Mathf.Abs(Mathf.DeltaAngle(localAngle, targetAngle)) / sliceAngle360;
				// Above the cutoff speed there is no drag during the free-spin seconds and then
				// AngDragWhileSlowing.
				if (RotatingWheel.angularVelocity > StoppingCutoffSpeed || RotatingWheel.angularVelocity < -StoppingCutoffSpeed) {
					RotatingWheel.angularDrag = (t+=Time.deltaTime) < SecsOfFreeSpin ? 0 : AngDragWhileSlowing;
				} else if (normalizedCloseness < .4f && Mathf.Abs(RotatingWheel.angularVelocity) > Physics2D.angularSleepTolerance*5) {
					RotatingWheel.angularDrag = 0;
				} else {
					// Drag grows with the square of closeness, so the wheel brakes hardest near a
					// slice centre.
					RotatingWheel.angularDrag = AngDragWhileStopping * normalizedCloseness * normalizedCloseness;			
				}
				
				// The pointer deflects most at slice edges and only while the wheel moves, with
				// the speed factor capped at 1.
				PointerRoot.localRotation = Quaternion.Euler(0f, 0f, PointerDisplacementAngle * (1f-normalizedCloseness) * (1f-normalizedCloseness) * Mathf.Min(Mathf.Abs(RotatingWheel.angularVelocity), 1f));
			}
		}
	}
	
	void Start()
	{
		RotatingWheel.rotation = 360f * Random.value;
		int multiplier = LobbyScreen.Inst==null || LobbyScreen.Inst.Machine==null ? 1 : (int) LobbyScreen.Inst.Machine.BetAmount;
		init(multiplier);
	}
	
	void init(int betMultiplier) {
		
		// If this is the first time we've calculated them, make the radial slice objects
		if (SliceValues==null || SliceValues.Length!=BaseSliceValues.Length) {
			int count = BaseSliceValues.Length;
			SliceValues = new BigInteger[count];
			slices = new GameObject[count];
			for (int i = 0; i < count; i++) {
				// The angle is OffsetAngle plus i/count of a full turn, the same layout
				// SelectedIndex reads back.
				slices[i] = makeOne(i, OffsetAngle*Mathf.Deg2Rad + (i / (float) BaseSliceValues.Length) * 2 * Mathf.PI);
			}
		}
		// Update the prize values
		for (int i = 0; i < BaseSliceValues.Length; i++) {
			SliceValues[i] = (BigInteger) BaseSliceValues[i] * betMultiplier;
			slices[i].GetComponentInChildren<TextMesh>(true).text = CashDisplay.FormatCash(SliceValues[i], true);
		}
	}
	
	GameObject makeOne(int i, float radianAngle) {
		GameObject newObj = Instantiate(CloneSource);
		Vector2 newPos = Radius * new Vector2(Mathf.Cos(radianAngle), Mathf.Sin(radianAngle));
		newObj.transform.parent = RotatingWheel.transform;
		newObj.transform.localRotation = Quaternion.Euler(0,0,radianAngle*Mathf.Rad2Deg);
		// Pushed slightly towards the camera so the labels draw over the wheel.
		newObj.transform.localPosition = (Vector3) newPos + Vector3.back * .1f;
		newObj.SetActive(true);
		
		SliceValues[i] = BaseSliceValues[i];
		string displayAmount = CashDisplay.FormatCash(SliceValues[i], true);
		TextMesh[] meshes = newObj.GetComponentsInChildren<TextMesh>(true);
		foreach (TextMesh tm in meshes) tm.text = displayAmount;
		return newObj;
	}
	IEnumerator runParticles()
	{
		Debug.Log("Run particles.");
		PSystem.Play();
		Debug.Log("Wait for: " + ParticlesDuration);
		yield return new WaitForSeconds(ParticlesDuration);
		Debug.Log("Stop particles, wait for done...");
		PSystem.Stop();
	}
}
