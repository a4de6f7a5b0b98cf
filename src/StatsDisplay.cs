/*
 * Shows the saved player's spin count, lifetime winnings and largest win in UI Text fields. It
 * refreshes UpdatesPerSecond times a second instead of every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsDisplay : MonoBehaviour
{
    public Text TotalSpins;
    public Text LifetimeWinnings;
    public Text LargestWin;
    public Text MaxBetLevel;
    public Text MaxBetAmount;
    public Text SpinSpeedLevel;
    public Text SpinSpeedSecs;
    public Text AutoCountLevel;
    public Text AutoCountNum;
    public Text AutoTimeLevel;
    public Text AutoTimeSecs;
    public GameObject AdWinningsRoot;

    public int UpdatesPerSecond = 5;

    /// <summary>
    /// Starts far in the past so the first Update refreshes at once.
    /// </summary>
    private float lastUpdate = -100;

    void Update()
    {
        // Example: 5 updates per second allows one refresh every 0.2 seconds.
        float t = 1f / UpdatesPerSecond;
        float now = Time.time;
        if (now - lastUpdate < t)
        {
            return;
        }
        lastUpdate = now;
        updateNew();
    }

    private void updateNew()
    {
        var pd = SaveDataMgr.Inst.PlayerState;
        // Nothing is shown until SaveDataMgr has player state.
        if (pd == null)
            return;

        // "N0" adds thousands separators and no decimals.
        TotalSpins.text = pd.TotalSpins.ToString("N0");
        LifetimeWinnings.text = CashDisplay.FormatCash(pd.TotalWinnings, true);
        LargestWin.text = CashDisplay.FormatCash(pd.BiggestWin, true);
    }
}
