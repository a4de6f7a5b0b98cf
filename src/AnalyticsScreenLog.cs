/*
 * Records a Google Analytics screen view through the shared GoogleAnalyticsV3 instance, from any
 * caller or with ScreenName whenever the component is enabled; a missing instance throws.
 */
using UnityEngine;

public class AnalyticsScreenLog : MonoBehaviour {
  public string ScreenName;

  public static void LogScreen(string screenName) {
    GoogleAnalyticsV3 ga = GoogleAnalyticsV3.getInstance();
    if (ga == null) {
      throw new UnityException("Couldn't log Google Analytics Screen since GA.getInstance returned null.");
    }

    Debug.Log("Logging GA screen=" + screenName);
    ga.LogScreen(screenName);
  }

  void OnEnable() {
    AnalyticsScreenLog.LogScreen(this.ScreenName);
  }
}
