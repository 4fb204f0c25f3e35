// Stand-in for Google.GoogleSignIn (Google Sign-In for Unity, with game sign-in for Play Games): the device's Google account.
// Google's servers are not here, so no one is signed in unless a test signs in; sign-in then succeeds for that account.
using System;
using System.Threading.Tasks;

namespace Google
{
    public class GoogleSignInConfiguration
    {
        public string WebClientId;
        public bool UseGameSignIn;
        public bool RequestIdToken;
    }

    public class GoogleSignInUser
    {
        public string UserId { get; internal set; }

        public string DisplayName { get; internal set; }

        public string IdToken { get; internal set; }
    }

    public enum GoogleSignInStatusCode
    {
        SignInRequired = 4,
        Canceled = 16
    }

    public class GoogleSignIn
    {
        static readonly GoogleSignIn defaultInstance = new GoogleSignIn();
        static GoogleSignInUser deviceAccount;

        public static GoogleSignInConfiguration Configuration { get; set; }

        public static GoogleSignIn DefaultInstance
        {
            get { return defaultInstance; }
        }

        // Test hook: this Google account is signed in on the device (as if the player signed in earlier); idToken is a JWT
        // (header.payload.signature, base64url) whose payload holds "sub". Without it no one is signed in; SignOut ends it.
        public static void SignInForTests(string userId, string displayName, string idToken)
        {
            deviceAccount = new GoogleSignInUser { UserId = userId, DisplayName = displayName, IdToken = idToken };
        }

        // The account chooser needs Google's servers: it signs in only an account a test signed in, else it is cancelled.
        public Task<GoogleSignInUser> SignIn()
        {
            return Complete(GoogleSignInStatusCode.Canceled);
        }

        public Task<GoogleSignInUser> SignInSilently()
        {
            return Complete(GoogleSignInStatusCode.SignInRequired);
        }

        public void SignOut()
        {
            deviceAccount = null;
        }

        static Task<GoogleSignInUser> Complete(GoogleSignInStatusCode failure)
        {
            var source = new TaskCompletionSource<GoogleSignInUser>();
            if (deviceAccount != null)
            {
                source.SetResult(deviceAccount);
            }
            else
            {
                source.SetException(new SignInException(failure));
            }
            return source.Task;
        }

        public class SignInException : Exception
        {
            internal SignInException(GoogleSignInStatusCode status) : base("Google sign-in failed: " + status)
            {
                Status = status;
            }

            public GoogleSignInStatusCode Status { get; private set; }
        }
    }
}
