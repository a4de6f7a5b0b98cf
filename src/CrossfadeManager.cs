using UnityEngine;

/// <summary>
/// Plays the background music. Setting FadeToTrack fades the current track out and the new one in.
/// </summary>
public class CrossfadeManager : MonoBehaviour
{
    public AudioSource Source;
    public float FadeSecs = 1f;

    /// <summary>The track to fade to; the music moves there over the next FadeSecs.</summary>
    public AudioClip FadeToTrack;

    private float fullVolume = 1f;

    public AudioClip NowPlaying { get { return Source.clip; } }

    void Awake()
    {
        fullVolume = Source.volume;
        FadeToTrack = Source.clip;
    }

    void Update()
    {
        float step = fullVolume * Time.unscaledDeltaTime / Mathf.Max(0.01f, FadeSecs);
        if (FadeToTrack != Source.clip)
        {
            Source.volume = Mathf.Max(0f, Source.volume - step);
            if (Source.volume <= 0f)
            {
                Source.clip = FadeToTrack;
                if (FadeToTrack != null) Source.Play();
            }
        }
        else if (Source.volume < fullVolume)
        {
            Source.volume = Mathf.Min(fullVolume, Source.volume + step);
        }
    }
}
