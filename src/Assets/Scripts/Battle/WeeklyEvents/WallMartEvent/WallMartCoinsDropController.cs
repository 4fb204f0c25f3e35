/*
 * Drops coin loot when left-team units run away. Each registered left CommonUnitBehaviour is
 * watched for RanAwayFromBattleField, and each run-away rolls against dropChance to spawn a coins
 * pickup behind the barricade. At battle end the registration handler is detached, along with the
 * run-away handler on every left unit still registered.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class WallMartCoinsDropController
    {
        GameController gameController;
        int dropChance;
        int coinsCount;

        public WallMartCoinsDropController(GameController gameController, int dropChance, int coinsCount)
        {
            this.gameController = gameController;
            this.dropChance = dropChance;
            this.coinsCount = coinsCount;
            gameController.UnitRegister.LeftUnitAdded += OnLeftUnitAdded;
            gameController.BattleEnded += OnBattleEnded;
        }

        void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            gameController.UnitRegister.LeftUnitAdded -= OnLeftUnitAdded;
            foreach (var beh in gameController.UnitRegister.LeftUnits)
            {
                var unit = beh as CommonUnitBehaviour;
                if (unit == null)
                {
                    continue;
                }
                unit.RanAwayFromBattleField -= OnUnitRanAwayFromBattleField;
            }
        }

        void OnLeftUnitAdded(ICommonBehaviour beh)
        {
            var unit = beh as CommonUnitBehaviour;
            if (unit == null)
            {
                return;
            }
            unit.RanAwayFromBattleField += OnUnitRanAwayFromBattleField;
        }

        void OnUnitRanAwayFromBattleField(CommonUnitBehaviour beh)
        {
            // The handler is detached before the roll, so a unit can trigger at most one roll.
            beh.RanAwayFromBattleField -= OnUnitRanAwayFromBattleField;
            // The int Range gives 0 to 99. With dropChance 30, rolls 0 to 29 drop, which is a 30%
            // chance. A dropChance of 0 never drops, and 100 or more always drops.
            if (UnityEngine.Random.Range(0, 100) >= dropChance)
            {
                return;
            }
            var loot = UnityEngine.Object.Instantiate(gameController.BattleEffects.FxLoot);
            loot.Init(BattleLoot.InBattleItemType.Coins, coinsCount);
            // The int Range gives -200 to -101, so the loot lands 101 to 200 units left of the
            // barricade, at the unit's y and z.
            var offset = UnityEngine.Random.Range(-200, -100);
            loot.transform.position = new Vector3(GameController.BarricadePosition.x + offset, beh.XYZ.y, beh.XYZ.z);
        }
    }
}
