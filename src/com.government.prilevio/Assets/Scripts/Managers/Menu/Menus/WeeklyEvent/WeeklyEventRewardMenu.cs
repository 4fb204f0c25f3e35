/*
 * Shows the end-of-event reward popup. Init picks the reward for the player's final position and
 * formats the global kill count; it must run before Show, which fills the reward panel, hides the
 * animated elements and plays CoAnimations to reveal them in order. Pressing OK gives the reward,
 * flies it from the panel, marks the event reward claimed, asks the event data to hide its button
 * and raises MenuClosed. Hide fades the content out over ShowTime, then deactivates the object and
 * raises HideFinished.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventRewardMenu : CommonMenu
{
    [SerializeField] PrefabInstance rewardPanelInstance;
    [SerializeField] Button buttonOk;
    [SerializeField] TextV2 killedZombiesText;
    [SerializeField] TextV2 eventCompletedText;
    [SerializeField] TextV2 congratulationsText;
    [SerializeField] TextV2 yourRewardText;
    [SerializeField] TextV2 buttonOkText;
    [SerializeField] CanvasGroup fade;
    [SerializeField] Image star;
    [SerializeField] RectTransform divIcon;
    [SerializeField] RectTransform divPanel;
    [SerializeField] CanvasGroup mainContent;
    [SerializeField] RectTransform rewardPanelPlace;

    QuestReward rewardForEvent;
    RewardPanel rewardPanel;

    protected override void Awake()
    {
        base.Awake();

        buttonOk.onClick.AddListener(OnButtonOkClicked);

        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();

        eventCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.RewardMenu.eventCompleted");
        congratulationsText.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        yourRewardText.text = $"{LocalizationManager.Instance.Get("weeklyevent.RewardMenu.yourReward")}:";
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    private void OnButtonOkClicked()
    {
        rewardForEvent.Give(true, true, DropManager.RandomSeed.Common);
        rewardPanel.AnimateFlyingReward(rewardForEvent);
        WeeklyEventManager.Instance.WeeklyEventRewardClaimed();
        WeeklyEventManager.Instance.EventData.TryHideButton();

        RaiseMenuClosed();
    }

    public override void Show()
    {
        base.Show();

        rewardPanel.Set(rewardForEvent, true);
        HideElements();
        StartCoroutine(CoAnimations());
    }

    public void Init(int position, int globalKills)
    {
        // Show and the OK handler use whatever reward the most recent Init stored.
        rewardForEvent = WeeklyEventManager.EventRewards.GetReward(position);
        killedZombiesText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.RewardMenu.weKilledZombiesText"), NumberUtils.GetGroupSeparatedNumber(globalKills));
    }

    public override void Hide()
    {
        base.Hide();

        // Each high-fps push here and in CoAnimations is paired with a pop in OnKill using the
        // same sender string. DOTween kills a finished tween by default, so the pop runs whether
        // the tween completes or is cut short.
        FpsManager.Instance.PushHighFps($"{GetType().Name}_Hide");

        mainContent.alpha = 1;
        mainContent.DOFade(0, ShowTime)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            })
            .OnKill(() => FpsManager.Instance.PopFps($"{GetType().Name}_Hide"));
        
        fade.DOFade(0, 0.1f);
    }

    /// <summary>
    /// Puts every revealed element back to its hidden state, so each Show replays the sequence from
    /// the start.
    /// </summary>
    void HideElements()
    {
        star.gameObject.SetActive(false);
        fade.alpha = 0;
        divIcon.gameObject.SetActive(false);
        killedZombiesText.gameObject.SetActive(false);
        eventCompletedText.gameObject.SetActive(false);
        congratulationsText.gameObject.SetActive(false);
        divPanel.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);
    }

    IEnumerator CoAnimations()
    {
        // The backdrop dims to 0.7, and the star scales from 2 to 0.5 and back to 1 in 0.1 s
        // steps. The divider, the texts, the panel divider and finally the OK button then appear
        // at 0.5 s intervals, about 1.8 s after Show, so the reward cannot be claimed
        // mid-animation.
        fade.DOFade(0.7f, 0.1f);

        yield return new WaitForSeconds(0.1f);

        star.gameObject.SetActive(true);
        star.rectTransform.localScale = new Vector3(2f, 2f, 1f);
        string sender = $"{GetType().Name}_EventStarShow";
        FpsManager.Instance.PushHighFps(sender);
        star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1f), 0.1f).OnKill(() => FpsManager.Instance.PopFps(sender));

        yield return new WaitForSeconds(0.1f);

        string sender2 = $"{GetType().Name}_EventStarNormalizeScale";
        FpsManager.Instance.PushHighFps(sender2);
        star.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).OnKill(() => FpsManager.Instance.PopFps(sender2));

        yield return new WaitForSeconds(0.1f);

        divIcon.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        killedZombiesText.gameObject.SetActive(true);
        eventCompletedText.gameObject.SetActive(true);
        congratulationsText.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        divPanel.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        buttonOk.gameObject.SetActive(true);
    }
}
