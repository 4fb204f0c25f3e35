/*
 * Gives a melee human a chainsaw attack for critical hits. When the next attack is critical and
 * the target stays alive in the melee zone, it plays a spin-up clip. It then plays a looping clip
 * whose event deals a normal melee hit each cycle, up to five hits. Non-critical or out-of-reach
 * attacks fall through to the base attack. Clip changes drive a SawSoundController that starts,
 * keeps or releases the saw sound.
 */
using System.Collections;

public class SawBehaviour : HumanBehaviour {

    private int clipSpecialStart;
    private int clipSpecialIdle;
    private int attackLoops;
    private SawSoundController sawSoundController;

    public override void InitHuman(Spawner.SpawnInfo info) {
        this.clipSpecialStart = info.BattleUnit.GetClip(ClipData.HashSpecialStart);
        this.clipSpecialIdle = info.BattleUnit.GetClip(ClipData.HashSpecialIdle);

        base.InitHuman(info);

        this.sawSoundController = new SawSoundController();
        this.sawSoundController.Init(this);
    }

    private void OnMeleeLoopAttackTriggered() {
        this.OnMeleeAttackTriggered();
        // The hit is counted after it lands, and the loop below stops once this count reaches 5.
        ++this.attackLoops;
    }

    private bool IsNeedAttackLoopContinue() {
        return this.Target != null
               && !this.Target.IsDead
               && this.Targeter.IsTargetInMeleeZone(this.Target); // Если цель мертва или вышла из зоны атаки, то не продолжаем
    }

    public override void ClipChangingCallback(int clip) {
        base.ClipChangingCallback(clip);

        if(clip == this.clipSpecialStart) {
            this.sawSoundController.SawStart();
        } else if(clip != this.clipSpecialIdle) {
            this.sawSoundController.SawRelease();
        }
    }

    protected override IEnumerator CoPerformNonLoopMeleeAttack() {
        // Не запускаем длинную анимацию, если на данный момент шанса на её свершение нет
        var continueAttack = this.IsNeedAttackLoopContinue();
        var noCrit = !this.IsNextAttackCritical;
        if(!continueAttack || noCrit) {
            var baseAttack = base.CoPerformNonLoopMeleeAttack();
            // The base enumerator is stepped by hand so its yields pass through this coroutine.
            while(baseAttack.MoveNext()) {
                yield return baseAttack.Current;
            }
            yield break;
        }

        // Раскручиваем пилу
        this.BattleUnit.PlayClip(this.clipSpecialStart);
        do {
            if(this.IsDead) {
                break;
            }
            yield return WaitFor.FixedUpdate;
            continueAttack = this.IsNeedAttackLoopContinue();
        } while(!this.BattleUnit.IsClipEnded && continueAttack);

        // Если прервались, то возвращаемся к обычной атаке
        if(!continueAttack) {
            // Losing the target during spin-up ends this attack without any hit.
            yield break;
        }

        // Запускаем петлю - 5 атакующих кадров и снова анимация спокойной пилы
        this.attackLoops = 0;
        this.BattleUnit.PlayClip(this.clipSpecialIdle, this.OnMeleeLoopAttackTriggered);

        do {
            if(this.IsDead) {
                break;
            }
            yield return WaitFor.FixedUpdate;
            continueAttack = this.IsNeedAttackLoopContinue();
        } while(this.attackLoops < 5 && continueAttack); // 5 циклов анимации
        // Removes the per-cycle callback so later plays of the idle clip no longer deal hits.
        this.BattleUnit.ClearEventDelegate(this.clipSpecialIdle);

        // Дальше переходим к обычной простой анимации
    }
}
