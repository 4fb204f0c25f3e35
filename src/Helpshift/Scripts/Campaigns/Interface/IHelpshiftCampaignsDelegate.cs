/*
 * Receives an unread message count notification.
 */
namespace Helpshift
{
    public interface IHelpshiftCampaignsDelegate
    {
        void didReceiveUnreadMessagesCount(int count);
    }
}
