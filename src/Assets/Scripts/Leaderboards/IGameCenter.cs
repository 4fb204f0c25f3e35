/*
 * Extends ILeaderboard with identity signing: a subclass runs
 * GenerateIdentityVerificationSignature and reports the outcome through
 * RaiseIdentityVerificationSignatureGenerated, which passes the signature data to every
 * subscriber.
 */
namespace Leaderboards
{
    // Game Center: a leaderboard that also signs the local player's identity for the game's servers to verify.
    public abstract class IGameCenter : ILeaderboard
    {
        /// <summary>
        /// On failure, success is false and the other values may be null or zero.
        /// </summary>
        public delegate void IdentityVerificationSignatureGeneratedCallbackIos(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp);

        /// <summary>
        /// The empty default handler lets the raise method call the event without a null check.
        /// </summary>
        public event IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos = (success, publicKeyUrl, signatureBase64, saltBase64, timestamp) => { };

        public abstract bool HasLoginView { get; }

        public abstract void GenerateIdentityVerificationSignature();

        protected void RaiseIdentityVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
        {
            IdentityVerificationSignatureGeneratedIos(success, publicKeyUrl, signatureBase64, saltBase64, timestamp);
        }
    }
}
