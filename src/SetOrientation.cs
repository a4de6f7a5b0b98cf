using UnityEngine;

public class SetOrientation : MonoBehaviour
{
    /// <summary>
    /// Set the orientation based on a string that contains orientation descriptions.
    /// This method will "Auto" rotate the orientation if the string passed starts with the word "auto".
    /// The method will use Landscape left as the default landscape orientation. 
    /// It will use portrait as the default portrait orientation. 
    ///  If the string includes portrait, it will set the orientation to portrait.
    ///  If the string includes landscape, it will set the orientation to landscape. 
    ///  If the string includes the word flip, it will set the orientation to the default orientation flipped 180 for that orientation landscape/portrait.
    /// </summary>
    /// <param name="value">String used to set the screen orientation</param>
    public void SetOrientationByString(string value)
    {
        // Lowercasing with the invariant culture lets "Auto", "PORTRAIT" or "Flip" match the
        // checks below under any device locale. A null value throws here.
        value = value.ToLowerInvariant();
        // Auto wins outright, so "auto portrait flip" still auto-rotates and the flip flag is
        // never read.
        if (value.StartsWith("auto"))
        {
            SetScreenOrientation(ScreenOrientation.AutoRotation);
            return;
        }

        bool isFlipped = value.Contains("flip");
        // Portrait is tested first, so a string naming both portrait and landscape sets portrait.
        // A string naming neither leaves the orientation unchanged.
        if (value.Contains("portrait"))
        {
            SetScreenOrientation(isFlipped ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait);
        }
        else if (value.Contains("landscape"))
        {
            SetScreenOrientation(isFlipped ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft);
        }
    }

    /// <summary>
    /// Sets the Unity game screen orientation
    /// </summary>
    /// <param name="orientation"> Orientation to set the game screen to.</param>
    public void SetScreenOrientation(ScreenOrientation orientation)
    {
        // Unknown is skipped, so it never reaches Screen.orientation.
        if (orientation == ScreenOrientation.Unknown)
        {
            return;
        }
        Screen.orientation = orientation;
    }
}
