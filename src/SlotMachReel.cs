/*
 * Draws one scrolling reel column from its SymbolCodes string using a stack of image cells. Init
 * lays out one cell per row plus one above the window. Every cell is moved down between fixed
 * slots by the fractional scroll position, and symIx advances each time a whole row has passed.
 * Enabling the component starts a spin. Disabling it asks for a stop, which runs either a slowing
 * coroutine or an instant snap. Both end at symIx 0, so the board a stopped reel shows is the
 * first rows of SymbolCodes, read back through CodesShowing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SlotMachReel : MonoBehaviour
{
    public string SymbolCodes;  // comes from MachineDefs
    public float TargetStopTime;
    public bool StopsImmediately;
    public Image SymbolCellDisplay;
    public float ScrollsPerSecond;
    public AudioSource PlayOnStop;
    public float TopMargin, BottomMargin;

    /// <summary>
    /// A reel counts as stopped only when it is disabled and its stop routine has finished.
    /// Disabling alone is not enough, because the slowdown coroutine keeps isSpinning true until
    /// its last frame.
    /// </summary>
    public bool IsStopped { get { return !enabled && !isSpinning; } }
    public int SymbolDisplayCount {  get { return codesShowing.Length; } }
    /// <summary>
    /// Can be assigned once; a second assignment throws, which binds each reel to a single manager.
    /// </summary>
    internal SlotMachReelMgr ReelMgr 
    {
        get 
        {
            return reelMgr;
        }
        set 
        {
            if (reelMgr != null)
            {
                throw new UnityException("Shouldn't set SlotMachReel.ReelMgr twice. currently set to " + reelMgr.gameObject.name + 
                    ", trying to set to " + value.gameObject.name);
            }
            reelMgr = value;
        }
    }

    /// <summary>
    /// Fills the shared codesShowing array in place with the first SymbolCount codes, wrapping if
    /// the string is shorter, and returns that same array. Index 0 is the bottom visible row,
    /// matching how AnimateSymbol and setPositions map rows to cells.
    /// </summary>
    public char[] CodesShowing 
    {
        get 
        {
            var idxes = this.codesShowing;
            for(int i=0; i < idxes.Length; i++)
            {
                idxes[i] = SymbolCodes[i % SymbolCodes.Length];
            }
            return idxes;
        }
    }


    SlotMach Machine 
    {
        get 
        {
            return reelMgr == null ? null : reelMgr.Machine;
        }
    }

    public void AnimateSymbol(int cellIndex)
    {
        // Row indices count from the bottom, while cells count from the top. With 3 rows there are
        // 4 cells, so row 0 maps to cell 3 and row 2 to cell 1.
        cellDisplays[cellDisplays.Length - 1 - cellIndex].enabled = true;
    }

    /// <summary>
    /// A single static array shared by every reel, so the scatter image comes from whichever reel's
    /// machine last ran Init with a manager set.
    /// </summary>
    static Sprite[] scatterImg = new Sprite[1];
    SlotMachReelMgr reelMgr;
    bool isSpinning;
    ImageAnimator[] cellDisplays;
    [SerializeField] char[] codesShowing;
    float scrollPosition;
    Vector3[] cellPos;
    int symIx;
    bool debugUpdates = false;

    /// <summary>
    /// Destroys any earlier cells and clones the template once per row plus one. Cell 0 sits half a
    /// row and TopMargin above the visible rect. The margin is added again after it, so cells 1
    /// through rowCount fill the window.
    /// </summary>
    internal void Init(int rowCount)
    {
        if (cellDisplays != null)
        {
            for(int i=0; i < cellDisplays.Length; i++)
            {
                Destroy(cellDisplays[i].gameObject);
            }
        }
        cellDisplays = new ImageAnimator[rowCount + 1];
        // Holds one more slot than cells: each cell lerps from its own slot to the next one, so
        // the last cell needs a slot below the window.
        cellPos = new Vector3[rowCount + 2];

        // Awake's Init runs before the manager is assigned; the later Init sets the image.
        if (ReelMgr != null)
            scatterImg[0] = ReelMgr.Machine.Defs.ScatterSymbolImage;

        var rect = (transform as RectTransform).rect;

        rect.yMin += BottomMargin;
        rect.yMax -= TopMargin;
        float rowHeight = rect.size.y / (rowCount);
        Vector2 startpos = new Vector2(rect.center.x, rect.yMax + rowHeight * 0.5f + TopMargin);
        for (int i = 0; i < rowCount + 1; i++)
        {
            cellDisplays[i] = Instantiate(SymbolCellDisplay.gameObject).GetComponent<ImageAnimator>();
            cellDisplays[i].gameObject.SetActive(true);
            cellDisplays[i].transform.SetParent(SymbolCellDisplay.transform.parent, false);
            cellDisplays[i].transform.localPosition = cellPos[i] = startpos;
            startpos -= Vector2.up * rowHeight;
            if (i == 0)
            {
                startpos -= Vector2.up * TopMargin;
            }
        }
        // The extra slot is one row plus BottomMargin under the last cell, mirroring the gap above
        // cell 0.
        cellPos[cellPos.Length - 1] = cellPos[cellPos.Length - 2] - Vector3.up * (rowHeight + BottomMargin);
        codesShowing = new char[rowCount];
        SymbolCellDisplay.gameObject.SetActive(false);
    }

    Sprite[] GetSymbolForCode(char code)
    {
        if (code == '*')
        {
            return scatterImg;
        }
        var syms = ReelMgr.Machine.Defs.AllSymbols;
        for (int i = 0; i < syms.Length; i++)
        {
            if (syms[i].Code == code)
            {
                return syms[i].AnimationFrames;
            }
        }
        Debug.Log("Didn't find code=" + code + ", in syms=" + PrintLists.Print(syms));
        return null;
    }

    void Awake()
    {
        Init(3);
    }

    /// <summary>
    /// Waits until the manager, the symbol definitions and this reel's codes all exist, then checks
    /// each non-scatter code against the definitions and throws on an unknown one. It then places
    /// the cells and disables itself, so the reel idles until a spin enables it.
    /// </summary>
    IEnumerator Start()
    {
        while (Machine == null || Machine.Defs == null || 
            Machine.Defs.AllSymbols.Length < 1) yield return null;

        while (string.IsNullOrEmpty(SymbolCodes)) yield return null;
         
        for (int i = 0; i < SymbolCodes.Length; i++)
        {
            if (SymbolCodes[i] != '*' && GetSymbolForCode(SymbolCodes[i]) == null)
            {
                throw new UnityException("ReelController symbol=" + SymbolCodes[i] + " not found in Symbol Defs Manager");
            }
        }

        setPositions();
        enabled = false;
    }

    void OnEnable()
    {
        // Each enable is a new spin, so the stop time from the previous spin is cleared. Symbol
        // animations from the last win are also switched off.
        TargetStopTime = 0f;
        isSpinning = true;
        for (int i = 0; i < cellDisplays.Length; i++)
        {
            cellDisplays[i].enabled = false;
        }
    }

    void OnDisable()
    {
        // Disabling is how a stop is requested. An active reel that is not flagged to stop
        // immediately slows down over TargetStopTime; otherwise it snaps to its target at once.
        if (gameObject.activeSelf && gameObject.activeInHierarchy && !StopsImmediately)
        { // maynot always want this being a coroutine, slight delay
            StartCoroutine(scrollStopSimplified());
        }
        else
        {
            stopOnTarget();
            isSpinning = false;
        }

        for (int i = 0; i < cellDisplays.Length; i++)
        {
            cellDisplays[i].enabled = false;
        }
    }

    void Update()
    {
        if (string.IsNullOrEmpty(SymbolCodes)) 
        {
            return;
        }

        updateSpin(false);
    }

    void updateSpin(bool preventCellJump)
    {
        scrollPosition += ScrollsPerSecond * Time.deltaTime;
        if (scrollPosition > 1f)
        {
            // Whole rows passed this frame advance the symbol index; only the fractional part
            // stays. For example, a scroll position of 2.3 advances symIx by 2 and leaves 0.3.
            int inc = preventCellJump ? 1 : (int)scrollPosition;
            symIx = (symIx + inc) % SymbolCodes.Length;
            scrollPosition -= ((int)scrollPosition);
        }
		if (debugUpdates) {
			Debug.Log ("symIx=" + symIx + ", scrollPos=" + scrollPosition + ", t=" + Time.time);
		}
        setPositions();
        isSpinning = true;
    }

    void verifyParams()
    {
        if (TargetStopTime <= 0f)
        {
            TargetStopTime = 0.05f;
        }
    }

    IEnumerator scrollStopSimplified()
    {
        // A non-positive stop time becomes 0.05 s. This happens whenever the manager set no stop
        // times, since OnEnable clears them to zero.
        verifyParams();
        var initialSPS = ScrollsPerSecond;
        var t = Time.time;
        var t2 = t;
        var stop = TargetStopTime;
        while (t2 - t < stop && !StopsImmediately)
        {
            // Speed falls linearly from the full rate to three quarters of it. For example,
            // halfway through a 0.4 s stop it runs at 0.875 of the starting speed. Setting
            // StopsImmediately ends the loop early.
            ScrollsPerSecond = initialSPS * 0.75f + initialSPS * 0.25f * (1 - (t2 - t) / stop);
            updateSpin(false);
            yield return null;
            t2 = Time.time;
        }
        ScrollsPerSecond = initialSPS;
        // The speed is restored before snapping, so the next spin starts at the configured rate.
        // isSpinning only drops one frame after the snap.
        stopOnTarget();
        yield return null;
        isSpinning = false;
        if (PlayOnStop != null)
        {
            PlayOnStop.Play();
        }
    }

    void stopOnTarget()
    {
        // The target is always index 0, so whatever now sits at the start of SymbolCodes becomes
        // the visible board.
        symIx = 0;
        scrollPosition = 0;
        setPositions();
    }

    void setPositions()
    {
        // A reel disabled before it was given its codes, such as the source, has nothing to place.
        if (string.IsNullOrEmpty(SymbolCodes))
        {
            return;
        }
        for (int i = 0; i < cellDisplays.Length; i++)
        {
            // For cell i the code index is cells - 1 - i + symIx, wrapped. With 4 cells and symIx
            // 0, cells 0 to 3 show codes 3, 2, 1 and 0. When symIx rises by one, each cell takes
            // the code the cell above had, so the column appears to keep sliding down.
            int nthIx = cellDisplays.Length - (i + 1 + (int)scrollPosition); // going down is -
            var code = SymbolCodes[((nthIx + SymbolCodes.Length) + symIx) % SymbolCodes.Length];
            cellDisplays[i].AnimationFrames = GetSymbolForCode(code);
            cellDisplays[i].UpdateFrame();
            (cellDisplays[i].transform as RectTransform).localPosition =
                            Vector3.LerpUnclamped(cellPos[i], cellPos[i + 1], scrollPosition);
        }
    }
}
