/*
 * Base for deck-driven unit spawners. A deck string is parsed into cards, each a creature or a
 * delay in seconds. CoMain, started by subclasses, waits while the spawner is Stopped, then plays
 * the main wave through CoLoop, which cycles the deck and raises WaveRestarting at each wrap. A
 * final wave, if present, takes over once missionTimeSeconds of fixed time have passed. Restart
 * sets Starting, which CoMain turns into Active, and Stop returns to Stopped. SpawnUnit builds a
 * unit from the prefab and attaches its behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Spawner : MonoBehaviour
{
    [SerializeField] BattleUnit battleUnitPrefab;

    public enum SpawnerState
    {
        Stopped,
        Starting,
        Active
    }

    /// <summary>
    /// Starts with an empty delegate, so raising it needs no null check.
    /// </summary>
    public event Action WaveRestarting = delegate { };

    public UnitTeam Team { get; private set; }

    public SpawnerState State
    {
        get { return state; }
        protected set { state = value; }
    }

    SpawnerState state;
    /// <summary>
    /// Stays -1 until InitWaves sets it. With a final wave and a value of 0, InitWaves replaces it
    /// with the sum of the main wave's delays.
    /// </summary>
    int missionTimeSeconds = -1;

    List<DeckItem> mainWave;
    List<DeckItem> finalWave;

    protected List<DeckItem> CurrentWave { get; set; }
    protected int CurrentCardIndex { get; private set; }
    protected BattleUnit BattleUnitPrefab { get { return battleUnitPrefab; } }
    public abstract float XPosUnderShooterFire { get; }

    public bool IsStopped { get { return State == SpawnerState.Stopped; } }
    /// <summary>
    /// While true, CoLoop holds at card 0 without spawning and without counting time.
    /// </summary>
    public bool FreezeOnFirstCard { get; protected set; }

    public int SecondsFromStartToFinalWave
    {
        // Returns int.MaxValue without a final wave. Otherwise it returns mission time plus the
        // final wave's leading delays, e.g. a 120 s mission and a final deck opening with delays
        // of 5 and 10 gives 135.
        get
        {
            if (finalWave == null)
                return int.MaxValue;
            var finalWaveStartTime = missionTimeSeconds;
            finalWaveStartTime += FinalWavePrepareTime;
            return finalWaveStartTime;
        }
    }

    int FinalWavePrepareTime
    {
        get
        {
            if (finalWave == null)
                return 0;
            var prepareTime = 0;
            foreach (var deckItem in finalWave)
            {
                // Only delays before the first creature card count. Any later delays are ignored.
                if (deckItem.Type == DeckItem.ItemType.Delay)
                    prepareTime += deckItem.DelaySec;
                else
                    break; //1-st spawn met
            }
            return prepareTime;
        }
    }

    public static int TeamToDir(UnitTeam team)
    {
        // Right team faces -1, and every other team +1.
        return team == UnitTeam.Right ? -1 : 1;
    }

    /// <summary>
    /// Tokens are split on spaces and carriage returns. A token is ITEM or ITEM-COUNT, and the
    /// count adds the same DeckItem that many times, e.g. 3-2 adds two 3-second delays. Null or
    /// empty input returns null, which means no wave. A bad item or more than one count part
    /// throws, and a non-numeric count throws from int.Parse.
    /// </summary>
    public static List<DeckItem> ParseDeckFromString(string deckString)
    {
        if (String.IsNullOrEmpty(deckString))
            return null;

        var list = new List<DeckItem>();
        var tokens = deckString.Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var token in tokens)
        {
            var elems = token.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (elems.Count() > 2)
                throw new Exception(string.Format("Invalid config value: {0}", deckString));
            var item = DeckItem.FromString(elems[0]);
            if (item == null)
                throw new Exception(string.Format("Invalid token element: {0}", elems[0]));
            AddSomeItemsInList(list, item, elems.Count() < 2 ? 1 : int.Parse(elems[1]));
        }
        return list;
    }

    static void AddSomeItemsInList<T>(List<T> list, T item, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            list.Add(item);
        }
    }

    public static void SetLayerByTeam(UnitTeam team, GameObject obj)
    {
        int layer;
        if (team == UnitTeam.Left)
        {
            layer = Layers.LayerLeftTeamVictim;
        }
        else if (team == UnitTeam.Right)
        {
            layer = Layers.LayerRightTeamVictim;
        }
        else
        {
            // Any team other than Left or Right gets the neutral victim layer.
            layer = Layers.LayerNeutralVictim;
        }
        obj.layer = layer;
    }

    protected void Init(UnitTeam team)
    {
        Team = team;
    }

    public void InitWithDeckString(string deckString)
    {
        // Main wave only, with no final wave, and left Stopped until Restart.
        InitWaves(deckString, -1, null);
        state = SpawnerState.Stopped;
    }

    protected void InitWaves(string mainWave, int missionTimeSeconds, string finalWave)
    {
        this.mainWave = ParseDeckFromString(mainWave);
        CurrentWave = this.mainWave;
        this.missionTimeSeconds = missionTimeSeconds;
        this.finalWave = ParseDeckFromString(finalWave);

        // With mission time 0, the final wave starts after one pass of the main wave's delays,
        // e.g. main-deck delays of 10 and 20 give 30.
        if (this.finalWave != null && this.missionTimeSeconds == 0)
            this.missionTimeSeconds = this.mainWave.Where(i=>i.Type == DeckItem.ItemType.Delay).Sum(i=>i.DelaySec);
    }

    protected IEnumerator CoMain()
    {
        while (true)
        {
            while (state == SpawnerState.Stopped)
                yield return WaitFor.FixedUpdate;

            // Restart sets Starting. Any state other than Stopped reaches this line and becomes
            // Active.
            state = SpawnerState.Active;

            var hasFinalWave = finalWave != null && finalWave.Count > 0;
            var finalWaveStartTime = float.PositiveInfinity;
            // The final-wave clock starts when the spawner becomes active, not at init.
            if (hasFinalWave)
                finalWaveStartTime = Time.fixedTime + missionTimeSeconds;

            var wave = CoLoop();

            while (true)
            {
                // Checked between steps of CoLoop, so the main wave is abandoned mid-deck once the
                // time is reached.
                if (hasFinalWave && Time.fixedTime >= finalWaveStartTime)
                {
                   // WallMart and Xmas modes loop the final wave while the spawner stays active.
                   // Other modes play it once.
                   var repeatFinalWave = (GameController.Settings.Mode == GameController.Mode.WallMart || GameController.Settings.Mode == GameController.Mode.Xmas);
                    wave = CoFinalWave(repeatFinalWave);
                    while (wave.MoveNext())
                    {
                        yield return wave.Current;
                    }
                    break;
                }

                if (wave.MoveNext())
                {
                    yield return wave.Current;
                }
                else
                {
                    break;
                }
            }

            // Reached when the main loop ends or the final wave finishes. CoMain then waits for
            // the next Restart.
            Stop();
        }
        // ReSharper disable once IteratorNeverReturns
    }

    IEnumerator CoLoop()
    {
        CurrentCardIndex = 0;
        // Each delay is measured from the previous delay's end time, so spawns between delays do
        // not push the schedule back.
        float prevEndTime = Time.fixedTime; //current task start time
        while (state == SpawnerState.Active)
        {
            // While frozen, the schedule start keeps moving forward, so the first delay counts
            // from when the freeze lifts.
            if (CurrentCardIndex == 0 && FreezeOnFirstCard)
            {
                yield return WaitFor.FixedUpdate;
                prevEndTime = Time.fixedTime;
                continue;
            }

            // CurrentWave must be non-null and non-empty here.
            var currentCard = CurrentWave[CurrentCardIndex];

            if (currentCard.Type == DeckItem.ItemType.Delay)
            {
                var delaySec = currentCard.DelaySec;
                // ActionOnDelay runs as the delay card begins, before its wait.
                ActionOnDelay();

                var endTime = prevEndTime + delaySec;
                while (state == SpawnerState.Active && Time.fixedTime < endTime)
                    yield return WaitFor.FixedUpdate;

                // A Stop during the wait ends the loop without advancing the card.
                if (state != SpawnerState.Active)
                    yield break;

                prevEndTime = endTime;
            }
            else
                AutoSpawn(currentCard.CreatureType);

            CurrentCardIndex++;
            if (CurrentCardIndex >= CurrentWave.Count)
            {
                CurrentCardIndex = 0; //begin anew
                // Raised on every wrap, e.g. after the fourth card of a four-card deck and before
                // card 0 runs again. The yield keeps a deck made only of creatures from cycling
                // repeatedly within a single fixed step.
                WaveRestarting();
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    public int GetCurrentWaveSpawnTime()
    {
        if (CurrentWave == null)
            return 0;

        // Creature cards add nothing. The result is 0 when no wave is set.
        return CurrentWave.Sum(c=>c.Type == DeckItem.ItemType.Delay ? c.DelaySec : 0);
    }

    IEnumerator CoFinalWave(bool loop)
    {
        if (state != SpawnerState.Active)
            yield break;

        var prevEndTime = Time.fixedTime; //current task start time
        // Uses its own index, so CurrentCardIndex keeps the main wave's last position.
        var cardIndex = 0;
        while (state == SpawnerState.Active)
        {
            var currentCard = finalWave[cardIndex];

            if (currentCard.Type == DeckItem.ItemType.Delay)
            {
                var delaySec = currentCard.DelaySec;

                var endTime = prevEndTime + delaySec;
                while (state == SpawnerState.Active && Time.fixedTime < endTime)
                    yield return WaitFor.FixedUpdate;

                if (state != SpawnerState.Active)
                    break;

                prevEndTime = endTime;
            }
            else
                AutoSpawn(currentCard.CreatureType, true);

            cardIndex++;
            if (cardIndex < finalWave.Count) 
                continue;
            if (loop)
            {
                cardIndex = 0; //begin anew                        
                // The yield keeps a looped final wave with no delays from spinning within one
                // step.
                yield return WaitFor.FixedUpdate;
            }
            else
                break;
        }
    }

    public virtual void ActionOnDelay() { }

    /// <summary>
    /// Does nothing here. Subclasses decide how a card's creature is spawned.
    /// </summary>
    public virtual void AutoSpawn(CreatureTemplate.CreatureType type, bool fromFinalWave = false) { }

    public virtual void Restart()
    {
        state = SpawnerState.Starting;
    }

    public virtual void Stop()
    {
        state = SpawnerState.Stopped;
    }

    public CommonUnitBehaviour SpawnUnit(CreatureTemplate.CreatureType visualType, float startXPos, float posZ, int spawnLookDirectionX, Color overrideColor, 
        CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None,
        int resurrectCounter = 0, bool fromStartWave = false, bool fromFinalWave = false, UnitRandomizer.Bonus bonus = UnitRandomizer.Bonus.None)
    {
        // Returns null if the prefab rejects the visual type. The behaviour type registered for
        // the real type must derive from CommonBehaviour, and the added component must also be a
        // CommonUnitBehaviour, or an exception is thrown. The unit's layer follows the team, and
        // the unit is placed at (startXPos, 0, posZ).
        var battleUnit = Instantiate(battleUnitPrefab);
        if (!battleUnit.Init(visualType, overrideColor))
        {
            return null;
        }
        var realType = UnitsManager.GetRealType(visualType);

        var team = Team;
        if (fromFinalWave)
        {
            switch (GameController.Settings.Mode)
            {
                case GameController.Mode.Campaign:
                    if (GameController.Settings.Mission.MainWaveHasBandits)
                    {
                        team = Team;
                    }
                    break;
            }
        }
        SetLayerByTeam(team, battleUnit.gameObject);
        battleUnit.transform.position = new Vector3(startXPos, 0, posZ);

        System.Type behaviourType = null;
        if (CreatureTemplate.TryGetBehaviourType(out behaviourType, realType))
        {
            var myType = typeof(CommonBehaviour);
            if (!myType.IsAssignableFrom(behaviourType))
            {
                var exMessage =  string.Format("Invalid type of behaviour. Expect: {0}; Real: {1}", myType, behaviourType);
                throw new InvalidOperationException(exMessage);
            }

            // FindsTargetsEverywhere is true only for human persons in PvP mode.
            var info = new SpawnInfo
            {
                Spawner = this,
                Team = team,
                BattleUnit = battleUnit,
                OverrideColor = overrideColor,
                RealType = realType,
                ResurrectFrom = resurrectFrom,
                VisualType = visualType,
                SpawnLookDirectionX = spawnLookDirectionX,
                ResurrectCounter = resurrectCounter,
                Bonus = bonus,
                FromStartWave = fromStartWave,
                FromFinalWave = fromFinalWave,
                FindsTargetsEverywhere = GameController.Settings.Mode == GameController.Mode.PvP && UnitsManager.IsHumanPerson(realType)
            };

            // The CommonBehaviour check above ran on the registered type. In Rage mode, humans
            // then get RageEventHumanBehaviour instead.
            if (GameController.Settings.Mode == GameController.Mode.Rage && UnitsManager.IsHumanPersonOrUnCollectibleHuman(realType))
            {
                behaviourType = typeof (RageEventHumanBehaviour);
            }

            var ai = (CommonUnitBehaviour)battleUnit.gameObject.AddComponent(behaviourType);
            // The behaviour receives the spawn data before the unit is told that a behaviour was
            // added.
            ai.SpawnerInitialization(info);

            battleUnit.BehaviourAdded();

            return ai;
        }

        throw new InvalidOperationException("Failed to get behaviour type for: " + realType);
    }

    /// <summary>
    /// Spawn parameters passed to the new behaviour's SpawnerInitialization.
    /// </summary>
    public class SpawnInfo
    {
        public Spawner Spawner { get; set; }
        public UnitTeam Team { get; set; }
        public Color OverrideColor { get; set; }
        public BattleUnit BattleUnit { get; set; }
        public CreatureTemplate.CreatureType RealType { get; set; }
        public CreatureTemplate.CreatureType ResurrectFrom { get; set; }
        public CreatureTemplate.CreatureType VisualType { get; set; }
        public UnitRandomizer.Bonus Bonus { get; set; }
        public int SpawnLookDirectionX { get; set; }
        public int ResurrectCounter { get; set; }
        public bool FromStartWave { get; set; }
        public bool FromFinalWave { get; set; }
        public bool FindsTargetsEverywhere { get; set; }
    }
}
