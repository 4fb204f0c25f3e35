/*
 * Holds the barricade levels in AddLevel order plus a 1-based current level. The per-level getters
 * clamp to the last level once the current level runs past the list. GetReward pays only for
 * levels above WeeklyEventManager's passed count for the current event, and it resets that count
 * when the event id changes. NextLevel records a new pass, then advances the level and raises
 * BarricadeLevelUpped.
 */
using System.Collections.Generic;

public class WeeklyEventBarricadeLevelsStorage {

    public delegate void BarricadeLevelDelegate(int level);

    private List<WeeklyEventBarricadeLevel> levels ;

    private int currentLevel = 1;

    public WeeklyEventBarricadeLevelsStorage() {
        levels = new List<WeeklyEventBarricadeLevel>();
    }

    /// <summary>
    /// The empty delegate means raising the event never hits a null invocation list.
    /// </summary>
    public event BarricadeLevelDelegate BarricadeLevelUpped = delegate { };

    public int CurrentLevel {
        get {
            return currentLevel;
        }
        private set { 
            // Only this setter raises the event. ResetLevel writes the field directly, so
            // resetting raises nothing.
            currentLevel = value;
            BarricadeLevelUpped(currentLevel);
        }
    }

    public void ResetLevel() {
        currentLevel = 1;
    }

    public string GetReward()
    {
        if (WeeklyEventManager.Instance.EventData.CurrentEventId !=
            WeeklyEventManager.Instance.BarricadeLevelsPassedEventId)
        {
            WeeklyEventManager.Instance.BarricadeLevelsPassedEventId = WeeklyEventManager.Instance.EventData.CurrentEventId;
            WeeklyEventManager.Instance.BarricadeLevelsPassed = 0;
        }

        // With BarricadeLevelsPassed 2 and 5 levels, current level 3 returns level 3's reward,
        // level 2 returns null (already paid), and level 6 returns null (past the list).
        return currentLevel > WeeklyEventManager.Instance.BarricadeLevelsPassed && currentLevel <= levels.Count
            ? this.GetCurrentLevelData().Reward
            : null;
    }

    public void NextLevel()
    {
        // A pass is counted only when the current level beats the best so far, so replaying a
        // lower level does not raise the count.
        if (currentLevel > WeeklyEventManager.Instance.BarricadeLevelsPassed)
        {
            WeeklyEventManager.Instance.BarricadeLevelsPassed++;
        }

        this.CurrentLevel++;
    }

    WeeklyEventBarricadeLevel GetCurrentLevelData()
    {
        // With 3 levels, current level 5 reads index 2 and current level 2 reads index 1. An empty
        // list gives index -1 and throws.
        return levels[currentLevel > levels.Count ? levels.Count - 1 : currentLevel - 1];
    }

    public string GetWave()
    {
        return GetCurrentLevelData().Wave;
    }
        
    public int GetBillCooldown() {
        return GetCurrentLevelData().BanditBillCooldown;
    }


    public int GetBillDamage() {
        return this.GetCurrentLevelData().BanditBillDamage;
    }

    public int GetBillShootingDuration() {
        return this.GetCurrentLevelData().BanditBillShootingDuration;
    }

    public void AddLevel(Dictionary<string, object> levelEntry)
    {
        levels.Add(WeeklyEventBarricadeLevel.Parse(levelEntry));
    }

    public int GetBarricadeHP()
    {
        return this.GetCurrentLevelData().BaseHP;
    }
}
