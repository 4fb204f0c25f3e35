/*
 * Keeps a one-way flag saying the badge bar should be shown, and saves it to the server saver.
 * Init must be called once to subscribe to two sources: badge currency visual changes and units
 * becoming buyable for badges. The first event from either source sets the flag and raises
 * NeedShowBadgeBarEvent; later events do nothing.
 */
using System;
using SaveGame;
using UnityEngine;

class BadgeBarShowingController : ISaveable
{
    private static BadgeBarShowingController instance = new BadgeBarShowingController();

    public BadgeBarShowingController()
    {        
    }

    public event Action NeedShowBadgeBarEvent = delegate{};

    public static BadgeBarShowingController Instance
    {
        get
        {
            return instance;
        }
    }

    public bool NeedShowBadgeBar { get; private set; }

    public void Init()
    {
        MoneyManager.Instance.CurrencyVisualChanged[InGameCurrencies.Badges] += SetShowBarFromMoneyManager;
        UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[InGameCurrencies.Badges] += SetShowBarFromUnitsManager;
    }

    private void SetShowBarFromMoneyManager(int current, int delta)
    {
        SetShowBar();
    }

    private void SetShowBarFromUnitsManager()
    {
        SetShowBar();
    }

    private void SetShowBar()
    {
        // The event fires only when the flag goes from false to true. Nothing here sets it back to
        // false except loading a saved false value.
        if (!NeedShowBadgeBar)
        {
            NeedShowBadgeBar = true;
            NeedShowBadgeBarEvent();
        }
   }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        NeedShowBadgeBar = loaderServer.LoadItem("BadgeBar.NeedShowBar", false);
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("BadgeBar.NeedShowBar", NeedShowBadgeBar);
    }
}
