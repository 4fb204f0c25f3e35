/*
 * Base panel for one timed box. It shows the countdown on a lazily created progress bar and a
 * claim button once the box is ready, and raises ButtonClaimClicked and ButtonCheatClicked with
 * itself as the argument. Init sets the box and index. Refresh is then called repeatedly and
 * redraws only what changed since the previous state. AnimateFlyingReward takes the spin currency
 * out of a reward and flies it from the bar's clock icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseTimeBoxesMenuPanel : MonoBehaviour
{
    public event Action<BaseTimeBoxesMenuPanel> ButtonClaimClicked = a => { };
    public event Action<BaseTimeBoxesMenuPanel> ButtonCheatClicked = a => { };

    [SerializeField]
    private PrefabInstance progressBarInstance = null;
    [SerializeField]
    private Button buttonClaim = null;
    [SerializeField]
    private TextV2 textClaim = null;
    [SerializeField]
    private Sprite spinsSprite = null;

    public TimeBoxInfo BoxInfo { get; private set; }

    protected Button ButtonClaim => buttonClaim;

    protected int Index => index;

    /// <summary>
    /// The bar is taken from a PrefabInstance on first access, so Awake touching it is enough to
    /// create it.
    /// </summary>
    protected ProgressBar ProgressBar
    {
        get
        {
            if (progressBar == null)
            {
                progressBar = progressBarInstance.GetInstance<ProgressBar>();
                progressBar.IsTransparentBackground = true;
            }

            return progressBar;
        }
    }

    private ProgressBar progressBar;

    private int index;

    /// <summary>
    /// Null means no refresh has run since Init, so the first Refresh always applies color and
    /// button state.
    /// </summary>
    private TimeBoxes.BoxState? lastRefreshState;

    protected virtual void Awake()
    {
        buttonClaim.onClick.AddListener(OnButtonClaimClicked);
        ProgressBar.CheatButtonClicked += OnButtonCheatClicked;
        textClaim.text = LocalizationManager.Instance.Get("quest.claim");
    }

    public virtual void Init(TimeBoxInfo boxInfo, int index)
    {
        this.BoxInfo = boxInfo;
        this.index = index;
        this.lastRefreshState = null;
    }

    public virtual void Refresh()
    {
        bool previousRefreshIsSame = lastRefreshState != null && BoxInfo.State == lastRefreshState.Value;

        // States other than Opening and ReadyToClaim change nothing on screen but are still stored
        // as the last state.
        switch (BoxInfo.State)
        {
            case TimeBoxes.BoxState.Opening:
                RefreshOpening(previousRefreshIsSame);
                break;

            case TimeBoxes.BoxState.ReadyToClaim:
                RefreshReadyToClaim(previousRefreshIsSame);
                break;
        }

        this.lastRefreshState = BoxInfo.State;
    }

    private void RefreshOpening(bool previousRefreshIsSame)
    {
        // Progress is the elapsed share of the duration: with 60 minutes in total and 15 remaining
        // it is 1 - 15/60 = 0.75. Progress and text update on every call, while color and button
        // change only on entering the state.
        this.ProgressBar.Progress = 1f - (float) BoxInfo.TimeRemaining.Ticks / BoxInfo.Duration.Ticks;
        this.ProgressBar.Text = TimeUtils.GetDurationText(BoxInfo.TimeRemaining, 2);

        if (previousRefreshIsSame)
        {
            return;
        }

        this.ProgressBar.Color = Colors.CommonEnum.Green;
        this.ProgressBar.ClockJumping = false;
        this.buttonClaim.gameObject.SetActive(false);
    }

    private void RefreshReadyToClaim(bool previousRefreshIsSame)
    {
        if (previousRefreshIsSame)
        {
            return;
        }

        this.ProgressBar.Progress = 1f;
        this.ProgressBar.Text = LocalizationManager.Instance.Get("menu.TimeBoxes.Done");

        this.ProgressBar.Color = Colors.CommonEnum.Yellow;
        this.ProgressBar.ClockJumping = true;
        this.buttonClaim.gameObject.SetActive(true);
    }

    protected virtual void OnButtonClaimClicked()
    {
        ButtonClaimClicked(this);
    }

    private void OnButtonCheatClicked()
    {
        ButtonCheatClicked(this);
    }

    public virtual void AnimateFlyingReward(QuestReward reward, Image spinsFlyDestination)
    {
        // Spins are zeroed in the passed reward itself and flown separately, only when positive.
        int spins = reward.Currencies[InGameCurrencies.Spins];
        reward.Currencies[InGameCurrencies.Spins] = 0;

        if (spins > 0)
        {
            MenuManager.Instance.FlyingMoney.AnimateCurrency(
                new FlyingMoney.AnimPosition(ProgressBar.ImageClock),
                new FlyingMoney.AnimPosition(spinsFlyDestination),
                spins,
                InGameCurrencies.Spins,
                null,
                FlyingMoney.Options.None,
                null);
        }
    }
}
