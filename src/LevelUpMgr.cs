using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bonus given when player levels up; `BigInteger`s talks to chips, and/or `string` talks to other mods.
/// </summary>
public class LevelUpMgr : MonoBehaviour
{
	// Data-driven behaviors
	Dictionary<string, object>[] levelUpBonuses;
	Dictionary<string, object> defaultBonuses;//for levels that don't have anything specified

	// Refs
	public SlotMach Machine;
	public GameObject LvUpPopup;
	public Text LvDisplay;
	public Text PrizeDisplay;
	public SpinButtonController AutoSpinToCancel;
	
	// Checking state change
	int lastLevel;
	BigInteger lastXp = new BigInteger(0);

	// Output of readBonusData()
	readonly List<Dictionary<string, object>> modsTemp = new List<Dictionary<string, object>>();

	// Make sure to show if it's happening on startup
	public bool SuppressLvUpScreen;
    
    #region Interface

    public List<Dictionary<string, object>> GetModsActiveAtLevel(int level)
    {
        List<Dictionary<string, object>> modsActive = new List<Dictionary<string, object>>();

        // Includes the given level itself; levels past the end of the array have no bonuses.
        for (int i = 0; i <= level && i < levelUpBonuses.Length; i++)
        {
            if (levelUpBonuses[i] == null) continue;
            string name;
            int chips;
            List<Dictionary<string, object>> mods;
            readBonusData(levelUpBonuses[i], out name, out chips, out mods);
            // AddRange copies the entries out, which matters because readBonusData reuses one
            // shared list.
            modsActive.AddRange(mods);
        }
        return modsActive;
    }

    internal void Init(Dictionary<string, object> data)
    {
        // convert the data into a C# dictionary
        this.levelUpBonuses = new Dictionary<string, object>[5000];
        foreach (var kvp in data)
        {
            // The "default" entry applies to every level with no entry of its own.
            if (kvp.Key == "default")
            {
                this.defaultBonuses = kvp.Value as Dictionary<string, object>;
                continue;
            }
            int key;
            if (!int.TryParse(kvp.Key, out key))
            {
                Debug.LogError("Couldn't parse level up bonus key=" + kvp.Key);
                continue;
            }
            // The first entry for a key wins and later ones are logged and skipped.
            if (this.levelUpBonuses[key] != null)
            {
                Debug.LogError("Duplicate bonus found for key=" + kvp.Key + ", already set to " + MiniJSON.Json.Serialize(this.levelUpBonuses[key]));
                continue;
            }
            if (!(kvp.Value is Dictionary<string, object>))
            {
                Debug.LogError("Value for key=" + kvp.Key + " could not be parsed. Val=" + kvp.Value);
                continue;
            }
            this.levelUpBonuses[key] = (Dictionary<string, object>)kvp.Value;
        }
    }

	#endregion Interface

	#region Internal

    IEnumerator Start(){
        while (SaveDataMgr.Inst == null) yield return null;
        // Takes the loaded XP as the starting point so that XP restored on load is not shown as a
        // level up.
        SaveDataMgr.Inst.OnDataLoadComplete += delegate
        {
            this.lastLevel = SlotPlayerData.GetLevelFor(this.lastXp = SaveDataMgr.Inst.PlayerState.XpEarned);
        };
    }

	void Update()
	{
        SlotPlayerData playerData = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;
        int prevLevel = this.lastLevel;
        // Waits until the reels stop so the popup never opens during a spin. Both checks must
        // report a change: XP changed and the level computed from it changed. A drop in level
        // (the player data reset) is not a level up.
        if (playerData != null
			// for now assuming machine is in idle state when setActive(false) called to show popup - later we should have a more specific state
			&& !this.Machine.Reels.IsSpinning
			&& Utils.CheckDelta<BigInteger>(playerData.XpEarned, ref this.lastXp)
			&& Utils.CheckDelta<int>(SlotPlayerData.GetLevelFor(playerData.XpEarned), ref this.lastLevel)
			&& this.lastLevel > prevLevel)
		{
			Debug.Log("Level up! lv=" + lastLevel);
			// Every level risen gives its prize; the popup shows the last.
			for (int lv = prevLevel + 1; lv <= lastLevel; lv++)
				showLvUp(lv);
		}
	}

	private void showLvUp(int lv)
	{
        SlotPlayerData playerData = SaveDataMgr.Inst.PlayerState;

		int chips = 0;
		string name;
		string mach = LobbyScreen.Inst.MachineUnlockedAtLevel(lv);
		// Levels beyond the array or with no entry fall back to the default bonus; this is null if
		// no "default" key was given.
		Dictionary<string, object> bonus = (lv < levelUpBonuses.Length && levelUpBonuses[lv] != null)
			? levelUpBonuses[lv] : defaultBonuses;
		List<Dictionary<string, object>> mods = null;

		// read data
		readBonusData(bonus, out name, out chips, out mods);
		if (bonus == defaultBonuses)
			// the default bonus gets multiplied by level
			chips *= lv;

		// some levels have a custom message provided like when you first enter a new machine.
		// custom message takes precedence.
		if (!string.IsNullOrEmpty(mach))
		{
			// The name of a machine unlocked at this level replaces the bonus name.
			name = mach;
		}

		// update reference view(s)
		this.LvDisplay.text = lv.ToString();
		this.PrizeDisplay.text = name;
		// The prize is still granted and logged when the popup is suppressed.
		if (!SuppressLvUpScreen)
		{
			LvUpPopup.SetActive(true);
		}
		
		// put chips and mods into player inventory
		if (chips > 0)
		{
		    playerData.AddBonus(chips, false);
		}
		if (mods != null && mods.Count > 0)
		{
			for (int i = 0; i < mods.Count; i++)
			{
                LobbyScreen.Inst.ApplyMod(mods[i]);
            }
		}
		else
		{
			Debug.Log("No mods found for level " + lv);
		}
		
		// sound and whatever else
        LaglessSoundEffectPlayer.Instance.PlaySfx("levelup");
        
        // turn off auto spins when leveling up
	    if (this.AutoSpinToCancel != null) this.AutoSpinToCancel.OnCancelAutoSpin();
        
        // Log level up event
	    AnalyticsEventLog.LogEvent("game", "level_up", "Level Up", lv);
	}

	void readBonusData(Dictionary<string, object> bonusSource, out string name, out int chips, out List<Dictionary<string, object>> mods)
	{
		// A bonus without a "name" key throws here.
		name = bonusSource["name"].ToString();
		object val;
		chips = (bonusSource.TryGetValue("chips", out val)) ? Convert.ToInt32(val) : 0;
		var data = (bonusSource.TryGetValue("mods", out val)) ? val as List<object> : null;
		(mods = this.modsTemp).Clear();
		if (data != null)
		{
			for (int i = 0; i < data.Count; i++)
			{
				var m = data[i] as Dictionary<string, object>;
				if (m == null)
				{
					Debug.LogError("Found lv-up mod that couldn't be parsed. name=" + name + ", ix=" + i);
					continue;
				}
				mods.Add(m);
			}
		}
	}
	
	#endregion Internal
}
