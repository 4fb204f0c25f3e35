/*
 * Draws the weekly event header: a background by event type, the title, a timer, the next personal
 * goal score, a progress bar between reward tiers, and the icon of the next reward. It works in
 * one of two modes. A caller fills it through SetupManual, or, with activeOrNextEvent set, it
 * follows the manager's active or next event and redraws on EventApplied. With requireTimer set,
 * OnTimerChanged rewrites the timer text on each timer change and shows the inactive text instead
 * once a tracked event is no longer active. OnEnable loads that inactive text, which SetupManual
 * also relies on.
 */
using UnityEngine;
using PRILEVIO.WeeklyEvent.ConfigReaders;
using UnityEngine.UI;


public class WeeklyEventHead : MonoBehaviour
{
    [SerializeField]
    private Image bgImage;

    [SerializeField]
    private Image bloodImage;

    [SerializeField]
    private TextV2 title;

    [SerializeField]
    private TextV2 timerText;

    [SerializeField]
    private TextV2 scoreLabel;

    [SerializeField]
    private TextV2 scoreValue;

    [SerializeField]
    private Image rewardIcom;

    [SerializeField]
    private RectTransform rewardPlace;

    [SerializeField]
    private RectTransform barPlace;


    [SerializeField]
    private SpriteHolder eventHeadsHolder;


    [SerializeField]
    private BarFillingEffect barFillingEffect;

    [SerializeField]
    private bool requireTimer;

    [SerializeField]
    private bool activeOrNextEvent;


    /// <summary>
    /// Offset handed to the stars visualizer when it builds a non-box reward icon.
    /// </summary>
    private readonly Vector2 iconOffset = new Vector2(0, -20f);

    string eventCompleteTimerText;
    /// <summary>
    /// ID of the event whose countdown this head shows; null skips the active-event check in
    /// OnTimerChanged.
    /// </summary>
    int? trackingEventForTimer;


    public TextV2 Title { get { return title; } }

    public Image RewardIcom { get { return rewardIcom; } }

    /// <summary>
    /// Background used for the None event type.
    /// </summary>
    Sprite DefaultBgSprite { get { return eventHeadsHolder.GetSprite(WeeklyEvent.EventTypes.CornFarm.ToString()); } }

    void OnEnable()
    {
        eventCompleteTimerText = LocalizationManager.Instance.Get("weeklyevent.menu.state.Inactive");

        if (requireTimer)
        {
            WeeklyEventManager.Instance.Timer.TimerChanged += OnTimerChanged;
        }

        if (activeOrNextEvent)
        {
            WeeklyEventManager.Instance.EventApplied += SetupActiveOrNextEvent;
            SetupActiveOrNextEvent();
        }

        // Being the last child makes the title render over its siblings; the check only logs a
        // warning and changes nothing.
        if (title.transform.GetSiblingIndex() != transform.childCount - 1)
        {
            UnityEngine.Debug.LogWarning("WeeklyEventHead: title should be last, for correct scale animation in battle");
        }
    }

    /// <summary>
    /// Uses the same flags as OnEnable, so each handler added there is removed here.
    /// </summary>
    void OnDisable()
    {
        if (requireTimer)
        {
            WeeklyEventManager.Instance.Timer.TimerChanged -= OnTimerChanged;
        }

        if (activeOrNextEvent)
        {
            WeeklyEventManager.Instance.EventApplied -= SetupActiveOrNextEvent;
        }

    }


    //HANDLERS
    void OnTimerChanged()
    {
        // When an event is tracked and it is no longer the active one (none is active, or another
        // ID is), the inactive text replaces the countdown.
        if (trackingEventForTimer.HasValue)
        {
            if (WeeklyEventManager.Instance.ActiveEvent == null || WeeklyEventManager.Instance.ActiveEvent.ID != trackingEventForTimer.Value)
            {
                timerText.text = eventCompleteTimerText;
                return;
            }
        }

        WETimerState t = WeeklyEventManager.Instance.Timer;
        // The timer's Format string receives the duration text as its single argument.
        timerText.text = string.Format(t.Format, TimeUtils.GetDurationText(t.Span));
    }

    void SetBgByEventType(WeeklyEvent.EventTypes eventType)
    {
        bgImage.SetSprite(eventType == WeeklyEvent.EventTypes.None ? DefaultBgSprite : eventHeadsHolder.GetSprite(eventType.ToString()));
    }

    /// <summary>
    /// A null score means the event is finished: the bar is full, the Complete label shows, and
    /// there is no reward icon. Calling OnTimerChanged fills the timer at once instead of waiting
    /// for the next change.
    /// </summary>
    public void SetupManual(int? score, WeeklyEvent.EventTypes eventType, int? trackingEventForTimer, bool needBlood)
    {
        this.trackingEventForTimer = trackingEventForTimer;

        if (trackingEventForTimer.HasValue == false)
        {
            timerText.text = eventCompleteTimerText;
        }
        else
        {
            OnTimerChanged();
        }

        SetBgByEventType(eventType);

        // The title key is built from the enum name.
        title.text = LocalizationManager.Instance.Get(string.Format("weeklyevent.menu.title.{0}", eventType));

        bloodImage.gameObject.SetActive(needBlood);

        barPlace.gameObject.SetActive(true);

        float progress = GetBarProgress(eventType, score);
        SetBarProgress(progress, animate: false);

        SetScoreTexts(score, eventType);
        SetNextRewardIcon(eventType, score);

    }

