using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/// <summary>Handles loading and saving data for the user.</summary>
public class SaveDataMgr : MonoBehaviour
{
    private const string SaveDataFilename = "save.dat.txt";
    private const string MemoriesDir = "memories";

    [Header("If checked, holding 'Z' key during startup will start you with fresh save data.")]
    public bool AllowDeleteAtStartup;

    public int MaxSavedMemories = 25;

    /// <summary>Data will only be saved if it changes and if it doesn't change for this time.</summary>
    public float SaveInterval = 0.42f;

    public static SaveDataMgr Inst { get; private set; }

    /// <summary>Called when the PlayerState data has been loaded.</summary>
    public event Action OnDataLoadComplete
    {
        // A handler added after loading has finished is run at once instead of being stored, so
        // late subscribers still see the load event exactly once.
        add
        {
            if (!IsDataLoaded)
            {
                onDataLoadDelegate += value;
            }
            else
            {
                value.Invoke();
            }
        }
        remove { onDataLoadDelegate -= value; }
    }
    private event Action onDataLoadDelegate;

    /// <summary>Returns the data for this player.</summary>
    public SlotPlayerData PlayerState { get; private set; }

    /// <summary>Returns true if the user data has been loaded.</summary>
    public bool IsDataLoaded { get { return PlayerState != null; } }

    /// <summary>Data on disk was last updated at this timestamp.</summary>
    public long LoadedDataTimestamp { get; private set; }

    /// <summary>Save out the data right now.</summary>
    public void ForceSave()
    {
        // PlayerState must already be loaded; calling this before loading finishes dereferences a
        // null state.
        string saveData = Json.Serialize(PlayerState.Data);
        string root = Application.persistentDataPath;
        string savePath = root + "/" + SaveDataFilename;
        string bakPath = savePath + ".bak";
        Debug.Log("Saving to main=" + savePath + ", bak=" + bakPath);

        // Then, copy all existing data into a .bak file, this way, if there's a problem with the new data we're writing,
        // the old .bak file preserved.
        try
        {
            // The copy runs before the new write, so the .bak always holds the previous successful
            // save. On the first save there is no main file yet, so the copy fails and is only
            // logged.
            File.Copy(savePath, bakPath, true);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to copy save file to bak file: " + e);
        }


        try
        {
            // A failed write is only logged; loading then falls back to the .bak copy made just
            // above.
            File.WriteAllText(savePath, saveData);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to write main save file: " + e);
        }

        saveMemories();
    }

    /// <summary>Memories of previous winning games.</summary>
    public List<SlotPlayerData> Memories { get; private set; }


    /// <summary>Returns true if the state is saved as a memory.</summary>
    public bool AddPossibleMemory(SlotPlayerData state)
    {
        Debug.LogWarning("Add Memory? t=" + state.UpdateTimeTicks);
        BigInteger winnings = SlotPlayerData.GetWinningsForState(state);

        // If we don't have a full list, save the memories!
        if (Memories.Count < MaxSavedMemories)
        {
            // Newest memories go to the front; until the list reaches MaxSavedMemories every state
            // is kept regardless of winnings.
            Memories.Insert(0, state);
            return true;
        }

        // Find the minimum savings currently defined.
        // First, sort the memories by savings
        bool shouldSave = false;
        // After this sort the lowest payers sit at the end, so scanning backward evicts the
        // smallest memory that pays less than the new one. The sort uses LastSpinWinnings, while
        // the check below uses GetWinningsForState.
        Memories.Sort(compareMemsByWinnings);

        // Loop to find anything with fewer winnings than the current memory
        for (int i = Memories.Count - 1; i >= 0; --i)
        {
            if (SlotPlayerData.GetWinningsForState(Memories[i]) < winnings)
            {
                // Only one memory is replaced per call, so the count stays at MaxSavedMemories.
                deleteOldMemory(i);
                Memories.Insert(0, state);
                shouldSave = true;
                break;
            }
        }

        // Sort memories by PlayerState update timestamp.
        Memories.Sort(compareMemsByTimestamp);
        return shouldSave;
    }

