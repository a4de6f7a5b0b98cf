/// <summary>
/// The installed package's version.
/// </summary>
public static class PackageInfoDisplay
{
    /// <summary>
    /// The version of this build: the newest entry in TrackedBundleVersion.
    /// </summary>
    public static string GetCurrentVersion()
    {
        return TrackedBundleVersion.Current.version;
    }
}