    void SetupActiveOrNextEvent()
    {
        SetBgByEventType(WeeklyEventManager.Instance.ActiveOrNextType);

        title.text = WeeklyEventManager.Instance.ActiveOrNextTitle;

        bloodImage.gameObject.SetActive(false);

        SetupProgressBarActiveEvent();

        OnTimerChanged();
    }

    void SetupProgressBarActiveEvent()
    {
        // With no active event the bar is hidden; a personal score for which IsScoreActual returns
        // false counts as 0.
        WeeklyEvent.EventInfo activeEvent = WeeklyEventManager.Instance.ActiveEvent;
        if (activeEvent == null)
        {
            barPlace.gameObject.SetActive(false);
            return;
        }

        barPlace.gameObject.SetActive(true);

        int score = 0;
        if (WeeklyEventManager.Instance.IsScoreActual(WeeklyEventManager.Instance.PersonalScore))
        {
            score = WeeklyEventManager.Instance.PersonalScore.Score;
        }

        float progress = GetBarProgress(activeEvent.EventType, score);
        SetBarProgress(progress, animate: false);

        SetScoreTexts(score, activeEvent.EventType);
        SetNextRewardIcon(activeEvent.EventType, score);

    }

    void SetScoreTexts(int? score, WeeklyEvent.EventTypes eventType)
    {
        bool showCompleteText = false;
        RangedPersonalReward nextReward = null;

        // A missing score or no next reward tier shows Complete with an empty value; otherwise the
        // label shows the next tier's score.
        if (score.HasValue == false)
        {
            showCompleteText = true;
        }
        else
        {
            nextReward = WeeklyEventManager.Instance.GetPersonalReward(eventType, score.Value, WeeklyEventManager.GetRewardMode.Next);
            showCompleteText = nextReward == null;
        }

        if (showCompleteText)
        {
            scoreLabel.text = LocalizationManager.Instance.Get("weeklyevent.menu.Complete");
            scoreValue.text = string.Empty;
            return;
        }

        scoreLabel.text = LocalizationManager.Instance.Get("weeklyevent.menu.personalGoal");
        scoreValue.text = nextReward.Score.ToString();
    }

    /// <summary>
    /// Gives the position of the score between the previous and next reward tiers: prev 100, next
    /// 300 and score 200 give 0.5. Without a previous tier the range starts at 0. Without a next
    /// tier, or with equal tiers, the bar is full, as it is for a null score.
    /// </summary>
    float GetBarProgress(WeeklyEvent.EventTypes eventType, int? score)
    {
        if (score.HasValue == false)
        {
            return 1;
        }

        RangedPersonalReward prevReward = WeeklyEventManager.Instance.GetPersonalReward(eventType, score.Value, WeeklyEventManager.GetRewardMode.Prev);
        RangedPersonalReward nextReward = WeeklyEventManager.Instance.GetPersonalReward(eventType, score.Value, WeeklyEventManager.GetRewardMode.Next);

        int min = prevReward?.Score ?? 0;
        int max = nextReward?.Score ?? min;

        if (min < max)
        {
            return Mathf.InverseLerp(min, max, score.Value);
        }

        return 1;
    }

    public void SetBarProgress(float progress, bool animate)
    {
        // Clamped so that ratios above 1 from the battle menu's count, such as 130 of 100, show a
        // full bar.
        progress = Mathf.Clamp(progress, 0, 1);
        if (animate)
        {
            barFillingEffect.SetValue(progress);
        }
        else
        {
            barFillingEffect.SetDirectValue(progress);
        }


    }

    /// <summary>
    /// Hides the icon slot when there is no score, no next tier, a reward that parses to null, or
    /// no icon.
    /// </summary>
    void SetNextRewardIcon(WeeklyEvent.EventTypes eventType, int? score)
    {
        if (score.HasValue == false)
        {
            rewardPlace.gameObject.SetActive(false);
            return;
        }

        RangedPersonalReward nextReward = WeeklyEventManager.Instance.GetPersonalReward(eventType, score.Value, WeeklyEventManager.GetRewardMode.Next);
        QuestReward reward = nextReward == null ? null : QuestReward.Parse(nextReward.Reward);

        if (reward == null)
        {
            rewardPlace.gameObject.SetActive(false);
            return;
        }

        Sprite icon = null;
        // Shop boxes use the big box icon; any other reward uses the icon the stars visualizer
        // extracts.
        if (reward.IsOneShopBox())
        {
            icon = Game.Instance.RewardResources.GetShopBoxBigIcon(reward.OneShopBoxBoxType);
        }
        else
        {
            QRVisualizatorStars v = new QRVisualizatorStars(null, iconOffset);
            reward.Handle(v);

            icon = v.Extract().Icon;
        }

        if (icon == null)
        {
            rewardPlace.gameObject.SetActive(false);
            return;
        }

        rewardPlace.gameObject.SetActive(true);

        rewardIcom.SetSprite(icon);
    }

}
