/*
 * A single, eagerly created Settings instance exposes the player name and a LocalSaveData. Every
 * LocalSaveData property reads PlayerPrefs on get and writes on set, so no value is cached and any
 * number of LocalSaveData objects see the same data. Each write goes through the internal Set
 * overloads, which store the value and call PlayerPrefs.Save at once. Local-save keys are
 * "Settings.LocalSave." plus the property's name. Types that PlayerPrefs lacks are encoded: bools
 * as ints, and longs, DateTime and TimeSpan as invariant-culture strings.
 */
using System;
using System.Globalization;
using UnityEngine;

// The device's own settings and debug switches, kept in PlayerPrefs (not in the save game).
public class Settings
{
    private const string PlayerNameKey = "Settings.PlayerName";

    private static readonly Settings instance = new Settings();

    public static Settings Instance
    {
        get { return instance; }
    }

    private Settings()
    {
        LocalSave = new LocalSaveData();
    }

    public LocalSaveData LocalSave { get; private set; }

    public string PlayerName
    {
        // Read under the bare key, without the local-save prefix; it reads "Player" until a name
        // is set.
        get { return PlayerPrefs.GetString(PlayerNameKey, "Player"); }
        set { LocalSaveData.Set(PlayerNameKey, value); }
    }

    public class LocalSaveData
    {
        private const string Prefix = "Settings.LocalSave.";

        /// <summary>
        /// Feature switches default to on; the debug switches below default to off, except
        /// WeeklyEventFakeCommunication.
        /// </summary>
        public bool IsSoundOn { get { return GetBool("IsSoundOn", true); } set { SetBool("IsSoundOn", value); } }
        public bool IsMusicOn { get { return GetBool("IsMusicOn", true); } set { SetBool("IsMusicOn", value); } }
        public bool IsTipsEnabled { get { return GetBool("IsTipsEnabled", true); } set { SetBool("IsTipsEnabled", value); } }
        public bool IsNotificationsEnabled { get { return GetBool("IsNotificationsEnabled", true); } set { SetBool("IsNotificationsEnabled", value); } }

        public bool UseProductionConfig { get { return GetBool("UseProductionConfig", false); } set { SetBool("UseProductionConfig", value); } }
        public bool IsTimeFromDeviceOn { get { return GetBool("IsTimeFromDeviceOn", false); } set { SetBool("IsTimeFromDeviceOn", value); } }
        public bool IsDebugEffectsOn { get { return GetBool("IsDebugEffectsOn", false); } set { SetBool("IsDebugEffectsOn", value); } }
        public bool IsDebugVideoZoneOn { get { return GetBool("IsDebugVideoZoneOn", false); } set { SetBool("IsDebugVideoZoneOn", value); } }
        public bool IsImmortalBasesOn { get { return GetBool("IsImmortalBasesOn", false); } set { SetBool("IsImmortalBasesOn", value); } }
        public bool DebugSimulation { get { return GetBool("DebugSimulation", false); } set { SetBool("DebugSimulation", value); } }
        public bool DebugUnitStatsEnabled { get { return GetBool("DebugUnitStatsEnabled", false); } set { SetBool("DebugUnitStatsEnabled", value); } }
        public bool WeeklyEventFakeCommunication { get { return GetBool("WeeklyEventFakeCommunication", true); } set { SetBool("WeeklyEventFakeCommunication", value); } }
        public string WeeklyEventFakeError { get { return GetString("WeeklyEventFakeError"); } set { SetString("WeeklyEventFakeError", value); } }

        /// <summary>
        /// Ints are read and written under the prefixed key directly, and read 0 until first set.
        /// </summary>
        public int FailIAPValidationCounter { get { return PlayerPrefs.GetInt(Prefix + "FailIAPValidationCounter", 0); } set { Set(Prefix + "FailIAPValidationCounter", value); } }
        public string FailedIAPID { get { return GetString("FailedIAPID"); } set { SetString("FailedIAPID", value); } }

        public bool IsDebugDiscounts { get { return GetBool("IsDebugDiscounts", false); } set { SetBool("IsDebugDiscounts", value); } }
        public DateTime DebugDiscountsTime
        {
            // Stored as UTC ticks; before the first set it reads 0 ticks, which is
            // DateTime.MinValue. The setter keeps only Ticks, so the value's kind isn't stored.
            get { return new DateTime(GetLong("DebugDiscountsTime"), DateTimeKind.Utc); }
            set { SetLong("DebugDiscountsTime", value.Ticks); }
        }

        public bool DebugLocalTimeActive { get { return GetBool("DebugLocalTimeActive", false); } set { SetBool("DebugLocalTimeActive", value); } }
        /// <summary>
        /// Offsets are kept as ticks: one hour is 36000000000 and reads back as the same TimeSpan,
        /// and a negative offset is stored with its sign.
        /// </summary>
        public TimeSpan DebugLocalTimeOffset { get { return new TimeSpan(GetLong("DebugLocalTimeOffset")); } set { SetLong("DebugLocalTimeOffset", value.Ticks); } }
        public TimeSpan DebugTimeZoneOffset { get { return new TimeSpan(GetLong("DebugTimeZoneOffset")); } set { SetLong("DebugTimeZoneOffset", value.Ticks); } }

        public int CheatStarsDelta { get { return PlayerPrefs.GetInt(Prefix + "CheatStarsDelta", 0); } set { Set(Prefix + "CheatStarsDelta", value); } }
        public string LastDebugCurrencySelected { get { return GetString("LastDebugCurrencySelected"); } set { SetString("LastDebugCurrencySelected", value); } }
        public string LastDebugBoxSelected { get { return GetString("LastDebugBoxSelected"); } set { SetString("LastDebugBoxSelected", value); } }
        public string DebugMenuRewardsList { get { return GetString("DebugMenuRewardsList"); } set { SetString("DebugMenuRewardsList", value); } }

        private static bool GetBool(string name, bool defaultValue)
        {
            // Any non-zero stored int reads as true; the default is used only when the key is
            // absent.
            return PlayerPrefs.GetInt(Prefix + name, defaultValue ? 1 : 0) != 0;
        }

        private static void SetBool(string name, bool value)
        {
            Set(Prefix + name, value ? 1 : 0);
        }

        private static string GetString(string name)
        {
            return PlayerPrefs.GetString(Prefix + name, string.Empty);
        }

        private static void SetString(string name, string value)
        {
            // Null is written as the empty string, which is also what an absent key reads as.
            Set(Prefix + name, value ?? string.Empty);
        }

        private static long GetLong(string name)
        {
            // PlayerPrefs holds no long, so longs travel as invariant-culture digit strings; a
            // stored string that isn't an integer makes long.Parse throw.
            return long.Parse(PlayerPrefs.GetString(Prefix + name, "0"), CultureInfo.InvariantCulture);
        }

        private static void SetLong(string name, long value)
        {
            Set(Prefix + name, value.ToString(CultureInfo.InvariantCulture));
        }

        internal static void Set(string key, int value)
        {
            // Saving after every write puts the value on disk at once, rather than waiting for
            // PlayerPrefs to save when the app quits.
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        internal static void Set(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }
    }
}
