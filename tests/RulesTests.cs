/*
 * Checks the data rules under the game without needing a scene: the player save round-tripping
 * through MiniJSON, the level curve derived from XP, and payline text parsing.
 */
using System.Collections.Generic;
using MiniJSON;
using Xunit;

/// <summary>The rules the jobs rest on: save data, levels, paylines.</summary>
public class RulesTests
{
    [Fact]
    public void PlayerDataRoundTripsThroughJsonWithBase36BalancesAndDefaultsForMissingKeys()
    {
        var state = new SlotPlayerData();
        state.Balance = 1295;
        state.XpEarned = 36;
        // Big values are stored as base-36 strings: 1295 is 35*36+35, written "zz", and 36 is
        // written "10".
        var saved = Json.Serialize(state.Data);

        var data = Json.Deserialize(saved) as Dictionary<string, object>;
        Assert.Equal("zz", data["bal"]);
        Assert.Equal("10", data["xp"]);
        // With the spin count and age flag removed, loading falls back to zero spins and not
        // verified.
        data.Remove("spins");
        data.Remove("ageVerified");

        var loaded = new SlotPlayerData(data);
        Assert.Equal((BigInteger)1295, loaded.Balance);
        Assert.Equal((BigInteger)36, loaded.XpEarned);
        Assert.Equal(0, loaded.TotalSpins);
        Assert.False(loaded.IsAgeVerified);
        // The save's update time is read back as the last session's time.
        Assert.Equal(state.UpdateTimeTicks, loaded.LastSessionUpdateTicks);
    }

    [Fact]
    public void LevelThresholdsStartAtOneAndRiseWithXp()
    {
        Assert.Equal(1, SlotPlayerData.GetLevelFor(0));
        // Level 2 starts at 20 XP, so 19 XP is still level 1, and level 0 needs no XP.
        var lv2 = SlotPlayerData.GetMinXpForLevel(2);
        Assert.Equal((BigInteger)20, lv2);
        Assert.Equal(1, SlotPlayerData.GetLevelFor(lv2 - 1));
        Assert.Equal(2, SlotPlayerData.GetLevelFor(lv2));
        Assert.True(SlotPlayerData.GetMinXpForLevel(3) > lv2);
        Assert.Equal((BigInteger)0, SlotPlayerData.GetMinXpForLevel(0));
    }

    [Fact]
    public void PaylineReadsOneDigitPerReelAndRejectsBlankText()
    {
        // Spaces and commas are skipped and each digit is one reel's cell index, so "12" gives two
        // reels. Text with no digits throws UnityException.
        Assert.Equal(new[] { 0, 1, 2, 1, 0 }, new Payline(" 0, 1, 2, 1, 0 ").CellIndices);
        Assert.Equal(new[] { 1, 2 }, new Payline("12").CellIndices);
        Assert.Throws<UnityEngine.UnityException>(() => new Payline("   "));
    }
}
