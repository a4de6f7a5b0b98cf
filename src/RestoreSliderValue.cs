using UnityEngine;

/// <summary>When the slider widget on the Settings/Prefs screen is replaced from the scene (or game is restarted),
/// initialize it to the correct location (this will snap it there)</summary>
public class RestoreSliderValue : MonoBehaviour {
    public VolumeManager LinkedVolumeMgr;

    /// <summary>
    /// Setting value also fires onValueChanged, passing the saved volume to any listener.
    /// </summary>
    private void Start() {
		GetComponent<UnityEngine.UI.Slider>().value = LinkedVolumeMgr.GetSavedVolume();
    }
}
