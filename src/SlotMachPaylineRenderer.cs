/*
 * Draws the winning paylines over the reels as colored LineRenderers, each with segment particles
 * and number labels at both ends. Callers fill WinningPaylines. Update compares that list with
 * what it last drew, hides every pooled line and rebuilds one line per payline. setup takes a
 * pooled line and calls fillPositions to turn cell indices into world points in posTmp. It then
 * places the vertices, particles and labels from those points. Lines are offset along a spiral so
 * overlapping paylines stay apart.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SlotMachPaylineRenderer : MonoBehaviour
{
    public SlotMach Mach;
    public float ZPos;
    public float OverlapSpreadDistance;
    public float LineLabelDistance;
    public Color[] LineColors;

    /// <summary>
    /// Filled from outside. Update redraws whenever its contents differ from linesRendering.
    /// </summary>
    internal readonly List<Payline> WinningPaylines = new List<Payline>();
    private List<LineRenderer> linepool = new List<LineRenderer>();
    private Payline[] linesRendering = new Payline[0];
    private LineRenderer sourceLine;
    /// <summary>
    /// Stops setup from playing particles. Update clears it after each redraw, so it applies to one
    /// redraw.
    /// </summary>
    internal bool HideParticles { get; set; }

    [SerializeField]
    private Vector2[] posTmp;

    public void ClearLines()
    {
        WinningPaylines.Clear();
    }

    void Awake()
    {
        // The first child LineRenderer becomes the hidden template. The list is then emptied, so
        // the pool holds only clones made later.
        linepool.AddRange( GetComponentsInChildren<LineRenderer>(true) );
        if (linepool.Count < 1)
            throw new UnityException("Didn't find LineRenderer as child object of PaylineRenderer.");

        (sourceLine = linepool[0]).gameObject.SetActive(false);
        linepool.Clear();
    }

    private void hideLines()
    {
        for (int i = 0; i < linepool.Count; i++)
        {
            linepool[i].gameObject.SetActive(false);
        }
    }
    
    private LineRenderer getPooledLine()
    {
        var len = Mach.Reels.ReelCount;
        for (int i = 0; i < linepool.Count; i++)
        {
            if (!linepool[i].gameObject.activeSelf)
            {
                linepool[i].gameObject.SetActive(true);
                // Three vertices per point, and the points are the reel count plus one extra at
                // each end. Example: 5 reels gives 21 vertices.
                linepool[i].SetVertexCount((len + 2) * 3);
                return linepool[i];
            }
        }
        
        var lr = Instantiate<GameObject>(sourceLine.gameObject).GetComponent<LineRenderer>();
        linepool.Add(lr);
        lr.SetVertexCount((len + 2) * 3);
        // The clone is parented next to the template, so it shares that transform space.
        lr.transform.parent = sourceLine.transform.parent;
        lr.gameObject.SetActive(true);
        return lr;
    }

    private static readonly Vector3 SmallOffset = new Vector3(0.01f, 0, 0);

    private void setup(Payline winningPayline, Vector2 offset, Color c)
    {
        var lineRend = getPooledLine();
        fillPositions(winningPayline);

        lineRend.SetColors(c, c);
        
        var parts = lineRend.GetComponentsInChildren<ParticleSystem>(true);
        // Each point is written as a tight three-vertex cluster, 0.01 to either side on x.
        for (int i = 0; i < posTmp.Length; i++)
        {
            var v = new Vector3(posTmp[i].x, posTmp[i].y, ZPos);
            v += (Vector3)offset;
            lineRend.SetPosition(i * 3, v - SmallOffset);
            lineRend.SetPosition(i * 3 + 1, v);
            lineRend.SetPosition(i * 3 + 2, v + SmallOffset);

            if (i == 0) // only set start position, not angle
            {
                continue;
            }
            var vPrev = new Vector3(posTmp[i - 1].x, posTmp[i - 1].y, ZPos) + (Vector3)offset;
            // Puts the particle at the segment's midpoint, slightly toward the camera.
            parts[i-1].transform.position = 0.5f * (v + vPrev) + new Vector3 (0, 0, -0.01f);
            var v2 = new Vector2(v.x-vPrev.x, v.y-vPrev.y);
            var angle = Mathf.Atan2(v2.y, v2.x);
            // Turns the segment particles to the segment direction, rounded to whole degrees. The
            // line prefab needs at least posTmp.Length - 1 ParticleSystem children.
            parts[i-1].transform.rotation = Quaternion.Euler(0, 0, Mathf.Round(angle*Mathf.Rad2Deg));
            if (!HideParticles)
            {
                parts[i-1].Play(false);
            }
            (parts[i-1]).startColor = c;
        }

        var txts = lineRend.GetComponentsInChildren<TextMesh>(true);
        // The label is the payline's 1-based position in Mach.Defs.Paylines. A payline not found
        // there gives 0.
        var lineNum = new List<Payline>(Mach.Defs.Paylines).IndexOf(winningPayline) + 1;
        var textZPos3 = new Vector3(0, 0, txts[0].transform.position.z);
        for (int i = 0; i < 2; i++)
        {
            txts[i].text = lineNum.ToString();
            if (i % 2 == 0)
            {
                // The first label sits LineLabelDistance left of the start point; the second sits
                // to the right of the end point.
                txts[i].transform.position = (Vector3)(posTmp[ 0 ] + offset + Vector2.left  * LineLabelDistance) + textZPos3;
            }
            else
            {
                txts[i].transform.position = (Vector3)(posTmp[posTmp.Length-1] + offset + Vector2.right * LineLabelDistance) + textZPos3;
            }
            var outers = txts[i].GetComponentsInChildren<MeshRenderer>(true);
            foreach (var m in outers)
            {
                // Only child renderers whose names start with "outer" take the line color.
                if (m.gameObject.name.StartsWith("outer"))
                {
                    m.material.color = c;
                }
            }
        }

    }
    
    internal void Update()
    {
        if (Mach == null)
        {
            // destroy everything
            for (int i = 0; i < linepool.Count; i++)
            {
                Destroy(linepool[i].gameObject);
            }
            linepool.Clear();
            return;
        }
        // Redraws only when the lines change.
        if (linesRendering.SequenceEqual(WinningPaylines))
        {
            return;
        }

        hideLines();

        linesRendering = WinningPaylines.ToArray();
        for (int i = 0; i < linesRendering.Length; i++)
        {
            const float SpaceBetween = 95.0f;
            var theta = (10 + i * SpaceBetween) * Mathf.Deg2Rad;
            Vector2 offset = new Vector2(theta * Mathf.Cos(theta), theta * Mathf.Sin(theta));
            // Colors repeat once there are more lines than LineColors entries.
            var c = LineColors[i % LineColors.Length];
            setup(WinningPaylines[i], offset * OverlapSpreadDistance, c);
        }
        HideParticles = false;
    }

    private void fillPositions(Payline payline)
    {
        var ixs = payline.CellIndices;
        // Reallocates only when the cell count changes, so repeat draws reuse the buffer.
        if (posTmp == null || posTmp.Length != ixs.Length + 2)
        {
            posTmp = new Vector2[ixs.Length + 2];
        }

        int numSymbols = Mach.Reels.SymbolCount;
        Vector2 reelSourceLocalPos = Mach.Reels.ReelSource.transform.parent.position;
        var rt = (Mach.Reels.ReelSource.GetComponentInParent<Canvas>().transform as RectTransform);
        var canvSize = rt.rect;
        var reelSize = Mach.Reels.ReelSize;
        // Reel size comes in canvas units. Dividing by the canvas size and then scaling by the
        // orthographic view size (2 × size × aspect, 2 × size) gives world units.
        reelSize.x /= canvSize.width;
        reelSize.y /= canvSize.height;
        var cam = Mach.GetComponentInChildren<Camera>();
        reelSize.Scale(new Vector2(2*cam.orthographicSize*cam.aspect, 2*cam.orthographicSize));

        // Columns are centered on the reel parent's world position. Example: 5 cells with a reel
        // width of 1 puts column centers at -2, -1, 0, 1 and 2.
        float xStart = -0.5f * reelSize.x * ixs.Length;
        float yStart = -0.5f * reelSize.y;
        float height = reelSize.y / numSymbols;

        for (int i = 0; i < ixs.Length; i++)
        {
            // Cell index 0 is at the bottom row, and each index moves up one row height.
            posTmp[i + 1] = reelSourceLocalPos + new Vector2(
                xStart + (i + 0.5f)    * reelSize.x,
                yStart + (ixs[i] + 0.5f) * height);
        }
        // extra points on edge
        Vector2 extension = new Vector2(reelSize.x, 0) * 0.5f;
        // The extra end points stretch the line half a reel width beyond the first and last
        // columns.
        posTmp[0] = posTmp[1] - extension;
        posTmp[posTmp.Length-1] = posTmp[posTmp.Length-2] + extension;
    }

}
