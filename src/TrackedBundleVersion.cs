/*
 * Keeps a fixed, ordered record of released app versions as static TrackedBundleVersionInfo
 * values, each built from a version string and an integer that rises by one per entry. A single
 * static Instance fills its history list in release order, ending with current, and the Current
 * property reads current through that Instance. The Android bundle version code is a separate
 * constant, not derived from the list.
 */
using System.Collections;

/// <summary>
/// This file serves to maintain a list of all versions released of the app.
/// </summary>
public class TrackedBundleVersion
{
    public static readonly string bundleIdentifier = "com.lordalia.slots";
    public static readonly TrackedBundleVersionInfo Version_0_1 = new TrackedBundleVersionInfo("0.1", 0);
    public static readonly TrackedBundleVersionInfo Version_0_2 = new TrackedBundleVersionInfo("0.2", 1);
    public static readonly TrackedBundleVersionInfo Version_0_4 = new TrackedBundleVersionInfo("0.4", 2);
    public static readonly TrackedBundleVersionInfo Version_0_5 = new TrackedBundleVersionInfo("0.5", 3);
    public static readonly TrackedBundleVersionInfo Version_0_6 = new TrackedBundleVersionInfo("0.6", 4);
    public static readonly TrackedBundleVersionInfo Version_1_0 = new TrackedBundleVersionInfo("1.0", 5);
    public static readonly TrackedBundleVersionInfo Version_1_0_1 = new TrackedBundleVersionInfo("1.0.1", 6);
    public static readonly TrackedBundleVersionInfo Version_1_0_2 = new TrackedBundleVersionInfo("1.0.2", 7);
    public static readonly TrackedBundleVersionInfo Version_1_1 = new TrackedBundleVersionInfo("1.1", 8);
    public static readonly TrackedBundleVersionInfo Version_1_2 = new TrackedBundleVersionInfo("1.2", 9);
    public static readonly TrackedBundleVersionInfo Version_1_3 = new TrackedBundleVersionInfo("1.3", 10);

    public ArrayList history = new ArrayList();
    public TrackedBundleVersionInfo current = Version_1_3;

    /// <summary>
    /// Declared after the version fields, so static initialization, which runs in textual order,
    /// has created them all before this constructor reads them.
    /// </summary>
    public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

    public TrackedBundleVersion()
    {
        history.Add(Version_0_1);
        history.Add(Version_0_2);
        history.Add(Version_0_4);
        history.Add(Version_0_5);
        history.Add(Version_0_6);
        history.Add(Version_1_0);
        history.Add(Version_1_0_1);
        history.Add(Version_1_0_2);
        history.Add(Version_1_1);
        history.Add(Version_1_2);
        // current is set by its field initializer before the constructor body runs, so the latest
        // version is added last.
        history.Add(current);
    }

    public static TrackedBundleVersionInfo Current
    {
        get { return Instance.current; }
    }

    public static int CurrentAndroidBundleVersionCode
    {
        get { return 15; }
    }
}
