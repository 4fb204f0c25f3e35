/*
 * Holds the battle's clips and turns each game event into a call on the shared SoundManager. There
 * are three routes. Pooled one-shots go through the battle source list, sounds tied to a unit or
 * object go to the source the caller passes, and interface cues go to the GUI source. Continuous
 * sounds such as the flamethrower, the saw loop, the moving or waiting bus and the sandstorm are
 * requested with the loop flag. Hit sounds are picked at random from lists, and a separate
 * last-picked index is kept for each list. The sandstorm has its own source and volume tween.
 */
using System.Collections.Generic;
using DG.Tweening;
using Sound;
using UnityEngine;

public class SoundsBattle : MonoBehaviour
{
    /// <summary>
    /// Pool for one-shot battle sounds; PlayOnBattle hands the whole list to the manager's
    /// free-source call.
    /// </summary>
    [SerializeField] private List<AudioSource> sourcesBattle;
    [SerializeField] private AudioSource sourceGui;
    /// <summary>
    /// Reserved for the storm wind, whose clip loops and whose volume is tweened by
    /// SetSandStormState.
    /// </summary>
    [SerializeField] private AudioSource sourceSandstorm;

    /// <summary>
    /// Clip lists picked from at random, each paired with its own last-index field below.
    /// </summary>
    [SerializeField] private List<AudioClip> soundsMeleeHit;
    [SerializeField] private List<AudioClip> soundsRangeHit;
    [SerializeField] private List<AudioClip> soundsBarricadeHit;
    [SerializeField] private AudioClip soundCriticalHit;
    [SerializeField] private AudioClip soundSpecialMeleeHit;
    [SerializeField] private AudioClip soundPoisonDamage;
    [SerializeField] private AudioClip soundObjectHit;
    [SerializeField] private AudioClip soundBarrelHit;
    [SerializeField] private AudioClip soundBarrelExplosion;
    [SerializeField] private AudioClip soundObjectExplosion;
    [SerializeField] private AudioClip soundSmallExplosion;
    [SerializeField] private AudioClip soundBaseExplosion;
    [SerializeField] private AudioClip soundGrenadeBlast;
    [SerializeField] private AudioClip soundLightning;
    [SerializeField] private AudioClip soundTelecineticBlast;
    [SerializeField] private AudioClip soundWeaponShoot;
    [SerializeField] private AudioClip soundShotgunShoot;
    [SerializeField] private AudioClip soundMinigun;
    [SerializeField] private AudioClip soundFlamethrower;
    [SerializeField] private AudioClip soundSawStart;
    [SerializeField] private AudioClip soundSawLoop;
    [SerializeField] private AudioClip soundSawRelease;
    [SerializeField] private AudioClip soundBusMoving;
    [SerializeField] private AudioClip soundBusWaiting;
    [SerializeField] private AudioClip soundBusSlows;
    [SerializeField] private AudioClip soundSandstorm;
    [SerializeField] private AudioClip soundHumanDeathMale;
    [SerializeField] private AudioClip soundHumanDeathFemale;
    [SerializeField] private AudioClip soundDogZombieDeath;
    [SerializeField] private AudioClip soundInsectDeath;
    [SerializeField] private AudioClip soundInsectJump;
    [SerializeField] private AudioClip soundInsectFall;
    [SerializeField] private AudioClip soundSphereAgression;
    [SerializeField] private AudioClip soundSphereDeath;
    [SerializeField] private AudioClip soundKamikazeCharge;
    [SerializeField] private AudioClip soundShielderSneeze;
    [SerializeField] private AudioClip soundWitchCry;
    [SerializeField] private AudioClip soundDemonEating;
    [SerializeField] private AudioClip soundBossKick;
    [SerializeField] private AudioClip soundAlienCopHeal;
    [SerializeField] private AudioClip soundCephStart;
    [SerializeField] private AudioClip soundCephMelee;
    [SerializeField] private AudioClip soundCephUlt;
    [SerializeField] private AudioClip soundLoot;
    [SerializeField] private AudioClip soundStar;
    [SerializeField] private AudioClip soundFinalWave;
    [SerializeField] private AudioClip soundFinalWaveStart;
    [SerializeField] private AudioClip soundBattleLose;
    [SerializeField] private AudioClip soundPVPStartGong;
    [SerializeField] private AudioClip soundPVPReward;
    [SerializeField] private AudioClip soundPVPStarWithoutWin;

