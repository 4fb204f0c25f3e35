/*
 * Drives an undamageable event unit that stays hidden, pops up to fire a minigun at random
 * targets, then hides again. InitHuman builds spawn info, runs the shared init, hides the sprite
 * and unregisters the unit. UpdateStats supplies cooldown, damage and shooting duration. CoStates
 * waits 5 s, then whenever the cooldown allows runs CoSpecialStates: appear, shoot, disappear. On
 * battle end all coroutines stop and the unit hides if it is up.
 */
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;
using PRILEVIO.WeeklyEvent.ConfigReaders;
#pragma warning disable 429

public class EventBillBehaviour : HumanRangeBehaviour
{
	private const float AwaitingTime = 3.0f;
    private const float MinigunMissAreaX = 100.0f;

    protected override int ClipFire { get { return clipFire; } }

    private XRayManager.SpecialsType BehaviourState
    {
        get { return behaviourState; }
        set
        {
            behaviourState = value;
            clipFire = BattleUnit.GetClip(ClipData.HashFireMinigun);
            clipAppear = BattleUnit.GetClip(ClipData.HashAppear);
            clipDisappear = BattleUnit.GetClip(ClipData.HashDisappear);
        }
    }

    public void UpdateStats(CornFarmReader.BarricadeLevelData barricadeLevelData)
    {
        cooldown = barricadeLevelData.BanditBillCooldown;
        damage = barricadeLevelData.BanditBillDamage;
        shootingDuration = barricadeLevelData.BanditBillShootingDuration;
    }

