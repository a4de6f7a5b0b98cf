/*
 * Runs a one-shot transform animation. Awake records the starting position, z angle and x scale,
 * then snaps to them. Each Animate call restarts a coroutine that moves, scales and rotates toward
 * the targets over AnimTime seconds, then snaps back to the start and hides the object.
 */
using UnityEngine;

public class PhotoSaveAnimation : MonoBehaviour {
    public float AnimTime;
    public Vector3 TargetPosition;
    public float TargetScale;
    public float TargetAngle;

    private Coroutine running;
    private Vector3 startPos;
    private float startScale;
    private float startAngle;

    public void Animate() {
        if (running != null) {
            StopCoroutine(running);
        }
        gameObject.SetActive(true);
        running = StartCoroutine(anim());
    }

    void Awake() {
        startPos = transform.position;
        startAngle = transform.rotation.eulerAngles.z;
        startScale = transform.localScale.x;
        setParams(0);
    }

    System.Collections.IEnumerator anim() {
        var t = AnimTime;
        while (t > 0) {
            setParams(t / AnimTime);
            t -= Time.deltaTime;
            yield return null;
        }
        setParams(0);
        yield return null;
        gameObject.SetActive(false);
    }

    void setParams(float pos01) {
        // The coroutine's value counts down from 1 to 0, so it is inverted here: a t/AnimTime of
        // 0.25 becomes 0.75, three quarters of the way to the targets.
        pos01 = 1f - Mathf.Clamp01(pos01);
        transform.position = Vector3.Lerp(startPos, TargetPosition, pos01);
        transform.localScale = Vector3.one * Mathf.Lerp(startScale, TargetScale, pos01);
        transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(startAngle, TargetAngle, pos01));
    }
}
