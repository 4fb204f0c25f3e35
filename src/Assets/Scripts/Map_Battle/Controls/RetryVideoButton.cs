/*
 * Lets the player retry a lost battle by watching a video. A click passes checks for an exit in
 * progress, video availability and an already pending video; it then sets the pending flag and
 * fades to the ad colour. Once the fade is shown, LaunchVideo subscribes to VideoFinished, locks
 * user input through LockUserFeedbackChanged and plays the video. OnVideoFinished removes the
 * subscription and the lock and claims the reward. If stamina then covers the cost, it exits to
 * retry and pays; otherwise it hides the fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class RetryVideoButton : MonoBehaviour
{
    #region Inspector variables
    [SerializeField] private Button buttonVideo;
    [SerializeField] private TextV2 textButtonVideo;
    #endregion

    private int costStamina;
    private bool isCampaign;
    /// <summary>
    /// True from the click until the video finishes or the object is destroyed. It blocks repeated
    /// clicks and tells OnDestroy whether the VideoFinished handler is still attached.
    /// </summary>
    private bool awaitingForFinishStaminaVideo;


    #region Events
    public event Action<bool> LockUserFeedbackChanged = a => {};
    #endregion

    private RestartMissionStaminaVideoQuest VideoQuest { get { return SpecialQuestManager.Instance.RestartMissionStamina; } }
    public bool VideoAvailable { get { return this.VideoQuest.CheckVideoAvailability(true); } }


    public void Init(int costStamina)
    {
        this.costStamina = costStamina;

        textButtonVideo.text = LocalizationManager.Instance.Get("gui.btn.retry");

        buttonVideo.onClick.AddListener(OnButtonVideoClicked);
    }
    

    public void SetActive(bool isOn)
    {
        this.transform.parent.gameObject.SetActive(isOn);
    }
    

    // watch video to start battle after defeat
    private void OnButtonVideoClicked()
    {
        if (GameController.Instance.ExitProcessStarted)
        {
            return;
        }

        if (!VideoQuest.IsVideoAvailable)
        {
            Debug.LogWarning("OnButtonWatchVideoClicked called, but video is not available");
            this.SetActive(false);
            return;
        }

        if (this.awaitingForFinishStaminaVideo)
        {
            Debug.LogWarning("Aready waiting for finish stamina video");
            return;
        }

        this.awaitingForFinishStaminaVideo = true;

        GameController.Instance.FadeController.FadeColor = Colors.AdsBackground;
        GameController.Instance.FadeController.ShowFade(LaunchVideo);
    }

    private void LaunchVideo()
    {
        // Restores the normal fade colour before the video plays, so the ad background colour is
        // not kept for the next fade.
        GameController.Instance.FadeController.FadeColor = GameController.Instance.FadeController.OriginalColor;
        VideoQuest.VideoFinished += OnVideoFinished;
        LockUserFeedbackChanged(true);
        VideoQuest.PlayVideo();
    }
    
    private void OnVideoFinished()
    {
        if (!this.awaitingForFinishStaminaVideo)
        {
            return;
        }
        this.awaitingForFinishStaminaVideo = false;
        VideoQuest.VideoFinished -= OnVideoFinished;
        LockUserFeedbackChanged(false);

        // check video is finished and success
        if (VideoQuest.IsWaitingForClaim)
        {
            VideoQuest.ClaimReward(false);

            // The stamina check runs after ClaimReward, so it sees the state left by the claim.
            if (!GameController.Instance.ExitProcessStarted && StaminaManager.Instance.Stamina >= this.costStamina)
            {
              GameController.Instance.ExitFromBattle(true, false, () => StaminaManager.Instance.Remove(this.costStamina));
              return;
            }
            else
            {
            Debug.LogWarning("Video finished, but still can't restart mission");
        }
        }
        // Every path that does not exit the battle ends here, so the ad fade is always removed.
        GameController.Instance.FadeController.InstantHideFade();
    }

    void OnDestroy()
    {
        if (this.awaitingForFinishStaminaVideo)
        {
            VideoQuest.VideoFinished -= OnVideoFinished;
            this.awaitingForFinishStaminaVideo = false;
        }
    }
}
