/*
 * Drives the debug menu through its serialized controls, read with Host.Field reflection, and
 * checks each tap's effect on the money, settings and units singletons. Baselines are read before
 * the taps, so the checks compare differences rather than fixed balances. Host.Relaunch then
 * reloads the same save folder and confirms that the settings changes persisted.
 */
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugMenuTests
{
    // The profile's debug button opens the debug menu: its currency panel adds coins, then spins; its switches are
    // the device's debug settings; its units panel upgrades a unit; the IAP validation fails are counted. All kept.
    [Fact]
    public void TheDebugMenuDoesWhatItsButtonsSay()
    {
        // The data path is kept so that Host.Relaunch reopens the same save folder at the end.
        var dataPath = Host.StartToMap();
        var profile = Host.OpenProfile();
        Host.Field<Button>(profile, "buttonFeedback").onClick.Invoke();
        var debug = Assert.IsType<DebugMenu>(MenuManager.Instance.CurrentMenu);
        Engine.RunFrame();

        // Balances are read before any tap, so the later checks hold whatever the starting amounts
        // are.
        var coins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);
        var spins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Spins);
        var currency = debug.GetComponentInChildren<DebugMenuCurrency>();
        // Before the switch the panel adds to coins. After it, the same button adds to spins, so
        // starting coins of 250 end at 1250.
        Host.Field<Button>(currency, "currencyAddMany").onClick.Invoke();
        Host.Field<Button>(currency, "currencySwitch").onClick.Invoke();
        Assert.Equal("Spins", Host.Field<TextV2>(currency, "currencySwitchLabel").text);
        Host.Field<Button>(currency, "currencyAddMany").onClick.Invoke();
        Assert.Equal(coins + 1000, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins));
        Assert.Equal(spins + 1000, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Spins));
        // After the switch the count label shows the selected currency, which is spins.
        Assert.Equal((spins + 1000).ToString(), Host.Field<TextV2>(currency, "currencyCount").text);

        Host.Field<Toggle>(debug, "toggleTimeFromDevice").isOn = true;
        Assert.True(Settings.Instance.LocalSave.IsTimeFromDeviceOn);
        Assert.False(Host.Field<Toggle>(debug, "toggleFakeAdZones").gameObject.activeSelf);
        Host.Field<Button>(debug, "buttonFailIAPValidation").onClick.Invoke();
        // A single press brings the counter to 1, and the relaunch below expects that same 1 from
        // the save.
        Assert.Equal("FAIL IAP VALIDATION: 1", Host.Field<TextV2>(debug, "labelFailIAPValidation").text);

        var unit = debug.GetComponentInChildren<DebugMenuUnitsPanel>();
        // The level is read as text and parsed, so a label of "3" must read "4" after one upgrade.
        var level = Host.Field<TextV2>(unit, "unitLvl").text;
        Host.Field<Button>(unit, "upgradeButton").onClick.Invoke();
        Assert.Equal((int.Parse(level) + 1).ToString(), Host.Field<TextV2>(unit, "unitLvl").text);

        // The lambda runs in the new launch and reads only the singletons that the reloaded game
        // made from the save.
        Host.Relaunch(dataPath, () =>
        {
            Assert.True(Settings.Instance.LocalSave.IsTimeFromDeviceOn);
            Assert.Equal(1, Settings.Instance.LocalSave.FailIAPValidationCounter);
        });
    }
}
