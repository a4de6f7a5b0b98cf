/*
 * Lays out a ring of light quads just inside an orthographic camera's view and steps their on/off
 * pattern over time. initLights sizes the ring from the camera, reusing child MeshRenderers or
 * cloning the first one, and places them in ring order. Update reruns the layout when the aspect
 * ratio drifts, advances the pattern every speed seconds according to mode, and copies LightsOn
 * onto textures only when dirty is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightManager : MonoBehaviour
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


    public Camera SizingCamera;
    public LayoutStyles LayoutType;

    public float MinimumSpacing = 1f;

    public float VerticalPadding;
    public float HorizontalPadding;

    /// <summary>
    /// These defaults give Random mode, one step every 60 seconds, and a 30% chance that each light
    /// is on, until SetMode replaces them.
    /// </summary>
    Modes mode = Modes.Random;
    float speed = 60f;
    float brightness = 0.3f;

    bool dirty = true;
    bool[] LightsOn;

    public Texture2D TexOn, TexOff;

    private MeshRenderer[] lights;
    private float t;

    // We assume we'll only get resized once. If someone resizes again or anything, we reinitialize.
    private float initAspectRatio;

    // Use this for initialization
    void Start()
    {
        initLights();
    }

    private void initLights()
    {
        // All sizes come from orthographicSize, so a perspective camera is rejected.
        if (!SizingCamera.orthographic)
        {
            throw new UnityException("Cannot lay out lights with non-orthographic camera.");
        }

        // None disables the component and leaves the arrays empty, so the pattern methods do
        // nothing.
        if (LayoutType == LayoutStyles.None)
        {
            enabled = false;
            lights = new MeshRenderer[0];
            LightsOn = new bool[0];
            return;
        }

        // For example, orthographicSize 5 and aspect 1.6 give a 16 by 10 world-unit view before
        // padding is subtracted.
        var sizeVec = 2f * new Vector2(SizingCamera.orthographicSize * SizingCamera.aspect, SizingCamera.orthographicSize);
        sizeVec.x -= HorizontalPadding;
        sizeVec.y -= VerticalPadding;
        initAspectRatio = SizingCamera.aspect;

        int colCount = (int)(sizeVec.x / MinimumSpacing), rowCount = (int)(sizeVec.y / MinimumSpacing);

        bool verticalOnly = LayoutType == LayoutStyles.VerticalOnly, horizontalOnly = LayoutType == LayoutStyles.HorizontalOnly;

        // With a 16 by 10 grid, numX is 15 and numY is 9, giving 48 lights; each edge takes one
        // fewer than its cell count, so every corner is counted once.
        int numX = verticalOnly ? 0 : colCount - 1, numY = horizontalOnly ? 0 : rowCount - 1;

        int lightCount = 2 * (numX + numY);

        LightsOn = new bool[lightCount];

        var lightGobs = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>());
        if (lightGobs.Count > lightCount)
        {
            lightGobs.RemoveRange(lightCount, lightGobs.Count - lightCount);
        }
        else
        {
            while (lightGobs.Count < lightCount)
            {
                // Cloning needs at least one child MeshRenderer. Each clone goes under that first
                // child's parent.
                lightGobs.Add(GameObject.Instantiate(lightGobs[0].gameObject).GetComponent<MeshRenderer>());
                lightGobs[lightGobs.Count - 1].transform.parent = lightGobs[0].transform.parent;
            }
        }

        float actualWidth = sizeVec.x / colCount, actualHeight = sizeVec.y / rowCount;

        // For the 16 by 10 grid this is (-7.5, -4.5), the centre of the bottom-left cell.
        // Positions are world coordinates around the origin, and the camera's position is not
        // used.
        Vector2 startPos = new Vector2((1 - colCount) / 2f, (1 - rowCount) / 2f); // Start in the bottom left corner.

        // Scale these to actual world units.
        startPos.x *= actualWidth;
        startPos.y *= actualHeight;

        // Indices run around the border: bottom from 0, right from numX, top from
        // numX+numY, left from 2*numX+numY.
        for (int c = 0; c < numX && !verticalOnly; c++)
        {
            // Do bottom edge
            // Horizontal
            lightGobs[c].transform.position = startPos + new Vector2(c * actualWidth, 0);

            // Do top edge
            lightGobs[c + numX + numY].transform.position = startPos + new Vector2((numX - c) * actualWidth, numY * actualHeight);
        }

        // Together the loops form one counterclockwise ring: the bottom runs left to right, the
        // right side runs upward from the corner, the top runs right to left, and the left side
        // runs downward.
        for (int c = 0; c < numY && !horizontalOnly; c++)
        {
            // Do right edge
            // Vertical
            lightGobs[c + numX].transform.position = startPos + new Vector2((colCount - 1) * actualWidth, c * actualHeight);

            // Do left edge
            lightGobs[c + numX + numX + numY].transform.position = startPos + new Vector2(0, (rowCount - 1 - c) * actualHeight);
        }

        lights = lightGobs.ToArray();
    }

    // Update is called once per frame
    void Update()
    {
        // Re-layout happens when the aspect ratio differs by more than 0.1 from the one used at
        // the last layout.
        if (Mathf.Abs(SizingCamera.aspect - initAspectRatio) > 0.1f)
        {
            // Screen size changed somehow, so re-initialize all the lights.
            Debug.Log("Screen resolution or aspect change! Forcing lights to re-init...");
            initLights();
        }

        t += Time.deltaTime;
        // speed is the number of seconds between pattern steps. Static changes nothing but still
        // resets the timer.
        if (t > speed)
        {
            if (mode == Modes.Random)
            {
                Randomize(brightness);
            }
            else if (mode == Modes.Rotate)
            {
                Rotate();
            }
            else if (mode == Modes.Toggle)
            {
                Toggle();
            }

            t = 0;
        }

        if (!dirty)
        {
            return;
        }

        dirty = false;

        for (int c = 0; c < lights.Length; c++)
        {
            // Renderer.material gives each light its own material instance, so changing one
            // texture leaves the others unchanged.
            lights[c].material.mainTexture = LightsOn[c] ? TexOn : TexOff;
        }
    }

    private void Randomize(float brightness)
    {
        for (int c = 0; c < LightsOn.Length; c++)
        {
            LightsOn[c] = UnityEngine.Random.value < brightness;
        }

        dirty = true;
    }

    private void Rotate()
    {
        if (LightsOn.Length == 0)
        {
            return;
        }

        var rotated = new bool[LightsOn.Length];
        for (int c = 0; c < LightsOn.Length; c++)
        {
            // Each light takes the state of the next index, so the pattern moves one position
            // toward index zero on each step.
            rotated[c] = LightsOn[(c + 1) % LightsOn.Length];
        }

        LightsOn = rotated;
        dirty = true; 
    }

    private void Toggle()
    {
        for (int c = 0; c < LightsOn.Length; c++)
        {
            LightsOn[c] = !LightsOn[c];
        }

        dirty = true; 
    }

    public void SetMode(Modes mode, float speed = 1, float brightness = 0.5f)
    {
        this.mode = mode;
        this.speed = speed;
        this.brightness = brightness;

        // The new brightness takes effect at once through a randomized pattern, whatever the mode;
        // the step timer keeps running.
        Randomize(brightness); 
    }

    public void TurnOn(bool enable)
    {
        for (int c = 0; c < LightsOn.Length; c++)
        {
            // In Random mode, the next timed step overwrites this uniform state.
            LightsOn[c] = enable; 
        }

        dirty = true; 
    }
}
