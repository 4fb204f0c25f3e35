/*
 * Registers itself in the unit register while alive. CoMain plays the landing unless
 * SkipStartAnimation is set, reads heal amount and life time from the medkit upgrades, and heals
 * in ticks until time runs out or the battle leaves InProgress, then destroys itself, which
 * removes the registration.
 */
using System.Collections;
using UnityEngine;

// A medkit dropped on the road: after it lands it heals the units of its team around it for a while, then it is gone.
public class MedkitBehaviour : MonoBehaviour
{
    private const float HealRadius = 105f;
    private const float HealInterval = 1f;
    private const float LandingTime = 0.5f;

    [SerializeField] private Animator animator;

    public UnitTeam TeamForHealing { get; set; }

    public bool SkipStartAnimation { get; set; }

    public Vector2 XZ
    {
        get { return new Vector2(transform.position.x, transform.position.z); }
    }

    private void Start()
    {
        GameController.Instance.UnitRegister.Medkits.Add(this);
        StartCoroutine(CoMain());
    }

    private void OnDestroy()
    {
        // Skips removal when no GameController instance exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.Medkits.Remove(this);
        }
    }

    private IEnumerator CoMain()
    {
        if (!SkipStartAnimation)
        {
            animator.Play(ClipData.HashSpawn);
            yield return new WaitForSeconds(LandingTime);
        }

        animator.Play(ClipData.HashIdle);
        var upgrades = BattleItemUpgradeManager.Instance;
        int heal = (int)upgrades.GetParameterValue(CreatureTemplate.CreatureType.item_medkit, BattleItemUpgradeManager.UpgradeType.Healing);
        float lifeTime = upgrades.GetParameterValue(CreatureTemplate.CreatureType.item_medkit, BattleItemUpgradeManager.UpgradeType.LifeTime);

        float endTime = Time.fixedTime + lifeTime;
        // Heals at once, then about every second: a 5 s life time gives ticks near 0, 1, 2, 3 and
        // 4 s.
        while (Time.fixedTime < endTime && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
        {
            foreach (var unit in GameController.Instance.UnitRegister.GetUnits(TeamForHealing))
            {
                // Distance is on the XZ plane and compared squared, 105² = 11025, so no square
                // root; bases and dead units are skipped.
                if (unit.Type != UnitType.Base && !unit.IsDead && (unit.XZ - XZ).sqrMagnitude <= HealRadius * HealRadius)
                {
                    unit.Heal(heal);
                }
            }

            yield return new WaitForSeconds(HealInterval);
        }

        Destroy(gameObject);
    }
}
