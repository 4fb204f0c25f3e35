/*
 * Answers, per balloon kind, whether the map should show it. Each Need method joins a "tutorial
 * not passed" check from TutorialStorage with a can-do check from UnitsManager or
 * UnitUpgradeManager, and reads both afresh on every call. The constructor subscribes to tutorial,
 * coin, unit-claim and unit-upgrade events; each handler only raises StateChanged, so listeners
 * call the Need methods again. Dispose removes the same four handlers, so an instance keeps
 * raising StateChanged until it is disposed.
 */
using System;

// Whether the map's tutorial balloons on the units (buy, upgrade, change stats) are wanted: while their tutorial
// is not passed and the player can do what they show. StateChanged tells the balloons to check again.
public class UnitUpgradeBalloonController : IDisposable
{
    /// <summary>
    /// Starts with an empty handler, so the handlers below can raise it without a null check.
    /// </summary>
    public event Action StateChanged = () => { };

    public UnitUpgradeBalloonController()
    {
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;
        UnitsManager.Instance.UnitClaimed += OnUnitClaimed;
        UnitUpgradeManager.Instance.UnitUpgraded += OnUnitUpgraded;
    }

    public void Dispose()
    {
        TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
        UnitsManager.Instance.UnitClaimed -= OnUnitClaimed;
        UnitUpgradeManager.Instance.UnitUpgraded -= OnUnitUpgraded;
    }

    private static bool IsPassed(string tutorial)
    {
        return TutorialStorage.Instance.IsTutorialPassed(tutorial);
    }

    public bool NeedBuyBalloonForAnyHumanPerson()
    {
        return !IsPassed(TutorialStorage.TutorialBuyUnit) && UnitsManager.Instance.CanBuyAnyHumanPersonRankTaken;
    }

    public bool NeedBuyBalloonForHumanPerson(CreatureTemplate.CreatureType unitId)
    {
        return !IsPassed(TutorialStorage.TutorialBuyUnit) && UnitsManager.Instance.CanBuyHumanPersonRankTaken(unitId);
    }

    /// <summary>
    /// Unlike the buy checks, this one first tests that the unit is a human person, and asks about
    /// upgrade resources only if it is.
    /// </summary>
    public bool NeedUpgradeBalloonForHumanPerson(CreatureTemplate.CreatureType unitId)
    {
        return !IsPassed(TutorialStorage.TutorialUnitsUpgrade) && UnitsManager.IsHumanPerson(unitId)
            && UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(unitId);
    }

    public bool NeedUnitChangeStatBalloonForAnyHumanPerson()
    {
        return !IsPassed(TutorialStorage.TutorialChangeUnitStats) && UnitsManager.Instance.CanResetAnyHumanPersonStats;
    }

    private void OnTutorialPassed(string tutorial)
    {
        StateChanged();
    }

    /// <summary>
    /// Amount and delta are ignored: any coin change, up or down, may change what the player can
    /// afford.
    /// </summary>
    private void OnCoinsChanged(int amount, int delta)
    {
        StateChanged();
    }

    private void OnUnitClaimed(CreatureTemplate.CreatureType unit)
    {
        StateChanged();
    }

    private void OnUnitUpgraded(object sender, UnitUpgradeManager.UnitUpgradedEventArgs e)
    {
        StateChanged();
    }
}
