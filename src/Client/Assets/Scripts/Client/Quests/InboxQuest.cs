/*
 * Mirrors inbox state: an empty inbox resets the quest, and new items mark it new. Every change is
 * then re-raised through InboxChanged after that update. Dispose unsubscribes.
 */
using System;
using static FacebookManager;

public class InboxQuest : SpecialQuest, IDisposable
{
    public event FbRequests.InboxChangedDelegate InboxChanged = delegate {};

    public InboxQuest()
    {
        FacebookManager.FbRequests.InboxChanged += OnInboxChanged;
    }

    void OnInboxChanged(bool hasInboxItems, bool hasNewItems)
    {
        if (!hasInboxItems)
        {
            ResetQuest();
        }
        else if (hasNewItems)
        {
            IsNew = true;
        }

        InboxChanged(hasInboxItems, hasNewItems);
    }

    public void Dispose()
    {
        FacebookManager.FbRequests.InboxChanged -= OnInboxChanged;
    }
}
