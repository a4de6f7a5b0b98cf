using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// As a "Rewarded Multiplier" promotion, every 'X' spins, the player will have a "multiplier" mode popup over the
/// slot machine, and the player can watch an ad to apply a multiplier to their current winnings.
/// </summary>
public class RewardedMultiplier : MonoBehaviour
{
	/// <summary>
	/// Hacky singleton.
	/// </summary>
	public static RewardedMultiplier Inst { get; private set; }
	
	/// <summary>
	/// Reference to ad rewarder used to provide the reward once the ad has been viewed.
	/// </summary>
	public AdViewRewarder AdRewarder;

	public UnityRewardedVideoAd UnityAdRewarder;
	
	/// <summary>
	/// Number of spins to occur before reward is given.
	/// </summary>
	public int SpinsBetweenBonuses;

	/// <summary>
	/// GameObject to set active when reward is not available.
	/// </summary>
	public GameObject ActiveWhenWaiting;

	/// <summary>
	/// GameObject to set active when reward is available.
	/// </summary>
	public GameObject ActiveWhenReady;

	public Text TimeRemainingDisplay;

	public BlinkRenderer[] BlinkWhenReady;

	public Text AdWinningsDisplay;
	
	/// <summary>
	/// True when the multiplier is active (and will be awarded if player watches an ad).
	/// </summary>
	public bool IsMultiplierActive()
	{
		// Overload for callers that only need the flag and not the remaining spin count.
		int spinsRemaining;
		return IsMultiplierActive(out spinsRemaining);
	}
	public bool IsMultiplierActive(out int spinsRemaining)
	{
        long spinsSinceVideoTime = SaveDataMgr.Inst.PlayerState.SpinsSinceVideoWatched;
        // Clamping keeps the cast to int in range and keeps spinsRemaining from going negative
        // once more spins have passed than needed.
        if (spinsSinceVideoTime > SpinsBetweenBonuses)
	    {
	        spinsSinceVideoTime = SpinsBetweenBonuses;
	    }
	    // With SpinsBetweenBonuses 10 and 7 saved spins this gives 3; at 10 or more it gives 0.
	    spinsRemaining = SpinsBetweenBonuses - (int) spinsSinceVideoTime;
		return spinsRemaining > 0;
	}

	void Awake()
	{
		// Hacky singleton, the newest instance replaces any previous one.
		if (Inst != null && Inst != this)
		{
			// Destroys the whole object of the previous instance, not just the component.
			Destroy(Inst.gameObject);
		}
		Inst = this;

		// Turn off the reward wait until it is ready
		ActiveWhenWaiting.SetActive(true);
		ActiveWhenReady.SetActive(false);
		foreach (var blinker in BlinkWhenReady)
		{
			blinker.State = BlinkState.Off;
		}
		
		// Setup listener to return back to earn cycle once reward has been given.
		if (AdRewarder != null)
		{
			AdRewarder.OnAdViewed += AdRewarder_OnAdViewed;
		}
		if (UnityAdRewarder != null)
		{
			UnityAdRewarder.OnAdViewed += AdRewarder_OnAdViewed;
		}
	}

	/// <summary>
	/// Shared handler for both ad sources; resetting the counter restarts the spin countdown.
	/// </summary>
	private void AdRewarder_OnAdViewed()
	{
		// Start the timer again
        if (SaveDataMgr.Inst != null)
		{
			SaveDataMgr.Inst.PlayerState.SpinsSinceVideoWatched = 0;
		}
	}

	void Update()
	{
		if (SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null) return;

		var adWinningsToRedeem = SaveDataMgr.Inst.PlayerState.TotalAdWinnings;
		if (AdWinningsDisplay != null)
		{
			if (adWinningsToRedeem > 0)
			{
				AdWinningsDisplay.text = "EARNED: " + CashDisplay.FormatCash(adWinningsToRedeem, true);
			}
			else
			{
				AdWinningsDisplay.text = string.Empty;
			}
		}

		int spinsRemaining;
		// Here "active" means the ad reward is ready, which is the inverse of IsMultiplierActive.
		var active = !IsMultiplierActive(out spinsRemaining);
		if (!active)
		{
			TimeRemainingDisplay.text = spinsRemaining + " spins";
		}
		// Also checks the waiting object so a mismatch set up elsewhere is corrected, not only a
		// change of state.
		if (active != ActiveWhenReady.activeSelf || active == ActiveWhenWaiting.activeSelf)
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
	/// Turns seconds into hh:mm:ss; 3725.9 truncates to 3725 and shows as 01:02:05.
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
