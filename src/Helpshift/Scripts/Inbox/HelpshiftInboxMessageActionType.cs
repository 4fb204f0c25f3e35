/*
 * Inbox message actions: UNKNOWN is pinned to 0, and the rest follow as 1 through 6.
 */
namespace Helpshift
{
    public enum HelpshiftInboxMessageActionType
    {
        UNKNOWN = 0,
        OPEN_DEEP_LINK,
        SHOW_FAQS,
        SHOW_FAQ_SECTION,
        SHOW_CONVERSATION,
        SHOW_SINGLE_FAQ,
        SHOW_ALERT_TO_RATE_APP
    }
}
