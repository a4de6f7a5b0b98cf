// Stand-in for the Google Analytics plug-in (GoogleAnalyticsV3), an outside service: it logs each event
// and screen and keeps them in Events and Screens.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    static GoogleAnalyticsV3 instance;
    public readonly List<string> Events = new List<string>();
    public readonly List<string> Screens = new List<string>();

    public static GoogleAnalyticsV3 getInstance() { return instance ? instance : null; }

    void Awake() { instance = this; }

    public void LogEvent(string category, string action, string label, long value)
    {
        Events.Add(category + "," + action + "," + label + "," + value);
        Debug.Log("[analytics] event " + Events[Events.Count - 1]);
    }

    public void LogScreen(string screenName)
    {
        Screens.Add(screenName);
        Debug.Log("[analytics] screen " + screenName);
    }
}
