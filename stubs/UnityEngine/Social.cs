// Stand-in for Unity's Social API (UnityEngine.Social and UnityEngine.SocialPlatforms), written
// from the game's calls. There is no game service here: nobody signs in, so loading and reporting
// achievements fail.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social: nobody to sign in");
                callback(false);
            }
        }

        static readonly ILocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser
        {
            get { return s_localUser; }
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(null);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(false);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: nobody signed in, no achievements to show");
        }
    }
}
