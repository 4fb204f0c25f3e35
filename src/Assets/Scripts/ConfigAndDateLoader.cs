using System;
using System.Collections;
using UnityEngine;

// Applies the config through WebConfigLoader and keeps the date: the device's clock until NTP answers, then the NTP
// date, both advanced by the game's unpaused time (NTPBasedDate) or by the device's clock (NTPBasedDateNotPausable);
// Loaded and NTPDateChanged (on each new date and once a second) reach their listeners once the save game has loaded too.
public class ConfigAndDateLoader
{
    private static ConfigAndDateLoader instance = new ConfigAndDateLoader();

    private DateTime baseDate;
    private float baseTime;
    private DateTime baseDeviceDate;
    private DateTime lastRaisedDate;

    private ConfigAndDateLoader()
    {
        SetDate(DateTime.UtcNow);
        NTP.DateChanged += OnNTPDateReceived;
    }

    public static ConfigAndDateLoader Instance
    {
        get { return instance; }
    }

    public event Action Loaded = () => { };

    public event Action<DateTime> NTPDateChanged = date => { };

    public bool IsConfigLoaded { get; private set; }

    public DateTime NTPBasedDate
    {
        get { return baseDate + TimeSpan.FromSeconds(Time.unscaledTime - baseTime); }
    }

    public DateTime NTPBasedDateNotPausable
    {
        get { return baseDate + (DateTime.UtcNow - baseDeviceDate); }
    }

    // Requests the date and applies the config, once; onNTPRetry is called if the time server has to be asked again.
    public IEnumerator CoLoad(Action onNTPRetry)
    {
        if (IsConfigLoaded)
        {
            yield break;
        }

        if (NTP.Instance == null)
        {
            new GameObject("NTP").AddComponent<NTP>();
        }
        NTP.Instance.RequestDate(onNTPRetry);

        bool? isApplied = null;
        WebConfigLoader.Instance.ApplyConfig(b => isApplied = b);
        while (isApplied == null)
        {
            yield return null;
        }

        if (!isApplied.Value)
        {
            yield break;
        }

        IsConfigLoaded = true;
        if (SaveGame.SaveGameService.Instance.IsLoaded)
            Loaded();
        else
            SaveGame.SaveGameService.Instance.Loaded += () => Loaded();
    }

    // The date follows the frames and the resumes of the app's Game, once the config is loaded.
    public void Attach(Game game)
    {
        game.Updated += OnGameUpdated;
        game.ApplicationResumed += OnApplicationResumed;
    }

    private void SetDate(DateTime date)
    {
        baseDate = date;
        baseTime = Time.unscaledTime;
        baseDeviceDate = DateTime.UtcNow;
    }

    private void OnNTPDateReceived(DateTime date)
    {
        SetDate(date);
        RaiseDateChanged();
    }

    private void OnApplicationResumed()
    {
        if (!IsConfigLoaded)
            return;
        SetDate(NTPBasedDateNotPausable);
        RaiseDateChanged();
        NTP.Instance.RequestDate();
    }

    private void OnGameUpdated()
    {
        if (!IsConfigLoaded)
            return;
        if ((NTPBasedDate - lastRaisedDate).TotalSeconds >= 1)
        {
            RaiseDateChanged();
        }
    }

    // The date's listeners work on the loaded game.
    private void RaiseDateChanged()
    {
        if (!SaveGame.SaveGameService.Instance.IsLoaded)
        {
            return;
        }

        lastRaisedDate = NTPBasedDate;
        NTPDateChanged(lastRaisedDate);
    }
}
