using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class queries PackageInfoDisplay and displays the current version number.
/// </summary>
public class DisplayVersionNumber : MonoBehaviour
{
    void OnEnable()
    {
        // Needs a Text on this same object; the text is refreshed on each enable.
        GetComponent<Text>().text = "version " + PackageInfoDisplay.GetCurrentVersion();
    }
}
