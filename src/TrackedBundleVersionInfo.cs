using System;

/// <summary>
/// One released version of the app: its version string and its place in the release list.
/// </summary>
public class TrackedBundleVersionInfo
{
    public readonly string version;
    public readonly int index;

    public TrackedBundleVersionInfo(string version, int index)
    {
        this.version = version;
        this.index = index;
    }

    /// <summary>
    /// Compares dotted versions part by part as numbers, a missing part counting as 0: "1.0.1" is
    /// above "1.0" and below "1.1".
    /// </summary>
    public static int Compare(string a, string b)
    {
        string[] pa = a.Split('.'), pb = b.Split('.');
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            int x = i < pa.Length ? parsePart(pa[i]) : 0;
            int y = i < pb.Length ? parsePart(pb[i]) : 0;
            if (x != y) return x.CompareTo(y);
        }
        return 0;
    }

    private static int parsePart(string part)
    {
        int n;
        return int.TryParse(part, out n) ? n : 0;
    }

    public static bool operator <(string version, TrackedBundleVersionInfo info)
    {
        return Compare(version, info.version) < 0;
    }

    public static bool operator >(string version, TrackedBundleVersionInfo info)
    {
        return Compare(version, info.version) > 0;
    }

    public static bool operator <(TrackedBundleVersionInfo info, string version)
    {
        return Compare(info.version, version) < 0;
    }

    public static bool operator >(TrackedBundleVersionInfo info, string version)
    {
        return Compare(info.version, version) > 0;
    }

    public override string ToString()
    {
        return version;
    }
}
