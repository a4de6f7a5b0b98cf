/*
 * Plays named sound effects through one shared instance. Awake keeps the first component as
 * Instance, destroys later duplicates, and maps each child AudioSource by its lower-cased clip
 * name. On Android, the names in StreamedClipNames are also loaded through AudioCenter, and
 * PlaySfx tries that path before falling back to the matching AudioSource.
 */
using UnityEngine;

/// <summary>
/// Class used to play various sound effects from scripts.
/// </summary>
public class LaglessSoundEffectPlayer : MonoBehaviour {
	[Tooltip("Android-only, clips where lag-free playback is required. Uses up a lot of memory for each sound. Be careful.")]
    public string[] StreamedClipNames;
    public int[] StreamedClipIds = new int[0];
    private readonly System.Collections.Generic.Dictionary<string, AudioSource> clips = new System.Collections.Generic.Dictionary<string, AudioSource>();
    
    public static LaglessSoundEffectPlayer Instance { get; private set; } // Common soundEffectPlayer instance

    public void PlaySfx(string soundClipName) {
		// PlaySfx may run before Awake has filled the map, so an empty map loads it here.
		if (this.clips.Count < 1) { // bootstrap anything that doesn't use awake()
			initClips ();
		}

        if (tryLagFreePlay(soundClipName)) return;

		// Right now, everything is on its own audiosource. Not sure why.
		AudioSource clipAudioSource;
		// Names are trimmed and lower-cased to match the keys built in initClips, and unknown
		// names are ignored.
		var foundClip = this.clips.TryGetValue(soundClipName.Trim().ToLowerInvariant(), out clipAudioSource);
		if (foundClip)
			clipAudioSource.Play();
    }

    private void Awake() {
		if (null != LaglessSoundEffectPlayer.Instance) { // Possible if scene being replayed
			Destroy(this.gameObject);
			return;
		}
        LaglessSoundEffectPlayer.Instance = this;
		initClips();
    }
	void initClips() {
		var audioSources = GetComponentsInChildren<AudioSource>(true);
		foreach (var src in audioSources) {
			if (src.clip != null) {
				clips[src.clip.name.ToLowerInvariant()] = src;
			}
		}

		initAudioCenter();
	}
	void initAudioCenter() {
		if (Application.platform != RuntimePlatform.Android) return;
		StreamedClipIds = new int[StreamedClipNames.Length];
		for (int i = 0; i < StreamedClipNames.Length; i++) StreamedClipIds[i] = AudioCenter.loadSound(StreamedClipNames[i]);
	}
	private bool tryLagFreePlay(string soundClipName) {
		int ix = System.Array.IndexOf(StreamedClipNames, soundClipName.Trim().ToLowerInvariant());
		// StreamedClipIds stays empty off Android, so the bounds check sends every call to the
		// AudioSource path, and a negative id also falls back.
		if (ix < 0 || ix >= StreamedClipIds.Length || StreamedClipIds[ix] < 0) return false;
		AudioCenter.playSound(StreamedClipIds[ix]);
		return true;
	}
}
