// The retry buttons of the defeat menu: retry for fuel when there is enough, else retry after a video when one is ready.
public class RetryButtonsController
{
    private readonly RetryStaminaButton staminaButton;
    private readonly RetryVideoButton videoButton;
    private readonly CommonMenu menu;

    /// <summary>
    /// Both stay 0 and false until Init, and while isCampaign is false UpdateButtons hides both
    /// buttons.
    /// </summary>
    private int staminaSpend;
    private bool isCampaign;

    public RetryButtonsController(RetryStaminaButton staminaButton, RetryVideoButton videoButton, CommonMenu menu)
    {
        this.staminaButton = staminaButton;
        this.videoButton = videoButton;
        this.menu = menu;
    }

    public void Init(int staminaSpend, bool isCampaign)
    {
        this.staminaSpend = staminaSpend;
        this.isCampaign = isCampaign;

        staminaButton.Init(staminaSpend);
        videoButton.Init(staminaSpend);
        UpdateButtons();
    }

    /// <summary>
    /// Each Subscribe needs a matching Unsubscribe; calling Subscribe twice adds every handler
    /// twice.
    /// </summary>
    public void Subscribe()
    {
        videoButton.LockUserFeedbackChanged += OnLockUserFeedbackChanged;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
    }

    public void Unsubscribe()
    {
        videoButton.LockUserFeedbackChanged -= OnLockUserFeedbackChanged;
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
    }

    public void UpdateButtons()
    {
        // At most one button shows, and only in the campaign. With staminaSpend 5, stamina 5 shows
        // the stamina button, and stamina 4 shows the video button if a video is available,
        // otherwise neither.
        bool enoughStamina = StaminaManager.Instance.Stamina >= staminaSpend;
        staminaButton.SetActive(isCampaign && enoughStamina);
        videoButton.SetActive(isCampaign && !enoughStamina && videoButton.VideoAvailable);
    }

    private void OnStaminaChanged(int oldValue, int newValue)
    {
        UpdateButtons();
    }

    private void OnLockUserFeedbackChanged(bool locked)
    {
        // The menu stays locked for as long as the video button locks user feedback.
        if (locked)
        {
            menu.Lock();
        }
        else
        {
            menu.Unlock();
        }
    }
}
