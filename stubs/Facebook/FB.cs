// Stand-in for Facebook.Unity (Facebook SDK for Unity): FB init, login, app requests, invites and app events; Facebook's servers are not here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public static class FB
    {
        const string OfflineError = "Facebook servers are not reachable";

        static bool hooked;
        static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
        // The app's init of the SDK: a hidden object made by Init, so that a new run (Engine.Start destroys it) inits again.
        static GameObject sdk;
        static bool initialized;

        static bool initCalled
        {
            get { return sdk != null; }
        }

        public static bool IsInitialized
        {
            get { return initCalled && initialized; }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        // Test hook: a Facebook session for this user exists on the device (as if the user logged in earlier).
        // Without it no one is signed in; FB.LogOut ends it.
        public static void SignInForTests(string userId, string tokenString)
        {
            AccessToken.CurrentAccessToken = new AccessToken(tokenString, userId);
        }

        // As on the device, init completes on a later frame, then calls onInitComplete.
        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
            bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            if (string.IsNullOrEmpty(appId))
            {
                throw new ArgumentException("appId cannot be null or empty!");
            }
            if (initCalled)
            {
                Debug.LogWarning("FB.Init() has already been called.  You only need to call this once and only once.");
                return;
            }
            pending.Clear();
            initialized = false;
            sdk = new GameObject("[Facebook]");
            sdk.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(sdk);
            Debug.Log("FB.Init appId=" + appId);
            NextFrame(() =>
            {
                initialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        // The login dialog needs Facebook's servers: it succeeds only for a session a test signed in, else reports the error.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            CheckInit();
            var token = AccessToken.CurrentAccessToken;
            var result = token != null ? new LoginResult(token) : new LoginResult(OfflineError);
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            CheckInit();
            AccessToken.CurrentAccessToken = null;
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            CheckInit();
            if (callback != null)
            {
                callback(new AppRequestResult(OfflineError));
            }
        }

        public static void ActivateApp()
        {
            CheckInit();
            Debug.Log("FB.ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            CheckInit();
            var args = parameters == null ? string.Empty : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("FB.LogAppEvent " + logEvent + (valueToSum.HasValue ? " value=" + valueToSum.Value : string.Empty) + " {" + args + "}");
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl)
            {
                CheckInit();
                Debug.Log("FB.Mobile.AppInvite " + appLinkUrl + ": " + OfflineError);
            }
        }

        static void CheckInit()
        {
            if (!initCalled)
            {
                throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
            }
        }

        static void NextFrame(Action action)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.EngineUpdate += RunPending;
            }
            pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        static void RunPending()
        {
            var due = pending.Where(p => p.Key != Time.frameCount).ToArray();
            pending.RemoveAll(p => p.Key != Time.frameCount);
            foreach (var p in due)
            {
                try
                {
                    p.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }

    internal abstract class ResultBase : IResult
    {
        protected ResultBase(string error)
        {
            Error = error;
            RawResult = error == null ? "{}" : "{\"error\":\"" + error + "\"}";
        }

        public string Error { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled
        {
            get { return false; }
        }
    }

    internal sealed class LoginResult : ResultBase, ILoginResult
    {
        internal LoginResult(AccessToken token) : base(null)
        {
            AccessToken = token;
        }

        internal LoginResult(string error) : base(error)
        {
        }

        public AccessToken AccessToken { get; private set; }
    }

    internal sealed class AppRequestResult : ResultBase, IAppRequestResult
    {
        internal AppRequestResult(string error) : base(error)
        {
        }

        public string RequestID
        {
            get { return null; }
        }

        public IEnumerable<string> To
        {
            get { return Enumerable.Empty<string>(); }
        }
    }
}
