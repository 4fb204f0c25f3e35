// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (Unity engine): no particles are simulated; a system
// keeps its modules' settings and its play state, which runs with the engine's time (emitting for its duration, or for
// ever when it loops, and alive for its particles' lifetime after that). Play on awake starts it when it becomes active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        ParticleSystemRenderer()
        {
            sharedMaterial = DefaultMaterial;
        }
    }

    public sealed class ParticleSystem : Component
    {
        enum State
        {
            Stopped,
            Playing,
            Paused,
            // Emission has ended; the particles live on until their lifetime is over.
            Dying
        }

        static readonly List<ParticleSystem> live = new List<ParticleSystem>();

        // Module settings (copied by Instantiate with the component).
        [SerializeField] float duration = 5f;
        [SerializeField] bool looping = true;
        [SerializeField] bool playOnAwake = true;
        [SerializeField] MinMaxCurve startDelay = 0f;
        [SerializeField] MinMaxCurve startLifetime = 5f;
        [SerializeField] MinMaxCurve startSpeed = 5f;
        [SerializeField] MinMaxCurve startSize = 1f;
        [SerializeField] MinMaxCurve startRotation = 0f;
        [SerializeField] MinMaxGradient startColor = Color.white;
        [SerializeField] MinMaxCurve gravityModifier = 0f;
        [SerializeField] float simulationSpeed = 1f;
        [SerializeField] ParticleSystemSimulationSpace simulationSpace;
        [SerializeField] int maxParticles = 1000;
        [SerializeField] bool emissionEnabled = true;
        [SerializeField] MinMaxCurve rateOverTime = 10f;
        [SerializeField] MinMaxCurve rateOverDistance = 0f;
        [SerializeField] bool shapeEnabled = true;
        [SerializeField] float shapeRadius = 1f;
        [SerializeField] float shapeAngle = 25f;
        [SerializeField] float shapeArc = 360f;
        [SerializeField] Vector3 shapePosition;
        [SerializeField] Vector3 shapeScale = Vector3.one;
        [SerializeField] bool velocityEnabled;
        [SerializeField] MinMaxCurve velocityX = 0f;
        [SerializeField] MinMaxCurve velocityY = 0f;
        [SerializeField] MinMaxCurve velocityZ = 0f;
        [SerializeField] ParticleSystemSimulationSpace velocitySpace;
        [SerializeField] bool colorOverLifetimeEnabled;
        [SerializeField] MinMaxGradient lifetimeColor = Color.white;

        [NonSerialized] State state;
        [NonSerialized] float playTime;
        [NonSerialized] float dyingTime;
        [NonSerialized] State pausedFrom;
        [NonSerialized] bool wasActive;

        static ParticleSystem()
        {
            EngineLoop.EngineUpdate += UpdateAll;
        }

        ParticleSystem()
        {
            live.Add(this);
        }

        static void UpdateAll()
        {
            live.RemoveAll(p => p == null);
            foreach (var p in live.ToArray())
            {
                if (p.go == null || p.go.isPrefabAsset || !p.awoken) continue;
                var active = p.go.activeInHierarchy;
                if (active != p.wasActive)
                {
                    p.wasActive = active;
                    if (!active) p.Reset();
                    else if (p.playOnAwake) p.PlaySelf();
                }
                if (active) p.Advance(Time.deltaTime * p.simulationSpeed);
            }
        }

        void Awake()
        {
            wasActive = true;
            if (playOnAwake) PlaySelf();
        }

        void Reset()
        {
            state = State.Stopped;
            playTime = 0f;
            dyingTime = 0f;
        }

        float Lifetime
        {
            get { return startLifetime.Multiplier; }
        }

        void Advance(float dt)
        {
            if (dt <= 0f) return;
            if (state == State.Playing)
            {
                playTime += dt;
                if (!looping && playTime >= duration + startDelay.constant)
                {
                    state = State.Dying;
                    dyingTime = playTime - duration - startDelay.constant;
                }
            }
            else if (state == State.Dying)
            {
                playTime += dt;
                dyingTime += dt;
            }
            if (state == State.Dying && dyingTime >= Lifetime) state = State.Stopped;
        }

        void PlaySelf()
        {
            if (state == State.Paused)
            {
                state = pausedFrom;
                return;
            }
            if (state != State.Playing)
            {
                playTime = 0f;
                dyingTime = 0f;
            }
            state = State.Playing;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || go == null) return new[] { this };
            return go.GetComponentsInChildren<ParticleSystem>(true);
        }

        public bool isPlaying
        {
            get { return state == State.Playing; }
        }

        public bool isEmitting
        {
            get { return state == State.Playing && emissionEnabled; }
        }

        public bool isStopped
        {
            get { return state == State.Stopped; }
        }

        public bool isPaused
        {
            get { return state == State.Paused; }
        }

        // No particles are simulated.
        public int particleCount
        {
            get { return 0; }
        }

        public float time
        {
            get { return looping && duration > 0f ? playTime % duration : Math.Min(playTime, duration); }
            set { playTime = value; }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p.state != State.Stopped) return true;
            }
            return false;
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren)) p.PlaySelf();
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || p.state == State.Stopped)
                {
                    p.Reset();
                }
                else if (p.state != State.Dying)
                {
                    p.state = State.Dying;
                    p.dyingTime = 0f;
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p.state == State.Paused) continue;
                p.pausedFrom = p.state;
                p.state = State.Paused;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p.state == State.Dying) p.state = State.Stopped;
            }
        }

        public void Simulate(float t)
        {
            Simulate(t, true, true);
        }

        public void Simulate(float t, bool withChildren)
        {
            Simulate(t, withChildren, true);
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var p in Systems(withChildren))
            {
                if (restart) p.Reset();
                if (p.state == State.Stopped) p.state = State.Playing;
                p.Advance(t);
                p.pausedFrom = p.state;
                p.state = State.Paused;
            }
        }

        /// <summary>
        /// The count is ignored and no particle is made, so the play state, particleCount and
        /// IsAlive are unchanged; Unity emits that many particles at once.
        /// </summary>
        public void Emit(int count)
        {
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(this); }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule(this); }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode curveMode;
            [SerializeField] float constantMinValue;
            [SerializeField] float constantMaxValue;
            [SerializeField] float multiplier;

            public MinMaxCurve(float constant)
            {
                curveMode = ParticleSystemCurveMode.Constant;
                constantMinValue = 0f;
                constantMaxValue = constant;
                multiplier = 1f;
            }

            public MinMaxCurve(float min, float max)
            {
                curveMode = ParticleSystemCurveMode.TwoConstants;
                constantMinValue = min;
                constantMaxValue = max;
                multiplier = 1f;
            }

            public ParticleSystemCurveMode mode
            {
                get { return curveMode; }
                set { curveMode = value; }
            }

            public float constant
            {
                get { return constantMaxValue; }
                set { constantMaxValue = value; }
            }

            public float constantMin
            {
                get { return constantMinValue; }
                set { constantMinValue = value; }
            }

            public float constantMax
            {
                get { return constantMaxValue; }
                set { constantMaxValue = value; }
            }

            public float curveMultiplier
            {
                get { return multiplier; }
                set { multiplier = value; }
            }

            // The multiplier of a curve; a constant is its own multiplier, as in Unity.
            internal float Multiplier
            {
                get { return curveMode == ParticleSystemCurveMode.Curve || curveMode == ParticleSystemCurveMode.TwoCurves ? multiplier : constantMaxValue; }
                set
                {
                    if (curveMode == ParticleSystemCurveMode.Curve || curveMode == ParticleSystemCurveMode.TwoCurves)
                    {
                        multiplier = value;
                        return;
                    }
                    if (curveMode == ParticleSystemCurveMode.TwoConstants && constantMaxValue != 0f) constantMinValue *= value / constantMaxValue;
                    constantMaxValue = value;
                }
            }

            public float Evaluate(float time)
            {
                // The time argument is ignored. Curve modes keep no curve here and give
                // constantMax, where Unity samples the curve at that time. TwoConstants gives the
                // midpoint, so min 2 and max 6 give 4.
                return curveMode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMinValue, constantMaxValue, 0.5f) : constantMaxValue;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode gradientMode;
            [SerializeField] Color minColor;
            [SerializeField] Color maxColor;

            public MinMaxGradient(Color color)
            {
                gradientMode = ParticleSystemGradientMode.Color;
                minColor = color;
                maxColor = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                gradientMode = ParticleSystemGradientMode.TwoColors;
                minColor = min;
                maxColor = max;
            }

            public ParticleSystemGradientMode mode
            {
                get { return gradientMode; }
                set { gradientMode = value; }
            }

            public Color color
            {
                get { return maxColor; }
                set { maxColor = value; }
            }

            public Color colorMin
            {
                get { return minColor; }
                set { minColor = value; }
            }

            public Color colorMax
            {
                get { return maxColor; }
                set { maxColor = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem s;

            internal MainModule(ParticleSystem system)
            {
                s = system;
            }

            public float duration
            {
                get { return s.duration; }
                set { s.duration = value; }
            }

            public bool loop
            {
                get { return s.looping; }
                set { s.looping = value; }
            }

            public bool playOnAwake
            {
                get { return s.playOnAwake; }
                set { s.playOnAwake = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return s.startDelay; }
                set { s.startDelay = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return s.startLifetime; }
                set { s.startLifetime = value; }
            }

            public float startLifetimeMultiplier
            {
                get { return s.startLifetime.Multiplier; }
                set { s.startLifetime.Multiplier = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return s.startSpeed; }
                set { s.startSpeed = value; }
            }

            public float startSpeedMultiplier
            {
                get { return s.startSpeed.Multiplier; }
                set { s.startSpeed.Multiplier = value; }
            }

            public MinMaxCurve startSize
            {
                get { return s.startSize; }
                set { s.startSize = value; }
            }

            public float startSizeMultiplier
            {
                get { return s.startSize.Multiplier; }
                set { s.startSize.Multiplier = value; }
            }

            public MinMaxCurve startRotation
            {
                get { return s.startRotation; }
                set { s.startRotation = value; }
            }

            public MinMaxGradient startColor
            {
                get { return s.startColor; }
                set { s.startColor = value; }
            }

            public MinMaxCurve gravityModifier
            {
                get { return s.gravityModifier; }
                set { s.gravityModifier = value; }
            }

            public float simulationSpeed
            {
                get { return s.simulationSpeed; }
                set { s.simulationSpeed = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return s.simulationSpace; }
                set { s.simulationSpace = value; }
            }

            public int maxParticles
            {
                get { return s.maxParticles; }
                set { s.maxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;

            internal EmissionModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled
            {
                get { return s.emissionEnabled; }
                set { s.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return s.rateOverTime; }
                set { s.rateOverTime = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return s.rateOverTime.Multiplier; }
                set { s.rateOverTime.Multiplier = value; }
            }

            public MinMaxCurve rateOverDistance
            {
                get { return s.rateOverDistance; }
                set { s.rateOverDistance = value; }
            }

            public float rateOverDistanceMultiplier
            {
                get { return s.rateOverDistance.Multiplier; }
                set { s.rateOverDistance.Multiplier = value; }
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;

            internal ShapeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled
            {
                get { return s.shapeEnabled; }
                set { s.shapeEnabled = value; }
            }

            public float radius
            {
                get { return s.shapeRadius; }
                set { s.shapeRadius = value; }
            }

            public float angle
            {
                get { return s.shapeAngle; }
                set { s.shapeAngle = value; }
            }

            public float arc
            {
                get { return s.shapeArc; }
                set { s.shapeArc = value; }
            }

            public Vector3 position
            {
                get { return s.shapePosition; }
                set { s.shapePosition = value; }
            }

            public Vector3 scale
            {
                get { return s.shapeScale; }
                set { s.shapeScale = value; }
            }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled
            {
                get { return s.velocityEnabled; }
                set { s.velocityEnabled = value; }
            }

            public MinMaxCurve x
            {
                get { return s.velocityX; }
                set { s.velocityX = value; }
            }

            public MinMaxCurve y
            {
                get { return s.velocityY; }
                set { s.velocityY = value; }
            }

            public MinMaxCurve z
            {
                get { return s.velocityZ; }
                set { s.velocityZ = value; }
            }

            public float xMultiplier
            {
                get { return s.velocityX.Multiplier; }
                set { s.velocityX.Multiplier = value; }
            }

            public float yMultiplier
            {
                get { return s.velocityY.Multiplier; }
                set { s.velocityY.Multiplier = value; }
            }

            public float zMultiplier
            {
                get { return s.velocityZ.Multiplier; }
                set { s.velocityZ.Multiplier = value; }
            }

            public ParticleSystemSimulationSpace space
            {
                get { return s.velocitySpace; }
                set { s.velocitySpace = value; }
            }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled
            {
                get { return s.colorOverLifetimeEnabled; }
                set { s.colorOverLifetimeEnabled = value; }
            }

            public MinMaxGradient color
            {
                get { return s.lifetimeColor; }
                set { s.lifetimeColor = value; }
            }
        }
    }
}
