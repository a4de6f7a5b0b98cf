/*
 * Lays out and colors one pattern display per payline in MachDefs. When the display count differs
 * from the payline count, Update calls initDisplays. initDisplays reuses the display children
 * already present, clones the first one for any extra paylines and places them all in columns. A
 * rebuild sets lastUnlockedLineIx to -1, so every display is then recolored through UpdateColors.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaylinesScreen : MonoBehaviour
{
    public SlotMachDefs MachDefs;
    public int DisplaysPerColumn;

    public float ColumnSpacing;
    public float RowSpacing;

    public bool ListHorizontal;

    private SinglePaylineDisplay[] displays;
    private Vector2 firstPaylinePosition;
    
    /// <summary>
    /// -1 forces a full recolor; otherwise it holds the unlocked count used by the last pass.
    /// </summary>
    private int lastUnlockedLineIx = -1;

    internal Payline[] Lines { get { return MachDefs.Paylines; } }

    void OnEnable()
    {
        if (displays != null)
        {
            // Starts at 1 so the first display stays behind as the template that initDisplays
            // finds again among the children.
            for (int i = 1; i < displays.Length; i++)
            {
                DestroyImmediate(displays[i].gameObject);
            }
        }
        displays = null;
        lastUnlockedLineIx = -1;

        Update();
    }

    void Update()
    {
        if (Lines == null || Lines.Length < 1)
            return;

        if (displays == null || displays.Length != Lines.Length)
        {
            Debug.Log((displays == null ? "nul" : displays.Length + string.Empty) + " ?!= " + Lines.Length);
            initDisplays();
            // The new displays are all recolored below.
            lastUnlockedLineIx = -1;
        }

        var rows = MachDefs == null ? 3 : MachDefs.Machine.Reels.SymbolCount;
        // Every index below this count is drawn unlocked. After one pass lastUnlockedLineIx equals
        // it, so later frames skip recoloring until a rebuild resets it.
        var playerUnlocked = 100000;
        if (lastUnlockedLineIx < 0 || playerUnlocked != lastUnlockedLineIx)
        {
            for (int i = 0; i < displays.Length && (lastUnlockedLineIx < 0 || i < playerUnlocked); i++)

            {
                displays[i].UpdateColors(rows, i, i >= playerUnlocked);
            }
            lastUnlockedLineIx = playerUnlocked;
        }
    }

    private void initDisplays()
    {
        SinglePaylineDisplay[] childDisplays = GetComponentsInChildren<SinglePaylineDisplay>(true);
        firstPaylinePosition = childDisplays[0].transform.localPosition;
        
        var firstCount = childDisplays.Length;
        var extra = (Lines.Length - firstCount);
        displays = new SinglePaylineDisplay[firstCount + extra];

        // Column height is one display per symbol while there are fewer displays than three times
        // the symbol count, else DisplaysPerColumn. Example: 9 paylines and 5 symbols gives 9 <
        // 15, so 5 per column.
        var maxPerColumn = displays.Length < (MachDefs.AllSymbols.Length * 3) ? MachDefs.AllSymbols.Length : DisplaysPerColumn;
        Debug.Log("dpc=" + DisplaysPerColumn + ", sym*3=" + (MachDefs.AllSymbols.Length*3) + ", max=" + maxPerColumn);

        for (int i = 0; i < displays.Length; i++)
        {
            if (i < firstCount)
            {
                displays[i] = childDisplays[i];
            }
            else
            {
                displays[i] = Instantiate(childDisplays[0].gameObject).GetComponent<SinglePaylineDisplay>();
            }
            
            displays[i].PaylineScreen = this;
            displays[i].transform.SetParent(displays[0].transform.parent, false);

            // Fills each column downward, then steps right. With 5 per column, display 7 goes to
            // column 1, row 2.
            var x = i / maxPerColumn;
            var y = i % maxPerColumn;

            displays[i].transform.localPosition = new Vector3(
                firstPaylinePosition.x + (x * ColumnSpacing),
                firstPaylinePosition.y + (y * -RowSpacing),
                0.0f);
        }
    }
}
