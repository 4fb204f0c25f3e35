/*
 * Shows the egg in state "Egg0" from Awake. When a battle starts, it finds the first right-side
 * unit that is a CephalopodaBehaviour and counts that boss's ultimate strikes. From the second
 * strike onward it switches the egg to "Egg1".
 */
using System.Linq;
using UnityEngine;

public class FxCephalopodaEggs : MonoBehaviour
{
    [SerializeField]
    private Animator eggAnimator;

    private int ultsCount;

    private void Awake()
    {
        Events.Instance.BattleStart += OnBattleStart;
        eggAnimator.Play("Egg0");
    }

    private void OnDestroy()
    {
        Events.Instance.BattleStart -= OnBattleStart;
    }

    private void OnBattleStart(int missionId)
    {
        // If no right-side unit is a CephalopodaBehaviour, the cast gives null and the egg stays
        // in "Egg0".
        var boss = GameController.Instance.UnitRegister.RightUnits.FirstOrDefault(x => x is CephalopodaBehaviour) as CephalopodaBehaviour;
        if (boss != null)
        {
            boss.UltimateStrike += Boss_UltimateStrike;
        }
    }

    private void Boss_UltimateStrike()
    {
        ultsCount++;
        // The second strike and every later one replay "Egg1".
        if (ultsCount >= 2)
        {
            eggAnimator.Play("Egg1");
        }
    }
}
