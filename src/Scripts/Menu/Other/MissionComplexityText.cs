using UnityEngine;

// The kind of a mission under its name: a boss, a side mission or a plain one.
public class MissionComplexityText : MonoBehaviour
{
    public enum Format
    {
        BattleMenus,
        EnterTheBattleMenu
    }

    [SerializeField] private TextV2 text;

    public void InitForMission(MissionInfo mission, Format format)
    {
        string complexity;
        if (MissionsStorage.Instance.IsBossMission(mission))
            complexity = "boss";
        else if (mission.IsAdditional)
            complexity = "side";
        else
            complexity = "normal";

        var textKey = format == Format.BattleMenus ? "gui.mission.complexity." : "gui.mission.complexity.short.";
        text.text = LocalizationManager.Instance.Get(textKey + complexity);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
