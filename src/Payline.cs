using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Payline: The winning rows, from left to right.
/// defined as series of indices; ex: 
/// 3-col payline "0, 0, 0" (win top left to top right);
/// </summary>
public class Payline
{
    // 3 col example:
    // A payline "2, 3, 4" talks about the three bottom cells. 
    //  Cell(0;0) is "2", Cell(0; 1) is "3", and Cell(0; 2) is "4".
    public readonly int[] CellIndices;


    public Payline(string indices)
    {
        // Trims before the check, so whitespace-only strings are rejected too.
        if (string.IsNullOrEmpty(indices = indices.Trim()))
            throw new UnityException("Invalid string in Payline ctor(). indices=" + indices);

        // extract the numbers.
        List<int> gotIds = new List<int>();
        for (int i = 0; i < indices.Length; i++)
        {
            // Each digit is one cell index, so only indices 0 to 9 are possible; "12" reads as 1
            // and 2.
            if (indices[i] >= '0' && indices[i] <= '9') // .IsDigit, which I think could result in two-digit+ cell addrs.
                gotIds.Add(indices[i] - '0');
        }

        CellIndices = gotIds.ToArray();
    }



    /// <summary>
    /// Returns the number of leading reels whose symbols on this payline match.
    /// </summary>
    /// <param name="reels">Reels.</param>
    /// <param name="matchChar">Match char.</param>
    public int GetMatchLength(SlotMachReelMgr reels, out char matchChar)
    {
        // Expects CellIndices to have at least ReelCount entries, one per reel.
        matchChar = reels.GetCodeAt(0, CellIndices[0]); // look at first char from first reel/first row indices

        // for every subsequent
        for (int i = 1; i < reels.ReelCount; i++)
        {
            // Counts only the matching run from the left; e.g. codes A, A, B give 2.
            if (reels.GetCodeAt(i, CellIndices[i]) != matchChar)
                return i; // even though "ABC" "AxC" = 1 (if threes are wild) try to avoid it.
        }

        return reels.ReelCount; // return match length for whole reel : all match.
    }



    #region Debug
    public override string ToString()
    {
        return "[" + PrintLists.Print(CellIndices, string.Empty) + "]";
    }
    #endregion Debug
}
