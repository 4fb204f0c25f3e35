/*
 * Init registers the fixed notification list, wires each one's PossibleActionCompleted, and hooks
 * app pause and resume. On pause every notification runs Setup and those with a positive delay go
 * into the scheduled map and, on Android, to the device; on resume and on a completed action the
 * map is checked and entries are cancelled. The scheduled map, keyed by type, is the shared state
 * that Cancel and ClearNotifications empty and Scheduled exposes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Планирует локальные уведомления, когда приложение уходит в фон, и снимает их при возврате.
/// На Android передаёт каждое запланированное и снятое уведомление устройству (AndroidNotificationManager) и хранит то, что запланировал
/// </summary>
public class NotificationManager
{
    public class ScheduledNotification
    {
        public ScheduledNotification(NotificationType type, string alertBody, DateTime fireDate)
        {
            Type = type;
            AlertBody = alertBody;
            FireDate = fireDate;
        }

        public NotificationType Type { get; private set; }

        public string AlertBody { get; private set; }

        public DateTime FireDate { get; private set; }
    }

    private const string PermissionKey = "NotificationManager.HavePermission";

    private static NotificationManager instance;

    private readonly List<Notification> notifications = new List<Notification>();
    /// <summary>
    /// One entry per type; scheduling the same type again replaces its entry.
    /// </summary>
    private readonly Dictionary<NotificationType, ScheduledNotification> scheduled = new Dictionary<NotificationType, ScheduledNotification>();

    public event Action PermissionChanged = () => { };

    public static NotificationManager Instance
    {
        get { return instance ?? (instance = new NotificationManager()); }
    }

    public bool HavePermission
    {
        // Permission is only this saved flag; a missing key reads as 0, meaning no permission, and
        // RequestPermission sets it.
        get { return PlayerPrefs.GetInt(PermissionKey, 0) == 1; }
    }

    public bool CanSendNotifications
    {
        get { return HavePermission && Settings.Instance.LocalSave.IsNotificationsEnabled; }
    }

    public IEnumerable<ScheduledNotification> Scheduled
    {
        get { return scheduled.Values; }
    }

    public void Init()
    {
        if (Utils.Platform.IsAndroid)
        {
            AndroidNotificationManager.Instance.Init();
        }

        notifications.Add(new NotificationStaminaFull());
        notifications.Add(new NotificationClaimTimeBox());
        notifications.Add(new NotificationCurrencyRestored(NotificationType.SpinsRestored));
        notifications.Add(new NotificationRoulette());
        notifications.Add(new NotificationShopBundleEnd());
        notifications.Add(new NotificationValuePackEnd());
        notifications.Add(new NotificationEventStarted());
        notifications.Add(new NotificationEventFinished());
        notifications.Add(new NotificationNoOneEventTry());
        notifications.Add(new NotificationPVPLeagueEnded());
        notifications.Add(new NotificationPVPLeagueEndedSoon());

        foreach (var notification in notifications)
        {
            notification.PossibleActionCompleted += OnPossibleActionCompleted;
        }

        Game.Instance.ApplicationPaused += ScheduleNotifications;
        Game.Instance.ApplicationResumed += OnApplicationLaunched;

        OnApplicationLaunched();
    }

    public void RequestPermission()
    {
        // Saved at once so the flag persists even if the app is killed.
        PlayerPrefs.SetInt(PermissionKey, 1);
        PlayerPrefs.Save();
        Settings.Instance.LocalSave.IsNotificationsEnabled = true;

        PermissionChanged();
    }

    public void TryShowNotificationRequestMenu()
    {
        if (HavePermission)
        {
            return;
        }

        // The request menu appears only while permission is missing.
        MenuManager.Instance.Present<NotificationMenu>(null, MenuManager.PresentMenuOptions.None);
    }

    public void ClearNotifications()
    {
        // Iterates a copy of the keys because Cancel removes from the map, and changing a
        // Dictionary while enumerating it throws.
        foreach (var type in new List<NotificationType>(scheduled.Keys))
        {
            Cancel(type);
        }
    }

    private void ScheduleNotifications()
    {
        // With no permission or notifications switched off nothing is scheduled; earlier entries
        // stay.
        if (!CanSendNotifications)
        {
            return;
        }

        var now = ConfigAndDateLoader.Instance.NTPBasedDate;
        foreach (var notification in notifications)
        {
            notification.Setup();
            // Zero or negative delays are skipped. The map stores now plus the delay, e.g. a 2 h
            // delay fires at now + 2 h, and Android gets it as 7200 seconds.
            if (notification.WillSchedule && notification.FireAfter > TimeSpan.Zero)
            {
                scheduled[notification.Type] = new ScheduledNotification(notification.Type, notification.AlertBody, now + notification.FireAfter);
                if (Utils.Platform.IsAndroid)
                {
                    AndroidNotificationManager.Instance.Schedule(notification.Type, notification.AlertBody, string.Empty, notification.FireAfter.TotalSeconds);
                }
            }
        }
    }

    // Несработавшие уведомления планируются заново при следующей паузе; сработавшие остаются, пока актуальны
    private void OnApplicationLaunched()
    {
        var now = ConfigAndDateLoader.Instance.NTPBasedDate;
        foreach (var notification in notifications)
        {
            ScheduledNotification entry;
            if (!scheduled.TryGetValue(notification.Type, out entry))
            {
                continue;
            }

            // Cancels when not yet fired, or when the type is dropped at every launch, or when its
            // action can no longer be done.
            if (entry.FireDate > now || notification.NeedDropOnAppLaunch || NeedDrop(notification))
            {
                Cancel(notification.Type);
            }
        }
    }

    private void OnPossibleActionCompleted(Notification notification)
    {
        if (NeedDrop(notification))
        {
            Cancel(notification.Type);
        }
    }

    private void Cancel(NotificationType type)
    {
        scheduled.Remove(type);
        if (Utils.Platform.IsAndroid)
        {
            AndroidNotificationManager.Instance.Cancel(type);
        }
    }

    private static bool NeedDrop(Notification notification)
    {
        // Drop only types flagged for it whose action cannot be completed now.
        return notification.NeedDropIfActionCompleted && !notification.CanCompleteAction;
    }
}
