using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class creates a texture out of the currently selected payline.
/// 
/// Each texture is generated once per payline and enabled state, then cached in memory.
/// </summary>
public class PaylineTextureRenderer : MonoBehaviour
{
    private static PaylineTextureRenderer inst = null;
    public static PaylineTextureRenderer GetInstance()
    {
        if (inst == null)
        {
            inst = FindObjectOfType<PaylineTextureRenderer>();
        }

        return inst; 
    }

    /// <summary>
    /// Texture width of the outer, thicker border
    /// </summary>
    public int OuterBorderWidth;

    /// <summary>
    /// Width of the borders between cells. Also the width of the border around the outside.
    /// </summary>
    public int InnerBorderWidth;

    /// <summary>
    /// Width of each cell on the payline grid.
    /// </summary>
    public int CellWidth;

    /// <summary>
    /// Height of each cell on the pyline grid
    /// </summary>
    public int CellHeight;

    public Color EnabledBorderColor, EnabledInactiveCell, EnabledActiveCell;
    public Color DisabledBorderColor, DisabledInactiveCell, DisabledActiveCell;

    /// <summary>
    /// Generated textures, keyed by the line's cells, e.g. "1,1,1,1,1".
    /// </summary>
    private readonly Dictionary<string, Texture2D> cachedLinesEnabled = new Dictionary<string, Texture2D>();
    private readonly Dictionary<string, Texture2D> cachedLinesDisabled = new Dictionary<string, Texture2D>();


    public Texture2D GetImage(int rows, int[] cellIndices, bool enabledPayline)
    {
        Texture2D img;

        var cache = enabledPayline ? cachedLinesEnabled : cachedLinesDisabled;
        var key = string.Join(",", cellIndices);

        if (!cache.TryGetValue(key, out img))
        {
            var borderClr = enabledPayline ? EnabledBorderColor : DisabledBorderColor;
            var activeClr = enabledPayline ? EnabledActiveCell : DisabledActiveCell;
            var inactiveClr = enabledPayline ? EnabledInactiveCell : DisabledInactiveCell;

            try
            {
                cache[key] = img = genImage(cellIndices, borderClr, activeClr, inactiveClr, cellIndices.Length, rows);
            }
            catch
            {
                // Bad input caches null, so later calls with the same cells return null without
                // retrying.
                cache[key] = img = null;
            }
        }

        return img;
    }

    private Texture2D genImage(int[] cellIndices, Color borderColor, Color activeCell, Color inactiveCell, int LineCols, int LineRows)
    {
        if (cellIndices.Length != LineCols)
        {
            throw new UnityException("PaylineTextureRenderer given wrong sized array. Expected=" + LineCols + ", Received=" + cellIndices.Length);
        }

        for (int c = 0; c < cellIndices.Length; c++)
        {
            if (cellIndices[c] < 0 || cellIndices[c] >= LineRows)
            {
                throw new UnityException("PaylineTextureRenderer had invalid cell index at col=" + c + ", rows=" + LineRows + ", cell= " + cellIndices[c] );
            }
        }


        // For example, 5 columns of width 20 with borders 3 and 1 gives 3*2 + 1*4 + 20*5 = 110
        // pixels.
        int totalWidth = OuterBorderWidth * 2 + InnerBorderWidth * (LineCols - 1) + CellWidth * LineCols;
        int totalHeight = OuterBorderWidth * 2 + InnerBorderWidth * (LineRows - 1) + CellHeight * LineRows;

        Texture2D texture = new Texture2D(totalWidth, totalHeight, TextureFormat.ARGB32, false, true);
        var clearClr = new Color(1f, 0f, 1f, 0f);
        for (int x = 0; x < totalWidth; x++)
        {
            for (int y = 0; y < totalHeight; y++)
            {
                texture.SetPixel(x, y, clearClr);
            }
        }

        // Draw the cells.
        // Line Col 0 matches the 'left' of the line, matching the graphic.
        // Line Row 0 matches the 'bottom' of the line, matching the graphic.
        for (int lineCol = 0; lineCol < LineCols; lineCol++)
        {
            for (int lineRow = 0; lineRow < LineRows; lineRow++)
            {
                // Start of the cell on the in-game line grid itself.
                var cellStartCol = OuterBorderWidth + lineCol * (CellWidth + InnerBorderWidth);
                // Texture y grows upward, so the row is flipped to put line row 0 at the top of
                // the image.
                var cellStartRow = OuterBorderWidth + (LineRows - 1 - lineRow) * (CellHeight + InnerBorderWidth);

                // Internal part of the cell:
                var cellColor = (lineRow == LineRows - 1 - cellIndices[lineCol]) ? activeCell : inactiveCell;
                for (int innerCellX = 0; innerCellX < CellWidth; innerCellX++)
                {
                    for (int innerCellY = 0; innerCellY < CellHeight; innerCellY++)
                    {
                        texture.SetPixel(cellStartCol + innerCellX, cellStartRow + innerCellY, cellColor);
                    }
                }

                // Right inner border
                for (int borderX = 0; borderX < InnerBorderWidth; borderX++)
                {
                    for (int borderY = 0; borderY < CellHeight + InnerBorderWidth; borderY++)
                    {
                        texture.SetPixel(cellStartCol + CellWidth + borderX, cellStartRow + borderY, borderColor);
                    }
                }

                // Top inner border
                for (int borderY = 0; borderY < InnerBorderWidth; borderY++)
                {
                    for (int borderX = 0; borderX < CellWidth + InnerBorderWidth; borderX++)
                    {
                        texture.SetPixel(cellStartCol + borderX, cellStartRow + CellHeight + borderY, borderColor);
                    }
                }
            }
        }

        // Draw the outer border regions (probably easier to do last, so we can overwrite any bad pixels).

        // Top and bottom border
        for (int x = 0; x < totalWidth; x++)
        {
            for (int borderY = 0; borderY < OuterBorderWidth; borderY++)
            {
                texture.SetPixel(x, borderY, borderColor);
                texture.SetPixel(x, totalHeight - 1 - borderY, borderColor);
            }
        }

        // Side border
        for (int y = 0; y < totalHeight; y++)
        {
            for (int borderX = 0; borderX < OuterBorderWidth; borderX++)
            {
                texture.SetPixel(borderX, y, borderColor);
                texture.SetPixel(totalWidth - 1 - borderX, y, borderColor);
            }
        }

        texture.Apply();
        return texture;
    }

    private void Start()
    {
        // Start assigns the instance, while GetInstance can also find it earlier by searching the
        // scene.
        inst = this; 
    }
}
