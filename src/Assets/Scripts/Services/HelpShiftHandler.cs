/*
 * One shared instance opens either the FAQ list or a conversation through the Helpshift SDK. Both
 * build the same config: custom metadata nested under one key, holding the tag as a one-element
 * tag array, the player's sync user id and the short app version.
 */
using System.Collections.Generic;
using Helpshift;

// Opens Helpshift's support screens, tagged with where they were opened from and who the player is.
public class HelpShiftHandler
{
    private static readonly HelpShiftHandler instance = new HelpShiftHandler();

    public static HelpShiftHandler Instance
    {
        get { return instance; }
    }

    public void ShowFAQ(string tag)
    {
        HelpshiftSdk.getInstance().showFAQs(GetConfig(tag));
    }

    public void ShowConversationDialog(string tag)
    {
        HelpshiftSdk.getInstance().showConversation(GetConfig(tag));
    }

    private Dictionary<string, object> GetConfig(string tag)
    {
        var metadata = new Dictionary<string, object>
        {
            { "hs-tags", new[] { tag } },
            { "userId", SyncManager.Instance.UserId },
            { "appVersion", Game.ApplicationVersionShort }
        };

        return new Dictionary<string, object> { { "hs-custom-metadata", metadata } };
    }
}
