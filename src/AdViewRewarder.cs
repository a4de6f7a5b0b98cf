/*
 * Shows a Unity Ads advertisement on request and reports the outcome through two events. A ready
 * flag is set only by a one-second polling coroutine once the ad service says an ad is available.
 * Start begins polling. ShowAd clears the flag and shows the ad; on the result callback it raises
 * an event and starts polling again.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdViewRewarder : MonoBehaviour {
	public event System.Action OnAdViewed; 	/// <summary>Success! Ad shown; user earned reward (ie, shut off loading indicator)</summary>
	public event System.Action OnAdCanceled; /// <summary>Failure! Ad cancelled (and no reward given; ie, prevent? loading indicator)</summary>

    public bool IsAdReady { get; private set; } /// <summary>We will attempt to refill the ad cache whenever we run out.</summary>

    public void ShowAd() {
        if (!IsAdReady) {
            reloadInterstitial();
            Debug.Log("Tried to show ad but IsAdReady is false! Reloading...");
            return;
        }
        IsAdReady = false;
        // Any result other than Failed, including Skipped, counts as an earned reward.
        Advertisement.Show(null, new ShowOptions { resultCallback = result => { adShowComplete(result != ShowResult.Failed); reloadInterstitial(); } });
    }

    private void Start() {
        reloadInterstitial();
    }

    private void adShowComplete(bool earnedReward) {
        if (earnedReward && OnAdViewed != null) {
            OnAdViewed();
        } else if (!earnedReward && OnAdCanceled != null) {
            OnAdCanceled();
        }
    }

    private void reloadInterstitial() {
        StartCoroutine(waitForInterstitial());
    }

    /// <summary>Unity Ads fills its own cache; this checks again a second later whether an ad is ready.</summary>
    private System.Collections.IEnumerator waitForInterstitial() {
        yield return new WaitForSeconds(1f);
        // Polling repeats every second until IsReady returns true, with no limit on attempts.
        interstitialDoneLoading(Advertisement.IsReady());
    }

    private void interstitialDoneLoading(bool success) {
        if (!success) {
            reloadInterstitial();
        } else {
            IsAdReady = true;
        }
    }
}
