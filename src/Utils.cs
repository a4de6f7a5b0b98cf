using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Small helpers shared by the game's scripts.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Copies every key of from into into. Where both hold a dictionary under a key, the two are
    /// merged the same way; any other value replaces the one in into.
    /// </summary>
    public static void MergeDictionary(Dictionary<string, object> from, Dictionary<string, object> into)
    {
        foreach (var kvp in from)
        {
            object existing;
            var fromDict = kvp.Value as Dictionary<string, object>;
            if (fromDict != null && into.TryGetValue(kvp.Key, out existing) && existing is Dictionary<string, object>)
            {
                MergeDictionary(fromDict, (Dictionary<string, object>)existing);
            }
            else
            {
                into[kvp.Key] = kvp.Value;
            }
        }
    }

    /// <summary>
    /// True when value differs from last; last then takes the new value.
    /// </summary>
    public static bool CheckDelta<T>(T value, ref T last)
    {
        if (EqualityComparer<T>.Default.Equals(value, last))
        {
            return false;
        }
        last = value;
        return true;
    }

    /// <summary>
    /// The MD5 hash of the UTF-8 text, as lowercase hex.
    /// </summary>
    public static string MD5(string text)
    {
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// The current UTC time as a file-name-safe string.
    /// </summary>
    public static string GetDatedFileString()
    {
        return GetDatedFileString(DateTime.UtcNow, 0);
    }

    /// <summary>
    /// The time as yyyy-MM-dd_HH-mm-ss, followed by the given number of digits of the fraction of a
    /// second, so files made within the same second keep apart.
    /// </summary>
    public static string GetDatedFileString(DateTime time, int secondFractionDigits)
    {
        string s = time.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        if (secondFractionDigits > 0)
        {
            s += "-" + time.ToString(new string('f', Mathf.Min(secondFractionDigits, 7)), CultureInfo.InvariantCulture);
        }
        return s;
    }

    /// <summary>
    /// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// The object's path in the hierarchy, e.g. "Canvas/Menu/Button".
    /// </summary>
    public static string GetFullName(this GameObject gob)
    {
        string name = gob.name;
        for (Transform t = gob.transform.parent; t != null; t = t.parent)
        {
            name = t.name + "/" + name;
        }
        return name;
    }
}
