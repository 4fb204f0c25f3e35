/*
 * Counts won missions. Each time a map scene controller becomes active, it shows the victory-break
 * ad once the web-config victory count is reached and the cooldown since the last break, measured
 * in NTP-based time, has passed. The counter and the time reset only when ShowAd reports that the
 * ad was shown.
 */
using System;

// The victory break: a video ad shown when the map comes back after every few won missions, at most once per cooldown.
public class AdBreakManager
{
    static AdBreakManager instance = new AdBreakManager();
    public static AdBreakManager Instance { get { return instance; } }

    int victoriesSinceBreak;
    /// <summary>
    /// Starting at MinValue means the cooldown never blocks the first break.
    /// </summary>
    DateTime lastBreakDate = DateTime.MinValue;

    public void Init()
    {
        MissionsStorage.Instance.MissionWon += OnMissionWon;
        Game.Instance.SceneControllerChanged += OnSceneControllerChanged;
    }

    void OnMissionWon( int missionId, int stars, int oldStarsRecord, int newStarsRecord )
    {
        ++victoriesSinceBreak;
    }

    void OnSceneControllerChanged( SceneController sceneController )
    {
        if ( !( sceneController is MapController ) )
        {
            return;
        }

        int victoriesPerBreak = WebConfigParams.Instance.AdBreakVictories;
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
        // A victory count of zero or below disables breaks. With 3 per break, the return to the
        // map after the third win triggers one.
        if ( victoriesPerBreak <= 0 || victoriesSinceBreak < victoriesPerBreak || now - lastBreakDate < WebConfigParams.Instance.AdBreakCooldown )
        {
            return;
        }

        if ( AdManager.Instance.ShowAd( AdManager.Zone.VictoryBreak ) )
        {
            victoriesSinceBreak = 0;
            lastBreakDate = now;
        }
    }
}
