/*
 * Keeps a noise level that left-team units raise through one shared emitter and that fades each
 * fixed step. When the level reaches MaxNoise, a horde is spawned if the battle is in progress.
 * The level then drains to zero over a fixed cooldown, during which new noise is ignored, and
 * CooldownEnded fires at the end. PvP battles add no noise.
 */
using System;
using System.Collections;
using UnityEngine;

// The noise of the fight: shots and blows fill it, it fades by itself; when it is full a horde comes and the bar cools down.
public class NoiseManager : IDisposable
{
    public interface INoiseEntity
    {
        NoiseEmitter NoiseEmitter { get; set; }
    }

    public class NoiseEmitter
    {
        private readonly NoiseManager manager;

        public NoiseEmitter(NoiseManager manager)
        {
            this.manager = manager;
        }

        public void EmitNoise(int amount)
        {
            manager.AddNoise(amount);
        }
    }

    private const float NoiseFadePerSecond = 2f;
    private const float CooldownSeconds = 15f;
    private const int HordeSize = 4;

    public event Action CooldownEnded = () => { };

    private readonly UnitRegister unitRegister;
    private readonly NoiseEmitter emitter;

    public NoiseManager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;
        emitter = new NoiseEmitter(this);
        MaxNoise = 100f;

        unitRegister.LeftUnitAdded += OnUnitAdded;
        unitRegister.RightUnitAdded += OnUnitAdded;
        GameController.Instance.FixedUpdateEvent += OnFixedUpdate;
    }

    public float Noise { get; private set; }
    public float MaxNoise { get; private set; }
    public bool IsCooldown { get; private set; }

    public void AddNoise(int amount)
    {
        if (amount <= 0 || IsCooldown || GameController.Settings.Mode == GameController.Mode.PvP)
        {
            return;
        }

        // The level is clamped, but the raised event gets the full amount. At 95, adding 10 sets
        // the level to 100 and reports 10.
        Noise = Mathf.Min(MaxNoise, Noise + amount);
        Events.Instance.RaiseBattleNoise(amount);

        if (Noise >= MaxNoise)
        {
            // CoHorde sets IsCooldown before its first yield, and that part runs within this call.
            // Later AddNoise calls therefore return early, so only one horde coroutine runs at a
            // time.
            GameController.Instance.StartCoroutine(CoHorde());
        }
    }

    public void Dispose()
    {
        unitRegister.LeftUnitAdded -= OnUnitAdded;
        unitRegister.RightUnitAdded -= OnUnitAdded;
        if (GameController.Instance != null)
        {
            GameController.Instance.FixedUpdateEvent -= OnFixedUpdate;
        }
    }

    private void OnUnitAdded(ICommonBehaviour unit)
    {
        var entity = unit as INoiseEntity;
        // Right-team units never get the emitter.
        if (entity != null && unit.Team == UnitTeam.Left)
        {
            entity.NoiseEmitter = emitter;
        }
    }

    private void OnFixedUpdate()
    {
        if (!IsCooldown && Noise > 0f)
        {
            // The level fades by 2 per second. From 100, with no new noise, it takes 50 seconds to
            // reach zero.
            Noise = Mathf.Max(0f, Noise - NoiseFadePerSecond * Time.fixedDeltaTime);
        }
    }

    private IEnumerator CoHorde()
    {
        IsCooldown = true;

        var spawner = GameController.Instance.ZombieSpawner;
        if (spawner != null && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
        {
            spawner.SpawnHorde(HordeSize);
        }

        float startNoise = Noise;
        float startTime = Time.fixedTime;
        while (Time.fixedTime - startTime < CooldownSeconds)
        {
            // The level drains linearly over 15 seconds from its value at the start. Starting from
            // 100, it is 50 after 7.5 seconds.
            Noise = startNoise * (1f - (Time.fixedTime - startTime) / CooldownSeconds);
            yield return WaitFor.FixedUpdate;
        }

        Noise = 0f;
        IsCooldown = false;
        CooldownEnded();
    }
}
