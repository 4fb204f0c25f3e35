/*
 * A battle HUD counter for weekly event kills. Awake subscribes to UnitKilled and shows one of
 * three icons chosen by the current season. Counting stops when the battle ends. At Halloween only
 * the two pumpkin types count, at Xmas nothing counts, and otherwise bandits and zombies count.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventZombiesCounter : MonoBehaviour
{
    [SerializeField]
    private TextV2 zombiesCounterText;

    [SerializeField]
    private Image commonIcon;

    [SerializeField]
    private Image xmasIcon;

    [SerializeField]
    private Image halloweenIcon;

    private int zombiesKilled = 0;

    public int ZombiesKilled
    {
        get
        {
            return this.zombiesKilled;
        }
        set
        {
            // The label is written before the field, so every change to the count also updates the
            // text.
            this.zombiesCounterText.text = value.ToString();
            this.zombiesKilled = value;
        }
    }

    private void Awake() 
    {
        Events.Instance.UnitKilled += this.OnUnitKilled;
        GameController.Instance.BattleEnded += OnBattleEnded;
        
        // Halloween is checked first, so it wins if both season checks were true.
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            this.commonIcon.gameObject.SetActive(false);
            this.halloweenIcon.gameObject.SetActive(true);
            this.xmasIcon.gameObject.SetActive(false);
        }
        else if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            this.commonIcon.gameObject.SetActive(false);
            this.halloweenIcon.gameObject.SetActive(false);
            this.xmasIcon.gameObject.SetActive(true);
        }
        else
        {
            this.commonIcon.gameObject.SetActive(true);
            this.halloweenIcon.gameObject.SetActive(false);
            this.xmasIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the UnitKilled handler is removed here. The BattleEnded subscription stays until
    /// OnDestroy.
    /// </summary>
    private void OnBattleEnded()
    {
        Events.Instance.UnitKilled -= this.OnUnitKilled;
    }
    
    private void OnUnitKilled(CommonUnitBehaviour behaviour)
    {
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            if (behaviour.CreatureType == CreatureTemplate.CreatureType.z_pumpkinNaked ||
                behaviour.CreatureType == CreatureTemplate.CreatureType.z_pumpkinNakedRun)
            {
                this.ZombiesKilled++;
            }

            // Non-pumpkin kills at Halloween fall through to this return and are never counted by
            // the default bandit and zombie rule.
            return;
        }

        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            return;
        }

        if (UnitsManager.IsBandit(behaviour.CreatureType) ||
            UnitsManager.IsZombie(behaviour.CreatureType))
        {
            this.ZombiesKilled++;
        }
    }

    private void OnDestroy()
    {
        // Removing an event handler that is already gone is a no-op, so this works whether or not
        // the battle ended first.
        OnBattleEnded();
        if(GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }
}
