/*
 * Debug panel that shows the balance of one selected in-game currency and lets a tester add to it
 * or remove from it. The selection is read from the local save in Awake, cycled by the switch
 * button and written back on every switch. While the panel is enabled it listens to MoneyManager
 * change events for every currency, and each button handler also redraws the label, amount and
 * icon through Refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuCurrency : MonoBehaviour
{
	[SerializeField] private Button currencyRemove;
	[SerializeField] private Button currencyAdd;
	[SerializeField] private Button currencyAddMany;
	
	[SerializeField] private Button currencySwitch;
	[SerializeField] private TextV2 currencySwitchLabel;
	[SerializeField] private TextV2 currencyCount;
	[SerializeField] private Image currencyImage;

	private InGameCurrencies currentCurrency;
	
	/// <summary>
	/// Load runs before the handlers are attached, so currentCurrency is already set when any click
	/// or Refresh arrives.
	/// </summary>
	private void Awake()
	{
		Load();
		// RepeatButton components are added at runtime. Each Clicked event passes a repeat count,
		// which the handlers turn into an amount through RepeatButton.GetRepeatMultiplier with the
		// values 10 and 20.
		currencyAdd.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddClicked;
		currencyRemove.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveClicked;
		currencyAddMany.onClick.AddListener(OnButtonAddManyClicked);
		currencySwitch.onClick.AddListener(OnSwitchClicked);
	}

	private void OnEnable()
	{
		foreach (var currency in MoneyManager.AllCurrencies)
		{
			var currency1 = currency;
			// The panel subscribes to every currency, not only the selected one, so any balance
			// change triggers a Refresh.
			MoneyManager.Instance.CurrencyChanged[currency1] += OnCurrencyChanged;
		}
			
		Refresh();
	}

	private void OnDisable()
	{
		foreach (var currency in MoneyManager.AllCurrencies)
		{
			var currency1 = currency;
			// Mirrors the subscriptions made in OnEnable, so a disabled panel receives no currency
			// events.
			MoneyManager.Instance.CurrencyChanged[currency1] -= OnCurrencyChanged;
		}
	}

	private void OnCurrencyChanged(int arg1, int arg2)
	{
		Refresh();
	}

	private void Load()
	{
		var currencyStr = Settings.Instance.LocalSave.LastDebugCurrencySelected;
		// Falls back to Coins when nothing was saved yet. A saved name that Enum.Parse rejects
		// throws, and is logged and also replaced by Coins.
		if (string.IsNullOrEmpty(currencyStr))
		{
			currentCurrency = InGameCurrencies.Coins;
		}
		else
		{
			try
			{
				currentCurrency = (InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), currencyStr);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Failed to parse currency: "+e.Message + " ;currencyStr: " + currencyStr);
				currentCurrency = InGameCurrencies.Coins;
			}
			
		}
	}

	private void Refresh()
	{
		currencySwitchLabel.text = currentCurrency.ToString();
		currencyCount.text = MoneyManager.Instance.CurrencyAmount(currentCurrency).ToString();
		currencyImage.sprite = MenuManager.Instance.FlyingMoney.GetIcon_Currency(currentCurrency);
		currencyImage.SetNativeSize();
	}
	
	private void OnButtonAddClicked(int repeatCount)
	{
		MoneyManager.Instance.AddCurrency(currentCurrency, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
		
		Refresh();
	}
	
	private void OnButtonRemoveClicked(int repeatCount)
	{
		var available = MoneyManager.Instance.CurrencyAmount(currentCurrency);
		// Math.Min keeps a removal from going past the current balance. For example, with a
		// balance of 4 and a multiplier of 10, only 4 is removed.
		var toRemove = Math.Min(available, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
		MoneyManager.Instance.RemoveCurrency(currentCurrency, toRemove);
		
		Refresh();
	}

	private void OnButtonAddManyClicked()
	{
		MoneyManager.Instance.AddCurrency(currentCurrency, 1000);
		
		Refresh();
	}

	private void OnSwitchClicked()
	{
		var index = (int)currentCurrency;
		index++;
		// Steps through underlying values 0, 1, 2 and wraps back to 0, so only the first three
		// enum values can be selected here.
		if (index >= 3)
		{
			index = 0;
		}

		currentCurrency = (InGameCurrencies)index;
		// Stores the enum name, which is the form Load parses back on the next Awake.
		Settings.Instance.LocalSave.LastDebugCurrencySelected = currentCurrency.ToString();
		Refresh();
	}
}
