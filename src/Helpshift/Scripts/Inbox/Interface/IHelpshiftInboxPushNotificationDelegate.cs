/*
 * Receives the identifier of an inbox push notification that was clicked.
 */
namespace Helpshift
{
    public interface IHelpshiftInboxPushNotificationDelegate
    {
        void OnInboxMessagePushNotificationClicked(string messageIdentifier);
    }
}
