/*
 * Starts the game on a data folder, then checks the save file, the lobby screen and what a later
 * start loads, including a start with Z held and one with a damaged save.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J1: start, save data and the lobby.</summary>
public class StartTests
{
    [Fact]
    public void StartMakesASaveAndShowsTheMachinesWithLocksByLevel()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        var screen = host.Show();

        Assert.True(File.Exists(Path.Combine(dir, "save.dat.txt")));
        Assert.Contains("Machine1", screen);
        Assert.Contains("LockedText: Unlocks at level 4", screen);
        Assert.Contains("Thumbnail1: [fruit-1]", screen);
        // Machine1 is open at the starting level, so its Locked child is off.
        Assert.False(host.Find("Machine1").transform.Find("Locked").gameObject.activeSelf);
        Assert.Equal("lobby-background", host.Find("LobbyBackground").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void SavedProgressLoadsAtTheNextStartAndZHeldStartsFresh()
    {
        var dir = Game.NewDataDir();
        Game.Start(dir);
        Game.State.Balance = 777;
        // One second of engine time lets the balance be written before the next start.
        EngineHost.Run(1f);

        Game.Start(dir);
        Assert.Equal((BigInteger)777, Game.State.Balance);

        Game.Start(dir, KeyCode.Z);
        Assert.Equal((BigInteger)50, Game.State.Balance);
    }

    [Fact]
    public void ABrokenSaveIsRecoveredFromTheBackup()
    {
        var dir = Game.NewDataDir();
        Game.Start(dir);
        Game.State.Balance = 123;
        EngineHost.Run(1f);
        Game.State.Balance = 456;
        EngineHost.Run(1f);
        File.WriteAllText(Path.Combine(dir, "save.dat.txt"), "{broken");

        Game.Start(dir);
        // Getting 123 rather than 456 shows that the backup holds the save before the latest one.
        Assert.Equal((BigInteger)123, Game.State.Balance);
    }
}
