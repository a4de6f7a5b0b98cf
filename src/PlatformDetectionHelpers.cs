using UnityEngine;

/// <summary>
/// Tells TV devices (Apple TV, Android TV) from phones.
/// </summary>
public static class PlatformDetectionHelpers
{
    public static bool IsTvOS()
    {
        return Application.platform == RuntimePlatform.tvOS;
    }

    /// <summary>
    /// Apple TV, or an Android device that has the leanback (TV) feature.
    /// </summary>
    public static bool IsTvPlatform()
    {
        if (IsTvOS()) return true;
        if (Application.platform != RuntimePlatform.Android) return false;
        var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<AndroidJavaObject>("getPackageManager").Call<bool>("hasSystemFeature", "android.software.leanback");
    }
}
