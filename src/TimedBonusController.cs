/*
 * Counts down to a timed bonus from the saved last-bonus time and, when claimed, grants a chip
 * amount scaled by player level. Update compares elapsed UTC time with TimeBetweenBonuses each
 * frame and swaps the waiting and ready objects and blinkers only when the ready state flips.
 * ClaimBonus checks the save data, the giver and age verification before handing a BigInteger
 * amount to BonusGiver.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimedBonusController : MonoBehaviour
{
	public BonusChest BonusGiver;

	public float TimeBetweenBonuses;

	public GameObject ActiveWhenWaiting;

	public GameObject ActiveWhenReady;

	public Text TimeRemainingDisplay;

	public BlinkRenderer[] BlinkWhenReady;

    public AgeVerifyScreen AgeVerifier;
	
	[Header("These will be multiplied by current max bet and randomly selected for each bonus given.")]
	public int[] PossibleBonusBaseValues;

	public void ClaimBonus()
	{
		if (SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null)
		{
			Debug.LogError("null SaveDataMgr or PlayerState upon attempting to ClaimBonus.");
			return;
		}
		if (BonusGiver == null)
		{
			Debug.LogError("null BonusGiver upon attempting to ClaimBonus.");
			return;
		}

        if (AgeVerifier != null)
        {
            if (!SaveDataMgr.Inst.PlayerState.IsAgeVerified)
            {
                Debug.Log("Can't give bonus - age not verified.");
                AgeVerifier.gameObject.SetActive(true);
                return;
            }
        }
		
		// If new player, give a "high" bonus initially
		int valIx = UnityEngine.Random.Range(0, PossibleBonusBaseValues.Length);
		// A stored tick count of zero or less marks a player who has never claimed, so the last
		// value in the array is used; with base values {10, 50, 100} at level 3 that gives 300.
		if (SaveDataMgr.Inst.PlayerState.LastBonusTimeTicks <= 0) {
			valIx = PossibleBonusBaseValues.Length - 1;
		}
		BigInteger bonusAmount = new BigInteger(PossibleBonusBaseValues[valIx] * SaveDataMgr.Inst.PlayerState.Level);
		
		// Output!
		BonusGiver.GivePlayerBonus(bonusAmount);
	}

	void Awake()
	{
		if (ActiveWhenReady == null || ActiveWhenWaiting == null) return;

		// Turn off the reward wait until it is ready
		ActiveWhenWaiting.SetActive(true);
		ActiveWhenReady.SetActive(false);
		foreach (var blinker in BlinkWhenReady)
		{
			blinker.State = BlinkState.Off;
		}
	}
	
	void Update()
	{
		if (SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null) return;
		
		var lastBonusTimeTicks = SaveDataMgr.Inst.PlayerState.LastBonusTimeTicks;
		// Ticks of zero give DateTime's minimum value, so the elapsed time is huge and a new
		// player starts in the ready state.
		var lastBonusTime = new DateTime(lastBonusTimeTicks);
		float timeSinceLastBonus = (float)(DateTime.UtcNow - lastBonusTime).TotalSeconds;
		bool active = timeSinceLastBonus >= TimeBetweenBonuses;
		
		// Update countdown display
		if (!active)
		{
			TimeRemainingDisplay.text = formatTime(TimeBetweenBonuses - timeSinceLastBonus);
		}

		// Respond to ready state change
		if (active != ActiveWhenReady.activeSelf)
		{
			ActiveWhenReady.SetActive(active);
			ActiveWhenWaiting.SetActive(!active);
			foreach (var blinker in BlinkWhenReady)
			{
				blinker.State = active ? BlinkState.Idle : BlinkState.Off;
			}
		}
	}

	/// <summary>
	/// Truncates to whole seconds, then splits into hours, minutes and seconds: 3725.9 gives
	/// 01:02:05.
	/// </summary>
	string formatTime(float t)
    {
		int wholeSecs = (int)t;
		int hr = wholeSecs / 3600;
		int min = (wholeSecs % 3600) / 60;
		int secs = (wholeSecs % 60);
		return string.Format("{0:D2}:{1:D2}:{2:D2}", hr, min, secs);
    }
}
