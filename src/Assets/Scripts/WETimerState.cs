/*
 * Tracks the weekly event timer shown in the menu. SetStateByDate reads the active and next events
 * from WeeklyEventManager, picks a state and a remaining span, and passes them to Set. Set
 * rebuilds the localized Format string when the state or language changes. It raises TimerChanged
 * only when the state, span or language differs from the previous call.
 */
using System;

public class WETimerState
{
    public enum TimerStates
    {
        None,
        Timeleft,
        NextEvent
    }

    public TimerStates State { get; private set; }
    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action TimerChanged = () => { };
    
    /// <summary>
    /// Starting at None makes the first call with a real language rebuild Format.
    /// </summary>
    private LocalizationManager.Language FormatLanguage { get; set; } = LocalizationManager.Language.None;
    public TimeSpan Span { get; private set; } = TimeSpan.Zero;
    public string Format { get; private set; } = string.Empty;

    private void Set(TimerStates state, TimeSpan span)
    {
        var lm = LocalizationManager.Instance;
        LocalizationManager.Language currentLanguage = lm.CurrentLanguage;
        if (state != State || FormatLanguage != currentLanguage)
        {
            if (state == TimerStates.None)
            {
                this.Format = string.Empty;
            }
            else
            {
                string str = lm.Get("weeklyevent.menu.timer.{0}", state);
                // Consumers fill the {0} placeholder with the span.
                this.Format = str + ": {0}";
            }
        }

        // Computed before the properties are overwritten, since the comparison needs the previous
        // values.
        bool isChanged = State != state || Span != span || FormatLanguage != currentLanguage;

        State = state;
        Span = span;
        FormatLanguage = currentLanguage;

        if (isChanged)
        {
            TimerChanged();
        }
    }

    public void SetStateByDate(int now)
    {
        WeeklyEventManager wem = WeeklyEventManager.Instance;
        WeeklyEvent.EventInfo activeEvent = wem.ActiveEvent;

        if (activeEvent == null)
        {
            WeeklyEvent.EventInfo nextEvent = wem.NextEvent;
            if (nextEvent == null)
            {
                Set(TimerStates.None, TimeSpan.Zero);
                return;
            }
            // This value is not clamped, so a next event whose Start is already past gives a
            // negative span.
            Set(TimerStates.NextEvent, TimeSpan.FromSeconds(nextEvent.Start - now));
            return;
        }

        // Clamped at zero, so an ended event shows no time left: with Inactive 1000 and now 1200,
        // Max(0, -200) gives a span of zero.
        Set(TimerStates.Timeleft, TimeSpan.FromSeconds(Math.Max(0, activeEvent.Inactive - now)));
    }
}
