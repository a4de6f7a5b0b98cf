/*
 * Tests levels by setting XpEarned just below a level's threshold in the saved state and then
 * spinning. The popup fields and player totals are then read through Show, Find and Game.State.
 */
using UnityEngine.UI;
using Xunit;

/// <summary>J8: level-ups, their prizes and mods, and the unlock rules.</summary>
public class LevelUpTests
{
    /// <summary>
    /// Requires a host already inside a machine. The helper sets XP one below the level's minimum
    /// and dismisses any popup that is open. It then spins and waits six seconds, so the spin's XP
    /// crosses into that level and its popup is up when this returns.
    /// </summary>
    static Host spinToLevel(Host host, int level)
    {
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(level) - 1;
        host.Run("wait 0.5");
        host.Run("click LevelUpOk");
        host.Run("click SpinButton");
        host.Run("wait 6");
        return host;
    }

    [Fact]
    public void ASpinThatCrossesTwoLevelsGivesBothPrizesAndModsAndShowsTheLast()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        // With 250 chips, the final balance check implies that the max-bet spin takes 225 of them
        // and leaves 25 before the win and the prizes are added.
        Game.State.Balance = 250;
        host.Run("click MaxBet");
        host.Run("click SpinButton");
        host.Run("wait 6");
        var screen = host.Show();
        Assert.Contains("LevelUpLevel: 3", screen);
        Assert.Contains("LevelUpPrize: Golden lobby", screen);
        // Level 2's 200 chips and bet mod, and level 3's 300 chips.
        var won = long.Parse("0" + host.Find("WinningsText").GetComponent<Text>().text.Replace(",", ""));
        Assert.Equal(won + 500, Game.State.TotalWinnings);
        Assert.Equal(25 + Game.State.TotalWinnings, Game.State.Balance);
        Assert.Equal(50, host.Scene.Mach.Defs.BetAmounts[5]);
        // While the level-up popup is open, a spin does not start: TotalSpins stays at 1 until
        // LevelUpOk dismisses the popup.
        host.Run("click SpinButton");
        host.Run("wait 1");
        Assert.Equal(1, Game.State.TotalSpins);
        host.Run("click LevelUpOk");
        host.Run("click SpinButton");
        host.Run("wait 1");
        Assert.Equal(2, Game.State.TotalSpins);
    }

    [Fact]
    public void ALevelUpCancelsAutoSpin()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(2) - 1;
        // Holding the spin button for 1.2 seconds starts auto spin rather than a single spin.
        host.Run("hold SpinButton 1.2");
        Assert.True(host.Scene.Machine.GetComponentInChildren<SlotMachAutoSpin>().AutoSpinning);
        host.Run("wait 6");
        Assert.NotNull(host.Find("LevelUpPopup"));
        Assert.False(host.Scene.Machine.GetComponentInChildren<SlotMachAutoSpin>().AutoSpinning);
    }

    [Fact]
    public void ALevelThatUnlocksAMachineNamesItAndRemovesTheLock()
    {
        var host = spinToLevel(Game.EnterMachine(Game.Start(), 1), 4);
        Assert.Contains("LevelUpPrize: Lucky Stars", host.Show());
        host.Run("click LevelUpOk");
        // Escape leaves the machine for the lobby, where the lock overlay of Machine3 is checked.
        host.Run("key Escape");
        Assert.False(host.Find("Machine3").transform.Find("Locked").gameObject.activeSelf);
        Game.EnterMachine(host, 3);
        Assert.Equal("stars", Game.State.ActiveMachineName);
    }

    [Fact]
    public void AGlobalModChangesTheLobbyThemeAndStaysAppliedAfterARestart()
    {
        var dir = Game.NewDataDir();
        var host = spinToLevel(Game.EnterMachine(Game.Start(dir), 1), 3);
        host.Run("click LevelUpOk");
        host.Run("key Escape");
        Assert.Equal("lobby-background-gold", host.Find("LobbyBackground").GetComponent<Image>().sprite.name);

        host = Game.Start(dir);
        Assert.Equal("lobby-background-gold", host.Find("LobbyBackground").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void MachinesWithoutALevelAreAlwaysUnlockedAndOthersOpenAtTheirLevel()
    {
        var host = Game.Start();
        var lobby = host.Scene.LobbyScreen;
        // Indices start at zero, so index 2 is the Machine3 button, which the earlier test unlocks
        // at level 4.
        Assert.True(lobby.IsMachineUnlocked(0));
        Assert.False(lobby.IsMachineUnlocked(2));
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(4);
        Assert.True(lobby.IsMachineUnlocked(2));
        // Level 5 unlocks no machine, so the lookup gives null.
        Assert.Null(lobby.MachineUnlockedAtLevel(5));
    }
}
