// Stand-in for the Google Play Games plug-in (a sign-in service, not rebuilt). A local player signs in;
// reported scores and achievements are kept in memory and loaded back; the leaderboard and achievement
// screens print them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            public string userName { get { return authenticated ? "Local Player" : ""; } }
            /// <summary>
            /// Always succeeds and calls back at once, where the Google Play Games plug-in signs in
            /// asynchronously and can report failure.
            /// </summary>
            public void Authenticate(Action<bool> callback) { authenticated = true; callback(true); }
        }

        class Achievement : IAchievement, IAchievementDescription
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100; } }
            public string title { get { return id; } }
        }

        readonly LocalUser user = new LocalUser();
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public static PlayGamesPlatform Instance { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }
        public static void Reset() { Instance = null; Social.Active = null; }

        public ILocalUser localUser { get { return user; } }
        public void SignOut() { user.authenticated = false; }

        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok) Achievements[id] = Math.Max(progress, Achievements.ContainsKey(id) ? Achievements[id] : 0);
            callback?.Invoke(ok);
        }
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            // Keeps the highest score for each board, where a Play Games board may rank lower
            // scores first.
            if (ok) Scores[board] = Math.Max(score, Scores.ContainsKey(board) ? Scores[board] : long.MinValue);
            callback?.Invoke(ok);
        }
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(Achievements.Select(kv => (IAchievement)new Achievement { id = kv.Key, percentCompleted = kv.Value }).ToArray());
        }
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            // Describes only achievements already reported, titled by their id, where the plug-in
            // loads every achievement defined for the game with its own title.
            callback(Achievements.Keys.Select(k => (IAchievementDescription)new Achievement { id = k }).ToArray());
        }
        public void ShowAchievementsUI()
        {
            Debug.Log("[social] achievements: " + string.Join(", ", Achievements.Select(kv => kv.Key + "=" + kv.Value + "%")));
        }
        public void ShowLeaderboardUI()
        {
            Debug.Log("[social] leaderboards: " + string.Join(", ", Scores.Select(kv => kv.Key + "=" + kv.Value)));
        }
        public override string ToString() { return "PlayGamesPlatform(stand-in)"; }
    }
}
