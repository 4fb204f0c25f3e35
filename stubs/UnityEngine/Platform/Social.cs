// Stand-in for UnityEngine.Social (Unity's social platform API: Game Center, Google Play Games): the local user is
// signed out unless a test signs in, and a signed-out user's reports fail.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get; set; }
        }

        static readonly LocalUser user = new LocalUser();

        public static SocialPlatforms.ILocalUser localUser
        {
            get { return user; }
        }

        // For tests: signs the local user in or out.
        public static void SignInForTests(bool signedIn)
        {
            user.authenticated = signedIn;
        }

        /// <summary>
        /// Only logs; Unity hands the report to the active social platform.
        /// </summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Social.ReportProgress " + achievementID + " " + progress);
            callback(user.authenticated);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social.ShowAchievementsUI");
        }
    }
}
