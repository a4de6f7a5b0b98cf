/*
 * Moves and resizes a highlight object so it frames whatever the EventSystem currently has
 * selected, and parks it off-screen when nothing is selected. Start measures the highlight's own
 * size once. Update measures the selected object each frame through getSelectedObjectCenter. Only
 * when the selection or its center has changed does it lay the highlight out: as a RectTransform
 * sized in its own local units, or as a plain Transform scaled against that starting size.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HighlightSelectedObject : MonoBehaviour {
	private const float SizePadX = 0.4f;
	private const float SizePadY = 0.42f;
	private const float ScaleMultX = 1.0f;
	private const float ScaleMultY = 1.0f;
	public Camera UiCamera;
	public GameObject HighlightObject;
	private GameObject lastSelected;
	private Vector2 lastPos = Vector2.zero;
	private Vector3[] uiCorners = new Vector3[4];
	private Vector2 startingSize;

	// Use this for initialization
	void Start () {
		var rend = HighlightObject.GetComponent<Renderer>();
		// Full size is twice the renderer's bounds extents. A missing renderer, or a zero size on
		// either axis, falls back to the Image's sizeDelta, which setupTransform later divides by.
		startingSize = rend == null ? Vector3.zero : rend.bounds.extents * 2.0f;
		if(startingSize.x == 0 || startingSize.y == 0) {
			startingSize = HighlightObject.GetComponent<Image>().rectTransform.sizeDelta;
		}
		Debug.LogError("startingSize=" + startingSize);
	}
	
	// Update is called once per frame
	void Update () {
		var selected = EventSystem.current.currentSelectedGameObject;
		if(selected != null) {
			float width, height;
			var rt = HighlightObject.transform as RectTransform;
			var center = getSelectedObjectCenter(selected, out width, out height);
			// Layout is recomputed when the selection changes or the selected object moves.
			if(selected != lastSelected || center != lastPos) {
				lastPos = center;
				if(rt != null) {
					setupRectTransform(rt, lastPos, new Vector2(width, height));
				} else {
					setupTransform(HighlightObject.transform, lastPos, new Vector2(width, height));
				}
				lastSelected = selected;
			}
		} else {
			// The highlight is moved to (-100, -100) rather than deactivated, and its z is kept.
			HighlightObject.transform.position = new Vector3(-100, -100, HighlightObject.transform.position.z);
			// Forgotten, so selecting the same object again brings the highlight back.
			lastSelected = null;
		}
	}

	private Vector2 getSelectedObjectCenter(GameObject gob, out float width, out float height) {
		var uiRect = gob.transform as RectTransform;
		if(uiRect == null) {
			// The bounds start as a zero-size box at the object's position, so the result always
			// contains that point; with no child renderers, width and height come out as 0.
			var bounds = new Bounds(gob.transform.position, Vector3.zero);
			var rends = gob.GetComponentsInChildren<Renderer>();
			foreach(var r in rends) {
				bounds.Encapsulate(r.bounds);
			}
			width = bounds.extents.x * 2;
			height = bounds.extents.y * 2;
			return bounds.center;
		} else {
			uiRect.GetWorldCorners(uiCorners);
			// Averaging the four world corners gives the center. Width and height are the
			// max-minus-min spread of x and y, so a rotated rect is still fully covered.
			var cenPos = (uiCorners[0] + uiCorners[1] + uiCorners[2] + uiCorners[3]);
			width = Mathf.Max(uiCorners[0].x, uiCorners[1].x, uiCorners[2].x, uiCorners[3].x) - Mathf.Min(uiCorners[0].x, uiCorners[1].x, uiCorners[2].x, uiCorners[3].x);
			height = Mathf.Max(uiCorners[0].y, uiCorners[1].y, uiCorners[2].y, uiCorners[3].y) - Mathf.Min(uiCorners[0].y, uiCorners[1].y, uiCorners[2].y, uiCorners[3].y);
			return cenPos * 0.25f;
		}
	}

	private void setupTransform(Transform t, Vector2 position, Vector2 size) {
		t.position = position;
		// Each axis scale is padding plus the size ratio. For example, a selection 2 wide with a
		// starting width of 1 gives an x scale of 0.4 + 2 = 2.4.
		t.localScale = new Vector3(SizePadX + ScaleMultX * size.x / startingSize.x, SizePadY + ScaleMultY * size.y / startingSize.y, 1);
	}

	private void setupRectTransform(RectTransform rt, Vector2 position, Vector2 size) {
		size.x += SizePadX;
		size.y += SizePadY;
		// Padding is added in world units before the vector is converted into the highlight's
		// local space. That converted size is what gets applied with the current anchors, and
		// position is set afterwards.
		size = rt.InverseTransformVector(size);
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScaleMultX * size.x);
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ScaleMultY * size.y);
		rt.position = position;
	}
}
