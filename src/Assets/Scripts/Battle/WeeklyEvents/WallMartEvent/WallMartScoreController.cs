/*
 * Scores one point per killed unit that UnitsManager does not treat as a human person or item, and
 * reports each new total through ValueChanged. At battle end it detaches both handlers. It grants
 * one Shop_Box1 pack when this battle moves the saved score from below the threshold to at least
 * the threshold.
 */
using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class WallMartScoreController : IEventCounter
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
        Events events;

        public WallMartScoreController(GameController gameController, Events events, int beforeBattleScore, int scoreForLootBox)
        {
            this.events = events;
            this.gameController = gameController;
            this.beforeBattleScore = beforeBattleScore;
            this.scoreForLootBox = scoreForLootBox;
            events.UnitKilled += OnUnitKilled;
            gameController.BattleEnded += OnBattleEnded;
        }

        void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            events.UnitKilled -= OnUnitKilled;
            var totalScore = beforeBattleScore + currentScore;
            // With before = 5 and threshold = 5 nothing is granted. With before = 3, threshold = 5
            // and 2 kills, the total is 5 and the box is granted.
            if (beforeBattleScore < scoreForLootBox && totalScore >= scoreForLootBox)
            {
                var reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }
        }

        void OnUnitKilled(CommonUnitBehaviour unit)
        {
            // Human persons and items give no points, so only the other kills raise the score.
            if (UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
            {
                return;
            }
            ValueChanged(++currentScore);
        }
    }
}
