/*
 * Builds all of the menu's wiring once, in Awake. Each switch copies its value from the local
 * save, or from the Unity ads manager, into its toggle and writes it back on every change. The
 * fail-IAP button raises a saved counter and relabels itself, and the remaining buttons crash
 * natively or open a debug window. Nothing is read again after Awake, so a value changed elsewhere
 * while the menu is open is not shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The debug menu (from the profile menu): the device's debug switches, the fake ads and the IAP validation fails, a native
// crash, and the debug windows. Its panels (currency, boxes, local time, time boxes, units) are its children and run themselves.
public class DebugMenu : WindowMenu
{
	[SerializeField] private Toggle toggleProductionConfig;
	[SerializeField] private Toggle toggleTimeFromDevice;
	[SerializeField] private Toggle toggleDebugEffects;
	[SerializeField] private Toggle toggleDebugVideoZone;
	[SerializeField] private Toggle toggleImmortalBases;
	[SerializeField] private Toggle toggleSimulation;
	[SerializeField] private Toggle toggleUnitStats;
	[SerializeField] private Toggle toggleFakeAdZones;
	[SerializeField] private Button buttonFailIAPValidation;
	[SerializeField] private TextV2 labelFailIAPValidation;
	[SerializeField] private Button buttonCrash;
	[SerializeField] private Button buttonRewards;
	[SerializeField] private Button buttonDiscounts;
	[SerializeField] private Button buttonWeeklyEvent;
	[SerializeField] private DebugMenuRewards rewardsPrefab;
	[SerializeField] private DebugMenuDiscounts discountsPrefab;
	[SerializeField] private WeeklyEventDebugMenu weeklyEventPrefab;

	protected override void Awake()
	{
		base.Awake();

		// Closing only raises the closed event; there is nothing to save here, since each toggle
		// has already written its value.
		FullscreenCloseButtonClicked.AddListener(() => RaiseMenuClosed());

		var save = Settings.Instance.LocalSave;
		Bind(toggleProductionConfig, save.UseProductionConfig, v => save.UseProductionConfig = v);
		Bind(toggleTimeFromDevice, save.IsTimeFromDeviceOn, v => save.IsTimeFromDeviceOn = v);
		Bind(toggleDebugEffects, save.IsDebugEffectsOn, v => save.IsDebugEffectsOn = v);
		Bind(toggleDebugVideoZone, save.IsDebugVideoZoneOn, v => save.IsDebugVideoZoneOn = v);
		Bind(toggleImmortalBases, save.IsImmortalBasesOn, v => save.IsImmortalBasesOn = v);
		Bind(toggleSimulation, save.DebugSimulation, v => save.DebugSimulation = v);
		Bind(toggleUnitStats, save.DebugUnitStatsEnabled, v => save.DebugUnitStatsEnabled = v);

		var unityAds = AdManager.Instance.UnityAdsManager;
		// The fake ad zones toggle exists only when there is a Unity ads manager; without one it
		// is hidden and left unbound.
		toggleFakeAdZones.gameObject.SetActive(unityAds != null);
		if (unityAds != null)
		{
			Bind(toggleFakeAdZones, unityAds.IsFakeAdZonesOn, v => unityAds.IsFakeAdZonesOn = v);
		}

		buttonFailIAPValidation.onClick.AddListener(OnFailIAPValidationClicked);
		// The method group binds to the NativeCrash instance read here in Awake, not at click
		// time.
		buttonCrash.onClick.AddListener(NativeCrash.Instance.Crash);
		// Each click makes a new window beside this menu, under its parent, so destroying the menu
		// does not destroy the window with it.
		buttonRewards.onClick.AddListener(() => Instantiate(rewardsPrefab, transform.parent, false));
		buttonDiscounts.onClick.AddListener(() => Instantiate(discountsPrefab, transform.parent, false));
		buttonWeeklyEvent.onClick.AddListener(() => Instantiate(weeklyEventPrefab, transform.parent, false));
		RefreshFailIAPValidation();
	}

	private static void Bind(Toggle toggle, bool value, Action<bool> setter)
	{
		// The value is set before the listener is added, so this first assignment does not call
		// the setter back.
		toggle.isOn = value;
		toggle.onValueChanged.AddListener(v => setter(v));
	}

	private void OnFailIAPValidationClicked()
	{
		// Each click adds one: after two clicks from zero, the label reads FAIL IAP VALIDATION: 2.
		Settings.Instance.LocalSave.FailIAPValidationCounter++;
		RefreshFailIAPValidation();
	}

	private void RefreshFailIAPValidation()
	{
		labelFailIAPValidation.text = "FAIL IAP VALIDATION: " + Settings.Instance.LocalSave.FailIAPValidationCounter;
	}
}
