using UnityEngine;

/// <summary>
/// The game's sound volume, kept in PlayerPrefs across runs. The settings slider calls SetVolume.
/// </summary>
public class VolumeManager : MonoBehaviour
{
    private const string VolumeKey = "volume";

    void Awake()
    {
        AudioListener.volume = GetSavedVolume();
    }

    public float GetSavedVolume()
    {
        return PlayerPrefs.GetFloat(VolumeKey, 1f);
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;
        PlayerPrefs.SetFloat(VolumeKey, volume);
        PlayerPrefs.Save();
    }
}
