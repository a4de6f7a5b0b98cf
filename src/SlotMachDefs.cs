/*
 * Turns a machine's definition dictionary, taken from the Resources data file, into runtime
 * values, and reads those values back for the reels, paytable and odds. Init reads the entries in
 * a fixed order: id, name, the scatter bonus game, symbols, paylines, bets, odds, theme and reels.
 * Along the way it rebuilds the paytable rows, sets the bonus sprite and sets the paytable scale.
 * The odds properties are not copied out; each one reads the copied OddsDefs dictionary on every
 * access, so Init must run before any of them is read. GetSymbolBias fills in missing weights and
 * caches them, and PrintOdds uses those weights to build a text report of expected payout and
 * variance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


/// <summary>Contains static defining values for a machine.</summary>
public class SlotMachDefs : MonoBehaviour
{
    public SlotMachThemeReplacer ThemeReplacer;

    public GameObject Paytable3xDisplay;
    public GameObject Paytable4xDisplay;
    public GameObject Paytable5xDisplay;

    public GameObject PaytableScaleRoot;
    public GameObject PaytableBonusDisplay;

    public Sprite ScatterSymbolImage;
    public int ScattersNeededForWheel = 3;

    private SlotMach machine;

    /// <summary>All the weights for slot symbols on this machine (as well as payouts.). From the data file.</summary>
    private Dictionary<string, System.Object> OddsDefs;

    /// <summary>
    /// Added in front of a single icon name only when that name has no '/', so "cherry" becomes
    /// "reel-symbol-sprites/cherry" while "themes/a/cherry" is used as given.
    /// </summary>
    private static readonly string SymbolSpritesPath = "reel-symbol-sprites/";

    public string MachineId { get; private set; }
    public string MachineName { get; private set; }
    
    /// <summary>An array of all the symbols on this machine, including cons data.</summary>
    public SymbolData[] AllSymbols { get; private set; }
    
    /// <summary>The different bet levels for this machine.</summary>
    public long[] BetAmounts { get; private set; }
    
    /// <summary>An array of paylines for this machine.</summary>
    public Payline[] Paylines { get; private set; }

    /// <summary>
    /// Looks up the SlotMach on the same GameObject once, then returns the cached reference.
    /// </summary>
    public SlotMach Machine
    {
        get
        {
            if (machine != null)
            {
                return machine;
            }
            machine = GetComponent<SlotMach>();
            return machine;
        }
    }

    /// <summary>The character codes that this machine's reels are initialized with.</summary>
    public string[] ReelCodes { get; private set; }

    /// <summary>The time in seconds it takes the reels to spin.</summary>
    public float ReelSpinTime { get; private set; }

    /// <summary>The name of an object that defines the reels in the SlotMachine prefab.</summary>
    public string ReelDisplayObjectName { get; private set; }

    /// <summary>The sprite to use for the reel frame background.</summary>
    public string ReelFrameBackground { get; private set; }

    /// <summary>Returns the number of reels found on this machine.</summary>
    public int ReelsColumnCount { get { return ReelCodes.Length; } }

    /// <summary>Returns the number of rows found on this machine.</summary>
    public int ReelsRowCount { get; private set; }

    /// <summary>Returns the win percent-- the percent chance that we'll have a paylines on any spin.</summary>
    public double WinPercent { get { return WinPercentBase * WinPercentMult; } }

    public double WinPercentBase
    {
        get
        {
            System.Object o;
            OddsDefs.TryGetValue("win", out o);
            return Convert.ToDouble(o);
        }
    }

    public double WinPercentMult
    {
        get
        {
            System.Object o;
            // Multiplies WinPercentBase, so "win" 0.3 and "win-adjust" 1.2 give WinPercent 0.36. A
            // missing key gives 0 and therefore a WinPercent of 0.
            OddsDefs.TryGetValue("win-adjust", out o);
            return Convert.ToDouble(o);
        }
    }

    /// <summary>Returns the bonus percent-- the percent chance that we'll have bonus paylines on any spin.</summary>
    public double BonusPercent
    {
        get
        {
            System.Object o;
            OddsDefs.TryGetValue("bonus", out o);
            return Convert.ToDouble(o);
        }
    }

    /// <summary>The default bias for a symbol if nothing is defined for it.</summary>
    public int DefaultSymbolBias
    {
        get
        {
            System.Object o;
            // A missing "default-weight" gives 0, which makes every uncached weight 0.
            OddsDefs.TryGetValue("default-weight", out o);
            return Convert.ToInt32(o);
        }
    }

    public int GetSymbolBias(char symbolCode, int matchCount)
    {
        Dictionary<string, System.Object> weights = Weights;
        System.Object bias;
        // Weights are keyed by the code repeated once per matched symbol, e.g. 'A' with matchCount
        // 4 gives "AAAA".
        string matchCountStr = new string(symbolCode, matchCount);
        if (!weights.TryGetValue(matchCountStr, out bias))
        {
            int defaultValue = DefaultSymbolBias;
            // Integer math takes three fifths per match beyond three, e.g. default 100 gives 100
            // for 3, 60 for 4 and 36 for 5.
            for (int i = 3; i < matchCount; ++i)
                defaultValue = (defaultValue * 3) / 5;
            // Caches the default in the weights dictionary so later calls and the Weights log see
            // it. OddsDefs is a shallow copy, so this inner dictionary is the same object held in
            // the init data.
            weights[matchCountStr] = bias = defaultValue; 
        }

        return Convert.ToInt32(bias);
    }

    /// <summary>Return the Dictionary containing all symbol weights for this machine.</summary>
    private Dictionary<string, System.Object> Weights
    {
        // Throws KeyNotFoundException if "odds" has no "weights". A value that is not a dictionary
        // yields null, and GetSymbolBias then fails on it.
        get { return OddsDefs["weights"] as Dictionary<string, System.Object>; }
    }

    /// <summary>Retrieve the symbol data for the given code.</summary>
    public SymbolData GetSymbolWithCode(char c)
    {
        // Linear search; if two symbols share a code, the first one in data order is returned.
        for (int i = 0; i < AllSymbols.Length; i++)
        {
            if (AllSymbols[i].Code == c)
            {
                return AllSymbols[i];
            }
        }
        Debug.Log("Didn't find symbol for code=" + c);
        return null;
    }

    private Sprite defaultScatterImage;
    /// <summary>
    /// Awake runs before Init, so this keeps the inspector sprite as the fallback for themes that
    /// define no scatter image.
    /// </summary>
    private void Awake()
    {
        // save the default behavior for scatter images
        defaultScatterImage = ScatterSymbolImage;
    }

    /// <summary>
    /// "id", "name" and "scatter" are optional and checked by type. "symbols", "payoutlines",
    /// "bets", "odds", "theme" and "reels" are indexed directly and throw if absent.
    /// </summary>
    internal void Init(Dictionary<string, object> initData)
    {
        WheelEarnAnimation wheel = null;

        System.Object o;
        if (initData.TryGetValue("id", out o) && o is string)
        {
            MachineId = o.ToString();
        }
        if (initData.TryGetValue("name", out o) && o is string)
        {
            MachineName = o.ToString();
        }
        if (initData.TryGetValue("scatter", out o) && o is string)
        {
            Debug.Log("Finding bonus game with name " + o);
            GameObject bonusGob = null;

            // Searches this machine's hierarchy, inactive objects included, and takes the first
            // object whose name matches the scatter value.
            foreach (Transform g in Machine.GetComponentsInChildren<Transform>(true))
            {
                if (g.gameObject.name == o.ToString())
                {
                    bonusGob = g.gameObject;
                    break;
                }
            }
            if (bonusGob == null)
            {
                Debug.LogWarning("Didn't find named bonus game=" + o);
            }
            else
            {
                // wheel is set only when the bonus object is found, so the scatter texture update
                // and the paytable bonus row below depend on this branch.
                wheel = Machine.GetComponent<SlotMachVisuals>().WheelReelAnimation;
                Debug.Log("Found gob=" + bonusGob.name);
                if (wheel != null)
                {
                    wheel.ActivateOnComplete = bonusGob;
                }
            }
        }

        initSymbols(initData["symbols"] as List<System.Object>);
        initPaylines(initData["payoutlines"] as List<System.Object>);
        initBets(initData["bets"] as List<System.Object>);
        // Copies the top level of the odds dictionary; nested values such as "weights" are shared.
        OddsDefs = new Dictionary<string, object>(initData["odds"] as Dictionary<string, System.Object>);

        WinPercent.ToString();
        BonusPercent.ToString(); 
        DefaultSymbolBias.ToString();
        Debug.Log("Loaded odds. win=" + WinPercent + ", bonus=" + BonusPercent + ", defaultBias=" + DefaultSymbolBias + ", bias=" + PrintLists.Print(Weights))
            ;
        ThemeReplacer.SetTheme(initData["theme"] as Dictionary<string, System.Object>);

        // Use the theme's scatter image if it defines one.
        if (ThemeReplacer.ScatterImageSprite != null)
        {
            ScatterSymbolImage = ThemeReplacer.ScatterImageSprite;
        }
        else
        {
            ScatterSymbolImage = defaultScatterImage;
        }

        // Update sprites!
        if (wheel != null)
        {
            wheel.SymbolTexture = ScatterSymbolImage.texture;
        }
        if (PaytableBonusDisplay != null)
        {
            PaytableBonusDisplay.SetActive(wheel != null);
            PaytableBonusDisplay.GetComponentInChildren<Image>(true).sprite = ScatterSymbolImage;
        }

        // Paytables shrink only with fewer than 10 symbols and no more than twice as many paylines
        // as symbols. Example: 6 symbols with 12 paylines scale to 1 + 3 × 0.15 = 1.45, while 6
        // symbols with 13 paylines stay at 1.
        bool shrinkPaytables = AllSymbols.Length < 10 && !(Paylines.Length > AllSymbols.Length * 2);
        float scale = (!shrinkPaytables ? 1f : 1f + (9 - AllSymbols.Length) * 0.15f);
        if (PaytableScaleRoot != null)
        {
            PaytableScaleRoot.transform.localScale = Vector3.one * scale;
        }

        // Runs last, after the paytable and theme setup; ReelCodes and ReelsRowCount stay unset
        // until here.
        initReels(initData["reels"] as Dictionary<string, System.Object>);
    }

    private void initPaylines(List<System.Object> paylineStrings)
    {
        this.Paylines = new Payline[paylineStrings.Count];
        for (int i = 0; i < paylineStrings.Count; i += 1)
        {
            // Each payline is built from the string form of its entry.
            this.Paylines[i] = new Payline(paylineStrings[i].ToString());
        }
    }

    private void initSymbols(List<System.Object> symbolsData)
    {
        List<SymbolData> sData = new List<SymbolData>();
        for (int j = 0; j < symbolsData.Count; j++)
        {
            Dictionary<string, object> symbol = symbolsData[j] as Dictionary<string, object>;
            List<System.Object> typeOddsMatches = symbol["values"] as List<System.Object>;

            // Only the first character of the trimmed code is kept, so an empty code throws here,
            // at the code[0] lookup below.
            string code = (symbol["code"].ToString()).Trim();
            string name = symbol["name"].ToString();

            Sprite[] iconTex = getSymbolSprites(symbol["icon"]);

            // The symbol's position j in the data list becomes its index in SymbolData.
            sData.Add(new SymbolData(j, code[0], name, iconTex, typeOddsMatches));
        }

        Debug.Log("Initialized symbols.count=" + sData.Count);

        this.AllSymbols = sData.ToArray();
        int maxBasePayouts = 0;
        for (int i = 0; i < sData.Count; ++i)
        {
            maxBasePayouts = Mathf.Max(maxBasePayouts, sData[i].BasePayouts.Length);
        }
        // Each payout count turns on one column: two payout values per symbol show the 3x and 4x
        // columns but hide the 5x one.
        Paytable5xDisplay.SetActive(maxBasePayouts >= 3);
        Paytable4xDisplay.SetActive(maxBasePayouts >= 2);
        Paytable3xDisplay.SetActive(maxBasePayouts >= 1);

        List<PaytableSymbolDisplay> allDisplays = new List<PaytableSymbolDisplay>(GetComponentsInChildren<PaytableSymbolDisplay>(true));
        // Keeps the first PaytableSymbolDisplay found as a template and destroys the rest. Any
        // non-empty symbol list therefore needs at least one such display in the children.
        for (int i = allDisplays.Count - 1; i >= 1; --i)
        {
            Destroy(allDisplays[i].gameObject);
            allDisplays.RemoveAt(i);
        }
        int count = AllSymbols.Length;
        // The template takes the last symbol and each clone is added after it under the same
        // parent, so rows list the symbols in reverse data order: with 3 symbols the order is 2,
        // 1, 0.
        allDisplays[0].ReInit(AllSymbols[count - 1]);
        for (int i = 1; i < count; ++i)
        {
            GameObject clone = Instantiate(allDisplays[0].gameObject);
            PaytableSymbolDisplay clonedDisplay = clone.GetComponent<PaytableSymbolDisplay>();
            clonedDisplay.transform.SetParent(allDisplays[0].transform.parent, false);
            clonedDisplay.ReInit(AllSymbols[count - (1 + i)]);
        }
    }

    /// <summary>
    /// Builds an ascending list of distinct positive bet amounts; the input [5, 1, 5, 10] becomes
    /// [1, 5, 10].
    /// </summary>
    private void initBets(List<object> betAmounts)
    {
        var amounts = new List<long>();
        for (int i = 0; i < betAmounts.Count; ++i)
        {
            // Unboxing needs each entry to be a boxed long; a boxed double or int throws
            // InvalidCastException.
            long amt = (long) betAmounts[i];
            // Setting amt to 0 ends the scan and marks the value as already placed. Amounts of 0
            // or less never enter the loop or get added.
            for (int j = 0; j < amounts.Count && amt > 0; ++j)
            {
                if (amounts[j] == amt)
                {
                    amt = 0;
                }
                else if (amounts[j] > amt)
                {
                    // After inserting, j-- makes the next pass look at the inserted value itself,
                    // which equals amt and ends the scan. Example: inserting 1 into [5] gives [1,
                    // 5].
                    amounts.Insert(j--, amt);
                }
            }
            if (amt > 0)
            {
                amounts.Add(amt);
            }
        }
        BetAmounts = amounts.ToArray();
    }

    /// <summary>Initializes the reels with the given data.</summary>
    private void initReels(Dictionary<string, System.Object> reels)
    {
        // "rows" and "speed" are parsed from their string forms and throw on missing or
        // non-numeric values.
        ReelsRowCount = Int32.Parse(reels["rows"].ToString());
        ReelSpinTime = System.Single.Parse(reels["speed"].ToString());
        List<System.Object> rc = reels["codes"] as List<System.Object>;
        ReelCodes = new string[rc.Count];
        for (int i = 0; i < this.ReelCodes.Length; i += 1)
        {
            ReelCodes[i] = rc[i].ToString().Trim();
        }

        // Get the name of a game object that represents the reels in the scene.
        this.ReelDisplayObjectName = (reels.ContainsKey("reel") ? reels["reel"].ToString() : string.Empty);
        // "frame" is required here, while "reel" above falls back to an empty string.
        this.ReelFrameBackground = reels["frame"].ToString();
    }

    private Sprite[] getSymbolSprites(System.Object jsonIconDef)
    {
        // An icon may be a single name or a list of names. A single name gets SymbolSpritesPath
        // prepended if it has no '/', and a null sprite is logged.
        List<System.Object> iconSpritePaths = jsonIconDef as List<System.Object>;
        if (iconSpritePaths == null)
        {
            string name = jsonIconDef.ToString();
            string path = (name.IndexOf('/') < 0 ? SymbolSpritesPath + name : name);

            Sprite tex = SpriteResourceCache.LoadSprite(path);
            if (tex == null)
            {
                Debug.LogError("iconTex is null! path=" + name);
            }
            return new Sprite[] { tex };
        }
        else
        {
            // List entries are loaded exactly as written, with no prefix and no logging; a sprite
            // that fails to load stays null in the array.
            Sprite[] texs = new Sprite[iconSpritePaths.Count];
            for (int i = 0; i < texs.Length; ++i)
            {
                string name = iconSpritePaths[i].ToString();
                texs[i] = SpriteResourceCache.LoadSprite(name);
            }
            return texs;
        }
    }

    /// <summary>
    /// Builds a text report of the weights, the average payout and its spread, using one column per
    /// match size from 3 up to the reel count. A machine with 5 reels gives 3 columns, and every
    /// symbol needs at least that many BasePayouts.
    /// </summary>
    public string PrintOdds()
    {
        float winPct = (float) WinPercent;
        float bonusPct = (float) BonusPercent;
        SymbolData[] symbols = AllSymbols;

        // Collate weights for every symbol/match size combination.
        int[,] weights = new int[symbols.Length, Mathf.Max(1, (Machine.Reels.ReelCount - 2))];
        float[,] vals = new float[symbols.Length, weights.GetLength(1)];
        // Sum of the weights of every symbol and match-size pair; each pair's chance is its weight
        // divided by this sum.
        long weightSum = 0;
        float totalAvgWinValue = 0;
        for (int j = 0; j < symbols.Length; ++j)
        {
            for (int i = 0; i < vals.GetLength(1); ++i)
            {
                vals[j, i] = symbols[j].BasePayouts[i];
                weights[j, i] = GetSymbolBias(symbols[j].Code, i + 3);
                weightSum += weights[j, i];
            }
        }

        // Calculate certianty for data, id est how "likely" the symbol is to come up.
        var b = new StringBuilder();
        b.AppendLine("Defs.Odds for Machine id=" + Machine.MachineId + ":");
        for (int j = 0; j < symbols.Length; ++j)
        {
            b.Append("  Code=" + symbols[j].Code);
            for (int i = 0; i < weights.GetLength(1); ++i)
            {
                b.Append(", M=" + (i + 3));
                b.Append(" [bias=" + weights[j, i]);
                b.Append(", val=" + vals[j, i]);
                // Example: two pairs with weights 3 and 1 and values 10 and 2 give a sum of 4 and
                // weighted values 7.5 and 0.5, for an average win payout of 8.
                float weighted = vals[j, i] * weights[j, i] / weightSum;
                b.Append(", weighted=" + weighted + "]");
                totalAvgWinValue += weighted;
            }
            b.AppendLine();
        }

        b.Append("Win Pct=").Append(winPct.ToString()).Append(", Bonus Pct=").AppendLine(bonusPct.ToString());
        b.Append("Avg WIN payout=").AppendLine(totalAvgWinValue.ToString());

        // Calculate variance on the payout average, given the win percent
        float avgTotalValue = totalAvgWinValue * winPct;
        b.Append("Avg TOT payout=").AppendLine(avgTotalValue.ToString());
        // Starts the variance with the no-win outcome: payout 0, squared deviation avgTotalValue²,
        // probability 1 - winPct. The printed unweighted figure divides that probability back out.
        float varianceSq = avgTotalValue * avgTotalValue * (1f - winPct);
        b.Append("  No win [variance=").Append(varianceSq / (1f - winPct)).Append(", weighted=")
            .Append(varianceSq).AppendLine("]");

        for (int j = 0; j < symbols.Length; ++j)
        {
            b.Append("  Code=").Append(symbols[j].Code);
            for (int i = 0; i < weights.GetLength(1); ++i)
            {
                b.Append(", M=").Append(i + 3);

                // Calculate variance as the expectance of (x - E[x])^2
                float variance = avgTotalValue - vals[j, i];
                // Each win outcome adds its squared deviation times winPct times its share of
                // weightSum.
                float weightedVariance = variance * variance * winPct * weights[j, i] / weightSum;
                varianceSq += weightedVariance;

                // Print variance as [x-E(x)]^2
                b.Append(" [variance=").Append(variance * variance).Append(", weighted=").Append(weightedVariance).Append(']');
            }
            b.AppendLine();
        }
        // The standard deviation of the payout per spin.
        float payoutSigma = Mathf.Sqrt(varianceSq);
        b.Append("Payout Sigma=").Append(payoutSigma).Append(", Variance=").Append(varianceSq).AppendLine();
        return b.ToString();
    }
}
