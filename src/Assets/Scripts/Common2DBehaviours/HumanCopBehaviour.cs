/*
 * Makes the cop answer every melee attack request by running its reload coroutine with the second
 * reload clip instead of striking.
 */
using System.Collections;

public class HumanCopBehaviour : HumanRangeBehaviour
{
    private int clipReload2;

    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();
        clipReload2 = BattleUnit.GetClip(ClipData.HashReload2);
    }

    protected override IEnumerator CoAttackMelee(ICommonBehaviour meleeTarget, int clipWait)
    {
        return CoReload(clipReload2, 1);
    }
}
