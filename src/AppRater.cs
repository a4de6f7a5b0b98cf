/*
 * Decides, one second after being enabled, whether to open a rating or advert popup, using
 * save-data counters for days, spins and the last version seen. The check in
 * checkIfShowingAppRater first bumps the day counter at most once per component. It then prompts
 * if both the day and spin thresholds are met or the app was updated, and shows a popup at most
 * once per component. Showing rewinds the day counter, and the current version is recorded on
 * every check.
 */
using UnityEngine;
using System.Collections;

public class AppRater : MonoBehaviour
{
	public GameObject AppRaterPopup = null;
	public GameObject AdvertPopup = null;
	
	public int SpinsBeforePrompt;
	public int DaysBeforePrompt;
	public int DaysUntilReprompt;
	public bool AlwaysShowInEditor;
		
	void OnEnable()
	{
		StartCoroutine(checkIfShowingAppRater());
	}
	
	
	IEnumerator checkIfShowingAppRater() {
		
		yield return new WaitForSeconds(1);
		incrementDaysSinceShown();
		bool shouldBeShown = shouldPrompt() || isNewVersion();
		if (shouldBeShown && !didAlreadyShow) {
			
			didAlreadyShow = true;

			if(PlatformDetectionHelpers.IsTvPlatform() || Application.platform == RuntimePlatform.WebGLPlayer)
			{
				if(PlatformDetectionHelpers.IsTvOS()) {
					UnityEngine.UI.Text t = AdvertPopup.GetComponentInChildren<UnityEngine.UI.Text>(true);
					t.text = t.text.Replace("phone", "iPhone").Replace("tablet", "iPad");
				}
				
				AdvertPopup.SetActive(true);
			}
			else
			{
				AppRaterPopup.SetActive(true);
			}
			// Rewinds rather than zeroes the counter: with DaysBeforePrompt 3 and
			// DaysUntilReprompt 10, a count of 3 becomes -7, so ten more new days are needed
			// before the day test passes again.
			SaveDataMgr.Inst.PlayerState.DaysSinceShownAppRater -= DaysUntilReprompt;
		}
		
		SaveDataMgr.Inst.PlayerState.LastAppRaterShownVersion = TrackedBundleVersion.Current.version;
		
	}
	
	public void RegisterEvent() {
		if (SaveDataMgr.Inst!=null && SaveDataMgr.Inst.PlayerState!=null) {
			++SaveDataMgr.Inst.PlayerState.AppRaterEvents;
		}
	}
	
	public void RegisterRun() {
		if (SaveDataMgr.Inst!=null && SaveDataMgr.Inst.PlayerState!=null) {
			++SaveDataMgr.Inst.PlayerState.AppRaterRuns;
		}
	}
	
	
	
	bool didNewDayCheck = false;
	
	void incrementDaysSinceShown() {
		
		if (didNewDayCheck) return;
		didNewDayCheck = true;
		
		long LastUpdateTicks = SaveDataMgr.Inst.PlayerState.LastSessionUpdateTicks;
		System.DateTime lastUpdate = new System.DateTime(LastUpdateTicks);
		// Only calendar dates are compared, so a gap of several days still adds just one.
		if (System.DateTime.UtcNow.Date > lastUpdate.Date) {
			++SaveDataMgr.Inst.PlayerState.DaysSinceShownAppRater;
		}
		
	}
	
	bool didAlreadyShow = false;
	
	bool isNewVersion() {
	
		//
		// If we've updated since we last saw this kind of new version,
		// then return true so we can ask again.
		//
		
		string lastVersionSeen = SaveDataMgr.Inst.PlayerState.LastAppRaterShownVersion;
		bool justUpdated = false;
		for (int i=0; !justUpdated && i < TrackedBundleVersion.Instance.history.Count; i++) {
			justUpdated |= ((TrackedBundleVersionInfo) TrackedBundleVersion.Instance.history[i]).version == lastVersionSeen;
		}
		
		// True only when the stored version appears in the history and orders before Current.
		return (justUpdated && lastVersionSeen < TrackedBundleVersion.Current);
	}
	
	bool shouldPrompt() {
		
		long days = SaveDataMgr.Inst.PlayerState.DaysSinceShownAppRater;
		long spins = SaveDataMgr.Inst.PlayerState.TotalSpins;
		Debug.Log("Prompt AppRater? days=" + days + "("+DaysBeforePrompt+"), spins="+spins+"("+SpinsBeforePrompt+")");
		
		return (days>=DaysBeforePrompt && spins>=SpinsBeforePrompt);
	}
}
