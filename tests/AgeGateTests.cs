/*
 * Drives the age gate through the lobby keypad on a fresh data folder. Persistence is checked by
 * starting a new host on the same folder, which stands for restarting the game.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>J2: the age gate before entering a machine.</summary>
public class AgeGateTests
{
    [Fact]
    public void KeypadDigitsBackspaceAndClearBuildTheAgeAndAnAdultIsRemembered()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        host.Run("click Machine1");
        foreach (var key in new[] { "Key4", "Clear", "Key1", "Key9", "Key7", "Backspace" }) host.Run("click " + key);
        Assert.Contains("AgeText: 9", host.Show());
        host.Run("click Key9");
        Assert.Contains("AgeText: 99", host.Show());
        host.Run("click Confirm");

        // When an adult age is confirmed, the gate closes at once and the verified flag is set in
        // the saved player state.
        Assert.Null(host.Find("AgeVerify"));
        Assert.True(Game.State.IsAgeVerified);
        // The wait lets a frame pass before the restart. The new host reads the same folder, so
        // entering machine 1 must reach the fruit machine.
        host.Run("wait 1");
        host = Game.Start(dir);
        Game.EnterMachine(host, 1);
        Assert.Equal("fruit", Game.State.ActiveMachineName);
    }

    [Fact]
    public void OneWrongAgeWarnsAndASecondLocksEntryForFourHoursAcrossARestart()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        host.Run("click Machine1");
        host.Run("click Key1");
        host.Run("click Key7");
        host.Run("click Confirm");
        Assert.NotNull(host.Find("IncorrectInput"));
        Assert.Null(host.Find("EntryBlocked"));

        // Appending 9 to the rejected entry is still not accepted, and this second wrong confirm
        // turns the warning into the block.
        host.Run("click Key9");
        host.Run("click Confirm");
        Assert.NotNull(host.Find("EntryBlocked"));
        // The unlock time is kept as UTC ticks. The range allows for time spent since the block
        // began, so it sits just under four hours.
        var hours = TimeSpan.FromTicks(Game.State.AgeVerifyUnlockTicks - DateTime.UtcNow.Ticks).TotalHours;
        Assert.InRange(hours, 3.9, 4.0);

        host.Run("wait 1");
        host = Game.Start(dir);
        host.Run("click Machine1");
        Assert.NotNull(host.Find("EntryBlocked"));
        // The dialog covers the keypad: an adult age typed now does not reach it.
        foreach (var key in new[] { "Key2", "Key5", "Confirm" }) Assert.Contains("covered by EntryBlocked", host.Run("click " + key));
        // The buttons line of the screen dump lists the tappable buttons, and no keypad key should
        // appear among them while the block is shown.
        Assert.DoesNotContain("Key", host.Show().Split('\n').First(l => l.StartsWith("buttons:")));
        Assert.False(Game.State.IsAgeVerified);
    }
}
