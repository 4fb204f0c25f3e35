/*
 * Runs a timed refill of one currency. The last claim time is stored on the server saver; the
 * cooldown and amount come from config. Call Init, then SetupConfigValues once, then use
 * IsReadyToClaim, GetTimeLeft and TryClaim, which compare lastClaimTime plus cooldown with the
 * NTP-based date.
 */
using System;
using SaveGame;

public class RestoreCurrency
{
    private DateTime lastClaimTime;
    private TimeSpan? cooldown;
    private int? restoreAmount;

    public InGameCurrencies Currency { get; private set; }

    private string GetPrefix()
    {
        return "RestoreCurrency." + Currency + ".";
    }

    public void Init(InGameCurrencies currency)
    {
        Currency = currency;
        Clear();
    }

    public void Clear()
    {
        cooldown = null;
        restoreAmount = null;
    }

    public void Save(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(GetPrefix() + "lastClaimTime", lastClaimTime);
    }

    public void Load(ILoader loaderLocal, ILoader loaderServer)
    {
        // A currency that has never been claimed loads DateTime.MinValue, so it is ready as soon
        // as a cooldown is set.
        lastClaimTime = loaderServer.LoadItem(GetPrefix() + "lastClaimTime", DateTime.MinValue);
    }

    public void SetupConfigValues(TimeSpan cooldown, int restoreAmount)
    {
        // A second setup throws. Clear resets cooldown to null, which allows setup to run again.
        if (this.cooldown != null)
            throw new Exception("RestoreCurrency. SetupConfigValues already performed for: " + Currency);

        this.cooldown = cooldown;
        this.restoreAmount = restoreAmount;
    }

    public bool IsReadyToClaim()
    {
        // Lifted nullable addition: a null cooldown gives null, so the currency is never ready
        // before setup. Example: claimed at 10:00 with a 30-minute cooldown, it is ready from
        // 10:30.
        DateTime? result = lastClaimTime + cooldown;
        return result != null && result <= ConfigAndDateLoader.Instance.NTPBasedDate;
    }

    public TimeSpan GetTimeLeft()
    {
        if (IsReadyToClaim())
            return TimeSpan.Zero;
        // Needs SetupConfigValues to have run, because cooldown.Value throws on null.
        return lastClaimTime + cooldown.Value - ConfigAndDateLoader.Instance.NTPBasedDate;
    }

    public void TryClaim()
    {
        if (!IsReadyToClaim())
            return;

        // The claim time is stamped before the currency is added, so the next cooldown starts now.
        lastClaimTime = ConfigAndDateLoader.Instance.NTPBasedDate;
        MoneyManager.Instance.AddCurrency(Currency, restoreAmount.Value);
    }
}
