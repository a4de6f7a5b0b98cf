/*
 * Flies copies of a symbol graphic from every reel cell showing '*' toward a destination, scaling
 * them on the way, then shows a completion object. Animate gathers the world-space cell centres
 * from the reel manager and runs a coroutine that reuses a pool of graphics, which Start seeds
 * with the source object itself. IsAnimating stays true until the coroutine ends. Start must run
 * before Animate so the pool, scale, position and fallback texture are set.
 */
using System.Collections.Generic;
using UnityEngine;

public class WheelEarnAnimation : MonoBehaviour
{
    public bool IsAnimating { get; private set; }
    
    public GameObject SymbolGraphicSource;
    public Texture SymbolTexture;
    public Vector2 ReelsBoardSize;
    public RectTransform AnimationDestination;
    public float ScaleAtStart;
    public float ScaleAtDestination;
    public float AnimationDuration;
    public GameObject ActivateOnComplete;
    public AudioSource BonusSoundEffect;
    private Texture defaultSymbolTex;
    private Vector3 initialScale;
    private Vector3 initialPos;

    readonly List<Transform> gfx = new List<Transform>();
    readonly List<Vector2> wheelReelPts = new List<Vector2>();

    public void Animate(SlotMachReelMgr reels)
    {
        IsAnimating = true;
        
        // Find relevant reels
        wheelReelPts.Clear();
        findWheelsOnReels(reels, wheelReelPts);
        
        // Animate!
        StartCoroutine(animate());
    }

    System.Collections.IEnumerator animate()
    {
        var zpos = initialPos.z;
        if (BonusSoundEffect != null) BonusSoundEffect.Play();

        // Move graphics onto the right spot
        for (int i = 0; i < wheelReelPts.Count; i++)
        {
            // Pooled graphics grow only as needed, so repeated animations reuse earlier copies.
            if (i >= gfx.Count)
            {
                gfx.Add(Instantiate(SymbolGraphicSource.gameObject).transform);
            }
            gfx[i].transform.parent = this.transform;
            gfx[i].gameObject.SetActive(true);
            gfx[i].transform.position = new Vector3(this.wheelReelPts[i].x, this.wheelReelPts[i].y, zpos);
            gfx[i].GetComponent<Renderer>().material.mainTexture = SymbolTexture != null ? SymbolTexture : defaultSymbolTex;
        }
        // Copies left over from a larger earlier animation are hidden.
        for (int i = wheelReelPts.Count; i < gfx.Count; i++)
        {
            gfx[i].gameObject.SetActive(false);
        }
        
        // Animate over time
        Debug.Log("animate reels!");
        var pts = wheelReelPts;
        float animDur = AnimationDuration;
        // The last part of the duration, at most 0.15 seconds, is a pause after the motion; each
        // item moves for a share of the rest and starts one stagger later. With a duration of 1
        // and three symbols, motion lasts 0.85, each item moves for 0.357 and the stagger is
        // 0.164, so the third symbol starts at 0.329 and ends at 0.686.
        float finalDelay = Mathf.Min(this.AnimationDuration / 2.0f, .15f);
        animDur -= finalDelay;
        float t = animDur;
        float animDurPerItem = animDur * Mathf.Min(0.5f, 0.14f * pts.Count);
        float animStaggerDur = (animDur - animDurPerItem) / pts.Count;
        Vector3 animDest = AnimationDestination == null ? Vector3.zero : AnimationDestination.position - (Vector3)(Vector2.one * 0.75f);
        while (t > 0)
        {
            t -= Time.deltaTime; if (t<0) t = 0;
            var tInv = animDur - t;

            for (int i = 0; i < pts.Count; i++)
            {
                float t01 = Mathf.Clamp01((tInv - i * animStaggerDur) / animDurPerItem);
                t01 = Mathf.SmoothStep(0, 1, t01);
                // Falls back to the current position at the starting depth, so symbols only scale
                // when there is no destination.
                var myDest = animDest == Vector3.zero ? new Vector3(gfx[i].transform.position.x, gfx[i].transform.position.y, zpos) : animDest;
                // Assigning a Vector2 sets z to zero, so the next line supplies the depth and
                // places each later symbol a little further along z.
                gfx[i].transform.position = Vector2.Lerp(new Vector2(pts[i].x, pts[i].y), myDest, t01);
                // stair-step position before addig to animDest z.
                gfx[i].transform.position += new Vector3(0, 0, myDest.z + 0.05f + i*0.01f);
                gfx[i].transform.localScale = initialScale * Mathf.Lerp(ScaleAtStart, ScaleAtDestination, t01);
            }

            yield return null;
        }
        
        // Show earn effect 
        yield return new WaitForSeconds(finalDelay);
        for (int i = 0; i < gfx.Count; i++)
        {
            gfx[i].gameObject.SetActive(false);
        }
        
        if (ActivateOnComplete != null)
        {
            ActivateOnComplete.SetActive(true);
        }
        
        IsAnimating = false;
    }

    void Start()
    {
        // The source object itself becomes the first pooled graphic.
        gfx.Add(SymbolGraphicSource.transform);
        this.initialScale = SymbolGraphicSource.transform.localScale;
        this.initialPos = SymbolGraphicSource.transform.position;
        defaultSymbolTex = SymbolTexture != null ? SymbolTexture : SymbolGraphicSource.GetComponent<Renderer>().material.mainTexture;
    }

    void findWheelsOnReels(SlotMachReelMgr reels, List<Vector2> outPts)
    {
        int symsPerReel = reels.SymbolCount;
        int reelCount = reels.ReelCount;
        Vector2 reelSize = reels.ReelSize;

        // Cells are laid out around the reel parent's origin, with columns from left to right and
        // rows from the bottom: five reels of width 2 start at -5, so reel 0 is centred at -4.
        float left = -0.5f * (reelSize.x * reelCount);
        float btm = -0.5f * reelSize.y;
        float cellHeight = (reelSize.y) / symsPerReel;
        var reelParent = reels.ReelSource.transform.parent;
        float parentScale = reelParent.transform.lossyScale.x;
        for (int x = 0; x < reelCount; x++)
        {
            float xpos = left + (x + 0.5f) * reelSize.x;
            for (int y = 0; y < symsPerReel; y++)
            {
                var code = reels.GetCodeAt(x, y);
                if (code == '*')
                {
                    // The parent's x scale is applied to both axes to turn local cell centres into
                    // world positions.
                    var v = (Vector2)reelParent.transform.position + parentScale * new Vector2(xpos, btm + (y + 0.5f) * cellHeight);
                    outPts.Add(v);
                }
            }
        }
    }
}
