/*
 * Drops Xmas boxes from dying right-team Xmas zombies and raises BoxClaimed when a dropped box is
 * claimed. Each registered right CommonUnitBehaviour is watched for Died. Each qualifying death
 * passes a per-battle cap and a chance roll before a box is spawned. At battle end the
 * registration and death handlers are detached.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class XmasBoxesDropController
    {
        public event Action BoxClaimed = delegate () { };

        GameController gameController;
        int dropChance;
        int maxBoxesPerBattle;
        /// <summary>
        /// droppedBoxes counts boxes spawned in this battle, whether or not they are claimed. The
        /// cap checks it.
        /// </summary>
        int droppedBoxes;

        public XmasBoxesDropController(GameController gameController, int dropChance, int maxBoxesPerBattle)
        {
            this.gameController = gameController;
            this.dropChance = dropChance;
            this.maxBoxesPerBattle = maxBoxesPerBattle;
            gameController.UnitRegister.RightUnitAdded += OnRightUnitAdded;
            gameController.BattleEnded += OnBattleEnded;
        }

        void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            gameController.UnitRegister.RightUnitAdded -= OnRightUnitAdded;
            foreach (var beh in gameController.UnitRegister.RightUnits)
            {
                var unit = beh as CommonUnitBehaviour;
                if (unit == null)
                {
                    continue;
                }
                unit.Died -= OnRightTeamUnitDied;
            }
        }

        void OnRightUnitAdded(ICommonBehaviour beh)
        {
            var unit = beh as CommonUnitBehaviour;
            if (unit == null)
            {
                return;
            }
            unit.Died += OnRightTeamUnitDied;
        }

        /// <summary>
        /// The checks run in order: the type must match, the unit must be an Xmas zombie, the cap
        /// must not be reached, and the roll must pass. Only then is a box spawned.
        /// </summary>
        void OnRightTeamUnitDied(ICommonBehaviour beh, bool disintegrated)
        {
            var unit = beh as CommonUnitBehaviour;
            if (unit == null)
            {
                return;
            }

            if (!WeeklyEventManager.Instance.IsXmasZombie(unit.CreatureType))
            {
                return;
            }

            // With maxBoxesPerBattle 3, the fourth qualifying death and any later ones drop
            // nothing. A cap of 0 means no boxes are dropped.
            if (droppedBoxes >= maxBoxesPerBattle)
            {
                return;
            }

            // The int Range gives 0 to 99, so a dropChance of 25 drops on rolls 0 to 24.
            if (UnityEngine.Random.Range(0, 100) >= dropChance)
            {
                return;
            }

            // The counter goes up before the spawn, so the cap limits drops, not claims.
            ++droppedBoxes;
            var loot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
            loot.Init(BattleLoot.InBattleItemType.XmasBox, 1);
            // The int ranges give x and z offsets from -8 to 7, which scatters the box around the
            // dead zombie.
            loot.transform.position = unit.XYZ + new Vector3(UnityEngine.Random.Range(-8, 8), 0, UnityEngine.Random.Range(-8, 8));
            // Scoring follows claims: a box that is dropped but never claimed raises no
            // BoxClaimed.
            loot.Claimed += OnLootClaimed;
        }

        void OnLootClaimed()
        {
            BoxClaimed();
        }
    }
}
