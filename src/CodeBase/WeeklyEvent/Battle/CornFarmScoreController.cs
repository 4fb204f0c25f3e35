/*
 * Counts kills during a battle, skipping creatures that are human persons or items, and zombies,
 * and reports each new count through ValueChanged. At battle end it unsubscribes both handlers and
 * gives one Shop_Box1 pack if this battle's score carried the stored total across the loot box
 * threshold.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        private int currentScore;

        private GameController gameController;
        private Events events;

        private int beforeBattleScore; 
        private int scoreForLootBox;

        public CornFarmScoreController(GameController gameController, Events events, int beforeBattleScore, int scoreForLootBox)
        {
            this.events = events;
            this.gameController = gameController;
            this.beforeBattleScore = beforeBattleScore;
            this.scoreForLootBox = scoreForLootBox;

            events.UnitKilled += OnUnitKilled;

            gameController.BattleEnded += OnBattleEnded;
        }

        public int Value { get { return currentScore; } }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            events.UnitKilled -= OnUnitKilled;

            var resultScore = beforeBattleScore + currentScore;
            // Only a crossing counts: before 90, threshold 100 and 15 kills give 105 and a box;
            // starting at 100 or above gives nothing.
            if (beforeBattleScore < scoreForLootBox && resultScore >= scoreForLootBox)
            {
                var reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }
        }

        private void OnUnitKilled(CommonUnitBehaviour unit)
        {
            if (UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
                return;

            if (UnitsManager.IsZombie(unit.CreatureType))
                return;

            // Each qualifying kill adds exactly one point, whatever the unit.
            currentScore++;
            ValueChanged(currentScore);
        }
    }
}