    public void ResetPlayerData()
    {
        PlayerState = new SlotPlayerData();
    }

    private void Awake()
    {
        if (Inst != null)
        {
            // A second instance would run its own save loop and overwrite the same files.
            throw new UnityException("Multiple SaveLoadData objects created. This could mess up your save data!");
        }
        Inst = this;

        Memories = new List<SlotPlayerData>();
    }

    private void Start()
    {
        StartCoroutine(mainLoop());
    }

    private IEnumerator mainLoop()
    {
        // Loading waits two frames, so other objects can subscribe to OnDataLoadComplete in their
        // Start first.
        yield return null;
        yield return null;

        loadAllUserData();

        long ts = -1;
        float saveInterval = SaveInterval;
        var waitTime = new WaitForSeconds(SaveInterval);

        while (true)
        {
            // SaveInterval can be changed at runtime; the cached WaitForSeconds is rebuilt only
            // when it actually changes.
            if (saveInterval != SaveInterval)
            {
                saveInterval = SaveInterval;
                waitTime = new WaitForSeconds(saveInterval);
            }

            // The loop waits until the state's update tick differs from the last saved one, so an
            // unchanged state is never written. After each save it sleeps the interval, which
            // limits saves to at most one per SaveInterval.
            while(!Utils.CheckDelta(PlayerState.UpdateTimeTicks, ref ts))
                yield return null;

            ForceSave();
            yield return waitTime;
        }
    }

    private void saveMemories()
    {
        // Save memories to a memories directory on the device.
        string storageDir = Application.persistentDataPath;
        string memoryDir = Path.Combine(storageDir, MemoriesDir);
        if (!Directory.Exists(memoryDir))
            Directory.CreateDirectory(memoryDir);

        foreach (SlotPlayerData state in Memories)
        {
            // Memories already on disk are skipped, so each one is written only once. A failed
            // write leaves the flag clear, and the memory is retried on the next save.
            if (state.IsSavedToFile)
                continue;
            // File names are keyed by update ticks; deleteOldMemory builds the same name, so both
            // must stay in step.
            string saveFile = Path.Combine(memoryDir, "mem-" + state.UpdateTimeTicks + ".txt");
            try
            {
                File.WriteAllText(saveFile, Json.Serialize(state.Data));
            }
            catch
            {
                continue;
            }

            state.IsSavedToFile = true;
            Debug.LogWarning("Saved t=" + state.UpdateTimeTicks + ", path=" + saveFile);
        }
    }

    private void loadAllUserData()
    {
        // Check if user is deleting all of their save data before attempting to load
        bool isDeletingUser = AllowDeleteAtStartup && Input.GetKey(KeyCode.Z);

        if (!isDeletingUser)
        {
            loadProgressDataWithRecovery();
        }
        else
        {
            // Holding Z starts fresh only in memory; the files on disk are replaced the next time
            // the state changes and is saved.
            PlayerState = new SlotPlayerData();
        }
        LoadedDataTimestamp = PlayerState.UpdateTimeTicks;

        // Handlers run after PlayerState is set, so IsDataLoaded is already true when they are
        // called.
        if (onDataLoadDelegate != null)
        {
            onDataLoadDelegate();
        }

        StartCoroutine(loadMemories());
    }

    private void loadProgressDataWithRecovery()
    {
        Debug.Log("Loading...");

        string storageDir = Application.persistentDataPath;
        string saveFile = Path.Combine(storageDir, SaveDataFilename);
        string backupFile = Path.Combine(storageDir, SaveDataFilename + ".bak");

        SlotPlayerData savedState = null;
        bool hasFile = File.Exists(saveFile);
        bool hasBak = File.Exists(backupFile);

        // Try to load the primary save file.
        if (!hasFile || (savedState = loadStateData(saveFile, false)) == null)
        {
            // Primary failed; check if backup is loadble.
            if (!hasBak || (savedState = loadStateData(backupFile, false)) == null)
            {
                Debug.Log("No user data loaded. File not found or invalid format. hasFile=" + hasFile + ", hasBak=" + hasBak);
            }
        }

        if (savedState != null)
        {
            PlayerState = savedState;
        }
        else
        {
            // With no usable file, the player starts with a new state rather than a null one.
            PlayerState = new SlotPlayerData();
        }

        Debug.Log("Loaded! userState=" + (savedState == null ? "nul" : savedState.ToString()) + ", playerState="
            + (PlayerState == null ? "nul" : PlayerState.ToString()));
    }

