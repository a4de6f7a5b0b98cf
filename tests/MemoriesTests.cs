/*
 * These tests cover kept memories of big wins with their screenshots, the memories gallery,
 * sharing through the simulated Android device, and sound playback. Memories are stored through
 * SaveDataMgr.Inst. Each one has a text file and a PNG screenshot, both named from its
 * UpdateTimeTicks. Sharing and native sounds are checked through the request strings that
 * AndroidDevice.Requests records.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J18 memories and screenshots, J19 sharing, J28 sound effects.</summary>
public class MemoriesTests
{
    /// <summary>
    /// A debug mod gives the fruit machine winning odds of 1, and holding spin starts auto-spin.
    /// The loop then polls in half-second steps, at most 120 times, which is 60 simulated seconds,
    /// until a memory is saved. The final click and the 8-second wait let play settle before the
    /// caller checks anything.
    /// </summary>
    static Host playUntilAMemoryIsKept(string dir)
    {
        var host = Game.EnterMachine(Game.Start(dir), 1);
        host.Scene.LobbyScreen.DebugSlotMachMod = "{\"target\":\"fruit\",\"data\":{\"odds\":{\"win\":1}}}";
        host.Run("wait 0.5");
        host.Run("hold SpinButton 1.2");
        for (int i = 0; i < 120 && SaveDataMgr.Inst.Memories.Count == 0; i++) host.Run("wait 0.5");
        host.Run("click SpinButton");
        host.Run("wait 8");
        return host;
    }

    [Fact]
    public void ABigWinIsKeptWithAScreenshotAndTheGalleryShowsIt()
    {
        var dir = Game.NewDataDir();
        var host = playUntilAMemoryIsKept(dir);
        var mem = SaveDataMgr.Inst.Memories[0];
        Assert.True(mem.LastSpinWinnings >= 10);
        // The screenshot's path comes only from the memory's update ticks.
        var shot = TakeScreenshotHelper.GetFilenameFor(mem.UpdateTimeTicks);
        Assert.True(File.Exists(shot));
        Assert.True(File.Exists(Path.Combine(dir, "memories", "mem-" + mem.UpdateTimeTicks + ".txt")));
        Assert.Equal(1, host.Find("CameraFlashSound").GetComponent<AudioSource>().PlayCount);
        Assert.NotNull(host.Find("NewMemories"));

        host.Run("key Escape");
        host.Run("click MemoriesButton");
        var screen = host.Show();
        Assert.Contains("MemoryImage: [picture 1280x720]", screen);
        // The gallery shows the memory's time as UTC ticks converted to local time.
        Assert.Contains("MemoryDate: " + new DateTime(mem.UpdateTimeTicks, DateTimeKind.Utc).ToLocalTime(), screen);
        Assert.Null(host.Find("NewMemories"));

        // Starting again with the same data folder must load the saved memory back from disk.
        host = Game.Start(dir);
        host.Run("wait 1");
        Assert.Equal(mem.UpdateTimeTicks, SaveDataMgr.Inst.Memories[0].UpdateTimeTicks);
    }

    [Fact]
    public void WhenFullTheLowestPayingMemoryIsDroppedWithItsFilesAndArrowsNeedTwo()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        var mgr = SaveDataMgr.Inst;
        // A cap of two means that a third, better-paying memory must push one out.
        mgr.MaxSavedMemories = 2;
        host.Run("click MemoriesButton");
        Assert.Null(host.Find("NextMemory"));
        host.Run("click CloseMemories");

        // This builds a memory with the given winnings and sets its update time ageMinutes in the
        // past through Data["t"]. It also writes a 2×2 PNG screenshot under the name that time
        // gives.
        SlotPlayerData memory(int won, int ageMinutes)
        {
            var s = new SlotPlayerData();
            s.LastSpinWinnings = won;
            s.Data["t"] = DateTime.UtcNow.AddMinutes(-ageMinutes).Ticks;
            File.WriteAllBytes(TakeScreenshotHelper.GetFilenameFor(s.UpdateTimeTicks), new Texture2D(2, 2).EncodeToPNG());
            return s;
        }
        var low = memory(100, 30);
        Assert.True(mgr.AddPossibleMemory(low));
        Assert.True(mgr.AddPossibleMemory(memory(500, 20)));
        // The store is full, and 50 pays less than both 100 and 500, so this memory is rejected.
        Assert.False(mgr.AddPossibleMemory(memory(50, 10)));
        // Changing the balance and waiting lets the state be saved, after which two memory text
        // files are expected.
        Game.State.Balance += 1;
        host.Run("wait 1");
        var files = Directory.GetFiles(Path.Combine(dir, "memories"));
        Assert.Equal(2, files.Length);

        // 300 beats the lowest kept value, 100, so that memory is dropped together with its
        // screenshot and text file.
        Assert.True(mgr.AddPossibleMemory(memory(300, 5)));
        Assert.Equal(new[] { 300, 500 }, mgr.Memories.Select(m => BigInteger.ToInt32(m.LastSpinWinnings)));
        Assert.False(File.Exists(TakeScreenshotHelper.GetFilenameFor(low.UpdateTimeTicks)));
        Assert.False(File.Exists(Path.Combine(dir, "memories", "mem-" + low.UpdateTimeTicks + ".txt")));

        host.Run("click MemoriesButton");
        Assert.NotNull(host.Find("NextMemory"));
        Assert.NotNull(host.Find("PreviousMemory"));
    }

    [Fact]
    public void ScreenshotsAreNamedByTheirUtcTimeAndLoadBackPixelForPixel()
    {
        var host = Game.Start();
        var state = new SlotPlayerData();
        // 890 milliseconds is expected to appear as "89" in the file name, which is hundredths of
        // a second, below.
        state.Data["t"] = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc).Ticks;
        var file = TakeScreenshotHelper.GetFilenameFor(state.UpdateTimeTicks);
        Assert.Equal(Path.Combine(Application.persistentDataPath, "ss", "2026-03-04_05-06-07-89.png"), file);

        var tex = new Texture2D(3, 2);
        tex.SetPixel(0, 0, Color.red);
        // A half-transparent pixel checks that alpha survives the PNG round trip.
        tex.SetPixel(2, 1, new Color(0, 0, 1, 0.5f));
        File.WriteAllBytes(file, tex.EncodeToPNG());
        Texture2D loaded = null;
        // The callback's result is read right after the call, so loading is expected to finish
        // synchronously.
        TakeScreenshotHelper.Instance.GetStateSnapshot(state, t => loaded = t);
        Assert.Equal(3, loaded.width);
        Assert.Equal(tex.GetPixels32(), loaded.GetPixels32());
    }

    [Fact]
    public void SharingSendsTheDeviceATextOrAPictureAndEmailsWithAndWithoutAttachments()
    {
        var host = Game.Start();
        host.Run("click MemoriesButton");
        host.Run("click ShareApp");
        // Sharing the app sends a plain-text intent to the device.
        Assert.Contains(AndroidDevice.Requests, r => r.StartsWith("startActivity") && r.Contains("type=text/plain") && r.Contains("Come and play"));

        host.Run("click ShareMemory");
        var share = AndroidDevice.Requests.Last();
        Assert.Contains("type=image/*", share);
        Assert.Contains("android.intent.extra.STREAM=content://com.lordalia.slots.fileprovider/share_", share);
        var images = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "device-data", "files", "share", "images"));
        // The shared memory picture is copied as a single file into the share images folder.
        Assert.Single(images);
        Assert.Contains("flags=1", share);

        // An email without an attachment must carry no STREAM extra.
        SharingHelpers.Email("me@example.com", "Hi", "<b>Hello</b>", true);
        Assert.Contains("type=message/rfc822", AndroidDevice.Requests.Last());
        Assert.Contains("android.intent.extra.EMAIL=me@example.com", AndroidDevice.Requests.Last());
        Assert.DoesNotContain("STREAM", AndroidDevice.Requests.Last());
        // Passing a file path adds it as a content URI stream.
        SharingHelpers.Email("me@example.com", "Log", "see file", false, images[0]);
        Assert.Contains("android.intent.extra.STREAM=content://", AndroidDevice.Requests.Last());
    }

    [Fact]
    public void SoundsPlayByClipNameAndStreamedOnesThroughTheNativeSoundPool()
    {
        var host = Game.Start();
        // The level-up sound is loaded into the native SoundPool at start-up and gets id 1.
        Assert.Contains("SoundPool.load Resources/Sounds/levelup.wav -> 1", AndroidDevice.Requests);
        host.Run("call SoundEffects LaglessSoundEffectPlayer.PlaySfx LevelUp");
        Assert.Equal("SoundPool.play 1", AndroidDevice.Requests.Last());
        // A streamed sound plays only through the SoundPool, so its AudioSource counter stays at
        // zero, while "coins" plays through the CoinSound AudioSource.
        Assert.Equal(0, host.Find("LevelUpSound").GetComponent<AudioSource>().PlayCount);
        host.Run("call SoundEffects LaglessSoundEffectPlayer.PlaySfx coins");
        Assert.Equal(1, host.Find("CoinSound").GetComponent<AudioSource>().PlayCount);
    }
}