	public void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit)
	{
        GameController.Instance.BattleEnded += OnBattleEnded;
        SoundManager.Instance.AddBattleAudioChecker(battleUnit.AudioSource, CheckAudioSourcePause);
        // fixedTime minus float.MinValue far exceeds even the default int.MaxValue cooldown, so
        // the cooldown does not delay the first burst.
        lastShootingTime = float.MinValue;
        var spawnInfo = new Spawner.SpawnInfo
        {
            Team = team,
            RealType = humanType,
            BattleUnit = battleUnit,
            SpawnLookDirectionX = 1
        };

        InitHuman(spawnInfo);

        billSprite = BattleUnit.Animator.GetComponent<SpriteRenderer>();
        billSprite.enabled = false;

        GameController.Instance.UnitRegister.UnregisterUnit(this);
        BehaviourState = XRayManager.SpecialsType.Default;
    }

    private bool CheckAudioSourcePause(bool gamePaused)
    {
        // In Minigun state the source may play only while the game is not paused; in other states
        // this always returns true.
        return BehaviourState == XRayManager.SpecialsType.Minigun ? !gamePaused : true;
    }

    private void ReRunDefaultBehaviour()
    {
        StartCoroutine(CoStates());
    }

	protected override IEnumerator CoStates()
	{
        var time = Time.fixedTime;

        while (Time.fixedTime - time < 5.0f)
            yield return WaitFor.FixedUpdate;

        while (true)
        {
            // The cooldown counts from the start of the last burst. With cooldown 10, the next
            // burst begins at the earliest 10 s after the previous one started.
            if (IsOnCooldown())
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

		    var specialStates = CoSpecialStates(XRayManager.SpecialsType.Minigun);
		    while (specialStates.MoveNext()) yield return specialStates.Current;
        }
	}

    private bool IsOnCooldown()
    {
        return Time.fixedTime - lastShootingTime < cooldown;
    }

	protected override void Fire(bool spawnBullet, bool playSound = true)
	{
        // No bullet is spawned. The base sound is suppressed in Minigun state because the minigun
        // sound is played below.
        base.Fire(false, BehaviourState != XRayManager.SpecialsType.Minigun);

        switch(BehaviourState)
        {
            case XRayManager.SpecialsType.Minigun:

                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayMinigun(BattleUnit.AudioSource));
                SetTarget(Targeter.GetEventBillRandomTarget());
                GameController.Instance.CameraController.ShakeOnBulletShot();

                // With no target, a hit effect is still spawned so the shot shows as a miss.
                if (Target != null)
                    Attack(damage);
                else
                    FakeMinigunMissedShot();

                break;
            }
        }

    private void Attack(int weaponDamage)
	{
        if (Target != null && !Target.IsDead)
		{
			int dir = Targeter.MoveDirectionX;
			AttackManager.DoAttack(this, Target, weaponDamage, DamageType.Range, dir);
		}
	}

    private void FakeMinigunMissedShot()
    {
        var frontPos = GameController.Instance.ZombieBase.transform.position.x;
        // The miss lands up to 300 before the zombie base's X, at a random depth Z in [0, 92]. Y
        // is derived from Z.
        var shotPoint = Random.Range(frontPos - 300.0f, frontPos);
        var randomZ = Random.Range(0.0f, 92.0f);
        FxBulletHit fxBulletHit = Instantiate(GameController.Instance.BattleEffects.FxBulletHit);
        fxBulletHit.transform.position = new Vector3(shotPoint, ApplySpriteOffsetY.Get(randomZ), randomZ);
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // Always refuses damage.
        return false;
    }

    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {
    }

    private void OnBattleEnded()
    {
        // Coroutines stop before the hide sequence starts, so the hide sequence is the only one
        // running.
        GameController.Instance.BattleEnded -= OnBattleEnded;
        StopAllCoroutines();

        if (isOnTop)
        {
            isOnTop = false;
            StartCoroutine(CoPlayLastActionAndDisappear());
        }
    }

    private IEnumerator CoSpecialShoot()
    {
        lastShootingTime = Time.fixedTime;
        float currentSpecialAwaitingTime = 0.0f;

        var clip = ClipFire;
        BattleUnit.PlayClip(clip, OnShootTriggered);

        // do-while, so the fire clip lasts at least one fixed step. A shootingDuration of 3 with a
        // 0.02 s step takes about 150 steps.
        do
        {
            currentSpecialAwaitingTime += Time.fixedDeltaTime;
            yield return WaitFor.FixedUpdate;
        }
        while (currentSpecialAwaitingTime < shootingDuration);

        // Detaches the callback given to PlayClip, so the clip no longer triggers shots after the
        // burst.
        BattleUnit.ClearEventDelegate(clip);
    }

    private IEnumerator CoSpecialStates(XRayManager.SpecialsType specialType)
    {
        // If still up, the unit finishes its last action and hides before appearing again.
        if (isOnTop)
        {
            isOnTop = false;
            var specialAction = CoPlayLastActionAndDisappear();

            while (specialAction.MoveNext())
                yield return specialAction.Current;
        }

        isOnTop = true;
        BehaviourState = specialType;

        // The current step is kept in a field so CoPlayLastActionAndDisappear can resume it.
        action = DoAppearAction(true);
        while (action.MoveNext()) yield return action.Current;
        action = CoSpecialShoot();
        while (action.MoveNext()) yield return action.Current;

        isOnTop = false;
        action = DoAppearAction(false);
        while (action.MoveNext()) yield return action.Current;
    }

    private IEnumerator DoAppearAction(bool isAppear)
    {
        // Cuts any sound still playing, such as the minigun, before the appear or disappear clip.
        if (BattleUnit.AudioSource.isPlaying)
            BattleUnit.AudioSource.Stop();

        if (isAppear)
        {
            billSprite.enabled = true;
            BattleUnit.PlayClip(clipAppear);

            do
            {
                yield return WaitFor.FixedUpdate;
            }
            while (!BattleUnit.IsClipEnded);
        }

        if (!isAppear)
        {
            BattleUnit.PlayClip(clipDisappear);

            do
            {
                yield return WaitFor.FixedUpdate;
            }
            while (!BattleUnit.IsClipEnded);

            billSprite.enabled = false;
        }
    }

    private IEnumerator CoPlayLastActionAndDisappear()
    {
        // In Minigun state the interrupted step is resumed from where it stopped before the unit
        // hides.
        if (BehaviourState == XRayManager.SpecialsType.Minigun)
        {
            var lastAction = action;
            while (lastAction.MoveNext()) yield return action.Current;
        }

        var disappear = DoAppearAction(false);
        while (disappear.MoveNext()) yield return action.Current;
    }

    protected override void OnDrawGizmos()
    {
    }

    private bool isOnTop;
    private SpriteRenderer billSprite;
    private IEnumerator action;
    private XRayManager.SpecialsType behaviourState;
    private int clipAppear, clipDisappear;
    private int clipFire;
    private float lastShootingTime;
    /// <summary>
    /// Stays at int.MaxValue until UpdateStats runs; damage and duration stay at 0 until then.
    /// </summary>
    private int cooldown = int.MaxValue;
    private int damage;
    private int shootingDuration;
}
