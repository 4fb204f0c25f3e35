/*
 * Builds area effects for the battle from hardcoded template loaders and this component's prefabs
 * and damage settings. Spawn creates a bare GameObject under the effects parent, sets its world
 * position, and initializes an AoeObject with the template for the requested id. Templates are
 * built on first request and cached per id. Building one takes size, lifetime and tracking from
 * the loader and lets the loader add its effect ids and extra options. It then fills in default
 * visual timing and turns each effect id into a configured effect. Item damage values are read
 * from the upgrade manager only at build time and stay fixed in the cached template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants;
using UnityEngine;

// The battle's area effect templates, made from the hardcoded template loaders on first use, and the visual prefabs of their effects.
public class AoeTemplates : MonoBehaviour {
    /// <summary>
    /// Length of the visual fade at the end of an effect whose loader sets no VisualLifeTime of its
    /// own.
    /// </summary>
    private const float VisualFadeSeconds = 1f;
    /// <summary>
    /// Seconds between fire damage ticks for every igniter and fire-zone effect.
    /// </summary>
    private const float FireInterval = 1f;

    [SerializeField] private FireZoneEffect fireZoneMedium;
    [SerializeField] private FireZoneEffect fireZoneSmall;
    [SerializeField] private FxDustExplosion smallExplosionAnimation;
    [SerializeField] private FxDecal roadCrack;
    [SerializeField] private FxDecal snowRoad;
    [SerializeField] private FxSnow snow;
    /// <summary>
    /// Damage for the effects not tied to an upgradable item; the item effects take theirs from
    /// BattleItemUpgradeManager.
    /// </summary>
    [SerializeField] private int smallExplosionDamage = 40;
    [SerializeField] private int smallExplosionFireDamage = 3;
    [SerializeField] private int firefighterExplosionDamage = 30;
    [SerializeField] private int grenadeDamage = 60;
    [SerializeField] private int eventGrenadeDamage = 60;

    /// <summary>
    /// GetTemplate picks the first loader whose GetTemplate() matches, so if two loaders share an
    /// id, the earlier one wins.
    /// </summary>
    private static readonly IHardcodedTemplateLoader[] Loaders = {
        new AoeTemplateRedBarrelExplosion(),
        new AoeTemplateBarrelExplZeroLvl(),
        new AoeTemplateMolotovExplosion(),
        new AoeTemplateSmallFireExplosion(),
        new AoeTemplateFirefighterExplosion(),
        new AoeTemplateNecromancerZone(),
        new AoeTemplateSimpleDust(),
        new AoeTemplateFreeze(),
        new AoeTemplateGrenaderGrenadeExplosion(),
        new AoeTemplateRageEventGrenadeExplosion()
    };

    /// <summary>
    /// Cache of built templates; an id is built once and then reused by every later Spawn.
    /// </summary>
    private readonly Dictionary<Aoe.Template, AoeTemplate> templates = new Dictionary<Aoe.Template, AoeTemplate>();

    public AoeObject Spawn(Aoe.Template template, Vector3 position) {
        var aoe = new GameObject("Aoe" + template).AddComponent<AoeObject>();
        // worldPositionStays is true, and the next line then sets the world position directly, so
        // the parent's transform does not shift the effect.
        aoe.transform.SetParent(GameController.Instance.EffectsParent, true);
        aoe.transform.position = position;
        // Init comes last because it scans for targets at once, using the position just set.
        aoe.Init(GetTemplate(template));
        return aoe;
    }

    private AoeTemplate GetTemplate(Aoe.Template id) {
        AoeTemplate template;
        if (!this.templates.TryGetValue(id, out template)) {
            // An id with no matching loader makes First throw InvalidOperationException.
            template = CreateTemplate(Loaders.First(l => l.GetTemplate() == id));
            this.templates.Add(id, template);
        }
        return template;
    }

    private AoeTemplate CreateTemplate(IHardcodedTemplateLoader loader) {
        var options = new AoeOptions<Aoe.TemplateOption>();
        options[Aoe.TemplateOption.HalfSize] = loader.GetHalfSize();
        options[Aoe.TemplateOption.LifeTime] = loader.GetLifeTime();
        options[Aoe.TemplateOption.TrackingUnits] = loader.IsTrakingUnits();

        var effects = new List<Aoe.Effect>();
        // The loader may add options as well as effect ids, such as its own VisualLifeTime, which
        // the check below respects.
        loader.AddEffects(effects, options);

        TimeSpan visualLifeTime;
        // If the loader set no VisualLifeTime, the visual ends one fade before the area. Example:
        // a lifetime of 5 s gives a visual of 4 s plus a 1 s fade. A lifetime of 0.5 s, or zero,
        // gives a visual lifetime of zero with the same fade.
        if (!options.TryGetOption(Aoe.TemplateOption.VisualLifeTime, out visualLifeTime, TimeSpan.Zero, mustHave: false)) {
            var fade = TimeSpan.FromSeconds(VisualFadeSeconds);
            options[Aoe.TemplateOption.VisualLifeTime] = loader.GetLifeTime() > fade ? loader.GetLifeTime() - fade : TimeSpan.Zero;
            options[Aoe.TemplateOption.VisualFadeTime] = fade;
        }

        var template = new AoeTemplate();
        template.CreateTemplate(effects.Select(CreateEffect).ToList(), options);
        return template;
    }

    /// <summary>
    /// Maps each effect id to a configured effect. An id not listed throws while the template is
    /// built, so the first Spawn of that template fails.
    /// </summary>
    private IAoeEffectSubscriber CreateEffect(Aoe.Effect effect) {
        const CreatureTemplate.CreatureType RedBarrel = CreatureTemplate.CreatureType.item_red_barrel;
        const CreatureTemplate.CreatureType Molotov = CreatureTemplate.CreatureType.item_molotov;
        const CreatureTemplate.CreatureType None = CreatureTemplate.CreatureType.None;

        switch (effect) {
            case Aoe.Effect.Igniter_RedBarrel:
                // Damage comes from the item's FireDamage upgrade at its current level; the
                // ZeroLvl cases below read the same parameter at level 0.
                return Init(new AoeEffect_igniter(RedBarrel), FireOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.FireDamage, false)));
            case Aoe.Effect.Igniter_RedBarrelZeroLvl:
                return Init(new AoeEffect_igniter(RedBarrel), FireOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.FireDamage, true)));
            case Aoe.Effect.Igniter_Molotov:
                return Init(new AoeEffect_igniter(Molotov), FireOptions(ItemValue(Molotov, BattleItemUpgradeManager.UpgradeType.FireDamage, false)));
            case Aoe.Effect.Igniter_SmallExplosion:
                // Not tied to an item, so it uses CreatureType None and the serialized fire
                // damage.
                return Init(new AoeEffect_igniter(None), FireOptions(this.smallExplosionFireDamage));

            case Aoe.Effect.ZoneFireDamage_RedBarrel:
                return Init(new AoeEffect_zoneFireDamage(), FireOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.FireDamage, false)));
            case Aoe.Effect.ZoneFireDamage_RedBarrelZeroLvl:
                return Init(new AoeEffect_zoneFireDamage(), FireOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.FireDamage, true)));
            case Aoe.Effect.ZoneFireDamage_Molotov:
                return Init(new AoeEffect_zoneFireDamage(), FireOptions(ItemValue(Molotov, BattleItemUpgradeManager.UpgradeType.FireDamage, false)));
            case Aoe.Effect.ZoneFireDamage_SmallExplosion:
                return Init(new AoeEffect_zoneFireDamage(), FireOptions(this.smallExplosionFireDamage));

            case Aoe.Effect.DamageOnce_RedBarrel:
                // Explosion damage uses the item's Explosive upgrade, not its FireDamage.
                return Init(new AoeEffect_damageOnce(RedBarrel), ExplosionOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.Explosive, false)));
            case Aoe.Effect.DamageOnce_RedBarrelZeroLvl:
                return Init(new AoeEffect_damageOnce(RedBarrel), ExplosionOptions(ItemValue(RedBarrel, BattleItemUpgradeManager.UpgradeType.Explosive, true)));
            case Aoe.Effect.DamageOnce_SmallExplosion:
                return Init(new AoeEffect_damageOnce(None), ExplosionOptions(this.smallExplosionDamage));
            case Aoe.Effect.DamageOnce_FirefighterExplosion:
                return Init(new AoeEffect_damageOnce(CreatureTemplate.CreatureType.z_firefighter), ExplosionOptions(this.firefighterExplosionDamage));
            case Aoe.Effect.DamageOnce_GrenaderGrenade:
                return Init(new AoeEffect_damageOnce(CreatureTemplate.CreatureType.h_grenader), ExplosionOptions(this.grenadeDamage));
            case Aoe.Effect.DamageOnce_EventGrenade:
                return Init(new AoeEffect_damageOnce(None), ExplosionOptions(this.eventGrenadeDamage));

            // Spawns one z_skeleton per the options set here.
            case Aoe.Effect.Spawner_Necromancer:
                var spawnOptions = new AoeOptions<Aoe.EffectOption>();
                spawnOptions[Aoe.EffectOption.Creature] = CreatureTemplate.CreatureType.z_skeleton;
                spawnOptions[Aoe.EffectOption.Count] = 1;
                return Init(new AoeEffect_spawner(), spawnOptions);
            case Aoe.Effect.Freeze_Nitrogen:
                return Init(new AoeEffect_freeze(CreatureTemplate.CreatureType.item_nitrogen), new AoeOptions<Aoe.EffectOption>());

            // Visual effects carry a prefab and empty options; the dust explosion uses the shared
            // BattleEffects prefab, not a field here.
            case Aoe.Effect.Visual_FireZoneMedium:
                return Visual(this.fireZoneMedium.gameObject);
            case Aoe.Effect.Visual_FireZoneSmall:
                return Visual(this.fireZoneSmall.gameObject);
            case Aoe.Effect.Visual_DustExplosion:
                return Visual(GameController.Instance.BattleEffects.FxDustExplosion.gameObject);
            case Aoe.Effect.Visual_SmallExplosionAnimation:
                return Visual(this.smallExplosionAnimation.gameObject);
            case Aoe.Effect.Visual_RoadCrack:
                return Visual(this.roadCrack.gameObject);
            case Aoe.Effect.Visual_SnowRoad:
                return Visual(this.snowRoad.gameObject);
            case Aoe.Effect.Visual_Snow:
                return Visual(this.snow.gameObject);
            default:
                throw new Exception("Unknown aoe effect: " + effect);
        }
    }

    /// <summary>
    /// The cast throws InvalidCastException unless the object is also an IAoeEffectSubscriber, so
    /// every effect class passed here must implement both interfaces.
    /// </summary>
    private static IAoeEffectSubscriber Init(IAoeEffectInitializer effect, AoeOptions<Aoe.EffectOption> options) {
        effect.AoeEffectInit(options);
        return (IAoeEffectSubscriber)effect;
    }

    private static IAoeEffectSubscriber Visual(GameObject prefab) {
        return Init(new AoeEffectPrefab(prefab), new AoeOptions<Aoe.EffectOption>());
    }

    private static AoeOptions<Aoe.EffectOption> FireOptions(int damage) {
        var options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.Interval] = TimeSpan.FromSeconds(FireInterval);
        options[Aoe.EffectOption.Damage] = damage;
        return options;
    }

    private static AoeOptions<Aoe.EffectOption> ExplosionOptions(int damage) {
        var options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.Damage] = damage;
        options[Aoe.EffectOption.DamageType] = DamageType.Explosion;
        // Sets UnitType.Base as the only ignored type for every explosion built here.
        options[Aoe.EffectOption.IgnoringTypes] = new[] { UnitType.Base };
        return options;
    }

    /// <summary>
    /// Mathf.RoundToInt sends halves to the even integer: 12.5 gives 12 and 13.5 gives 14.
    /// </summary>
    private static int ItemValue(CreatureTemplate.CreatureType item, BattleItemUpgradeManager.UpgradeType type, bool zeroLevel) {
        var manager = BattleItemUpgradeManager.Instance;
        return Mathf.RoundToInt(zeroLevel ? manager.GetParameterValue(item, type, 0) : manager.GetParameterValue(item, type));
    }
}
