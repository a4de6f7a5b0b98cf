// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms). No sign-in service is reached: the
// active platform (GooglePlayGames' stand-in) signs a local player in and keeps reported scores and
// achievements.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; set; }
        string title { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>
        /// Active starts out null here, so every Social call throws until a platform is assigned.
        /// Unity supplies a default platform.
        /// </summary>
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string id, double progress, Action<bool> cb) { Active.ReportProgress(id, progress, cb); }
        public static void ReportScore(long score, string board, Action<bool> cb) { Active.ReportScore(score, board, cb); }
        public static void LoadAchievements(Action<IAchievement[]> cb) { Active.LoadAchievements(cb); }
        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> cb) { Active.LoadAchievementDescriptions(cb); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}
