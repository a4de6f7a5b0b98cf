using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Packages string data from a slot machine definition file, makes it work with sprite.
/// </summary>
public class SymbolData
{
    public readonly int SymbolIndex;
    public readonly char Code;
    public readonly string DisplayName;
    public readonly Sprite[] AnimationFrames;
    public readonly long[] BasePayouts;

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolData"/> class.
    /// </summary>
    /// <param name="symIx">Symbol ix.</param>
    /// <param name="code">Code.</param>
    /// <param name="name">Name.</param>
    /// <param name="iconFrames">Icon frames.</param>
    /// <param name="values">Values.</param>
    public SymbolData(int symIx, char code, string name, Sprite[] iconFrames, List<object> values)
    {
        SymbolIndex = symIx;
        Code = code;
        DisplayName = name;
        // One payout per entry in "values"; non-numeric entries make Convert throw.
        BasePayouts = new long[values.Count];
        for (int i = 0; i < BasePayouts.Length; i++)
            BasePayouts[i] = Convert.ToInt64(values[i]);

        // A null or empty icon list only logs a warning, but IconFrame will then throw when read.
        if ((this.AnimationFrames = iconFrames) == null || AnimationFrames.Length < 1)
            Debug.LogWarning("Symbol " + name + " (code=" + code + ") has nul icon.");
    }

    /// <summary>
    /// Gets the icon frame.
    /// </summary>
    /// <value>The icon frame.</value>
    public Sprite IconFrame
    {
        get
        {
            return AnimationFrames[0];
        }
    }
}
