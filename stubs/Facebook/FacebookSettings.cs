// Stand-in for Facebook.Unity.Settings.FacebookSettings (Facebook SDK for Unity): the SDK's settings with their defaults.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static int SelectedAppIndex { get; set; }

        // The project's settings asset, which held its app ids, is not here: every slot holds the SDK's unconfigured id "0".
        public static string AppId
        {
            get { return "0"; }
        }

        public static bool Cookie
        {
            get { return true; }
        }

        public static bool Logging
        {
            get { return true; }
        }

        public static bool Status
        {
            get { return true; }
        }

        public static bool Xfbml
        {
            get { return false; }
        }

        public static bool FrictionlessRequests
        {
            get { return true; }
        }
    }
}
