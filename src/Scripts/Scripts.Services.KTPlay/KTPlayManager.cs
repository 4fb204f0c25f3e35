/*
 * A singleton config reader. LoadItems sets isEnabled from the entry's "enabled" value and
 * ClearLoadedItems turns it off. NeedActivityNotification joins that flag with the tutorial state
 * on each read. ActivityNotificationChanged is raised after every load and when that one tutorial
 * is passed, so listeners read the property again.
 */
using System;
using System.Collections.Generic;

// The KTPlay community: on when the config's "ktplay_config" enables it. Its notification shows until the player has
// visited the community once (the KTPlay tutorial).
public class KTPlayManager : CommonReader
{
    private static readonly KTPlayManager instance = new KTPlayManager();

    public static KTPlayManager Instance
    {
        get { return instance; }
    }

    public event Action ActivityNotificationChanged = () => { };

    private bool isEnabled;

    private KTPlayManager() : base("ktplay_")
    {
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
    }

    public bool NeedActivityNotification
    {
        get { return isEnabled && !TutorialStorage.Instance.IsTutorialPassed(TutorialStorage.TutorialKTPlay); }
    }

    public override void ClearLoadedItems()
    {
        isEnabled = false;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var values = GetValues(dict, "ktplay_config");
        // A missing entry leaves the community off, yet LoadItems still returns true, so its
        // absence doesn't fail the load.
        isEnabled = values != null && Convert.ToBoolean(values["enabled"]);
        ActivityNotificationChanged();
        return true;
    }

    private void OnTutorialPassed(string tutorial)
    {
        if (tutorial == TutorialStorage.TutorialKTPlay)
            ActivityNotificationChanged();
    }
}
