/*
 * Holds the battle effect prefabs and assets as one ScriptableObject asset, with each reference
 * set in the Unity inspector through a serialized private field. Read-only properties hand those
 * stored references back unchanged, with no null checks; nothing here instantiates, caches or
 * copies them. Only two members differ: FxPoisonBlood picks a random entry from a list on each
 * read, and FxLightingSpawner returns an object built in code rather than loaded from the asset.
 */
using System.Collections.Generic;

using DA2.Fx;
using UnityEngine;

public class BattleEffects : ScriptableObject {
    /// <summary>
    /// A serialized field stays null until it is assigned on the asset, and its getter returns that
    /// null as is.
    /// </summary>
    [SerializeField] private AnimatedBattleFx animatedBattleFx;
    [SerializeField] private FxBalloon fxBalloon;
    [SerializeField] private FadingBattleFx fxBigSpark;
    [SerializeField] private FadingBattleFx fxBloodExplosion;
    [SerializeField] private FadingBattleFx fxBloodExplosionSmall;
    [SerializeField] private FadingBattleFx fxAlienDeathExplosion;
    [SerializeField] private FadingBattleFx fxBloodSplash;
    [SerializeField] private FadingBattleFx fxBloodShot;
    [SerializeField] private FadingBattleFx fxCommonBlood;
    [SerializeField] private FadingBattleFx fxDeathBlood;
    [SerializeField] private FxCreatureCorpse fxCreatureCorpse;
    [SerializeField] private FxDamageText fxDamageText;
    [SerializeField] private FxDecal fxDecal;
    [SerializeField] private FxDecal fxTimeOrderDecal;
    [SerializeField] private FxDustExplosion fxDustExplosion;
    [SerializeField] private FxDustExplosion fxLightning;
    [SerializeField] private FxHealthBar fxHealthBar;
    [SerializeField] private FxLoot fxLoot;
    [SerializeField] private FxLootItem fxLootItem;
    [SerializeField] private FxBurning fxBurning;
    [SerializeField] private FxDustExplosion witchCry;

    [SerializeField] private FxCritEffect fxCritEffect;
    [SerializeField] private FxBulletHit fxBulletHit;
    [SerializeField] private FxEarnedResourceText fxEarnedResourceText;
    [SerializeField] private FxBuff fxBuff;

    /// <summary>
    /// Holds the variants behind FxPoisonBlood, which picks one at random on each read, so the
    /// order of this list does not change which effect is chosen.
    /// </summary>
    [SerializeField] private List<FadingBattleFx> fxPoisonBlood;
    [SerializeField] private SpriteRenderer redCrossPrefab;
    [SerializeField] private ShielderSmoke shielderSmokePrefab;
    [SerializeField] private FxBlackSmoke fxBlackSmoke;
    [SerializeField] private ParticleSystem flamethrowerFire;
    [SerializeField] private FxDustExplosion bangExplosion;

    /// <summary>
    /// This field is private and has no SerializeField, so Unity does not save it in the asset.
    /// Each loaded instance builds its own spawner in this initializer, and the property returns
    /// that same object on every read.
    /// </summary>
    private FxLightingSpawner fxLightingSpawner = new FxLightingSpawner();
    [SerializeField] private FxPVPBadge fxPVPBadge;
    [SerializeField] private SpriteRenderer fxCrack;
    [SerializeField] private FxCephalopodaDeathExplosions fxCephalopodaDeathExplosions;
    [SerializeField] private Sprite fxShieldDecal;
    [SerializeField] private FadingBattleFx fxSwatShot;
    [SerializeField] private FxRain fxRain;
    [SerializeField] private FxReflections fxReflectionsPrefab;
    [SerializeField] private ParticleSystem healParticles;

    [SerializeField] private FxZombieMegaDamage fxZombieMegaDamagePrefab;

    public FadingBattleFx FxSwatShot => fxSwatShot;

    public AnimatedBattleFx AnimatedBattleFx => animatedBattleFx;

    public FxBalloon FxBalloon => fxBalloon;

    public FadingBattleFx FxBigSpark => fxBigSpark;

    public FadingBattleFx FxBloodExplosion => fxBloodExplosion;

    public FadingBattleFx FxBloodExplosionSmall => fxBloodExplosionSmall;

    public FadingBattleFx FxAlienDeathExplosion => fxAlienDeathExplosion;

    public FadingBattleFx FxBloodSplash => fxBloodSplash;

    public FadingBattleFx FxBloodShot => fxBloodShot;

    public FadingBattleFx FxCommonBlood => fxCommonBlood;

    public FadingBattleFx FxDeathBlood => fxDeathBlood;

    public FxCreatureCorpse FxCreatureCorpse => fxCreatureCorpse;

    public FxDamageText FxDamageText => fxDamageText;

    public FxDecal FxDecal => fxDecal;

    public FxDecal FxTimeOrderDecal => fxTimeOrderDecal;

    public FxDustExplosion FxDustExplosion => fxDustExplosion;

    public FxDustExplosion FxLightning => fxLightning;

    public FxHealthBar FxHealthBar => fxHealthBar;

    public FxLoot FxLoot => fxLoot;

    public FxLootItem FxLootItem => fxLootItem;

    public FxBurning FxBurning => fxBurning;

    public FxDustExplosion WitchCry => witchCry;

    public FxCritEffect FxCritEffext => fxCritEffect;

    public FxBulletHit FxBulletHit => fxBulletHit;

    public FxEarnedResourceText FxEarnedResourceText => fxEarnedResourceText;

    public FxBuff FxBuff => fxBuff;

    /// <summary>
    /// Each read can return a different element, so a caller that needs the same effect twice must
    /// keep the first result.
    /// </summary>
    public FadingBattleFx FxPoisonBlood {
        // The int overload of Random.Range excludes its upper bound: with 3 entries it yields 0, 1
        // or 2, so every entry can be picked. With an empty list Range(0, 0) returns 0 and the
        // indexer throws ArgumentOutOfRangeException; a null list throws NullReferenceException.
        get { return fxPoisonBlood[Random.Range(0, fxPoisonBlood.Count)]; }
    }

    public SpriteRenderer RedCrossPrefab => redCrossPrefab;

    public ShielderSmoke ShielderSmokePrefab => shielderSmokePrefab;

    public FxBlackSmoke FxBlackSmoke => fxBlackSmoke;

    public ParticleSystem FlamethrowerFire => flamethrowerFire;

    public FxDustExplosion BangExplosion => bangExplosion;

    public FxLightingSpawner FxLightingSpawner => fxLightingSpawner;

    public FxPVPBadge FxPVPBadge => fxPVPBadge;

    public SpriteRenderer FxCrack => fxCrack;

    public FxCephalopodaDeathExplosions FxCephalopodaDeathExplosions => fxCephalopodaDeathExplosions;

    /// <summary>
    /// Unlike most entries, this is a bare Sprite with no renderer or component.
    /// </summary>
    public Sprite FxShieldDecal => fxShieldDecal;

    public FxRain FxRain => fxRain;

    public FxReflections FxReflectionsPrefab => fxReflectionsPrefab;

    public ParticleSystem HealParticles => healParticles;

    public FxZombieMegaDamage FxZombieMegaDamagePrefab => fxZombieMegaDamagePrefab;
}
