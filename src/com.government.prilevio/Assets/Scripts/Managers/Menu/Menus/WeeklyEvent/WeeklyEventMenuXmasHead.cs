/*
 * Drives the Christmas event header: a progress bar and counter that count the player's total up
 * from the value remembered at the last viewing, granting each personal reward stage as the bar
 * fills. OnEnable starts an endless stripe tween, works out the current stage from the remembered
 * total and starts CoFillBar, which calls RefreshBarFiller once per count. The remembered total is
 * saved only when counting finishes. OnDisable releases the high-fps request and kills the stripe
 * tween.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using DG.Tweening;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventMenuXmasHead : MonoBehaviour
{
    [SerializeField] TextV2 titleText;
    [SerializeField] TextV2 personalGoalText;
    [SerializeField] RectTransform barFiller;
    [SerializeField] Image diagonalLines;
    [SerializeField] TextV2 boxCounter;
    [SerializeField] Image icon;

    /// <summary>
    /// currentStage indexes the PersonalRewards goal being filled. currentMin and currentMax are
    /// the score range that maps onto bar positions 0 to 320.
    /// </summary>
    int currentStage;
    int currentMin;
    int currentMax;

    DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> barTweener;

    void Awake()
    {
        titleText.text = LocalizationManager.Instance.Get("weeklyevent.menu.Xmas");
        // currentStage is still 0 here, so the goal text shows the first stage's score until
        // OnEnable recomputes it.
        personalGoalText.text = $"{LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal")}: {NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score)}";
    }

    private void OnEnable()
    {
        int initialSavedValue = WeeklyEventManager.Instance.RememberedTotal;

        FpsManager.Instance.PushHighFps(this.GetType().Name);
        barTweener = DOTween.To(
            () => diagonalLines.transform.localPosition.x,
            x => { diagonalLines.transform.localPosition = new Vector3(x, 0f, 0f); },
            20f, 2.0f)
            .SetLoops(-1, DG.Tweening.LoopType.Restart)
            .SetEase(DG.Tweening.Ease.Linear)
            .OnKill(() => { diagonalLines.transform.localPosition = new Vector3(0f, 0f, 0f); });

        // Without a total, the method returns after the stripe tween and the fps request have
        // started, and the bar and counter are left untouched. OnDisable still undoes both.
        if (WeeklyEventManager.Instance.Me == null ||
            WeeklyEventManager.Instance.Me.Total.HasValue == false)
        {
            return;
        }

        boxCounter.text = initialSavedValue.ToString();

        currentStage = 0;
        // The stage advances once for each reward scored below the remembered total, capped at the
        // last index. With scores 100, 300 and 600 and a remembered 350, it ends at 2, so the
        // range is 300 to 600.
        foreach (var reward in WeeklyEventManager.Config.Xmas.PersonalRewards)
        {
            if (reward.Score < initialSavedValue)
            {
                if (currentStage < WeeklyEventManager.Config.Xmas.PersonalRewards.Count - 1)
                {
                    currentStage++;

                    personalGoalText.text = $"{LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal")}: {NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score)}";
                }
            }
        }

        currentMin = (currentStage > 0) ? WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage - 1).Score : 0;
        currentMax = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score;

        StartCoroutine(CoFillBar(initialSavedValue, WeeklyEventManager.Instance.Me.Total.Value));
    }

    IEnumerator CoFillBar(int start, int stop)
    {
        // Counts up one unit per step. Equal start and stop give a single step. If start is larger
        // than stop, nothing is drawn and only the remembered total is saved.
        for (int i = start; i <= stop; i++)
        {
            RefreshBarFiller(i);
            boxCounter.text = i.ToString();
            float time;

            // The step delay depends on the count's band, so large totals get through faster than
            // they would with one fixed delay.
            if (i < 25)
                time = 0.12f;
            else if (i < 75)
                time = 0.06f;
            else if (i < 150)
                time = 0.04f;
            else if (i < 250)
                time = 0.03f;
            else if (i < 400)
                time = 0.02f;
            else if (i < 500)
                time = 0.03f;
            else
                time = 0.01f;

            yield return new WaitForSeconds(time);
        }

        WeeklyEventManager.Instance.RememberedTotal = WeeklyEventManager.Instance.Me.Total.Value;
    }

    void OnDisable()
    {
        FpsManager.Instance.PopFps(this.GetType().Name);

        if (barTweener != null)
        {
            barTweener.Kill();
            barTweener = null;
        }
    }

    void RefreshBarFiller(int x)
    {
        var currentStageWidth = (currentMax - currentMin);
        var personalScoreInCurrentStage = x - currentMin;
        // With a min of 300, a max of 600 and x at 450, the ratio is 0.5 and the filler sits at
        // 160. Positions outside 0 to 320 are clamped.
        var ratio = (float)personalScoreInCurrentStage / (float)currentStageWidth;
        var localPosition = new Vector3(320 * ratio, 0, 0);
        barFiller.localPosition = localPosition;

        if (barFiller.localPosition.x < 0f)
        {
            barFiller.localPosition = Vector3.zero;
        }
        if (barFiller.localPosition.x > 320f)
        {
            barFiller.localPosition = new Vector3(320f, 0, 0);
        }

        // Reaching the stage's max grants its reward. A "unit X" reward parses X as a creature
        // type, then unlocks and buys it. Anything else goes through QuestReward and is given only
        // if this stage is above MaxXmasRewardStageReceived, so it is not given again on later
        // viewings.
        if (personalScoreInCurrentStage >= currentStageWidth)
        {
            var reward = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Reward;

            // An InvalidOperationException thrown in here is swallowed, and the stage still
            // advances below.
            try
            {
                if (reward.StartsWith("unit"))
                {
                    var match = reward.Split(' ')[1];
                    var type = (CreatureTemplate.CreatureType)System.Enum.Parse(typeof(CreatureTemplate.CreatureType), match);

                    WeeklyEventManager.Instance.SetEventUnitLocked(type, false);

                    UnitsManager.Instance.SetUnitBought(type, true, UnitsManager.UnitBuyMethod.WeeklyEvent);
                }
                else
                {
                    var questReward = QuestReward.Parse(reward);

                    if (WeeklyEventManager.Instance.MaxXmasRewardStageReceived < currentStage)
                    {
                        questReward.Give(true, true, DropManager.RandomSeed.Common);
                        Game.Instance.FlyingRewardAnimator.AnimateReward(questReward, SetStartPosition, null);
                        WeeklyEventManager.Instance.MaxXmasRewardStageReceived = currentStage;
                    }
                }
            }
            catch (System.InvalidOperationException) { }

            // At the last stage the range stays the same, so later counts at or past its max come
            // back into the reward branch.
            if (currentStage < WeeklyEventManager.Config.Xmas.PersonalRewards.Count - 1)
            {
                currentStage++;

                personalGoalText.text = $"{LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal")}: {NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score)}";

                currentMin = (currentStage > 0) ? WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage - 1).Score : 0;
                currentMax = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score;
            }
        }
    }

    /// <summary>
    /// Callback for the flying reward animation: it starts the animation at the header icon's world
    /// position.
    /// </summary>
    private void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
    {
        positions.StartPosition = new FlyingMoney.AnimPosition(icon.transform.position, null);
    }
}
