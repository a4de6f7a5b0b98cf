using UnityEngine;
using System;

/// <summary>
/// Shows an interstitial once both the time and spin thresholds since the last one are met; a
/// threshold of 0 or less is ignored.
/// </summary>
public class PeriodicInterstitialActivator : MonoBehaviour {
	public AdViewRewarder AdController;

	long ticksAtStart, spinsAtStart;
	float safetyDelay;
	/// <summary>
	/// -1 marks settings not loaded yet; Update retries loading each frame until they are.
	/// </summary>
	float secsBetweenAds = -1;
	long spinsBetweenAds = -1;

	// Update is called once per frame
	void Update () {
		// check for settings
		if(secsBetweenAds < 0 || spinsBetweenAds < 0) {
			initParams();
			return;
		}

		// check for settings disabled
		if(secsBetweenAds == 0 && spinsBetweenAds == 0) {
			Debug.Log("Secs between ads and spins between ads are both 0. Disabling...");
			this.enabled = false;
			return;
		}

		// check for conditions met
		if(!checkParams()) {
			return;
		}

		// check for safety delay remaining
		if((safetyDelay -= Time.deltaTime) > 0) {
			return;
		}

		// check for ad ready state
		if(!AdController.IsAdReady) {
			return;
		}

		// activate the ad
		safetyDelay = 5.0f;
		// Handlers are attached per show and removed in onAdComplete so each show is counted once.
		AdController.OnAdViewed += AdController_OnAdViewed;
		AdController.OnAdCanceled += AdController_OnAdCanceled;
		AdController.ShowAd();
	}

	void AdController_OnAdCanceled() {
		onAdComplete(false);
	}

	void AdController_OnAdViewed() {
		onAdComplete(true);
	}

	void onAdComplete(bool success) {
		AdController.OnAdViewed -= AdController_OnAdViewed;
		AdController.OnAdCanceled -= AdController_OnAdCanceled;
		Debug.Log("Interstitial shown. success=" + success);
		// A canceled ad leaves the counters alone, so another ad can be shown after the safety
		// delay.
		if(!success) { 
			return;
		}
		SlotPlayerData d = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;
		ticksAtStart = DateTime.UtcNow.Ticks;
		if(d != null) {
			d.LastInterstitialShownTicks = ticksAtStart;
			spinsAtStart = d.TotalSpins;
		}
	}

	void initParams() {
		var lobby = LobbyScreen.Inst;
		var dict = lobby == null ? null : lobby.AdSettings;
		var savedData = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;
		// Until the lobby's settings and the player's save have loaded, both stay -1 and Update
		// retries; a parse failure ends in both being 0, which disables this component.
		if(dict == null || savedData == null) {
			return;
		}

		try {
			secsBetweenAds = System.Convert.ToSingle(dict["min-time"]);
			spinsBetweenAds = System.Convert.ToInt64(dict["min-spins"]);
			ticksAtStart = savedData.LastInterstitialShownTicks;
			spinsAtStart = savedData.TotalSpins;
		} catch {
			secsBetweenAds = spinsBetweenAds = 0;
		}
	}
	
	bool checkParams() {
		// ticksAtStart of 0 means year 1, so the time check passes at once when nothing was saved.
		var secsOk = secsBetweenAds <= 0 || (DateTime.UtcNow - new DateTime(ticksAtStart)).TotalSeconds >= secsBetweenAds;
		var spinsOk = spinsBetweenAds <= 0 || SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null || SaveDataMgr.Inst.PlayerState.TotalSpins - spinsAtStart >= spinsBetweenAds;
		return secsOk && spinsOk;
	}
}
