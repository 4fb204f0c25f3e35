/*
 * Adds a recurring sand storm to a battle scene. Create attaches the component, draws the first
 * storm time from the mission's cooldown range, and builds a background quad, three tinted desert
 * layers and a sand particle emitter. FixedUpdate starts a storm when that time arrives. The storm
 * is a DOTween sequence of waves: each wave raises layer opacity, boosts the particles, moves a
 * push wall, then fades back, changing the sound state at each stage. When the sequence completes,
 * a new start time is drawn; static flags report whether an effect exists and whether strong wind
 * is blowing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SandEffectManager : MonoBehaviour
{
    public enum SandStormState
    {
        None,
        Raising,
        Active,
        Disappear
    }

    public const float WindRaisingTime = 2f;

    private const int BackgroundSortOrder = -105;
    private const int ForegroundSortOrder = 200;
    private const float LayerVerticalShift = 24f;
    private const float MaxOpacity = 0.2f;
    /// <summary>
    /// Z offsets of the three desert layers. The last one (-50) gets the foreground sort order.
    /// </summary>
    private readonly List<int> desertLevels = new List<int> { 100, 50, -50 };
    private readonly Color32 effectColor = new Color32(106, 93, 91, 255);
    private readonly List<SpriteRenderer> layers = new List<SpriteRenderer>();
    /// <summary>
    /// Static, so HasStormEffect can be read without an instance. Create sets it and OnDestroy
    /// clears it.
    /// </summary>
    private static bool inited = false;

    public static event Action<bool> WindChanged = delegate {};

    public static bool HasStormEffect { get { return inited; } }
    public static bool IsStrongWind { get; private set; }

    private Shader shader;
    private MissionInfo mission;
    private float opacity;
    private Texture2D texture;
    private Sprite sprite;
    private List<Material> materials = new List<Material>();
    private ParticleSystem sand;
    private Sequence tweens;
    private float stormStartTime;
    private bool isStorm;

    private float Opacity
    {
        get { return opacity; }
        set
        {
            opacity = Mathf.Clamp01(value);
            // Each later layer's alpha range sits 0.05 higher. Example at opacity 0.2: layer 0 has
            // min 0.2 and max 0.7, layer 1 has 0.25 and 0.75, layer 2 has 0.3 and 0.8.
            float material_opacity_delta = 0;
            foreach (var material in materials)
            {
                material.SetFloat("_MaxAplha", opacity + 0.5f + material_opacity_delta);
                material.SetFloat("_MinAplha", opacity + material_opacity_delta);
                material_opacity_delta += 0.05f;
            }
        }
    }

    public static void Create(Transform container, Shader shader, MissionInfo mission, ParticleSystem sand, int height)
    {
        inited = true;
        var sandEffectManager = container.gameObject.AddComponent<SandEffectManager>();
        sandEffectManager.shader = shader;
        sandEffectManager.mission = mission;
        sandEffectManager.sand = sand;
        sandEffectManager.SetupNextStormTime();
        sandEffectManager.InstantiateSandEffect(height);
    }

    void FixedUpdate()
    {
        // This check stays true every physics step during a storm, because stormStartTime is only
        // pushed forward in OnComplete. StartStorm's isStorm guard absorbs the repeated calls.
        if (stormStartTime <= Time.fixedTime)
            StartStorm();
    }

    void OnDestroy()
    {
        inited = false;
        KillTweens();
        foreach (var material in materials)
            GameObject.Destroy(material);
        materials.Clear();
    }

    private void KillTweens()
    {
        if (tweens != null)
        {
            tweens.Kill();
            tweens = null;
        }
    }

    private void SetupNextStormTime()
    {
        // The next start is a random delay from the mission's cooldown range added to the current
        // fixed time.
        stormStartTime = UnityEngine.Random.Range(mission.SandEffecMinCooldown, mission.SandEffecMaxCooldown) + Time.fixedTime;
    }

    private void StartStorm()
    {
        if (isStorm)
            return;

        isStorm = true;
        // Kills any leftover sequence before a new one is built in its place.
        KillTweens();

        tweens = DOTween.Sequence();
        // With no variants, wave set 0 is used. Otherwise the int Range call picks a valid index
        // at random.
        var wavesId = mission.SandWavesVariants.Count == 0 ? 0 : mission.SandWavesVariants[UnityEngine.Random.Range(0, mission.SandWavesVariants.Count)];
        var waves = BattleParams.Instance.SandWaveData.GetWaves(wavesId);
        foreach (var wave in waves)
        {
            PrepareWave(wave.Duration, wave.Range);
            // Each wave is followed by its own delay before the next wave starts.
            tweens.AppendInterval(wave.Delay);
        }

        // The sequence runs on fixed updates, matching the Time.fixedTime scheduling. OnComplete
        // draws the next time and clears isStorm, which lets FixedUpdate start the next storm.
        tweens
            .OnComplete(() =>
            {
                SetupNextStormTime();
                isStorm = false;
                tweens = null;
            })
            .SetUpdate(UpdateType.Fixed)
            .SetEase(Ease.Linear)
            .Play();
    }

    private void ChangeSound(SandStormState state, float duration)
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => m.SetSandStormState(state, duration));
    }

    /// <summary>
    /// Each wave appends these steps in order. First, a 2 s rise of Opacity to MaxOpacity; its
    /// start sets the raising sound and boosts the particles. Then a callback switches to the
    /// active sound. Then a 0.8 s move of the wall to local x 0; on completion it plays the
    /// disappear sound, destroys the wall and restores the particles. Last come a 2 s pause, a 2 s
    /// fade to zero and a callback that sets the sound to none.
    /// </summary>
    private void PrepareWave(float duration, float range)
    {
        tweens
            .Append(DOTween.To(() => Opacity, (c) => Opacity = c, SandEffectManager.MaxOpacity, 2f).OnStart(() =>
                {
                    ChangeSound(SandStormState.Raising, 2f);
                    EnableParticleStorm(true);
                }))
            .AppendCallback(() => ChangeSound(SandStormState.Active, duration));

        // The wall is attached now, while the sequence is built, so every wave's wall exists from
        // the moment StartStorm runs.
        FxPushWall wall = FxPushWall.Attach(transform, duration, range);

        tweens.Append(wall.transform.DOLocalMoveX(0f, 0.8f)
        .OnComplete(() =>
        {
            ChangeSound(SandStormState.Disappear, 2f);
            Destroy(wall.gameObject);
            EnableParticleStorm(false);
        }));

        tweens.AppendInterval(2f)
            .Append(DOTween.To(() => Opacity, (c) => Opacity = c, 0f, 2f))
            .AppendCallback(() => ChangeSound(SandStormState.None, 0f));
    }

    private void EnableParticleStorm(bool enable)
    {
        // Enabling doubles the y velocity and quadruples the emission rate; disabling divides by
        // the same factors. Calls must come in pairs for the particles to return to their base
        // values.
        var vel = sand.velocityOverLifetime;
        var emit = sand.emission;
        if (enable)
        {
            IsStrongWind = true;
            vel.yMultiplier *= 2f;
            emit.rateOverTimeMultiplier *= 4f;
        }
        else
        {
            IsStrongWind = false;
            vel.yMultiplier /= 2f;
            emit.rateOverTimeMultiplier /= 4f;
        }
        WindChanged(enable);
    }

    private void InstantiateSandEffect(int height)
    {
        ClearLayers();
        CreateSprite();
        CreateSandBackgound(height);

        for (int i = 0; i < desertLevels.Count; i++)
        {
            GameObject go = new GameObject(i.ToString());
            go.transform.SetParent(transform);
            // Layer depths are z 100, 50 and -50, all in front of the background at z 500.
            go.transform.localPosition = Vector3.forward * desertLevels[i];
            Vector3 scale = Vector3.one;
            // The sprite is one unit square, so the scale equals the world size: 766 wide and
            // height tall.
            scale.x *= 766;
            scale.y *= height;
            go.transform.localScale = scale;
            // Each layer gets its own material so Opacity can give it a separate alpha range.
            // OnDestroy destroys these materials.
            Material material = new Material(shader);
            material.SetColor("_Color", effectColor);
            materials.Add(material);

            SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
            spriteRenderer.material = material;
            spriteRenderer.sprite = sprite;
            // Only the last layer is drawn in front; the others keep the default sort order.
            if (i + 1 == desertLevels.Count)
                spriteRenderer.sortingOrder = ForegroundSortOrder;
            layers.Add(spriteRenderer);
        }

        SetupSandParticles(height);
    }

    private void ClearLayers()
    {
        foreach (SpriteRenderer layer in layers)
            GameObject.Destroy(layer.gameObject);
    }

    private void CreateSprite()
    {
        // The texture and sprite are built once and reused by every layer and the background.
        if (texture != null && sprite != null)
            return;

        texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, effectColor);
        texture.Apply();

        // The pivot is the lower-left corner at 1 pixel per unit, so a scaled quad extends up and
        // right from its object's position.
        sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), Vector2.zero, 1);
    }

    private void CreateSandBackgound(int height)
    {
        GameObject go = new GameObject("Background");		
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.forward * 500;
        Vector3 scale = Vector3.one;
        scale.x *= 766;
        scale.y *= height;
        go.transform.localScale = scale;
        // The background keeps the sprite's default material instead of the shader, so Opacity
        // changes never reach it.
        SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = BackgroundSortOrder;
        spriteRenderer.sprite = sprite;
    }

    private void SetupSandParticles(int height)
    {
        sand.gameObject.SetActive(true);
        var shape = sand.shape;
        // The emitter radius is a third of the height and the emitter is raised to 1.2 times that
        // radius. Example: height 300 gives radius 100 at y 120, x 766, z -50.
        shape.radius = height / 3f;
        var pos = Vector3.back * 50;
        pos.y = shape.radius * 1.2f;
        pos.x = 766;
        sand.gameObject.transform.localPosition = pos;
        sand.Play();
    }
}
