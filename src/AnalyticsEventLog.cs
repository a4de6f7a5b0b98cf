/*
 * Sends a Google Analytics event through the shared GoogleAnalyticsV3 instance, either from any
 * caller through the static method or from the four inspector fields each time the component is
 * enabled.
 */
using UnityEngine;

public class AnalyticsEventLog : MonoBehaviour {
  public string Category;
  public string Action;
  public string Label;
  public long Value;

  public static void LogEvent(string category, string action, string label, long value) {
    GoogleAnalyticsV3 ga = GoogleAnalyticsV3.getInstance();
    if (ga == null) {
      // Throws rather than silently dropping the event when no instance exists.
      throw new UnityException("Couldn't log Google Analytics Event since GA.getInstance returned null.");
    }

    Debug.Log("Logging GA event=" + category + "," + action + "," + label + "," + value);
    ga.LogEvent(category, action, label, value);
  }

  void OnEnable() {
    AnalyticsEventLog.LogEvent(this.Category, this.Action, this.Label, this.Value);
  }
}
