/*
 * Runs a chain of right-team barricades of rising level. Each destruction grants that level's
 * reward the first time the level is beaten, records progress on the weekly event manager and
 * builds the next barricade. The constructor creates the first barricade and the bill display, and
 * both read level data clamped to the configured levels. Destruction callbacks come through the
 * creation delegate: OnBaseDestroyed advances the level, while OnBaseExplosionsFinished removes
 * the old object one second later. When the battle ends, the current barricade becomes immortal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRILEVIO;
using UnityEngine;
using PRILEVIO.WeeklyEvent.ConfigReaders;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmBarricadeController
    {
        private CornFarmReader cornFarmReader;
        private int maxBarricadeLevelPassed;

        private BarricadeBehaviour barricade;

        /// <summary>
        /// Placeholder returning null until the constructor stores the supplied factory.
        /// </summary>
        private Func<UnitTeam, bool, Action, Action<BarricadeBehaviour>, BarricadeBehaviour> createBarricadeMethod = (a1, a2, a3, a4) => { return null; };

        private int currentBarricadeLevel = 1;

        private GameController gameController;
        private WeeklyEventManager weeklyEventManager;

        private EventBillBehaviour billBehaviour;

        public CornFarmBarricadeController(int maxBarricadeLevelPassed, Func<EventBillBehaviour> createEventBanditBillMethod, Func<UnitTeam, bool, Action, Action<BarricadeBehaviour>, BarricadeBehaviour> createBarricadeMethod, 
            CornFarmReader cornFarmReader, GameController gameController, WeeklyEventManager weeklyEventManager)
        {
            this.maxBarricadeLevelPassed = maxBarricadeLevelPassed;
            this.gameController = gameController;
            this.cornFarmReader = cornFarmReader;
            this.weeklyEventManager = weeklyEventManager;

            this.createBarricadeMethod = createBarricadeMethod;

            gameController.BattleEnded += OnBattleEnded;

            RecreateBarricade();

            billBehaviour = createEventBanditBillMethod();
            billBehaviour.UpdateStats(GetCurrentLevelData());
        }

        private void OnBattleEnded()
        {
            // Unsubscribes first so the immortality switch happens only once per battle.
            gameController.BattleEnded -= OnBattleEnded;
            barricade.IsImmortal = true;
        }

        private void RecreateBarricade()
        {
            var levelData = GetCurrentLevelData();

            barricade = createBarricadeMethod(UnitTeam.Right, false, OnBaseDestroyed, OnBaseExplosionsFinished);
            // Starts the barricade's spawner with the wave from the current level's data.
            barricade.ZombieSpawner.BeginSpawn(null, null, levelData.Wave, null, 0);
            barricade.InitCornFarmBarricade(currentBarricadeLevel, levelData.BarricadeHP);
        }

        private void OnBaseExplosionsFinished(BarricadeBehaviour sender)
        {
            gameController.StartCoroutine(CoWaitExplosionsAnimationsFinished(sender));
        }

        IEnumerator CoWaitExplosionsAnimationsFinished(BarricadeBehaviour barricade)
        {
            var time = Time.fixedTime;
            // Polls each frame until one second of fixed time has passed before destroying
            // anything.
            while (Time.fixedTime - time < 1)
            {
                yield return null;
            }

            // Uses the sender parameter, not the field, so the old barricade is removed even
            // though the field already holds its replacement.
            UnityEngine.Object.Destroy(barricade.ParticleContainer);

            UnityEngine.Object.Destroy(barricade.gameObject);
        }

        private void OnBaseDestroyed()
        {
            barricade.BarricadeLevel.gameObject.SetActive(false);
            var levelData = GetCurrentLevelData();

            // Rewards only levels beyond the progress passed in, e.g. with 3 already passed,
            // levels 1 to 3 drop nothing and level 4 onward drops loot.
            if (currentBarricadeLevel > maxBarricadeLevelPassed)
            {
                var reward = QuestReward.Parse(levelData.Reward, null);
                reward.Resolve(DropManager.RandomSeed.Common, null);
                foreach (var item in reward.Items)
                {
                    var loot = UnityEngine.Object.Instantiate(gameController.BattleEffects.FxLootItem);

                    // Integer range, so loot lands 101 to 200 units left of the barricade, with z
                    // between 0 and 93.
                    var xOffset = UnityEngine.Random.Range(-200, -100);  
                    var zOffset = UnityEngine.Random.Range(0f, 93f);

                    loot.transform.position = new Vector3(GameController.BarricadePosition.x + xOffset, 0, zOffset);
                    loot.Init(item.Key, item.Value, 1.5f, true);
                }              
            }

            // Math.Max keeps the stored progress from ever going down.
            weeklyEventManager.BarricadeLevelsPassed = Math.Max(currentBarricadeLevel, weeklyEventManager.BarricadeLevelsPassed);
            currentBarricadeLevel++;

            // The level was incremented first, so the new barricade and the bill both use the next
            // level's data.
            RecreateBarricade();


            billBehaviour.UpdateStats(GetCurrentLevelData());
        }



        private CornFarmReader.BarricadeLevelData GetCurrentLevelData()
        {
            // Clamps into 1..Count before lookup, e.g. with 5 configured levels, level 7 reads the
            // entry at 5.
            var index = Mathf.Clamp(currentBarricadeLevel, 1, cornFarmReader.BarricadeLevels.Count);
            return cornFarmReader.BarricadeLevels[index];
        }
    }
}
