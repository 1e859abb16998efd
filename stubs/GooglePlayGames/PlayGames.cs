// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi), the
// service behind UnityEngine.Social. No Play Games service is reachable here: Authenticate
// succeeds; sign-out, score, achievement and UI calls are logged with their values.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        /// <summary>
        /// Log writes every message whether or not this flag is set; in the plugin, this flag
        /// switches its debug logging on.
        /// </summary>
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        bool signedIn;

        /// <summary>
        /// The configuration is ignored here, whereas the plugin sets up its client from it.
        /// </summary>
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            Log("initialized");
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            Log("activated");
            return Instance;
        }

        static void Log(string message) => Debug.Log("[play games] " + message);

        public ILocalUser localUser => this;
        public bool authenticated => signedIn;

        public void Authenticate(Action<bool> callback)
        {
            signedIn = true;
            Log("authenticate: success");
            callback?.Invoke(true);
        }

        public void SignOut()
        {
            signedIn = false;
            Log("sign out");
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Log("report score " + score + " to " + board);
            callback?.Invoke(signedIn);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Log("report progress " + progress + " of " + achievementID);
            callback?.Invoke(signedIn);
        }

        public void ShowLeaderboardUI(string leaderboardId) => Log("show leaderboard " + leaderboardId);
        public void ShowAchievementsUI() => Log("show achievements");
    }
}
