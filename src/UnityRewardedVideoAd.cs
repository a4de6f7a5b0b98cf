using UnityEngine;
using System;
using UnityEngine.Advertisements;

public class UnityRewardedVideoAd : MonoBehaviour {

  public event Action OnAdViewed;  // Invoked when the ad is watched to the end.
  public event Action OnAdCanceled;  // Invoked when the ad is skipped or fails to show.

  ///<summary>
  /// Shows Unity ad
  ///</summary>
  public void ShowAd(GameObject adPopup) {
    // When no ad is ready the popup is shown anyway, so the player gets the content without an ad
    // and neither event is raised.
    if (!Advertisement.IsReady()) {
      Debug.LogError("Trying to show Unity Ad rewarded video, but IsReady was false.");
      adPopup.SetActive(true);  // Just show desired content for now.
      return;
    }

    Debug.Log("Showing Unity Ad rewarded video...");

    var options = new ShowOptions();
    // The result arrives later through this callback, not as a return from Show.
    options.resultCallback = HandleShowResult;

    Advertisement.Show("rewardedVideo", options);
  }

  void HandleShowResult(ShowResult result) {
    switch (result) {
      case ShowResult.Finished:
        Debug.Log("Unity Ad was successfully shown.");
        this.adShowComplete(true);
        break;
      case ShowResult.Skipped:
        Debug.Log("Unity Ad was skipped before reaching the end.");
        this.adShowComplete(false);
        break;
      case ShowResult.Failed:
        Debug.LogError("Unity Ad failed to be shown.");
        this.adShowComplete(false);
        break;
    }
  }

  /// <summary>
  /// Only a Finished result counts as earned. A Skipped or Failed result raises OnAdCanceled.
  /// </summary>
  void adShowComplete(bool earnedReward) {
    Debug.Log("Ad Show Complete rewardEarned=" + earnedReward);

    if (earnedReward && this.OnAdViewed != null) {
      this.OnAdViewed();
    } else if(!earnedReward && this.OnAdCanceled != null) {
      this.OnAdCanceled();
    }
  }
}