    private SoundManager Manager => SoundManager.Instance;

    /// <summary>
    /// Last index picked from each list, starting at -1 before any pick. Each is passed by ref so
    /// every pick can update it for the next call.
    /// </summary>
    private int lastMeleeHitPlayed = -1;
    private int lastRangeHitPlayed = -1;
    private int lastBarricadeHitPlayed = -1;
    /// <summary>
    /// The running storm-volume tween, killed before any new storm state is applied.
    /// </summary>
    private Tween sandstormTween;

    private void PlayOnBattle(AudioClip clip)
    {
        Manager.PlayOnFreeAudioSource(sourcesBattle, clip);
    }

    public void MeleeHit(bool isCritical, ICommonBehaviour dealer)
    {
        // A critical hit always plays the single critical clip and leaves the melee index
        // unchanged.
        PlayOnBattle(isCritical ? soundCriticalHit : Manager.GetRandomArrayElement(soundsMeleeHit, ref lastMeleeHitPlayed));
    }

    public void RangeHit(ICommonBehaviour dealer)
    {
        PlayOnBattle(Manager.GetRandomArrayElement(soundsRangeHit, ref lastRangeHitPlayed));
    }

    public void SpecialMeleeHit(ICommonBehaviour dealer, AudioSource source)
    {
        // Plays on the source the caller gives, not from the pool.
        Manager.PlaySound(source, soundSpecialMeleeHit);
    }

    public void BarricadeAttacked(List<AudioSource> sources)
    {
        // The barricade passes its own list of sources, and a free one among them is used instead
        // of the battle pool.
        Manager.PlayOnFreeAudioSource(sources, Manager.GetRandomArrayElement(soundsBarricadeHit, ref lastBarricadeHitPlayed));
    }

    public void PoisonDamage(AudioSource source) { Manager.PlaySound(source, soundPoisonDamage); }
    public void ObjectHit() { PlayOnBattle(soundObjectHit); }
    public void BarrelHit() { PlayOnBattle(soundBarrelHit); }
    public void BarrelExplosion() { PlayOnBattle(soundBarrelExplosion); }
    public void ObjectExplosion(AudioSource source) { Manager.PlaySound(source, soundObjectExplosion); }
    public void SmallExplosion(AudioSource source) { Manager.PlaySound(source, soundSmallExplosion); }
    public void PlayBaseExplosion(AudioSource source) { Manager.PlaySound(source, soundBaseExplosion); }
    public void PlayGrenadeBlast() { PlayOnBattle(soundGrenadeBlast); }
    public void PlayLightning(AudioSource source) { Manager.PlaySound(source, soundLightning); }
    public void PlayTelecineticBlast(AudioSource source) { Manager.PlaySound(source, soundTelecineticBlast); }
    public void PlayMinigun(AudioSource source) { Manager.PlaySound(source, soundMinigun); }
    /// <summary>
    /// The third argument requests looping, unlike the other one-shot weapon and explosion sounds
    /// here.
    /// </summary>
    public void PlayFlamethrower(AudioSource source) { Manager.PlaySound(source, soundFlamethrower, true); }

    public void WeaponShoot(AudioSource source, Weapon.WeaponType weaponType)
    {
        // Shotgun and Spas share the shotgun clip; every other weapon type gets the generic shot
        // clip.
        bool isShotgun = weaponType == Weapon.WeaponType.Shotgun || weaponType == Weapon.WeaponType.Spas;
        Manager.PlaySound(source, isShotgun ? soundShotgunShoot : soundWeaponShoot);
    }

    public void PlaySaw(SawSoundController.State state, AudioSource source)
    {
        // None stops the caller's source, Start and Release play once, and Loop repeats. A state
        // not listed plays nothing and leaves the source as it is.
        switch (state)
        {
            case SawSoundController.State.None:
                Manager.StopPlaying(source);
                break;
            case SawSoundController.State.Start:
                Manager.PlaySound(source, soundSawStart);
                break;
            case SawSoundController.State.Loop:
                Manager.PlaySound(source, soundSawLoop, true);
                break;
            case SawSoundController.State.Release:
                Manager.PlaySound(source, soundSawRelease);
                break;
        }
    }

    public void PlayBusSound(AudioSource source, CommonCar.State state)
    {
        // Waiting repeats and Slows plays once. Every other state takes the default and repeats
        // the moving clip.
        switch (state)
        {
            case CommonCar.State.Waiting:
                Manager.PlaySound(source, soundBusWaiting, true);
                break;
            case CommonCar.State.Slows:
                Manager.PlaySound(source, soundBusSlows);
                break;
            default:
                Manager.PlaySound(source, soundBusMoving, true);
                break;
        }
    }

