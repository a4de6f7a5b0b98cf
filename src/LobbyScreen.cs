using MiniJSON;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

/// <summary>
/// Shows a list of machin options, with visuals and unlock levels.
/// </summary>
public class LobbyScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Start; a second instance throws there, so this always refers to the first lobby that
    /// started.
    /// </summary>
    public static LobbyScreen Inst { get; private set; }

    public string BuiltInDefFilename;
    public string RemoteDefUrl;
    public bool IgnoreServerConfig;

    /// <summary>
    /// Seconds per thumbnail frame; Update advances a frame each time Time.time crosses a multiple
    /// of this value.
    /// </summary>
    public float MachAnimFrameTime = 0.25f; // 1/4 s / frame.
    public GameObject LoadingScreen;
    public SaveDataMgr SaveMgr;
    public SlotMach Machine;
    public SlotMachThemeReplacer LobbyThemeReplacer;
    public SlotMachHud Hud;
    public LevelUpMgr LvUpMgr;

    public string UnlockOverlayName; // name of machine slot overlay text when machine is NOT unlocked at current level.
    public Button[] MachineButtons;
    public Renderer[] MachineModels;
    public AudioSource PlayOnClick;
    public AudioSource PlayOnClickedLocked;
    public GameObject ActivateOnTransition;
    /// <summary>
    /// Index into each machine model's materials array; the animated thumbnail texture is written
    /// to this slot.
    /// </summary>
    public int Slot3DDynamicMaterialIndex; // when a material is the first instance of a shared asset, it's considered dynmamic (not static).
    public AgeVerifyScreen AgeVerifierScreen;

#region Debug stuff
    [TextArea(3, 15)]
    public string DebugSlotMachMod;
