// Stand-in for the Unity Ads SDK (stubs/Sdks/UnityAds): the game id is kept; every ad is recorded as shown; a rewarded ad is reported watched to the end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public static class Advertisement
    {
        public static readonly List<string> Shown = new List<string>();
        public static string GameId;

        public static void Initialize(string gameId, bool testMode) => GameId = gameId;

        public static void Show(string placementId) => Shown.Add(placementId);

        public static void Show(string placementId, Action<ShowResult> resultCallback)
        {
            Shown.Add(placementId);
            resultCallback(ShowResult.Finished);
        }
    }
}
