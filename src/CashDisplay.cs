using UnityEngine;
using UnityEngine.UI;
using System.Text;

/// <summary>
/// Updates the Balance text fields of any objects that have one.
/// 
/// Also updates the balance as it slowly increases, if it starts off increasing.
/// </summary>
public class CashDisplay : MonoBehaviour
{
    private SlotPlayerData NewState
    {
        get { return SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState; }
    }

    /// <summary>
    /// Gameobjects that must have a Text component, which will get filled with the balance
    /// on each frame.
    /// </summary>
    public GameObject[] BalanceDisplays;

    /// <summary>
    /// If non-null, attempts to show the player's current XP.
    /// </summary>
    public Text XpLevelDisplay;
    public Text XpTotalDisplay;
    public Text XpNextLvDisplay;
    public Slider XpProgressDisplay;

    /// <summary>
    /// Starting at -1 makes the first real balance count as a change, and since it is larger it
    /// animates up from -1.
    /// </summary>
    private BigInteger lastBal = -1;
    private BigInteger animBal = 0;

    private static readonly StringBuilder SB = new StringBuilder();

    private void Update()
    {
        var newData = NewState;
        if (newData == null)
        {
            return;
        }

        updateBalanceAnimation(newData.Balance);

        // Only refresh the XP displays on roughly half of the frames.
        if (UnityEngine.Random.value > 0.5f)
        {
            return;
        }

        var xp = newData.XpEarned;
        var level = SlotPlayerData.GetLevelFor(xp);

        // Get some XP stats precalculated for our UI.
        var minXp = SlotPlayerData.GetMinXpForLevel(level);
        var maxXp = SlotPlayerData.GetMinXpForLevel(level + 1);
        // Progress through the current level in thousandths, for example 150 XP in a 100 to 300
        // band gives 250. A band of zero width divides by zero.
        var xpForNextLevel = 1000 * (xp - minXp) / (maxXp - minXp);

        if (XpProgressDisplay != null && XpLevelDisplay != null)
        {
            var valuef = Mathf.Clamp01(BigInteger.ToInt32(xpForNextLevel) / 1000f);

            SliderAnimation anim = XpProgressDisplay.GetComponent<SliderAnimation>();
            if (anim == null)
            {
                XpProgressDisplay.value = valuef;
            }
            else
            {
                anim.Value = valuef;
            }

            // While the slider is still catching up from a level-up, it reads above the new
            // fraction, so the previous level number stays shown.
            XpLevelDisplay.text = (level + (XpProgressDisplay.value > valuef ? -1 : 0)).ToString();
        }

        if (XpTotalDisplay != null && XpNextLvDisplay != null)
        {
            // The 40fps text updates are causing some performance problems, but we do need to show it.
            if (XpTotalDisplay.isActiveAndEnabled || XpNextLvDisplay.isActiveAndEnabled)
            {
                XpTotalDisplay.text = FormatCash(xp);
                XpNextLvDisplay.text = FormatCash(maxXp);
            }
        }
            
    }

    private void updateBalanceAnimation(BigInteger bal)
    {
        BigInteger oldBal = lastBal;
        // CheckDelta is expected to update lastBal and report whether it changed. oldBal keeps the
        // previous value.
        if (Utils.CheckDelta(bal, ref lastBal))
        {
            // Snap to new balance early if this is a loss.
            bool isLoss = !(bal > oldBal);
            if (isLoss)
            {
                setDisplayBalances(FormatCash(animBal = bal));
            }
            else
            {
                // Else, this is a win from a previous state... so show the previous state by default and animate the win.
                animBal = oldBal;
            }
        }

        if (animBal != bal)
        {
            // Each frame moves one tenth of the remaining gap, for example 0 to 1000 steps by 100,
            // then 90, and so on.
            var deltaBal = (bal - animBal) / 10;

            // Display one cash per frame if it's a small amount when animating the balance display, no matter what.
            if (deltaBal.IsZero)
            {
                // Once the gap is under 10 the division gives zero, so the count moves one unit
                // per frame until it lands exactly.
                deltaBal = bal < animBal ? -1 : 1;
            }

            // Animate the balance slowly if it changes.
            animBal += deltaBal;
            setDisplayBalances(FormatCash(animBal));
        }
    }

    private void setDisplayBalances(string displayBalance)
    {
        // Change text along all of our balance display UIs.
        var displayCount = BalanceDisplays.Length;
        for (int i = 0; i < displayCount; i++)
        {
            var balanceDisplayGob = BalanceDisplays[i];

            // A Text component is preferred; a TextMesh is used only if there is no Text. Objects
            // with neither are skipped.
            var uiText = balanceDisplayGob.GetComponent<Text>();
            if (uiText != null)
            {
                uiText.text = displayBalance;
                continue;
            }

            var tm = balanceDisplayGob.GetComponent<TextMesh>();
            if (tm != null)
            {
                tm.text = displayBalance;
            }
        }
    }

    public static string FormatCash(long amount, bool includeDollarSign = true)
    {
        // The shared builder makes these formatters unsafe to call from several threads at once.
        // includeDollarSign is never read.
        SB.Length = 0;
        SB.Append(amount.ToString("N0"));
        return SB.ToString();
    }

    public static string FormatCash(BigInteger amount, bool includeDollarSign = true)
    {
        SB.Length = 0;
        SB.Append(amount.ToString());

        // Commas go in every three digits from the right, for example 1234567 becomes 1,234,567. A
        // leading minus sign can end up with a comma after it, as in -123 becoming -,123.
        for (int c = SB.Length - 3; c > 0; c -= 3)
        {
            SB.Insert(c, ',');
        }

        return SB.ToString();
    }
}
