/*
 * Signs in through GoogleSignIn and keeps the signed-in user. AuthenticateWithoutUI,
 * AuthenticateWithUI and GetIdToken all go through SignIn, which waits for the SDK task, moves its
 * result to the main thread and hands it to SetUser. SetUser stores the user with the time it was
 * set and raises AuthenticationChanged only when the player id changes. Logout clears the user at
 * once, and after Dispose any late task result is dropped.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Google;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Leaderboards
{
    // Google Play Games sign-in (Google Sign-In for games): the player's id and name, and the ID token that the game's servers
    // check. The SDK answers on its own thread, so its results come back through invokeOnMainThread; an ID token lives an
    // hour, so an older one is renewed by a silent sign-in before it is given out.
    public class GooglePlayGames : ILeaderboard
    {
        private const string WebClientId = "GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com";

        /// <summary>
        /// Ten minutes short of the token's hour, so a token older than this is renewed before it
        /// is handed out.
        /// </summary>
        private static readonly TimeSpan IdTokenLifetime = TimeSpan.FromMinutes(50);

        private readonly Action<Action> invokeOnMainThread;
        private readonly Func<DateTime> nowHandler;
        private GoogleSignInUser user;
        private DateTime signInDate;
        private bool loginIsBeingPresented;
        private bool isDisposed;

        /// <summary>
        /// GoogleSignIn.Configuration is static, so it is set here, before any sign-in call can use
        /// it.
        /// </summary>
        public GooglePlayGames(Action<Action> invokeOnMainThream, Func<DateTime> nowHandler)
        {
            invokeOnMainThread = invokeOnMainThream;
            this.nowHandler = nowHandler;
            GoogleSignIn.Configuration = new GoogleSignInConfiguration
            {
                WebClientId = WebClientId,
                UseGameSignIn = true,
                RequestIdToken = true
            };
        }

        public override bool IsAuthenticated => user != null;
        public override string LocalPlayerId => user != null ? user.UserId : string.Empty;
        public override string LocalPlayerAlias => user != null ? user.DisplayName : string.Empty;
        public override bool LoginIsBeingPresented => loginIsBeingPresented;
        /// <summary>
        /// Null while signed out.
        /// </summary>
        public string IdToken => user != null ? user.IdToken : null;

        // The Google account's id: the "sub" claim of the ID token.
        public string Sub
        {
            get
            {
                // A JWT has three dot-separated parts, and the claims are in the second one.
                var parts = IdToken != null ? IdToken.Split('.') : new string[0];
                if (parts.Length < 2)
                {
                    return null;
                }

                // The payload is base64url; converting it to standard base64 and padding to a
                // multiple of 4 lets Convert.FromBase64String read it. Example: a 22-character
                // payload gets (4 - 2) % 4 = 2 '=', while a 24-character one gets none.
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload += new string('=', (4 - payload.Length % 4) % 4);
                return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["sub"];
            }
        }

        public override void AuthenticateWithoutUI()
        {
            SignIn(GoogleSignIn.DefaultInstance.SignInSilently(), null);
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            // Stays true until the SignIn continuation runs on the main thread.
            loginIsBeingPresented = true;
            SignIn(GoogleSignIn.DefaultInstance.SignIn(), () =>
            {
                loginIsBeingPresented = false;
                onCompleted();
            });
        }

        public void GetIdToken(Action<string> onCompleted)
        {
            // Signed out: the callback gets null at once. Signed in less than 50 minutes ago: it
            // gets the stored token without a round trip.
            if (user == null || nowHandler() - signInDate < IdTokenLifetime)
            {
                onCompleted(IdToken);
                return;
            }

            // After a failed silent sign-in, SetUser clears the user, so the callback gets null.
            SignIn(GoogleSignIn.DefaultInstance.SignInSilently(), () => onCompleted(IdToken));
        }

        public override void Logout()
        {
            GoogleSignIn.DefaultInstance.SignOut();
            // Clears the user and raises AuthenticationChanged if someone was signed in.
            SetUser(null);
        }

        public override void Dispose()
        {
            isDisposed = true;
        }

        private void SignIn(Task<GoogleSignInUser> task, Action onCompleted)
        {
            // The continuation runs synchronously on the SDK's thread only to pass the work to
            // invokeOnMainThread, so user state is changed only on the main thread.
            task.ContinueWith(t => invokeOnMainThread(() =>
            {
                if (isDisposed)
                {
                    return;
                }

                if (t.IsFaulted)
                {
                    Debug.Log("GooglePlayGames, sign-in failed: " + t.Exception.InnerException.Message);
                }

                // A cancelled or faulted task signs the player out; only a completed one sets the
                // user.
                SetUser(t.Status == TaskStatus.RanToCompletion ? t.Result : null);
                if (onCompleted != null)
                {
                    onCompleted();
                }
            }), TaskContinuationOptions.ExecuteSynchronously);
        }

        private void SetUser(GoogleSignInUser value)
        {
            var oldPlayerId = LocalPlayerId;
            user = value;
            // The time is taken even when value is null, and GetIdToken measures the token's age
            // from it.
            signInDate = nowHandler();
            // A silent renewal for the same player raises nothing; null to null compares two empty
            // ids and raises nothing either.
            if (LocalPlayerId != oldPlayerId)
            {
                RaiseAuthenticationChanged();
            }
        }
    }
}