    // The wind rises and falls with the storm over the given time.
    public void SetSandStormState(SandEffectManager.SandStormState state, float duration)
    {
        // A fade from the previous call must stop here, or it would keep changing the volume set
        // below.
        if (sandstormTween != null)
            sandstormTween.Kill();

        switch (state)
        {
            // The loop starts silent and rises to full over duration. For example, a duration of 2
            // takes the volume from 0 to 1 in 2 seconds.
            case SandEffectManager.SandStormState.Raising:
                Manager.PlaySound(sourceSandstorm, soundSandstorm, true);
                sourceSandstorm.volume = 0f;
                sandstormTween = sourceSandstorm.DOVolume(1f, duration);
                break;
            case SandEffectManager.SandStormState.Active:
                // Only sets full volume and does not start the clip; Raising is what plays it.
                sourceSandstorm.volume = 1f;
                break;
            case SandEffectManager.SandStormState.Disappear:
                // Fades to silence and then stops. If this tween is killed early by a later call,
                // the stop in OnComplete never runs.
                sandstormTween = sourceSandstorm.DOVolume(0f, duration).OnComplete(() => Manager.StopPlaying(sourceSandstorm));
                break;
            default:
                // Any other state stops the wind at once, with no fade.
                Manager.StopPlaying(sourceSandstorm);
                break;
        }
    }

    public void PlayHumanDeath(CreatureTemplate.CreatureGender gender)
    {
        // Any gender other than Female gets the male clip.
        PlayOnBattle(gender == CreatureTemplate.CreatureGender.Female ? soundHumanDeathFemale : soundHumanDeathMale);
    }

    /// <summary>
    /// Death sounds go through the battle pool, while jumps, falls and abilities play on the
    /// creature's own source.
    /// </summary>
    public void DogZombieDeath() { PlayOnBattle(soundDogZombieDeath); }
    public void PlayInsectDeath() { PlayOnBattle(soundInsectDeath); }
    public void PlayInsectJump(AudioSource source) { Manager.PlaySound(source, soundInsectJump); }
    public void PlayInsectFall(AudioSource source) { Manager.PlaySound(source, soundInsectFall); }
    public void PlaySphereAgression(AudioSource source) { Manager.PlaySound(source, soundSphereAgression); }
    public void PlaySphereDeath() { PlayOnBattle(soundSphereDeath); }
    public void PlayKamikazeCharge(AudioSource source) { Manager.PlaySound(source, soundKamikazeCharge); }
    public void PlayShielderSneeze(AudioSource source) { Manager.PlaySound(source, soundShielderSneeze); }
    public void WitchCry(AudioSource source) { Manager.PlaySound(source, soundWitchCry); }
    public void PlayDemonEating(AudioSource source) { Manager.PlaySound(source, soundDemonEating); }
    public void PlayBossKick(AudioSource source) { Manager.PlaySound(source, soundBossKick); }
    public void PlayAlienCopHeal(AudioSource source) { Manager.PlaySound(source, soundAlienCopHeal); }
    public void CephStart(AudioSource source) { Manager.PlaySound(source, soundCephStart); }
    public void CephMelee(AudioSource source) { Manager.PlaySound(source, soundCephMelee); }
    public void CephUlt(AudioSource source) { Manager.PlaySound(source, soundCephUlt); }

    /// <summary>
    /// Loot, star, final-wave, defeat and PvP cues all share the single GUI source.
    /// </summary>
    public void DoLoot() { Manager.PlaySound(sourceGui, soundLoot); }
    public void Star() { Manager.PlaySound(sourceGui, soundStar); }
    public void FinalWave() { Manager.PlaySound(sourceGui, soundFinalWave); }
    public void PlayFinalWaveStart() { Manager.PlaySound(sourceGui, soundFinalWaveStart); }
    public void PlayBattleLose() { Manager.PlaySound(sourceGui, soundBattleLose); }
    public void PVPStartGong() { Manager.PlaySound(sourceGui, soundPVPStartGong); }
    public void PVPReward() { Manager.PlaySound(sourceGui, soundPVPReward); }
    public void PVPStarWithoutWin() { Manager.PlaySound(sourceGui, soundPVPStarWithoutWin); }
}
