// Stand-in for the Unity Ads package (UnityEngine.Advertisements). No ad network is reachable
// here: Show calls the options' result callback at once with ShowResult.Finished; a test may set
// another result through NextResult.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static ShowResult NextResult = ShowResult.Finished;
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("[ads] show " + placementId + ": " + NextResult);
            options?.resultCallback?.Invoke(NextResult);
        }
    }
}