#endregion Debug stuff

    private string[] machineFiles;
    private Dictionary<string, object>[] machineDefs;
    private Texture[][] MachineAnimationFrames;
    private int[] curAnimFrames;
    private int[] unlockLevels;

    [SerializeField]
    bool refreshTheme;

    /// <summary>
    /// Server fetch is retried while this stays non-negative after decrementing, so up to eleven
    /// attempts in all.
    /// </summary>
    private int retries = 10;

    private Dictionary<string, object> lobbyData;



    /// <summary>
    /// The number of machines available, not including the Coming Soon, yet to be unlocked.
    /// </summary>
    /// <value>The machine count.</value>
    public int MachineCount
    {
        // Counts machines up to the first slot with no defs file; slots after that gap are not
        // counted even if they have files.
        get {
            for (int ix = 0; ix < machineFiles.Length; ix++)
            {
                if (String.IsNullOrEmpty(machineFiles[ix]))
                    return ix;
            }
            return machineFiles.Length;
        }
    }

    /// <summary>
    /// Returns true when this machine is unlocked.
    /// </summary>
    /// <returns><c>true</c>, if machine unlocked was ised, <c>false</c> otherwise.</returns>
    /// <param name="index">Index.</param>
    public bool IsMachineUnlocked(int index)
    {
        // With no save manager or no player state, every machine counts as unlocked.
        return SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null || SaveDataMgr.Inst.PlayerState.Level >= unlockLevels[index];
    }

    /// <summary>
    /// Gets the index for a certain machine id.
    /// </summary>
    /// <returns>The index for v.</returns>
    /// <param name="machineId">Machine identifier.</param>
    public int GetIndexForId(string machineId)
    {
        for (int ix = 0; ix < machineFiles.Length; ix++)
        {
            if (String.IsNullOrEmpty(machineFiles[ix]))
                continue;
            // Loads and caches each def while scanning, so a lookup can read files from Resources
            // and throws if one is missing.
            Dictionary<string, object> def = loadDefsForMachine(ix);
            if ((def["id"] as string) == machineId)
                return ix;
        }
        return -1; // couldn't be found by any name.
    }

    /// <summary>
    /// Gets the amount of chips to be added when the player buys more
    /// </summary>
    /// <returns>The buy amount.</returns>
    /// <param name="index">Index.</param>
    /// <param name="baseChips">Base chips.</param>
    /// <param name="playerMultiple">Player multiple.</param>
    /// <param name="tierBonus">Tier bonus.</param>
    /// <param name="additionalBonus">Additional bonus.</param>
    public void GetBuyChipsAmount(int index, out long baseChips, out double playerMultiple, out double tierBonus, out double additionalBonus)
    {
        // Any missing key, wrong type or out-of-range index falls back to 100 base chips with no
        // bonuses, rather than throwing.
        try
        {
            List<object> values = (lobbyData["buy-chips"] as Dictionary<string, object>)["values"] as List<object>;

            // "values":[9[00, 3500, 10000, 100000]],
            baseChips = Convert.ToInt64(values[index]);

            // "tier-bonus":[0, 0.5, 1.5, 3],
            values = (lobbyData["buy-chips"] as Dictionary<string, object>)["tier-bonus"] as List<object>;
            tierBonus = Convert.ToDouble(values[index]);

            // "player-multiplier":2,  
            playerMultiple = Convert.ToDouble((lobbyData["buy-chips"] as Dictionary<string, object>)["player-multiplier"]);

            // "temp-bonus": 0,
            additionalBonus = Convert.ToDouble((lobbyData["buy-chips"] as Dictionary<string, object>)["temp-bonus"]);
        }
        catch (Exception ex)
        {
            baseChips = 100;
            // Chained assignment sets all three bonus values to zero.
            tierBonus = playerMultiple = additionalBonus = 0;
            Debug.LogError("GetBuyChipsAmount failed, json may be malformed or invalid. ex=" + ex);
        }
    }

    /// <summary>
    /// Gets the ad settings.
    /// </summary>
    /// <value>The ad settings.</value>
    public Dictionary<string, object> AdSettings
    { 
        get
        {
            object adsData;
            // Returns null before the lobby json has loaded or when it has no "ads" entry.
            if (lobbyData == null || !lobbyData.TryGetValue("ads", out adsData))
                return null;
            return adsData as Dictionary<string, object>;
        }
    }

    /// <summary>
    /// Selects the registered machine of the given index, using the transition.
    /// </summary>
    /// <param name="index">Index.</param>
    public void OnSelectMachine(int index)
    {
        OnSelectMachine(index, true);
    }

    /// <summary>
    /// Called when a user does an action to select a machine to play.
    /// Must perform verification (loading '18+/out' dialog) before entering a machine.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="useTransition">If set to <c>true</c> use transition.</param>
    public void OnSelectMachine(int index, bool useTransition)
    {
        Debug.Log("OnSelectMachine index=" + index + ", transition=" + useTransition);
        // Runs as a coroutine, so the age check and machine init finish after this call returns.
        this.StartCoroutine(loadMachineCoroutine(index, useTransition));
    }

    /// <summary>
    /// Called from progression manager when a machine was just unlocked.
    /// </summary>
    /// <param name="level">Level.</param>
    public string MachineUnlockedAtLevel(int level)
    {
        // Returns the first machine whose unlock level equals this level exactly; null when none
        // unlocks there.
        for (int ix = 0; ix < unlockLevels.Length; ix++)
        {
            if (unlockLevels[ix] == level)
            {
                Dictionary<string,object> def = loadDefsForMachine(ix);
                return def["name"].ToString();
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the referenced mod retrieved from LevelUpMgr.
    /// Note that mods for the lobby are applied once per load; 
    /// but machine ones are applied once per machine (last defs after a reload)
    /// So, note that eg changes to 'reel-count' will still not apply when thrown at machine.
    /// </summary>
    /// <param name="modData">Mod data.</param>
    public void ApplyMod(Dictionary<string, object> modData)
    {
        SlotPlayerData pd = SaveMgr.PlayerState;
        // "global" merges into the lobby data; any other value is matched against each machine
        // def's "id".
        string target = modData["target"].ToString();
        Dictionary<string, object> data = modData["data"] as Dictionary<string, object>;
        Debug.Log("Applying mod target=" + target + ", data=" + PrintLists.Print(data.Keys));

        if (target == "global") // apply to this base definition.
        {
            // apply to base level (lobby)
            Utils.MergeDictionary(data, this.lobbyData);
            return;
        }
        int machIndex = -1;
        for (int ix = 0; ix < machineFiles.Length; ix++)
        {
            if (String.IsNullOrEmpty(machineFiles[ix]))
                continue;
            Dictionary<string, object> def = loadDefsForMachine(ix);
            // All matching machines get the merge; machIndex keeps the last match.
            if ((def["id"] as string) == target)
            {
                machIndex = ix;
                // apply to these json defs.
                Utils.MergeDictionary(data, def);
            }
        }

        // Only the machine now shown is reloaded; others pick up the merged def the next time they
        // are entered.
        if (Machine.gameObject.activeSelf && pd.ActiveMachineName == target)
        {
            // this machine is under-modification; reload it with new definition, & skip effects.
            Debug.LogWarning("Modified active machine=" + pd.ActiveMachine + ", so machine will reload. ix=" + machIndex);
            var e = loadMachineCoroutine(machIndex, false);
            // Drains the coroutine in place with no transition, so its yields do not wait for a
            // frame and the reload finishes inside this call.
            while (e.MoveNext()) { }
        }
    }

    // the idx is same for unlockLevels und machineFiles
    private Dictionary<string, object> loadDefsForMachine(int machIndex)
    {
        // If we don't have it yet, make + cache it.
        if (machineDefs[machIndex] == null)
        {
            // Defs are loaded lazily and cached, so merged mods stay in memory until
            // onJsonDataLoaded replaces the cache array.
            TextAsset loadedFile = Resources.Load<TextAsset>(machineFiles[machIndex]);
            if (loadedFile == null)
                throw new UnityException("Couldn't load def file=" + machineFiles[machIndex]);
            Dictionary<string, object> specifics = Json.Deserialize(loadedFile.text) as Dictionary<string, object>;
            if (specifics == null)
                throw new UnityException("Couldn't parse json file '"+ machineFiles[machIndex] +"'.");
            machineDefs[machIndex] = specifics;
        }

        return machineDefs[machIndex];
    }

    private IEnumerator loadMachineCoroutine(int index, bool useTransitionFx)
    {
        // verify that we can enter this machine...
        if (AgeVerifierScreen != null)
        {
            // Age is only checked when a verifier screen is assigned and player state exists;
            // otherwise play goes ahead.
            SlotPlayerData saveData = SaveDataMgr.Inst == null? null : SaveDataMgr.Inst.PlayerState;

            if (saveData != null && ! saveData.IsAgeVerified)
            {
                Debug.Log("Can't load machine - age not verified.");
                AgeVerifierScreen.gameObject.SetActive(true);
                // Stops here without entering; the player must select the machine again after
                // verifying.
                yield break;
            }
        }


        Dictionary<string, object> defs = loadDefsForMachine(index);

        // Do some version checking!
        object vO;
        // A machine asking for a higher "ver" than the running bundle throws instead of loading.
        if (defs.TryGetValue("ver", out vO) && TrackedBundleVersion.Current < vO.ToString())
        {
            throw new NotImplementedException("Version control doesn't exist, yet requesting higher-version machine! cur=" 
                + TrackedBundleVersion.Current.version + ", def.min=" + vO.ToString());
        }

        // show the transition stuffs!
        if (useTransitionFx)
        {
            if (this.PlayOnClick != null)
                this.PlayOnClick.Play();
            if (this.ActivateOnTransition != null)
                this.ActivateOnTransition.SetActive(true);
            // One frame lets the click sound and transition object appear before the machine's
            // slow Init.
            yield return null; // one yield for visual indicators of 2D transition.
        }
        
        // it can take forever.
        Machine.gameObject.SetActive(true);
        try
        {
            Machine.Init(defs);
        }
        catch (Exception ex)
        {
            Debug.LogError("Couldn't load machine due to error=" + ex);
            // On a failed Init the machine is hidden again and the lobby stays active.
            Machine.gameObject.SetActive(false);
            yield break;
        }

        // The lobby is hidden only after Init succeeds; OnDisable then flags the theme for refresh
        // on return.
        this.gameObject.SetActive(false);
        Machine.LogMachineScreen();
    }



    private Dictionary<string, object> lobbyTheme
    {
        get
        {
            // the 'theme' aspect of the lobby, accessed thru 'lobbyData'; helper.
            return lobbyData["theme"] as Dictionary<string, object>;
        }
    }

    /// <summary>
    /// Initialize the lobby, after load and etc. Sets up the machine buttons;
    /// </summary>
    private IEnumerator Start()
    {
        if (Inst != null)
            throw new UnityException("Cannot instantiate LobbyScreen more than once!");
        // Set before any await so a second lobby starting in the same frame still hits the check
        // above.
        Inst = this;

        // steps to init the lobby:
        // 1. reload the global json data.
        // 2. have global json data reload the save data (?, or is it reverse? levelup mods are global json data)
        // 4. defer to level up data (json data) to get specific info: defs, sprites for fx, and etc.
        // 5. Cache various level-mod-type stuff for the machines themselves. (Could be set by player - think Upgrades)
        // 6. Set up the defs, sprites, thumbnails & unlock-levels for the lobby.
        // 7. When a machine is loaded manually, Init the machine slot-mach with appropriate ModsList.

        this.ReInitJson();
 
        // With the server path, lobbyData may still be null here; the loop below waits for it.
        yield return null; // after loaded, data is structured.

        // probably useless check at this point.
        while (!SaveMgr.IsDataLoaded || lobbyData == null)
            yield return null;

        // initialize, reset, etc etc.
        ResetLobby();
    }

    /// <summary>
    /// Resets the state of the lobby back to Awake/Start, but doesn't destroy gameObjects to do it.
    /// Resetting coding + states where applicable.
    /// </summary>
    internal void ResetLobby()
    {
        //--- Initialize data that the LobbyScreen uses to tell the data manager to display levels.
        LvUpMgr.Init(lobbyData["level-bonus"] as Dictionary<string, object>);
        Debug.Log("Machines (" + machineFiles.Length + "): " + PrintLists.Print(machineFiles) + "; unlock-levels: " + PrintLists.Print(unlockLevels));

        // initialize, like the player has already been loaded and found...

        // decorate lobby with 'load machine' buttons (already done, but icon can change with mods),
        // apply level ups, etc.

        SlotPlayerData pd = SaveDataMgr.Inst.PlayerState;
        // Level-up mods are reapplied on every reset, so each one must be safe to merge more than
        // once.
        List<Dictionary<string, object>> mods = LvUpMgr.GetModsActiveAtLevel(pd.Level);
        for (int ix = 0; ix < mods.Count; ix++)
            ApplyMod(mods[ix]);

        // The theme goes on after the mods, so a mod that changes it shows from the start.
        LobbyThemeReplacer.SetTheme(lobbyTheme);
        Debug.Log("Lobby loaded - ready to go!");
    }



    // Cycle through, update texture, etc.
    private void setNextMachineTex(int i)
    {
        Texture[] frames = MachineAnimationFrames[i];
        if (frames.Length < 1)
            return;
        // Wraps around; starting from -1 the first call shows frame 0.
        curAnimFrames[i] = (curAnimFrames[i] + 1) % frames.Length;
        MachineModels[i].materials[Slot3DDynamicMaterialIndex].mainTexture = frames[curAnimFrames[i]];
    }

    // attach to a button.
    private void attachButtonEvent(int i)
    {
        MachineButtons[i].onClick.RemoveAllListeners();
        MachineButtons[i].onClick.AddListener(() => onClickButton(i));
    }

    /// <summary>
    /// Checks the unlock status for a machine. Each frame; disable & etc.
    /// </summary>
    /// <param name="machIx">Mach ix.</param>
    private void checkUnlockStatus(int machIx)
    {
        SlotPlayerData pd = SaveDataMgr.Inst == null? null : SaveDataMgr.Inst.PlayerState;
 
        // step 1: check if the lock-overlay is showing.
        GameObject searched = null; // returns null if not found.
        // Searches inactive children too, because the overlay is hidden once the machine is
        // unlocked.
        foreach (var trans in MachineButtons[machIx].GetComponentsInChildren<Transform>(true)) // also inactive
            if (trans.name == UnlockOverlayName)
            {
                searched = trans.gameObject;
                break;
            }
        if (searched == null) // huh?
            return;
        int unlockLevel = unlockLevels[machIx];
        // Level 0 or below means always unlocked; the overlay is shown only while locked.
        bool showOverlay = unlockLevel <= 0 || pd != null && pd.Level >= unlockLevel;
        if (searched.activeSelf == showOverlay)
            searched.SetActive( ! showOverlay );

        foreach (var t in searched.GetComponentsInChildren<Text>(true))
            t.text = t.text.Replace("{0}", unlockLevels[machIx].ToString());
        foreach (var t in searched.GetComponentsInChildren<TextMesh>(true))
            t.text = t.text.Replace("{0}", unlockLevels[machIx].ToString());
    }

    /// <summary>
    /// Called when clicking an unlocked machine.
    /// </summary>
    /// <param name="index">Index into machineFiles.</param>
    private void onClickButton(int index)
    {
        Debug.Log("clicked " + index);
        SlotPlayerData pd = SaveDataMgr.Inst == null? null : SaveDataMgr.Inst.PlayerState;
        int unlockLevel = unlockLevels[index];
        // Same unlock rule as checkUnlockStatus, but a missing player state counts as locked here,
        // unlike IsMachineUnlocked.
        bool showActive = unlockLevel <= 0 || pd != null && pd.Level >= unlockLevel;
        if (showActive)
            this.OnSelectMachine(index);
        else if (PlayOnClickedLocked != null)
            PlayOnClickedLocked.Play();
    }

    /// <summary>
    /// Called when this LobbyScreen gets deactivated; used when disabling when another screen is shown.
    /// Need to handle the refreshing of theme at a later time.
    /// </summary>
    private void OnDisable()
    {
        // The theme may change through mods while the lobby is hidden, so it is reapplied on the
        // next Update.
        this.refreshTheme = true;
    }

    /// <summary>
    /// Update the machine selector {
    /// </summary>
    private void Update()
    {
        if (lobbyData == null) // does not belong in update()
            return;

        if (refreshTheme && lobbyTheme != null)
        {
            LobbyThemeReplacer.SetTheme(lobbyTheme);
            refreshTheme = false;
        }

        float t = Time.time, t0 = Time.time - Time.deltaTime;
        // True when the frame crossed a step boundary; e.g. step 0.25, t0 = 0.98 (0.23), t = 1.01
        // (0.01) gives 0.01 < 0.23.
        bool changeFrame = (t % MachAnimFrameTime) < (t0 % MachAnimFrameTime);
        for (int i = 0; i < machineFiles.Length; i++)
        {
            checkUnlockStatus(i);
            if (changeFrame)
                setNextMachineTex(i);
        }

        // allow applying mods in the 'thumbs-up' slot to apply "reel-count" changes.
        if (DebugSlotMachMod != null && DebugSlotMachMod.Length > 8)
        {
            Dictionary<string, object> data;
            if ((data = Json.Deserialize(DebugSlotMachMod) as Dictionary<string, object>) != null)
            {
                Debug.Log("Applying Debug Mod...");
                ApplyMod(data);
            }
            else
                Debug.LogWarning("Couldn't parse mod=" + DebugSlotMachMod);
            DebugSlotMachMod = string.Empty;
        }
    }

    /// <summary>
    /// Retrieve cached "Server" configuration, as though we'd already got it.
    /// </summary>
    /// <returns>The cached defs.</returns>
    private Dictionary<string, object> getCachedDefs()
    {
        string data = string.Empty;
        try
        {
            string filepath = Path.Combine(Application.persistentDataPath, BuiltInDefFilename);
            // A missing or unreadable file returns null, which makes the caller use the built-in
            // defs.
            data = File.ReadAllText(filepath);
        } catch
        {
            Debug.Log("No cached defs file loaded, now using built-in defaults.");
            return null;
        }
        return Json.Deserialize(data) as Dictionary<string, object>;
    }

    /// <summary>
    /// Retrieves the "built-in" sever configration, from shipped file.
    /// </summary>
    /// <returns>The built in defs.</returns>
    private Dictionary<string, object> getBuiltInDefs()
    {
        TextAsset server = Resources.Load<TextAsset>(BuiltInDefFilename);
        return Json.Deserialize(server.text) as Dictionary<string, object>;

    }

    /// <summary>
    /// Checks for new json defs.
    /// </summary>
    internal void ReInitJson()
    {
        // if anything is mismatched, it'll throw Exception. I decided Lobby probems = hard crash.
        if (LoadingScreen != null)
            LoadingScreen.SetActive(true);

        Debug.Log("Loading machine defs");

        // When the server config is ignored, the saved copy is skipped and only the built-in defs
        // are used.
        Dictionary<string, object> localData = IgnoreServerConfig ? null : getCachedDefs();
        if (localData == null)
        {
            Debug.Log("No cached server defs, using built-in.");
            localData = getBuiltInDefs();
            if (localData == null)
                throw new UnityException("No defs file could be loaded - not even the built-in ones. Installation may be corrupt.");
        }
        else
        {
            Debug.Log("Got cached defs at " + Application.persistentDataPath + "/" + BuiltInDefFilename);
        }

        if (IgnoreServerConfig)
        {
            this.onJsonDataLoaded(localData);
        }
        else
        {
            this.StartCoroutine(updateDefsFromServer(localData));
        }
    }

    // Coroutines sooooo sweet.
    // Get the most recent defs from the server, falling back to the local data on timeout or error.
    private IEnumerator updateDefsFromServer(Dictionary<string, object> localData)
    {
        WWW web = new WWW(this.RemoteDefUrl);
        WaitForSeconds pollInterval = new WaitForSeconds(0.25f);
        int i;
        // Polls every 0.25 s up to 30 times, so each attempt times out after about 7.5 seconds.
        for (i = 0; i < 30; i++)
        {
            yield return pollInterval; // use yield instead f no querying online on schlow things.
            if (web.isDone)
                break;
        }

        if ( ! web.isDone || web.error != null)
        {
            // Timeout or error.
            Debug.LogError(((!web.isDone) ? ("Timeout waiting for server defs!") : ("Error getting server defs: " + web.error)) + " Retrying...");
            web.Dispose();
            // The local defs are shown at once on the first failure so the lobby is not blocked
            // while retries continue.
            if (this.lobbyData == null)
                onJsonDataLoaded(localData);

            yield return new WaitForSeconds(3f); // wait 3 seconds.
            if (--retries >= 0)
                this.StartCoroutine(updateDefsFromServer(localData));
            yield break;
        }
        
        // Use Cached first then use what remote says. Doing this fixes built-in level-bonuses
        //  not being loaded when the level bonuses differ from server version.
        Dictionary<string, object> newDefs = Json.Deserialize(web.text) as Dictionary<string, object>;
        web.Dispose();
        if (newDefs == null)
        {
            Debug.LogError("Retreived defs from server were empty or malformed.");
        }
        else
        {
            // want to take local stuff + use server new stuff; but not other way around.
            Utils.MergeDictionary(newDefs, localData);
        }
        // Called again even if the lobby already loaded, which rebuilds machine arrays and replaces
        // each button's click listener; the level mods are then reapplied as at start.
        bool reloaded = this.lobbyData != null;
        onJsonDataLoaded(localData);
        if (reloaded && SaveMgr.IsDataLoaded)
            ResetLobby();
    }

    /// <summary>
    /// When JSON is successfully loaded:
    /// Make LobbyScreen buttons un-modded.
    /// Try and cache locally for later use.
    /// Apply Json to Level-Up-Bonuses for save data.
    /// </summary>
    /// <param name="loadedData">Loaded data.</param>
    private void onJsonDataLoaded(Dictionary<string, object> loadedData)
    {
        Debug.Log("json data loaded.");
        if (LoadingScreen != null)
            LoadingScreen.SetActive(false);

        // First, store the machine info.
        this.lobbyData = loadedData; // base level annd all.
        List<object> defVal = lobbyData["machines"] as List<object>;

        // Init the textures for files and etc.
        this.machineFiles = new string[defVal.Count];
        this.unlockLevels = new int[defVal.Count];
        // Do these only occasionally; see method loadDefsForMachine
        this.machineDefs = new Dictionary<string, object>[defVal.Count];

        // Machines, buttons and models are matched by index, so all three counts must agree.
        if (defVal.Count != this.MachineButtons.Length)
            throw new UnityException("Mismatched number of machineButtons.length=" + MachineButtons.Length + ", and defs.count=" + defVal.Count);
        if (MachineButtons.Length != MachineModels.Length)
            throw new UnityException("Mismatched number of MachineModels.length=" + MachineModels.Length + ",  MachineButtons.length=" + MachineButtons.Length);

        // For every machine, store the animation frames, the defs file name and the unlock level.
        this.MachineAnimationFrames = new Texture[MachineModels.Length][];
        this.curAnimFrames = new int[MachineModels.Length];
        for (int i = 0; i < machineFiles.Length; i++)
        {
            // see what data they have.
            var data = defVal[i] as Dictionary<string, object>;
            object value;
            List<object> fxTex = data.TryGetValue("tex", out value) ? value as List<object> : null;

            if (fxTex == null || fxTex.Count < 1) // consider N/A textures to be an error, as these are replaced in slot machine.
            {
                this.MachineAnimationFrames[i] = new Texture[0];
                Debug.LogError("Couldn't load texture for machine " + i);
            }
            else
            {
                this.MachineAnimationFrames[i] = new Texture[fxTex.Count];
                for (int texIx = 0; texIx < fxTex.Count; texIx++)
                {
                    // I don't know why - but when these are referenced by a script durng play mode, they're blackened.
                    // However, for binded/serizlized vars this isn't true.
                    // So, unity does something when a script references something - makes raw copies or something.
                    this.MachineAnimationFrames[i][texIx] = Resources.Load<Texture>(fxTex[texIx].ToString()); // 'fxTex[]' is the texture name.
                    if (this.MachineAnimationFrames[i][texIx] == null)
                        Debug.LogError("Couldn't load texture=" + fxTex[texIx].ToString());
                }
                // Set below zero so the setNextMachineTex call below shows frame 0.
                curAnimFrames[i] = -1; // so 0 will be next animation.
                setNextMachineTex(i);
            }

            // read the defs to see which definition is assigned for this - used when entering a machine, or
            // when displaying more stuff about that machine, etc.
            if ( ! data.TryGetValue("defs", out value))
                continue; // skip the machine, though slot will be wasted.

            machineFiles[i] = value.ToString();
            // A missing "level" gives 0, which means unlocked from the start.
            unlockLevels[i] = ! data.TryGetValue("level", out value) ? 0 : 
                Convert.ToInt32(value);
            this.checkUnlockStatus(i); // make initial setting

            attachButtonEvent(i);
        }

        // Done with LobbyScreen data. Now cache results from Json loading for next time.
        if (IgnoreServerConfig)
            return; // done getting un-modded data, since no modded data was useful (server did not win)
        try
        {
            
            string filepath = Path.Combine(Application.persistentDataPath, BuiltInDefFilename);
            // Saves the merged defs so the next launch can start from them if the server is slow.
            File.WriteAllText(filepath, Json.Serialize(loadedData));
        }
        catch (Exception ex)
        {
            Debug.LogError("Defs could not be cached.");
            Debug.LogException(ex);
        }
    }
}
