// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements). No ad network is reached: an ad is ready,
// and a shown ad reports Finished at once. A test may set Ready or NextResult to take the other paths.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        public static bool Ready = true;
        public static ShowResult NextResult = ShowResult.Finished;
        public static int ShownCount;
        public static bool isInitialized { get { return true; } }
        public static bool isSupported { get { return true; } }
        public static bool IsReady() { return Ready; }
        public static bool IsReady(string placementId) { return Ready; }
        public static void Show() { Show(null, null); }
        public static void Show(string placementId) { Show(placementId, null); }
        public static void Show(string placementId, ShowOptions options)
        {
            ShownCount++;
            Debug.Log("[ads] showing " + (placementId ?? "video") + " -> " + NextResult);
            if (options != null && options.resultCallback != null) options.resultCallback(NextResult);
        }
        public static void Reset() { Ready = true; NextResult = ShowResult.Finished; ShownCount = 0; }
    }
}
