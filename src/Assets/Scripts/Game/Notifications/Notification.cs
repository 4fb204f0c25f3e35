/*
 * Subclasses override Setup to fill WillSchedule, FireAfter and AlertBody, and can override
 * CanCompleteAction and call RaisePossibleActionCompleted so a subscriber can re-check whether to
 * drop the notification.
 */
using System;

/// <summary>
/// Локальное уведомление: в Setup решает, планировать ли его, когда и с каким текстом
/// </summary>
public abstract class Notification
{
    public event Action<Notification> PossibleActionCompleted = a => { };

    protected Notification(NotificationType type, bool needDropIfActionCompleted, bool needDropOnAppLaunch)
    {
        Type = type;
        NeedDropIfActionCompleted = needDropIfActionCompleted;
        NeedDropOnAppLaunch = needDropOnAppLaunch;
    }

    public NotificationType Type { get; private set; }

    public bool NeedDropIfActionCompleted { get; private set; }

    public bool NeedDropOnAppLaunch { get; private set; }

    public bool WillSchedule { get; protected set; }

    public TimeSpan FireAfter { get; protected set; }

    public string AlertBody { get; protected set; }

    public virtual bool CanCompleteAction
    {
        get { return true; }
    }

    public virtual void Setup()
    {
        // Resets every output, so a subclass that calls base first and then decides not to
        // schedule leaves nothing from a previous Setup.
        WillSchedule = false;
        FireAfter = TimeSpan.Zero;
        AlertBody = string.Empty;
    }

    protected void RaisePossibleActionCompleted()
    {
        PossibleActionCompleted(this);
    }
}
