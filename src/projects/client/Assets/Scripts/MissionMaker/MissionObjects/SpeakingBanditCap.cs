/*
 * Bandit cap mission object. In the editor it shows a mirrored preview sprite on a unit instance.
 * In game it cancels the start wave and spawns a b_cap with no random bonus. Two seconds later it
 * speaks a line and posts the MeetRobber achievement if the cap is still alive. ConvertToInfo
 * saves the name "BanditCap" and the unit's rounded x and z.
 */
using UnityEngine;
using System.Collections;
using MovementEffects;

public class SpeakingBanditCap : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private Sprite preview;

    [SerializeField]
    private BattleUnit unitPrefab;

    private CommonHumanBehaviour capBehaviour;

    public MissionInfo.MissionObject ConvertToInfo()
    {
        var temp = new MissionInfo.MissionObject();
        temp.Name = "BanditCap";
        var unit = GetComponentInChildren<BattleUnit>();
        // The holder's offset is folded into the child unit, with its y doubled into z, and the
        // holder goes back to zero. A holder at (4, 3) adds 4 to x and 6 to z.
        if (transform.position.x != 0 || transform.position.y != 0)
        {
            unit.transform.position += new Vector3(this.transform.position.x, 0, this.transform.position.y / 0.5f);
            this.transform.position = Vector3.zero;
        }
        temp.X = Mathf.RoundToInt(unit.transform.position.x);
        temp.Z = Mathf.RoundToInt(unit.transform.position.z);
        return temp;
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        var unit = Instantiate(unitPrefab, this.transform);
        unit.transform.position = new Vector3(configData.X, 0, configData.Z);
        unit.Animator.GetComponent<SpriteRenderer>().sprite = this.preview;
        unit.SpriteScale = new Vector3(-1, 1, 1);
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        GameController.Instance.ZombieSpawner.CancelStartWave();
        var unitType = CreatureTemplate.CreatureType.b_cap;
        capBehaviour = GameController.Instance.ZombieSpawner.SpawnUnit(unitType,
            configData.X, configData.Z, -1, Colors.DefaultUnitColor) as CommonHumanBehaviour;
        // Clearing the bonus and then updating the visual keeps the cap's look in step with having
        // no bonus.
        capBehaviour.Randomizer.ChangeCurrentBonus(UnitRandomizer.Bonus.None);
        capBehaviour.Randomizer.UpdateVisualBonusEffect();
        StartCoroutine(DelayedSpeak());
    }

    IEnumerator DelayedSpeak()
    {
        yield return new WaitForSeconds(2);
        // If the cap is gone or died within the 2 seconds, there is no speech and no achievement.
        if (capBehaviour == null || capBehaviour.IsDead)
        {
            yield break;
        }
        capBehaviour.SpawnBalloon(UnitReplics.ReplicType.BanditYouShellNotPass, true);
        AchievementService.Instance.Post(Achievement.MeetRobber, 1);
    }
}
