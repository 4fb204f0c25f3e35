/*
 * A singleton holds one amount per currency plus a stash: the part already credited but not yet
 * shown, so the visual amount is the amount minus the stash. AddCurrency and RemoveCorpse-style
 * changes are not used here; AddCurrency and RemoveCurrency change both real and visual totals and
 * fire both events. AddCurrencyToStash fires only the real event, and Init releases the whole
 * stash to the visual side on every scene controller change. Only real amounts are saved, to the
 * server saver. The stash is cleared on load, so a loaded game shows everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;

// The player's currencies: amounts, the stash not yet shown, their events and saving.
public class MoneyManager : ISaveable
{
    /// <summary>
    /// VisibleCurrencies leaves these currencies out.
    /// </summary>
    private static readonly InGameCurrencies[] InvisibleCurrencies = { InGameCurrencies.Badges, InGameCurrencies.Tickets, InGameCurrencies.EC };

    private static MoneyManager instance = new MoneyManager();

    private InGameCurrenciesList amounts = new InGameCurrenciesList();
    private InGameCurrenciesList stash = new InGameCurrenciesList();
    private RestoreCurrency spinsRestore = new RestoreCurrency();

    private MoneyManager()
    {
        // Each currency starts with a no-op handler, so the events can be invoked without null
        // checks and subscribers add themselves with +=.
        CurrencyChanged = AllCurrencies.ToDictionary(c => c, c => new Action<int, int>((current, delta) => { }));
        CurrencyVisualChanged = AllCurrencies.ToDictionary(c => c, c => new Action<int, int>((current, delta) => { }));
        spinsRestore.Init(InGameCurrencies.Spins);
    }

    public static MoneyManager Instance
    {
        get { return instance; }
    }

    public static IEnumerable<InGameCurrencies> AllCurrencies
    {
        get
        {
            // Yields every enum value from Coins up to, but not including, Count; the event
            // dictionaries are built from the same range.
            for (var c = InGameCurrencies.Coins; c < InGameCurrencies.Count; c++)
                yield return c;
        }
    }

    public IEnumerable<InGameCurrencies> VisibleCurrencies
    {
        get { return AllCurrencies.Where(c => !IsCurrencyInvisible(c)); }
    }

    public IEnumerable<InGameCurrencies> VisibleCurrenciesExceptSpins
    {
        get { return VisibleCurrencies.Where(c => c != InGameCurrencies.Spins); }
    }

    // (current amount, delta)
    public Dictionary<InGameCurrencies, Action<int, int>> CurrencyChanged { get; private set; }

    public Dictionary<InGameCurrencies, Action<int, int>> CurrencyVisualChanged { get; private set; }

    public int Coins
    {
        get { return CurrencyAmount(InGameCurrencies.Coins); }
    }

    public void Init()
    {
        Game.Instance.SceneControllerChanged += c =>
        {
            foreach (var currency in AllCurrencies)
                AddCurrencyFromStash(currency, stash[currency]);
        };
        // Spins are restored over time, and a claim is attempted each time the NTP date changes.
        ConfigAndDateLoader.Instance.NTPDateChanged += date => spinsRestore.TryClaim();
    }

    public bool IsCurrencyInvisible(InGameCurrencies currency)
    {
        return InvisibleCurrencies.Contains(currency);
    }

    public int CurrencyAmount(InGameCurrencies currency)
    {
        return amounts[currency];
    }

    public int CurrencyVisualAmount(InGameCurrencies currency)
    {
        // For example, an amount of 100 with 30 stashed shows 70 until the stash is released.
        return amounts[currency] - stash[currency];
    }

    public RestoreCurrency GetRestoreCurrency(InGameCurrencies currency)
    {
        // Spins are the only currency with a restore; asking for any other currency throws.
        if (currency != InGameCurrencies.Spins)
            throw new ArgumentException("No restore for " + currency);
        return spinsRestore;
    }

    public void AddCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        // A negative amount is rejected here rather than treated as a removal.
        if (amount < 0)
            throw new ArgumentException("AddCurrency, negative amount " + amount);

        amounts[currency] += amount;
        CurrencyChanged[currency](amounts[currency], amount);
        CurrencyVisualChanged[currency](CurrencyVisualAmount(currency), amount);
    }

    public void RemoveCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        // Removing more than is held throws before anything changes.
        if (amount < 0 || amount > amounts[currency])
            throw new InvalidOperationException(string.Format("RemoveCurrency {0} {1}, have {2}", currency, amount, amounts[currency]));

        amounts[currency] -= amount;
        // The stash is capped to the new amount so the visual amount never drops below zero. With
        // an amount of 50 and a stash of 40, removing 30 leaves an amount of 20, a stash of 20 and
        // a visual amount of 0.
        if (stash[currency] > amounts[currency])
            stash[currency] = amounts[currency];
        CurrencyChanged[currency](amounts[currency], -amount);
        CurrencyVisualChanged[currency](CurrencyVisualAmount(currency), -amount);
    }

    public void AddCurrencyToStash(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;

        amounts[currency] += amount;
        stash[currency] += amount;
        CurrencyChanged[currency](amounts[currency], amount);
    }

    public void AddCurrencyFromStash(InGameCurrencies currency, int amount)
    {
        // Releases at most what is stashed: with 30 stashed, a request for 50 releases 30 and the
        // visual amount rises by 30.
        amount = Math.Min(amount, stash[currency]);
        if (amount <= 0)
            return;

        stash[currency] -= amount;
        CurrencyVisualChanged[currency](CurrencyVisualAmount(currency), amount);
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        foreach (var currency in AllCurrencies)
            saverServer.SaveItem("MoneyManager." + currency, amounts[currency]);
        spinsRestore.Save(saverLocal, saverServer);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        amounts.Clear();
        stash.Clear();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        foreach (var currency in AllCurrencies)
            amounts[currency] = loaderServer.LoadItem("MoneyManager." + currency, 0);
        spinsRestore.Load(loaderLocal, loaderServer);
        // After loading, the restore state is cleared and then configured from the web config's
        // minutes and amount.
        spinsRestore.Clear();
        spinsRestore.SetupConfigValues(TimeSpan.FromMinutes(WebConfigParams.Instance.SpinsRestoreMinutes), WebConfigParams.Instance.SpinsRestoreAmount);
    }
}
