/*
 * Counts how many rage humans reach the bus door in one battle and reports each new count through
 * ValueChanged. At battle end it detaches from both events. It grants one Shop_Box1 pack if this
 * battle's points move the saved score across the loot-box threshold.
 */
using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class RageScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value
        {
            get { return currentScore; }
        }

        int currentScore;
        int beforeBattleScore;
        int scoreForLootBox;

        GameController gameController;
        RageEventController eventController;

        public RageScoreController(GameController gameController, RageEventController eventController, int beforeBattleScore, int scoreForLoot)
        {
            this.gameController = gameController;
            this.eventController = eventController;
            this.beforeBattleScore = beforeBattleScore;
            this.scoreForLootBox = scoreForLoot;
            gameController.BattleEnded += OnBattleEnded;
            eventController.UnitAchievesBusDoor += OnUnitAchievedBusDoor;
        }

        void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            eventController.UnitAchievesBusDoor -= OnUnitAchievedBusDoor;
            var totalScore = beforeBattleScore + currentScore;
            // The reward is given only when the threshold is crossed. With before = 8, threshold =
            // 10 and current = 3, the total is 11 and the box is granted. With before = 10 nothing
            // is granted, because the threshold was already reached.
            if (beforeBattleScore < scoreForLootBox && totalScore >= scoreForLootBox)
            {
                var reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }
        }

        void OnUnitAchievedBusDoor()
        {
            // ValueChanged has no default handler, so it needs a subscriber before the first door
            // event. The pre-increment reports 1 for the first door.
            ValueChanged(++currentScore);
        }
    }
}
