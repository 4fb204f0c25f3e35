using UnityEngine;

// Reports the player's achievements to the platform's social service (Game Center, Google Play Games); an achievement
// that the service did not take is reported again on its next post.
public class AchievementService
{
    private const string ReportedKeyPrefix = "AchievementService.Reported.";

    private static readonly AchievementService instance = new AchievementService();

    public static AchievementService Instance
    {
        get { return instance; }
    }

    public bool IsFeatureEnabled
    {
        get { return Utils.Platform.IsAndroid || Utils.Platform.IsIOS; }
    }

    public void Post(Achievement achievement, int steps = 1)
    {
        var key = ReportedKeyPrefix + achievement;
        if (!IsFeatureEnabled || steps <= 0 || PlayerPrefs.GetInt(key, 0) != 0)
            return;

        Social.ReportProgress("achievement_" + achievement, 100.0, success =>
        {
            if (!success)
                return;

            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
        });
    }

    public void Show()
    {
        Social.ShowAchievementsUI();
    }
}
