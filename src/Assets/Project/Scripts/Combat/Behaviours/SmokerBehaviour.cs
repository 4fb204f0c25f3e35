/*
 * A zombie that, at rest or just before an attack, may fire its weapon instead. Both hooks make
 * the same roll against the template's special-action probability. On success, the shot sound
 * plays and the fire clip runs, and the clip's callback spends ammo and spawns one bullet per
 * weapon charge.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class SmokerBehaviour : ZombieBehaviour
{
    private int clipSpecial;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        BattleUnit.SetShieldEffects(true);
        // The fire clip is looked up once here, so CoSpecial can play it directly.
        clipSpecial = BattleUnit.GetClip(ClipData.HashFire);
    }

    protected override IEnumerator CoRest()
    {
        // Integer Random.Range excludes 100, so a probability of 30 triggers on rolls 0–29, which
        // is 30% of calls; on success the base rest is skipped entirely.
        if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            yield return CoSpecial();
            yield break;
        }

        yield return base.CoRest();
    }

    protected override IEnumerator CoDoActionBeforeAttack(int clipWait)
    {
        if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            yield return CoSpecial();
            yield break;
        }

        yield return base.CoDoActionBeforeAttack(clipWait);
    }

    private IEnumerator CoSpecial()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
        {
            m.WeaponShoot(BattleUnit.AudioSource, Creature.Weapon.Type);
        });

        yield return CoPlayClipOnce(clipSpecial, Shoot);
    }

    private void Shoot()
    {
        // One ammo is spent per volley, however many bullets Charges spawns.
        Creature.Weapon.Cage.SpendAmmo(1);
        for (var i = 0; i < Creature.Weapon.Charges; i++)
            SpawnBullet(i);
    }

    private void SpawnBullet(int i)
    {
        // The X jitter of -12..5 is added to OffsetX before mirroring by facing, and Y is -7..7.
        // For example, OffsetX 20, a roll of -2 and facing -1 give x = -18.
        var offset = new Vector3
        {
            x = (Creature.Weapon.OffsetX + Random.Range(-12, 6)) *
                Targeter.MoveDirectionX,
            y = Random.Range(-7, 8)
        };

        var position = XYZ + offset;
        var bullet = Instantiate(GameController.Instance.Bullet);
        bullet.transform.position = position;
        bullet.Init(this, Creature.Weapon, transform.position, Creature.Weapon.ShootAngle, gameObject.layer,
            Targeter.MoveDirectionX, Team);
    }
}
