using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Centralized audio playback through the native Android SoundPool.
/// </summary>
public class AudioCenter : MonoBehaviour
{
    private AudioSource audioSource;

	private static AudioCenter instance;
	
	private static AudioCenterJNI Audio; // static to prevent scene switches from recreating static audio object
	
	
	/// <summary>
	/// Sets the number of concurrent sounds which can play. Higher numbers 
	/// cause plugin to allocate more memory.
	/// 
	/// NOTE: Increasing these numbers too high can freeze / crash devices 
	/// with lessor memory capacities.
	/// </summary>
	[Range(1, 31)]
	[SerializeField]
	[Tooltip("Sets the number of concurrent sounds which can play. Higher numbers cause plugin to allocate more memory.")]
	private int channelCount = 4;
	
	public static void playSound(int soundId)
	{
		Audio.playSound(soundId);
	}
	
	public static void playSound(int soundId, float volume)
	{
		Audio.playSound(soundId, volume, false);
	}
	
	/// <summary>
	/// Loop -1 repeats forever and 0 plays once; rate 1 is normal speed.
	/// </summary>
	public static void playSound(int soundId, float leftVolume, float rightVolume, int priority, int loop, float rate)
	{
		Audio.playSound(soundId, leftVolume, rightVolume, priority, loop, rate);
	}

	public static int loadSound(string soundName)
	{
		// The path is relative to the APK assets, so files must be packaged under Resources/Sounds
		// with a .wav extension. Returns -1 when loading fails.
		return Audio.loadSound("Resources/Sounds/" + soundName + ".wav");
	}
	
	public static void unloadSound(int soundId)
	{
		Audio.unloadSound(soundId);
	}

	void Awake() 
    {
		// ensure there aren't multiple audio center singletons in play
		if (instance == null || instance == this) 
        {
			instance = this;
		} 
        else 
        {
			Debug.LogWarning("Destroying duplicate AudioCenter - singleton class should only be added to scene once!");
			// Removes only this component, so the duplicate GameObject itself stays in the scene.
			Destroy(this);
			return;
		}

		// Don't destroy this object on scene load if this hasn't been linked to a parent object.
		if (transform.parent == null) 
        {
			// Only a root object can be kept across scene loads, so a parented instance is
			// destroyed with its scene.
			DontDestroyOnLoad(gameObject);
		}
		
		if (channelCount < 1) {
			throw new UnityException("AudioCenter channel count must be at least 1!");
		}
		
		// A later scene's AudioCenter keeps the pool already made.
		if (Audio == null)
			Audio = new AudioCenterJNI(channelCount);
	}
	
	/// <summary>
	/// Wraps android.media.SoundPool through JNI, so it works only on an Android player.
	/// </summary>
	private class AudioCenterJNI
	{
		private const int AudioManager_STREAM_MUSIC = 3;
		private AndroidJavaObject UnityActivity;
		private AndroidJavaObject SoundPool;
		private readonly HashSet<int> soundsSet = new HashSet<int>();
		
		public AudioCenterJNI(int maxStreamCount)
		{
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			UnityActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");          

			// Arguments are max streams, stream type and source quality, using the pre-Lollipop
			// SoundPool constructor.
			SoundPool = new AndroidJavaObject("android.media.SoundPool", maxStreamCount, AudioManager_STREAM_MUSIC, 0);
			SoundPool.Call("setOnLoadCompleteListener", new OnLoadCompleteListener(this));

			
		}
		
		public void playSound(int soundId, float stereoVolume, bool looping)
		{
			// A single volume is applied to both channels; looping maps to -1, which repeats until
			// stopped.
			playSound(soundId, stereoVolume, stereoVolume, 1, looping ? -1 : 0, 1);
		}
		
		public void playSound(int soundId, float leftVolume = 1.0f, float rightVolume = 1.0f,
		                      int priority = 1, int loop = 0, float rate = 1.0f)
		{
			AndroidJavaRunnable playTask = () =>
			{
				SoundPool.Call<int>("play", soundId, leftVolume, rightVolume, priority, loop, rate);
			};
			
			// SoundPool.play is posted to the Android UI thread, so playback starts asynchronously
			// after this call returns.
			UnityActivity.Call("runOnUiThread", playTask);
		}
		
		public int loadSound(string filename)
		{
			try
			{
				AndroidJavaObject assets = UnityActivity.Call<AndroidJavaObject>("getAssets");  
				AndroidJavaObject afd = assets.Call<AndroidJavaObject>("openFd", filename);
				// The id is returned before decoding finishes; playing it before the load-complete
				// callback may produce no sound.
				int soundId = SoundPool.Call<int>("load", afd, 1);
				afd.Call("close");
				Debug.Log("Load success! id=" + soundId + ", path=" + filename);
				lock (soundsSet) soundsSet.Add(soundId);
				return soundId;
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
				Debug.Log("Error loading file. path=" + filename);
				return -1;
			}			
		}
		
		public void unloadSound(int soundId)
		{
			// The id leaves the set only when SoundPool reports that the unload succeeded.
			if (SoundPool.Call<bool>("unload", soundId)) 
			{
				lock (soundsSet) soundsSet.Remove(soundId);
			} 
			else 
			{
				Debug.Log("SoundPool.unload could not unload for id=" + soundId);
			}
		}
		
		
		private class OnLoadCompleteListener : AndroidJavaProxy
		{
			private AudioCenterJNI audioCenter;
			
			public OnLoadCompleteListener(AudioCenterJNI audioCenter) : base("android.media.SoundPool$OnLoadCompleteListener")
			{
				this.audioCenter = audioCenter;
			}
			
			public void onLoadComplete(AndroidJavaObject soundPool, int sampleId, int status)
			{
				// Runs on a Java thread, so the set is locked as on the main thread.
				lock (audioCenter.soundsSet) audioCenter.soundsSet.Add(sampleId);
			}
		}
	}
}
