using System;

namespace Leaderboards
{
    // A platform's leaderboard service and its signed-in local player (Game Center, Google Play Games, or none).
    public abstract class ILeaderboard : IDisposable
    {
        public event Action AuthenticationChanged = () => { };

        public abstract bool IsAuthenticated { get; }

        public abstract string LocalPlayerId { get; }

        public abstract string LocalPlayerAlias { get; }

        public abstract bool LoginIsBeingPresented { get; }

        public abstract void Dispose();

        public abstract void AuthenticateWithUI(Action onCompleted);

        public abstract void AuthenticateWithoutUI();

        public abstract void Logout();

        protected void RaiseAuthenticationChanged()
        {
            AuthenticationChanged();
        }
    }
}
