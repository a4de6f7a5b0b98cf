using UnityEngine;

/**
 * Scale down then up and so on.
 * I use this for Big Winner! and Grand Jackpot! pulsing in FreeSpinsScreeen and SpinningResultsScreen
 */
public class PulseScaleAnimation : MonoBehaviour {
    public float CycleTime;
    public float DelayTime;
	public Vector3 ScaleMin;
	public Vector3 ScaleMax;

	private int state = 0;
	private float t;

	public void ResetTimer() {
	    state = 0;
		t = DelayTime;
	}
	
	// Update is called once per frame
	void Update () {
	    updateScale();
		t -= Time.deltaTime;
	    if (t > 0) {
	        return;
	    }
		// Three phases: 0 holds ScaleMin for DelayTime, 1 grows to ScaleMax and 2 shrinks back,
		// each taking half of CycleTime.
		state = (state + 1) % 3;
		if (state == 0) {
			t = DelayTime;
		} else {
	    	t = CycleTime / 2;
		}
	}

	private void updateScale() {
	    // For example, CycleTime 2 with 0.25s left gives 1 - 0.25/1 = 0.75 of the way.
	    var pos01 = 1 - Mathf.Clamp01(t / (0.5f * CycleTime));
	    if (state == 0) {
	        transform.localScale = ScaleMin;
	    } else if (state == 1) {
	        transform.localScale = Vector3.Lerp(ScaleMin, ScaleMax, pos01);
	    } else {
	        transform.localScale = Vector3.Lerp(ScaleMax, ScaleMin, pos01);
	    }
	}
}
