/*
 * Builds a rectangular ring of lights by cloning a template Image around this RectTransform's
 * border, then animates which ones show the on or off sprite. initLights lays out the clones.
 * Update rebuilds them when the rect size changes, advances the current mode every `speed`
 * seconds, and reassigns sprites only when TurnOn, Randomize, Rotate or Toggle has set the dirty
 * flag. LightsOn and lights are parallel arrays indexed around the ring.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LightsManager : MonoBehaviour
{
	public enum Modes
	{
		Static,
		Random,
		Rotate,
		Toggle
	}

	public enum LayoutStyles
	{
		Full,
		VerticalOnly,
		HorizontalOnly,
		None
	}

	public LayoutStyles LayoutType;
	public float VerticalPadding;
	public float HorizontalPadding;
	public float MinimumSpacing = 1.0f;

	public Sprite TexOn;
	public Sprite TexOff;

	public GameObject CopyLight;

	bool dirty = true;
	bool[] LightsOn;
	Image[] lights;
	Modes mode = Modes.Random;
	float speed = 0.150f;
	float brightness = 0.300f;

	float t;

	Vector2 oldBounds = Vector2.zero;

	/// <summary>
	/// Randomize runs immediately, with the new brightness used as each light's chance of being on.
	/// </summary>
	public void SetMode(Modes mode, float speed = 1, float brightness = 0.5f)
	{
		this.mode = mode;
		this.speed = speed;
		this.brightness = brightness;
		Randomize(brightness);
	}

	/// <summary>
	/// This requires initLights to have run, since LightsOn is null until then.
	/// </summary>
	public void TurnOn(bool enable)
	{
		for(int i = 0; i < LightsOn.Length; i++) {
			LightsOn[i] = enable;
		}
		dirty = true;
	}

	public void RecalculateLayout() {
		for(int i = 0; i < lights.Length; i++) {
			Destroy(lights[i].gameObject);
		}
		initLights();
	}
	
	// Use this for initialization
	IEnumerator Start()
	{
		// Layout is deferred by two frames, so initLights reads the rect size as it stands after
		// those frames.
		yield return null;
		yield return null;
		initLights();
	}

	void initLights()
	{
		// The None style disables the component and leaves empty arrays, so RecalculateLayout and
		// the mode methods loop over nothing.
		if(LayoutType == LayoutStyles.None) {
			this.enabled = false;
			lights = new Image[0];
			LightsOn = new bool[0];
			return;
		}

		var bounds = GetComponent<RectTransform>().rect.size;
		bounds.x -= HorizontalPadding;
		bounds.y -= VerticalPadding;
		// For example, a usable area of 10 by 6 with spacing 1 gives lenX 10 and lenY 6, so numX
		// is 9, numY is 5, and totalLights is 28.
		int lenX = (int)(bounds.x / MinimumSpacing);
		int lenY = (int)(bounds.y / MinimumSpacing);
		bool vertOnly = LayoutType == LayoutStyles.VerticalOnly;
		bool horizOnly = LayoutType == LayoutStyles.HorizontalOnly;
		int numX = vertOnly ? 0 : lenX - 1;
		int numY = horizOnly ? 0 : lenY - 1;
		int totalLights = 2 * (numX + numY);
		LightsOn = new bool[totalLights];
		List<Image> tmpLights = new List<Image>();
		while(tmpLights.Count < totalLights) {
			var instObj = Instantiate(CopyLight);
			tmpLights.Add(instObj.GetComponent<Image>());
			// Clones are parented under the template's parent with worldPositionStays false, and
			// each one is activated explicitly.
			tmpLights[tmpLights.Count - 1].transform.SetParent(CopyLight.transform.parent, false);
			tmpLights[tmpLights.Count - 1].gameObject.SetActive(true);
		}

		var xStep = bounds.x / lenX;
		var yStep = bounds.y / lenY;

		// topLeft centers the grid. With lenX 10 and xStep 1, x is -4.5, so positions run from
		// -4.5 to 4.5.
		var topLeft = new Vector2((1 - lenX) / 2f, -(1 - lenY) / 2f);
		topLeft.x *= xStep;
		topLeft.y *= yStep;

		// Index order walks the ring: the top edge left to right, then the right edge downward,
		// then the bottom edge right to left, then the left edge upward. The loop conditions also
		// skip the axis that the layout style drops.
		for(int ii = 0; ii < numX && !vertOnly; ii++) {
			(tmpLights[ii].transform as RectTransform).anchoredPosition = topLeft + new Vector2(ii * xStep, 0);
			(tmpLights[ii + numX + numY].transform as RectTransform).anchoredPosition = topLeft + new Vector2((numX - ii) * xStep, -numY * yStep);
		}

		for(int ii = 0; ii < numY && !horizOnly; ii++) {
			(tmpLights[ii + numX].transform as RectTransform).anchoredPosition = topLeft + new Vector2((lenX - 1) * xStep, -ii * yStep);
			(tmpLights[ii + numX + numX + numY].transform as RectTransform).anchoredPosition = topLeft + new Vector2(0, -(lenY - 1 - ii) * yStep);
		}

		lights = tmpLights.ToArray();
	}
	
	// Update is called once per frame
	void Update()
	{
		// check for screen resolution or aspect change
		var bounds = GetComponent<RectTransform>().rect.size;
		// oldBounds starts at zero, so the first frame after lights exist triggers one rebuild.
		if(lights != null && bounds != oldBounds) {
			Debug.Log("Screen resolution or aspect change! Forcing lights to re-init...");
			RecalculateLayout();
			oldBounds = bounds;
		}

		// exit if not ready
		if(lights == null) {
			return;
		}

		// check for behavior
		t += Time.deltaTime;
		// The timer resets to 0 rather than subtracting speed, so leftover time is dropped. In
		// Static mode the tick only resets the timer.
		if(t > speed) {
			if(mode == Modes.Random) {
				Randomize(brightness);
			} else if(mode == Modes.Rotate) {
				Rotate();
			} else if(mode == Modes.Toggle) {
				Toggle();
			}
			t = 0;
		}

		// only re-draw images if dirty flag set
		if(!dirty) {
			return;
		}
		dirty = false;
		for(int ii = 0; ii < lights.Length; ii++) {
			lights[ii].sprite = LightsOn[ii] ? TexOn : TexOff;
		}
	}

	void Randomize(float brightness)
	{
		for(int ii = 0; ii < LightsOn.Length; ii++) {
			// Random.value lies in [0, 1], so a brightness of 0.3 turns on roughly 30% of the
			// lights.
			LightsOn[ii] = Random.value < brightness;
		}
		dirty = true;
	}

	void Rotate()
	{
		if(LightsOn.Length == 0) {
			return;
		}

		// intentional clone of bool array for rotating
		var tmpBool = new bool[LightsOn.Length];
		for(int ii = 0; ii < LightsOn.Length; ii++) {
			// Each slot takes the next slot's state, wrapping at the end, so the pattern shifts
			// one step toward index 0 per tick.
			tmpBool[ii] = LightsOn[(ii + 1) % LightsOn.Length];
		}
		LightsOn = tmpBool;
		dirty = true;
	}

	void Toggle()
	{
		for(int ii = 0; ii < LightsOn.Length; ii++) {
			LightsOn[ii] = !LightsOn[ii];
		}
		dirty = true;
	}
}
