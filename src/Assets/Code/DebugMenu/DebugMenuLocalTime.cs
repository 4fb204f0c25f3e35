/*
 * Debug panel for shifting the game's time. Hour and minute buttons change DebugLocalTimeOffset,
 * the offset buttons change DebugTimeZoneOffset by whole hours, and a toggle turns debug time on
 * or off, all stored in the local save. The labels are redrawn after each button press, and also
 * once per real-time second by a coroutine that runs as long as the component does.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuLocalTime : MonoBehaviour
{
	[SerializeField] private TextV2 labelActive;
	[SerializeField] private TextV2 labelTimeNtp;
	[SerializeField] private TextV2 labelTimeLocal;
	[SerializeField] private TextV2 labelOffset;
	[SerializeField] private Button addHour;
	[SerializeField] private Button removeHour;
	[SerializeField] private Button addOffset;
	[SerializeField] private Button removeOffset;
	[SerializeField] private Button buttonActivate;
	[SerializeField] private Button addMin;
	[SerializeField] private Button removeMin;

	private void Awake()
	{
		addHour.onClick.AddListener(OnHourAdd);
		removeHour.onClick.AddListener(OnHourRemove);
		addOffset.onClick.AddListener(OnAddOffset);
		removeOffset.onClick.AddListener(OnRemoveOffset);
		buttonActivate.onClick.AddListener(OnActivateClick);
		addMin.onClick.AddListener(OnAddMinClick);
		removeMin.onClick.AddListener(OnRemoveMinClick);

		Refresh();
		StartCoroutine(CoRefresh());
	}

	private IEnumerator CoRefresh()
	{
		while (true)
		{
			// WaitForSecondsRealtime ignores Time.timeScale, so the clock labels keep updating
			// while the game is paused or slowed.
			yield return new WaitForSecondsRealtime(1f);
			Refresh();
		}
	}

	private void OnActivateClick()
	{
		// Turning debug time on calls TimeManager.ActivateDebug. Turning it off quits the
		// application instead of reverting in place.
		Settings.Instance.LocalSave.DebugLocalTimeActive = !Settings.Instance.LocalSave.DebugLocalTimeActive;
		Refresh();
		if (Settings.Instance.LocalSave.DebugLocalTimeActive)
		{
			TimeManager.ActivateDebug();
		}
		else
		{
			Application.Quit();
		}
	}

	private void OnRemoveOffset()
	{
		Settings.Instance.LocalSave.DebugTimeZoneOffset -= TimeSpan.FromHours(1);
		Refresh();
	}
	
	private void OnAddOffset()
	{
		Settings.Instance.LocalSave.DebugTimeZoneOffset += TimeSpan.FromHours(1);
		Refresh();
	}

	private void OnHourRemove()
	{
		Settings.Instance.LocalSave.DebugLocalTimeOffset -= TimeSpan.FromHours(1);
		Refresh();
	}

	private void OnHourAdd()
	{
		Settings.Instance.LocalSave.DebugLocalTimeOffset += TimeSpan.FromHours(1);
		Refresh();
	}

	private void OnRemoveMinClick()
	{
		Settings.Instance.LocalSave.DebugLocalTimeOffset -= TimeSpan.FromMinutes(1);
		Refresh();
	}
	private void OnAddMinClick()
	{
		Settings.Instance.LocalSave.DebugLocalTimeOffset += TimeSpan.FromMinutes(1);
		Refresh();
	}

	private void Refresh()
	{
		labelActive.text = Settings.Instance.LocalSave.DebugLocalTimeActive ? "ENABLED" : "DISABLED";
		
		// The NTP label is the NTP date plus the debug offset, and the local label adds the
		// time-zone offset on top. For example, NTP 10:00 with an offset of +1h and a zone of +3h
		// shows NTP 11:00 and LOC 14:00.
		var dtBase = ConfigAndDateLoader.Instance.NTPBasedDate + Settings.Instance.LocalSave.DebugLocalTimeOffset;
		labelTimeNtp.text = "NTP: " + dtBase.ToString("dd_MMM HH_mm_ss");
		labelTimeLocal.text = "LOC: " + (dtBase+Settings.Instance.LocalSave.DebugTimeZoneOffset).ToString("dd_MMM HH_mm_ss");
		// Invariant culture keeps the decimal point independent of device locale. Since changes
		// come in whole hours, a value such as "3.0" or "-2.0" is shown.
		labelOffset.text = Settings.Instance.LocalSave.DebugTimeZoneOffset.TotalHours.ToString("F1", CultureInfo.InvariantCulture);
	}
}
