/*
 * Swaps a renderer's texture to TexOnHit for TextureSwapDuration seconds after any 2D or 3D
 * collision, then restores the original texture. The component's enabled flag acts as the active
 * state. onHit turns it on and Update counts down and turns it off, playing the release sound
 * then.
 */
using UnityEngine;

public class TextureSwapOnHit : MonoBehaviour
{
    public Texture2D TexOnHit;
    public float TextureSwapDuration;

    public AudioSource PlayOnHit;
    public AudioSource PlayOnRelease;

    private Texture origTex;

    private float t;

    void Start()
    {
        origTex = GetComponent<Renderer>().material.mainTexture;
        // Starts idle: Update runs only from a hit on.
        enabled = false;
    }

    void OnCollisionEnter2D(Collision2D c)
    {
        onHit();
    }

    void OnCollisionEnter(Collision c)
    {
        onHit();
    }
        
    void onHit()
    {
        // The hit sound plays only when the swap is idle. A hit during a swap just restarts the
        // timer.
        if (PlayOnHit != null && !enabled)
        {
            PlayOnHit.Play();
        }

        t = TextureSwapDuration;
        GetComponent<Renderer>().material.mainTexture = TexOnHit;
        enabled = true;
    }

    void Update()
    {
        t -= Time.deltaTime;
        GetComponent<Renderer>().material.mainTexture = t > 0 ? TexOnHit : origTex;

        // Turning itself off stops Update until the next hit.
        enabled = t > 0;

        if (!enabled && (PlayOnRelease != null))
        {
            PlayOnRelease.Play();
        }
    }
}
