// Test helper: starts the player's scene on a fresh data folder and drives it as a user would.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static string NewDataDir()
    {
        return Directory.CreateTempSubdirectory("slots-test-").FullName;
    }

    public static Host Start(string dataDir = null, KeyCode heldKey = KeyCode.None, int seed = 1, string remoteDefsUrl = null)
    {
        return new Host(dataDir ?? NewDataDir(), heldKey, seed, remoteDefsUrl);
    }

    /// <summary>Passes the age gate with 25 and enters the machine of that lobby button.</summary>
    public static Host EnterMachine(Host host, int button)
    {
        host.Run("click Machine" + button);
        if (host.Find("AgeVerify") != null)
        {
            host.Run("click Key2");
            host.Run("click Key5");
            host.Run("click Confirm");
            host.Run("click Machine" + button);
        }
        host.Run("wait 1");
        return host;
    }

    public static SlotPlayerData State { get { return SaveDataMgr.Inst.PlayerState; } }
}