    private IEnumerator loadMemories()
    {
        // Load memories from a memories directory on the device.
        string storageDir = Application.persistentDataPath;
        string memoryDir = Path.Combine(storageDir, MemoriesDir);
        if (!Directory.Exists(memoryDir))
        {
            Directory.CreateDirectory(memoryDir);
            // A newly created directory has no files, so there is nothing to load.
            yield break;
        }

        foreach (string filename in Directory.GetFiles(memoryDir, "*.txt"))
        {
            // One file is read per frame to spread the load cost out.
            yield return null;

            SlotPlayerData state = loadStateData(filename, true);
            if (state == null)
                continue;
            state.IsSavedToFile = true;
            Memories.Add(state);
        }

        Memories.Sort(compareMemsByWinnings);

        // Memories past MaxSavedMemories, counting from the highest payer, are deleted along with
        // their files and screenshots.
        for (int i = Memories.Count - 1; i >= MaxSavedMemories; --i)
        {
            Debug.LogWarning("Deleting memory ix=" + i + ", already had count=" + Memories.Count + ", but max=" + MaxSavedMemories);
            deleteOldMemory(i);
        }
        Memories.Sort(compareMemsByTimestamp);

        Debug.Log("Got Mems.Count=" + Memories.Count + "  \n" + PrintLists.Print(Memories));
    }

    private int compareMemsByTimestamp(SlotPlayerData s1, SlotPlayerData s2)
    {
        // Negated comparisons give descending order: newest first here, highest winnings first
        // below.
        return -s1.UpdateTimeTicks.CompareTo(s2.UpdateTimeTicks);
    }

    private int compareMemsByWinnings(SlotPlayerData s1, SlotPlayerData s2)
    {
        return -s1.LastSpinWinnings.CompareTo(s2.LastSpinWinnings);
    }

    private void deleteOldMemory(int i)
    {
        SlotPlayerData state = Memories[i];
        Memories.RemoveAt(i);

        // The screenshot for the memory is deleted before its data file; both are keyed by
        // UpdateTimeTicks.
        TakeScreenshotHelper.Instance.DeleteScreenshot(state.UpdateTimeTicks);

        string storageDir = Application.persistentDataPath;
        string memoryDir = Path.Combine(storageDir, MemoriesDir);
        string filename = Path.Combine(memoryDir, "mem-" + state.UpdateTimeTicks + ".txt");

        if (File.Exists(filename))
        {
            try
            {
                File.Delete(filename);
                Debug.Log("Deleted state data for memory at file=" + filename);
            }
            catch
            {
                Debug.Log("Failed to delete state data for memory at file=" + filename);
            }
        }
    }


    /// <summary>Parse state data from a data file.</summary>
    private SlotPlayerData loadStateData(string filePath, bool deleteOnError)
    {
        // Cache string data so that we can delete the file afterwards if so desired.
        string saveData = null;

        try
        {
            saveData = File.ReadAllText(filePath);
            Dictionary<string, object> json = Json.Deserialize(saveData) as Dictionary<string, object>;
            // Null json is only logged; it is still passed to the SlotPlayerData constructor, and
            // any exception from there is caught below.
            if (json == null)
            {
                Debug.LogWarning("Couldn't parse json=" + saveData);
            }
            return new SlotPlayerData(json);
        }
        catch (Exception e)
        {
            Debug.LogException(e);

            Debug.LogWarning("An error occurred loading save data file.");
            // Only files that were read but could not be parsed are deleted; a read failure leaves
            // saveData null and keeps the file.
            if (deleteOnError && saveData != null)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    Debug.LogWarning("Failed to delete file.");
                }
            }
        }
        return null;
    }
}
