using System;

namespace Leaderboards
{
    // Game Center where the platform has none (the editor, Windows): the Game Center screens work, but no player can sign in,
    // so there is no login view and no identity to sign.
    public class GameCenterStub : IGameCenter
    {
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

        public override bool HasLoginView
        {
            get
            {
                return false;
            }
        }

        public override void Dispose()
        {
        }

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

        public override void GenerateIdentityVerificationSignature()
        {
            RaiseIdentityVerificationSignatureGenerated(false, null, null, null, 0);
        }
    }
}
