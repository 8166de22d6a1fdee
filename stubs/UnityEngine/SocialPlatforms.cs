// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a platform whose
// local user signs in at once and which records achievement progress; its achievements UI prints them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>
        /// Active always starts as the local platform here, while Unity picks the platform by build
        /// target, such as Game Center on iOS.
        /// </summary>
        public static ISocialPlatform Active { get; set; } = new Local();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) =>
            Active.ReportProgress(achievementID, progress, callback);

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);

        public static IAchievement CreateAchievement() => Active.CreateAchievement();

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();

        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        IAchievement CreateAchievement();
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        string id { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        void ReportProgress(Action<bool> callback);
    }

    /// <summary>The platform: achievement progress is kept here for as long as the program runs.</summary>
    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        public ILocalUser localUser => user;

        public void ReportProgress(string achievementID, double percent, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            progress.TryGetValue(achievementID, out var before);
            progress[achievementID] = Math.Max(before, percent);
            callback?.Invoke(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback) =>
            callback?.Invoke(progress.Select(p => (IAchievement)new Achievement(this) { id = p.Key, percentCompleted = p.Value }).ToArray());

        public IAchievement CreateAchievement() => new Achievement(this);

        public void ShowAchievementsUI()
        {
            Console.WriteLine("[Achievements] " + (progress.Count == 0 ? "none" :
                string.Join(" ", progress.Select(p => "[" + p.Key + " " + p.Value + "%]"))));
        }

        public void ShowLeaderboardUI() => Console.WriteLine("[Leaderboards] none");

        /// <summary>The local user signs out.</summary>
        protected void SignOutUser() => user.authenticated = false;

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            public string id => "local-player";

            public void Authenticate(Action<bool> callback) => Authenticate((ok, error) => callback?.Invoke(ok));

            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = true;
                callback?.Invoke(true, null);
            }
        }

        sealed class Achievement : IAchievement
        {
            readonly Local platform;

            public Achievement(Local platform) { this.platform = platform; }

            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100;

            public void ReportProgress(Action<bool> callback) => platform.ReportProgress(id, percentCompleted, callback);
        }
    }
}
