using System.Collections;
using System.Text;

/// <summary>
/// Turns lists into text for log lines.
/// </summary>
public static class PrintLists
{
    public static string Print(this IEnumerable list)
    {
        return Print(list, ", ");
    }

    /// <summary>
    /// Each item's ToString joined by the separator; null items print as "null" and a null list as "nul".
    /// </summary>
    public static string Print(IEnumerable list, string separator)
    {
        if (list == null) return "nul";
        var sb = new StringBuilder();
        foreach (var item in list)
        {
            if (sb.Length > 0) sb.Append(separator);
            sb.Append(item == null ? "null" : item.ToString());
        }
        return sb.ToString();
    }
}
