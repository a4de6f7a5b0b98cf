/*
 * Keeps a player's progress in one string-keyed dictionary, Data, which ToString serializes as
 * JSON. Each typed property reads or writes one key: counters and flags are stored as boxed longs,
 * and large amounts as base-36 strings with a parsed BigInteger cached in a field. Every setter
 * except FbBonusTicks0 goes through advanceNewState, which stamps "t" and clears IsSavedToFile.
 * The nested SlotMachStats reads and writes a per-machine sub-dictionary for bet, paylines and the
 * last board. StartSpin, EndSpin and AddBonus change balance, XP and streaks, and report to the
 * social platform; a static table built on first use maps XP to levels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// Data representing the player's progress.
/// </summary>
public class SlotPlayerData
{
    /// <summary>
    /// A view over the sub-dictionary stored under "m-" plus the machine name in the owner's Data.
    /// It keeps no values of its own, so every property looks up MachData again on each access.
    /// </summary>
    public class SlotMachStats
    {
        public readonly SlotPlayerData PData;
        public readonly string MachineName;

        public SlotMachStats(SlotPlayerData playerData, string machineName)
        {
            // Each check assigns the field and tests it in one expression. It throws on null
            // player data, or on a null or empty name.
            if ((this.PData = playerData) == null)
            {
                throw new UnityException("SlotMachStats got SlotPlayerData that was null.");
            }
            if (string.IsNullOrEmpty(this.MachineName = machineName))
            {
                throw new UnityException("SlotMachStats.MachineName was " + (MachineName == null ? "nul" : "empty") + ".");
            }
            // The first time a machine is seen, its entry is created with bet 0, paylines 0 and an
            // empty reel list. These setters call advanceNewState, so creating the view also marks
            // the data as unsaved.
            if (this.MachData == null)
            {
                this.PData.Data["m-" + MachineName] = new Dictionary<string, object>();
                this.BetLevelIndex = this.PaylinesPlayed = 0;
                this.SetBoard(null);
            }
        }


        /// <summary>
        /// Machine-specific data, for restoring board back to a good state.
        /// </summary>
        public Dictionary<string, object> MachData
        {
            get { return this.PData.getMachineData(this.MachineName); }
        }

        public int BetLevelIndex
        {
            get
            {
                try
                {
                    // The setter stores a boxed long, and a boxed long only unboxes as long, so
                    // the cast goes through long and then to int. A value of any other boxed type
                    // is logged and read as 0.
                    return (int)(long)MachData["bet"];
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Debug.LogError("type="+MachData["bet"].GetType());
                    return 0;
                }
            }
            set
            {
                PData.advanceNewState();
                MachData["bet"] = (long)value;
            }
        }
        public int PaylinesPlayed
        {
            get
            {
                try
                {
                    return (int)(long)MachData["pline"];
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Debug.LogError("type=" + MachData["pline"].GetType());
                    return 0;
                }
            }
            set
            {
                PData.advanceNewState();
                MachData["pline"] = (long)value;
            }
        }

        /// <summary>
        /// Clears the stored "reelcodes" list in place; passing null stops here and leaves it
        /// empty. Otherwise each reel becomes one string of its appended symbol codes. For example,
        /// 3 reels of 4 symbols give 3 strings, each 4 characters long.
        /// </summary>
        public void SetBoard(SlotMachReelMgr reels)
        {
            PData.advanceNewState();

            // Get the array of reel codes to hold all the reels.
            object maybeList;
            if (!MachData.TryGetValue("reelcodes", out maybeList))
            {
                MachData["reelcodes"] = maybeList = new List<object>();
            }
            var list = maybeList as List<object>;

            list.Clear();

            // If we're resetting, don't write anything else.
            if (reels != null)
            {
                // Record the reels for said list.
                int totalReels = reels.ReelCount;
                int totalSyms = reels.SymbolCount;
                for (int reelIndex = 0; reelIndex < totalReels; ++reelIndex)
                {
                    // ReelsSB is static and shared by every instance, so it is emptied before each
                    // reel is built.
                    SlotPlayerData.ReelsSB.Length = 0;
                    // Record each symbol in the reel.
                    for (int symbolIndex = 0; symbolIndex < totalSyms; ++symbolIndex)
                    {
                        ReelsSB.Append(reels.GetCodeAt(reelIndex, symbolIndex));
                    }

                    list.Add(ReelsSB.ToString());
                }
            }
        }

        /// <summary>
        /// Returns null when no board is stored. The width comes from the first reel string. The
        /// caller's buffer is reused only if it already has exactly that shape; otherwise a new one
        /// is made. Example: ["ABC","DEF"] gives a 2×3 array with buffer[1,0] = 'D'.
        /// </summary>
        public char[,] GetBoard(char[,] buffer)
        {
            var reels = MachData["reelcodes"] as List<object>;
            if (reels == null || reels.Count < 1)
            {
                return null;
            }
            int numSymbols = reels[0].ToString().Length;
            if (buffer == null || buffer.GetLength(0) != reels.Count || buffer.GetLength(1) != numSymbols)
            {
                buffer = new char[reels.Count, numSymbols];
            }

            for (int r = 0; r < reels.Count; ++r)
            {
                string reel = reels[r].ToString();
                for (int s = 0; s < numSymbols; ++s)
                {
                    buffer[r, s] = reel[s];
                }
            }
            return buffer;
        }

        /// <summary>
        /// Make sure we're not using an out-of-range paylines or bet selection.
        /// </summary>
        public void ValidateBetAndLines(SlotMachDefs validateWithDefs)
        {
            // Clamps each stored index into the ranges of the given definitions. For example, bet
            // index 7 with 5 bet amounts becomes 4, and -1 becomes 0. The setters, which stamp a
            // change, run only when a value is out of range.
            bool shouldWarn = false;

            // x bet.
            int val = BetLevelIndex;
            int cnt = validateWithDefs.BetAmounts.Length;
            if (val < 0 || val >= cnt)
            {
                BetLevelIndex = val < 0 ? 0 : cnt - 1;
                shouldWarn = true;
            }

            // x threshold.
            val = PaylinesPlayed;
            cnt = validateWithDefs.Paylines.Length;
            if (val < 0 || val >= cnt)
            {
                PaylinesPlayed = val < 0 ? 0 : cnt - 1;
                shouldWarn = true;
            }

            if (shouldWarn)
            {
                Debug.LogWarning("Discovered mismatched bet or payline count. Now it should be fixed. linesIndex=" + PaylinesPlayed + ", betIndex=" + BetLevelIndex);
            }
        }
    }


    /// <summary>
    /// Thresholds of total winnings checked in EndSpin for the million and billion achievements.
    /// </summary>
    static readonly BigInteger OneMillionBig = 1000000;
    static readonly BigInteger OneBillionBig = 1000000000;


    /// <summary>
    /// My data
    /// </summary>
    public Dictionary<string, object> Data { get; private set; }

    /// <summary>
    /// Cleared by advanceNewState on every recorded change. Nothing in this class sets it back to
    /// true.
    /// </summary>
    internal bool IsSavedToFile;


    /// <summary>
    /// Writes every key that the getters cast directly, so reads on new data don't throw on a
    /// missing key. Data must exist before the first setter. Balance 50 is stored as the base-36
    /// text of 50 (digits 1 and 14).
    /// </summary>
    public SlotPlayerData()
    {
        this.Data = new Dictionary<string, object>();
        this.State = PlayerDataStates.ChangedMachine;
        this.CreationTimeTicks = DateTime.UtcNow.Ticks;
        this.Balance = 50;
        this.SpinsSinceVideoWatched = 10000;
        this.WinStreakSpins = 0;
        this.TotalSpins = 0;
        this.LastBonusTimeTicks = 0;
        this.LastPurchaseTimeTicks = 0;
        this.TotalAdWinnings = 0;
        this.LastSpinWinnings = 0;
        this.XpEarned = 0;
        this.BiggestBalance = 0;
        this.BiggestWin = 0;
        this.TotalWinnings = 0;
        this.DaysSinceShownAppRater = 0;
        this.LastAppRaterShownVersion = "0";
        this.LastInterstitialShownTicks = 0;
        this.ActiveMachineName = string.Empty;
        this.AppRaterRuns = 0;
        this.AppRaterEvents = 0;
        this.LosingStreakSpins = 0;
        this.SignedInToSocial = false;
        this.IsAgeVerified = false;
        this.AgeVerifyUnlockTicks = 0;
        for (int i = 0; i < 10; ++i)
        {
            this.SetFbBonusCollectedTicks(i, 0);
        }
    }
    /// <summary>
    /// Runs the default constructor first, so Data starts with every key already set, then merges
    /// the loaded dictionary into it.
    /// </summary>
    public SlotPlayerData(Dictionary<string, object> data)
        : this()
    {
        if (data == null) throw new ArgumentNullException("data");

        // IMPORTANT: Use a merge, to make sure we've got multiple key/values
        // filled in carefully with the correct defaults.
        // IMPORTANT: Do this BEFORE saving as LastSessionUpdateTicks, or else
        // it doesn't really count as a revert.
        Utils.MergeDictionary(data, this.Data);

        // Read after the merge, so this holds the loaded "t" and not the stamp the default setters
        // just wrote. The next line then drops the BigInteger caches those setters filled;
        // otherwise getters would keep returning the defaults, such as balance 50, instead of the
        // merged values.
        this.LastSessionUpdateTicks = this.UpdateTimeTicks;

        // Invalidate all values, they might not be here.
        this.xp = this.bal = this.won = this.bigwin = this.bigbal = this.lastspin = this.adWins = null;
    }

    // Cached SlotMachStats per machine visited.
    private readonly Dictionary<string, SlotMachStats> cachedMachineStats = new Dictionary<string, SlotMachStats>();


    /// <summary>
    /// Lookup tables of 1000 entries each, filled once by initXp. cachedVals[i] is the XP cost of a
    /// step and cachedSums[i] is the minimum XP for level i+1. cachedVals[0] being null shows they
    /// have not been filled yet.
    /// </summary>
    internal static readonly BigInteger[] cachedVals = new BigInteger[1000];
    internal static readonly BigInteger[] cachedSums = new BigInteger[1000];

    static readonly StringBuilder ReelsSB = new StringBuilder();

    /// <summary>
    /// The last time my data was loaded. Useful for change detection.
    /// </summary>
    public readonly long LastSessionUpdateTicks;

    /// <summary>
    /// The last time when I was last updated. Useful for change detection.
    /// </summary>
    public long UpdateTimeTicks
    {
        // Written only through advanceNewState, as boxed DateTime.UtcNow ticks.
        get { return (long)Data["t"]; }
        private set { Data["t"] = value; }
    }

    public PlayerDataStates State
    {
        // Stored as a boxed long, so it is unboxed as long before the cast to the enum.
        get { return (PlayerDataStates)(long)Data["state"]; }
        set { setNewValue("state", (long)value); }
    }


    /// <summary>
    /// The player's level. The higher my XP, the higher the level.
    /// </summary>
    public int Level { get { return GetLevelFor(XpEarned); } }

    /// <summary>
    /// The cached sum, for quicker access.
    /// </summary>
    private BigInteger xp;
    /// <summary>
    /// The player's reputation with regards to their level. It's always increasing.
    /// </summary>
    public BigInteger XpEarned
    {
        // The setter updates the cache and the stored base-36 text together. The getter parses the
        // stored text only while the cache is null.
        get { return getBigInt("xp", ref this.xp); }
        set { setNewValue("xp", this.xp = value); }
    }

    /// <summary>
    /// My money, as a bignum.
    /// </summary>
    private BigInteger bal;
    public BigInteger Balance
    {
        get { return getBigInt("bal", ref this.bal); }
        set { setNewValue("bal", this.bal = value); }
    }

    /// <summary>
    /// The cached sum, for quicker access.
    /// </summary>
    private BigInteger won;
    public BigInteger TotalWinnings
    {
        get { return getBigInt("won", ref this.won); }
        set { setNewValue("won", this.won = value); }
    }

    /// <summary>
    /// The cached sum, for quicker access.
    /// </summary>
    private BigInteger bigwin;
    public BigInteger BiggestWin
    {
        get { return getBigInt("bigwin", ref this.bigwin); }
        set { setNewValue("bigwin", this.bigwin = value); }
    }
    private BigInteger bigbal;
    public BigInteger BiggestBalance
    {
        get { return getBigInt("bigbal", ref this.bigbal); }
        set { setNewValue("bigbal", this.bigbal = value); }
    }

    /// <summary>
    /// The cached sum, for quicker access.
    /// </summary>
    private BigInteger lastspin;
    public BigInteger LastSpinWinnings
    {
        get { return getBigInt("lastspin", ref this.lastspin); }
        set { setNewValue("lastspin", this.lastspin = value); }
    }

    private BigInteger adWins;
    public BigInteger TotalAdWinnings
    {
        get { return getBigInt("adWins", ref this.adWins); }
        set { setNewValue("adWins", this.adWins = value); }
    }

    /// <summary>
    /// If there's an active machine, return its data.
    /// </summary>
    public SlotMachStats ActiveMachine
    {
        get
        {
            // Returns null when no machine is active. Otherwise it returns one SlotMachStats per
            // name, kept in cachedMachineStats; creating it also creates that machine's entry in
            // Data.
            if (string.IsNullOrEmpty(this.ActiveMachineName)) return null;

            SlotMachStats cachedValue;
            if (this.cachedMachineStats.TryGetValue(this.ActiveMachineName, out cachedValue))
            {
                return cachedValue;
            }

            var maybeNew = new SlotMachStats(this, this.ActiveMachineName);
            this.cachedMachineStats[this.ActiveMachineName] = maybeNew;
            return maybeNew;
        }
    }

    public string ActiveMachineName
    {
        get { return Data["curMach"].ToString(); }
        set { setNewValue("curMach", value); }
    }

    public long CreationTimeTicks
    {
        get { return (long)this.Data["created"]; }
        set { setNewValue("created", value); }
    }

    public long LastBonusTimeTicks
    {
        get { return (long)Data["bonus"]; }
        set { setNewValue("bonus", value); }
    }

    public long SpinsSinceVideoWatched
    {
        get { return (long)Data["video"]; }
        set { setNewValue("video", value); }
    }

    public long WinStreakSpins
    {
        get { return (long)Data["streak"]; }
        set { setNewValue("streak", value); }
    }

    public long LastPurchaseTimeTicks
    {
        get { return (long)Data["purch"]; }
        set { setNewValue("purch", value); }
    }

    public long TotalSpins
    {
        get { return (long)Data["spins"]; }
        set { setNewValue("spins", value); }
    }

    public long LosingStreakSpins
    {
        get { return (long)Data["losingStreak"]; }
        set { setNewValue("losingStreak", value); }
    }

    public long DaysSinceShownAppRater
    {
        get { return (long)Data["appraterticks"]; }
        set { setNewValue("appraterticks", value); }
    }
    public string LastAppRaterShownVersion
    {
        get { return (string)Data["appraterversion"]; }
        set { setNewValue("appraterversion", value); }
    }

    public long LastInterstitialShownTicks
    {
        get { return (long)Data["intAd"]; }
        set { setNewValue("intAd", value); }
    }

    public long AppRaterEvents
    {
        get { return (long)Data["appraterevents"]; }
        set { setNewValue("appraterevents", value); }
    }

    public long AppRaterRuns
    {
        get { return (long)Data["appraterruns"]; }
        set { setNewValue("appraterruns", value); }
    }

    public bool SignedInToSocial
    {
        // Flags are stored as 1L or 0L, so they are read back by comparing with 0.
        get { return (long)Data["socialSignIn"] != 0; }
        set { setNewValue("socialSignIn", value ? 1L : 0L); }
    }

    /// <summary>
    /// Writes straight to Data, so unlike the other setters it neither stamps "t" nor clears
    /// IsSavedToFile.
    /// </summary>
    public long FbBonusTicks0
    {
        get { return (long)Data["fb-bonus-0"]; }
        set { Data["fb-bonus-0"] = value; }
    }

    /// <summary>
    /// Gets the ticks recorded when the fb bonus at the given index was collected.
    /// </summary>
    public long GetFbBonusCollectedTicks(int index)
    {
        // Index 0 to 9 matches the ten slots the default constructor writes. An absent key reads
        // as 0.
        if (index < 0 || index >= 10)
        {
            throw new ArgumentOutOfRangeException("index must be between 0 and " + 9 + ", got index=" + index);
        }
        string key = "fb-bonus-" + index;
        object val;
        if (!this.Data.TryGetValue(key, out val))
        {
            return 0;
        }

        return (long)val;
    }
    public void SetFbBonusCollectedTicks(int index, long ticks)
    {
        if (index < 0 || index >= 10)
        {
            throw new ArgumentOutOfRangeException("index must be between 0 and " + 9 + ", got index=" + index);
        }
        this.advanceNewState();

        string key = "fb-bonus-" + index;
        this.Data[key] = ticks;
    }


    public bool IsAgeVerified
    {
        get { return (long)Data["ageVerified"] != 0; }
        set { setNewValue("ageVerified", value ? 1L : 0L); }
    }

    public long AgeVerifyUnlockTicks
    {
        get { return (long)Data["ageVerifyUnlock"]; }
        set { setNewValue("ageVerifyUnlock", value); }
    }

    /// <summary>
    /// Starts (or restarts) a streak of winning spins for the player to complete.
    /// </summary>
    public void StartWinStreak(int maxSpins)
    {
        // Keeps the longer streak: with 30 spins left, StartWinStreak(12) leaves 30.
        this.WinStreakSpins = Mathf.Max(maxSpins, (int)WinStreakSpins);
    }

    /// <summary>
    /// Record that the promo code with the given string was used.
    /// </summary>
    public void SetUsedPromo(string code)
    {
        // Appends without checking for duplicates, so a code can be listed more than once.
        object listObj;
        if (!this.Data.TryGetValue("promos", out listObj))
        {
            this.Data["promos"] = listObj = new List<object>();
        }

        var list = listObj as List<object>;
        list.Add(code);
        this.advanceNewState();
    }
    /// <summary>
    /// Check whether the promo code with the given string was used.
    /// </summary>
    public bool HasUsedPromo(string code)
    {
        object listObj;
        if (!this.Data.TryGetValue("promos", out listObj))
        {
            return false;
        }

        var list = listObj as List<object>;
        if (list == null) return false;

        for (int i = 0; i < list.Count; ++i)
        {
            // Matches only the exact, case-sensitive string.
            if (list[i].ToString() == code)
                return true;
        }
        return false;
    }



    /// <summary>
    /// Records the start of a player spin.
    /// </summary>
    /// <param name="betAmount">How many coins were wagered.</param>
    public void StartSpin(long betAmount)
    {
        // Multiply bet by number of lines.
        betAmount *= 1 + (this.ActiveMachine == null ? 0 : this.ActiveMachine.PaylinesPlayed);


        // Each call records SpinStart and counts one spin before XP and balance change.
        this.State = PlayerDataStates.SpinStart;
        this.TotalSpins++;

        // Handle xp.
        int level = Level;

        // XP grows by half the total bet, rounded up. For example, a bet of 10 with PaylinesPlayed
        // 2 totals 30 and adds 15 XP; a total of 25 adds 13. The level was read before this, so a
        // level-up can be detected after it. Balance never goes below 0: a bet at or above the
        // balance sets it to 0.
        this.XpEarned += Mathf.CeilToInt(betAmount / 2f);

        // Handle bet.
        if (this.Balance <= betAmount) this.Balance = 0;
        else this.Balance -= betAmount;

        // Handle wins.
        this.LastSpinWinnings = 0;

        // Write leaderboard and achievements attributes.
        if (SocialPlatformMgr.Inst != null)
        {
            // Achievements are reported again on every later level-up past their threshold; only
            // crossing into a new level triggers the checks.
            SocialPlatformMgr.Inst.ReportLeaderboardScore(this.XpEarned, LeaderboardTypes.TotalXp);

            int newLevel = Level;
            if (newLevel > level) // Done leveling up. Check for achievement caps.
            {
                if (newLevel >= 2) SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.ReachedLv2);
                if (newLevel >= 10) SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.ReachedLv10);
                if (newLevel >= 100) SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.ReachedLv100);
            }
        }
    }

    /// <summary>
    /// Records the end of the spin (with calculated winnings from the game itself).
    /// </summary>
    public void EndSpin(BigInteger winnings, SlotMachReelMgr reels)
    {
        // Log a player spin_outcome event only if we're actually playing.
        double percentageOfReturn = 100.0 * BigInteger.ToInt64(winnings) / reels.Machine.TotalBetAmount;

        // The return percentage above is the winnings over the machine's total bet times 100,
        // truncated to long; 50 won on a 25 bet logs 200. It is logged only outside the auto
        // simulation.
        if (!SlotAutoSim.IsSimulationRunning)
        {
            AnalyticsEventLog.LogEvent("game", "spin_outcome", ActiveMachineName, (long)percentageOfReturn);
        }

        this.State = PlayerDataStates.SpinEnd;

        if (winnings > 0)
        {
            this.LosingStreakSpins = 0;

            // BiggestWin is updated before the report below. As a result, a win that equals the
            // previous best also reports to the BiggestWin leaderboard.
            if (this.BiggestWin < winnings) this.BiggestWin = winnings;
            this.Balance += winnings;
            this.TotalWinnings += winnings;

            if ((RewardedMultiplier.Inst != null) && (RewardedMultiplier.Inst.IsMultiplierActive()))
            {
                // While the rewarded multiplier is active, half of each win is credited to ad
                // winnings; a win of 100 adds 50.
                this.TotalAdWinnings += (winnings / 2);
            }

            // Report winnings.
            if (SocialPlatformMgr.Inst != null)
            {
                SocialPlatformMgr.Inst.ReportLeaderboardScore(this.TotalWinnings, LeaderboardTypes.TotalWon);

                // If it's our biggest win, send it for that too.
                if (this.BiggestWin == winnings)
                {
                    SocialPlatformMgr.Inst.ReportLeaderboardScore(winnings, LeaderboardTypes.BiggestWin);
                }

                // Report achievements for winnings.
                if (this.TotalWinnings >= OneMillionBig)
                {
                    SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.WonMillionTotal);
                }
                if (this.TotalWinnings >= OneBillionBig)
                {
                    SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.WonBillionTotal);
                }
            }
        }
        else
        {
            this.LosingStreakSpins++;
        }

        // Remember the reels for next time.
        if (this.ActiveMachine != null)
        {
            // Saves the final reels so GetBoard can rebuild this board later.
            this.ActiveMachine.SetBoard(reels);
        }


        // Done.
        this.LastSpinWinnings = winnings;

        // Martingale win streak determination. They need to get one "per" spin left, otherwise on the next spin, try again.
        if (WinStreakSpins > 0)
        {
            // The streak is cancelled once the balance passes 100 × level³; at level 3, a balance
            // of 3000 is over 2700 and ends it. Otherwise one spin is used up.
            if (Balance > GetBalanceTargetForLevel(Level))
            {
                // So it won't slip through the cracks.
                this.WinStreakSpins = 0;
            }
            else
            {
                this.WinStreakSpins--;
            }
        }

        // Done.
        this.SpinsSinceVideoWatched++;
    }

    /// <summary>
    /// Records the start of the bonus.
    /// </summary>
    public void AddBonus(BigInteger bonusAmount, bool wasTimedBonus)
    {
        // Bonuses add to TotalWinnings but leave BiggestWin and the losing streak alone. Only a
        // timed bonus stamps its time and starts a streak, of 10 to 49 spins, since the integer
        // maximum of Random.Range is excluded.
        this.State = wasTimedBonus ? PlayerDataStates.TimedBonusCollected : PlayerDataStates.OneTimeBonusCollected;
        this.Balance += bonusAmount;
        this.LastSpinWinnings = 0;

        if (wasTimedBonus)
        {
            this.LastBonusTimeTicks = DateTime.UtcNow.Ticks;
            this.StartWinStreak(Random.Range(10, 50));
        }

        // Update bookkeeping numbers.
        TotalWinnings += bonusAmount;
    }



    public override string ToString()
    {
        // BigInteger amounts appear in this output as base-36 strings.
        return "SlotPlayerData. data=" + MiniJSON.Json.Serialize(this.Data);
    }

    public static BigInteger GetWinningsForState(SlotPlayerData state)
    {
        return state.LastSpinWinnings;
    }

    private Dictionary<string, object> getMachineData(string machineName)
    {
        object obj;
        // Returns null when the name is empty, the entry is missing, or it is not a dictionary.
        if (string.IsNullOrEmpty(machineName) || !Data.TryGetValue("m-" + machineName, out obj))
        {
            return null;
        }
        return obj as Dictionary<string, object>;
    }

    void advanceNewState()
    {
        // Comparing UpdateTimeTicks with LastSessionUpdateTicks shows whether anything changed
        // since the data was loaded.
        this.UpdateTimeTicks = DateTime.UtcNow.Ticks;
        this.IsSavedToFile = false;
    }


    /// <summary>
    /// Originally pulled from data tables to reset the spin-till-win streaks, keeping the player near level-appropriate gambling.
    /// Also found in Resources/System/slotMachLevelDataDefaults.xml.
    /// </summary>
    internal static BigInteger GetBalanceTargetForLevel(int level)
    {
        // Grows with the cube of the level: level 1 gives 100, level 10 gives 100000.
        BigInteger hundred = 100;
        return hundred * level * level * level;
    }



    private BigInteger getBigInt(string dataKey, ref BigInteger cachedValue)
    {
        object valObjStr;
        if (!this.Data.TryGetValue(dataKey, out valObjStr))
        {
            // A missing key is seeded with boxed 0, which parses back as zero. This write does not
            // call advanceNewState.
            this.Data[dataKey] = valObjStr = 0;
        }

        if (cachedValue == null)
        {
            cachedValue = new BigInteger(valObjStr.ToString(), 36);
        }

        return cachedValue;
    }
    private void setNewValue(string key, BigInteger value)
    {
        this.setNewValue(key, value.ToString(36));
    }
    private void setNewValue(string key, string value)
    {
        this.advanceNewState();
        this.Data[key] = value;
    }
    private void setNewValue(string key, long value)
    {
        this.advanceNewState();
        this.Data[key] = value;
    }


    internal static BigInteger GetMinXpForLevel(int level)
    {
        if (cachedVals[0] == null) initXp();

        // Levels below 1 need 0 XP; level n needs cachedSums[n-1].
        return level < 1 ? 0 : cachedSums[level - 1];
    }

    internal static int GetLevelFor(BigInteger xp)
    {
        if (cachedVals[0] == null) initXp();

        // Counts how many minimums the XP reaches; the sums increase, so this is the level, and it
        // can't exceed 1000. The first sums are 0, 20, 60 and 150 (with whole-number division), so
        // XP 59 gives level 2 and XP 60 gives level 3.
        int i = 0;
        while (i < cachedVals.Length && cachedSums[i] <= xp)
        {
            i++;
        }
        return i;
    }

    private static void initXp()
    {
        // Each step costs 10 × avg, cut to three leading digits. avg grows by a share of the
        // previous avg that shrinks by range of i: 5/2 below 6, 1 below 11, 1/2 below 15, then
        // 1/(i/4). The first five sums are added exactly; later sums are cut as well.
        BigInteger avg = 2, prev = 1, newAvg;
        BigInteger sum = 0;
        for (int i = 0; i < cachedVals.Length; ++i)
        {
            cachedVals[i] = roundBig(10 * (newAvg = avg));
            cachedSums[i] = sum;
            if (i < 5)
            {
                sum += cachedVals[i];
            }
            else
            {
                sum = roundBig(sum + cachedVals[i]);
            }


            if (i < 6)
            {
                avg += 5 * prev / 2;
            }
            else if (i < 11)
            {
                avg += 1 * prev/1;
            }
            else if (i < 15)
            {
                avg += 1 * prev/2;
            }
            else
            {
                int mul = i / 4;
                avg += 1 * prev / mul;
            }
            prev = newAvg;
        }
    }

    /// <summary>
    /// Keeps the leading three digits and zeroes the rest by dropping them, without rounding: 12345
    /// becomes 12300, 1001 becomes 1000, and 1000 stays as it is.
    /// </summary>
    private static BigInteger roundBig(BigInteger value)
    {
        int i = 0;
        BigInteger mult = 1;
        while (value > 1000)
        {
            value /= 10;
            mult *= 10;
            i++;
        }
        return value * mult;
    }
}
