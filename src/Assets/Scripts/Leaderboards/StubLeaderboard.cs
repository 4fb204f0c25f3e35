/*
 * Implements the leaderboard contract with no backing service. It always reports an
 * unauthenticated player with an empty id and alias, and never shows a login. Lifecycle calls do
 * nothing, except that AuthenticateWithUI completes at once.
 */
using System;

namespace Leaderboards
{
    internal class StubLeaderboard : ILeaderboard
    {
        public StubLeaderboard()
        {
        }

        public override bool IsAuthenticated
        {
            get
            {
                return false;
            }
        }

        public override string LocalPlayerId
        {
            get
            {
                return string.Empty;
            }
        }

        public override string LocalPlayerAlias
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool LoginIsBeingPresented
        {
            get
            {
                return false;
            }
        }


        public override void Dispose()
        {
        }

        /// <summary>
        /// Invokes the callback synchronously, so a caller waiting for authentication continues
        /// immediately; a null callback throws here.
        /// </summary>
        public override void AuthenticateWithUI(Action onCompleted)
        {
            onCompleted();
        }

        public override void AuthenticateWithoutUI()
        {
        }

        public override void Logout()
        {
        }
    }
}
