/*
 * Drives the human side of a rage battle. The constructor starts a left-team spawner with the
 * configured human waves and watches for new left units. It passes on each rage human that reaches
 * the bus door as UnitAchievesBusDoor, and it stops the spawner when the battle ends.
 */
using MovementEffects;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class RageEventController
    {
        public event System.Action UnitAchievesBusDoor = delegate { };

        public RageEventController(ZombieSpawner spawner)
        {
            GameController.Instance.UnitRegister.LeftUnitAdded += UnitRegister_LeftUnitAdded;
            GameController.Instance.BattleEnded += Instance_BattleEnded;
            HumanSpawner = spawner;
            // The spawner is set up for the left team before BeginSpawn starts the waves.
            HumanSpawner.InitZombieSpawner(UnitTeam.Left, null, false);
            HumanSpawner.BeginSpawn(null, null, WeeklyEventManager.Config.Rage.HumanWaves);
        }

        public ZombieSpawner HumanSpawner { get; private set; }

        private void Instance_BattleEnded()
        {
            HumanSpawner.Stop();
            GameController.Instance.BattleEnded -= Instance_BattleEnded;
        }

        void UnitRegister_LeftUnitAdded(ICommonBehaviour obj)
        {
            var eventUnit = obj as RageEventHumanBehaviour;
            // Only rage humans can reach the door, so other left units are ignored.
            if (eventUnit == null)
            {
                return;
            }
            eventUnit.HumanAchievesBusDoor += EventUnit_HumanAchievesBusDoor;
        }

        private void EventUnit_HumanAchievesBusDoor(RageEventHumanBehaviour eventUnit)
        {
            // The handler is detached first, so each unit counts at most once.
            eventUnit.HumanAchievesBusDoor -= EventUnit_HumanAchievesBusDoor;
            UnitAchievesBusDoor();
        }
    }
}
