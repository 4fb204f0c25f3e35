/*
 * A zombie that, while resting with less than full health, may replace its rest with a special
 * clip that heals it. CoRest rolls a percentage against the template's probability. The clip's
 * animation events are counted from zero and in turn switch a glow on, heal with a sound, then
 * switch the glow off.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class AlienCopBehaviour : ZombieBehaviour
{
    //==========================================================================================
    int clipSpecial;

    //==========================================================================================
    int eventsCounter;

    //==========================================================================================
    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();

        clipSpecial = ClipSpecial;
    }

    //==========================================================================================
    protected override IEnumerator CoRest()
    {
        // A heal is tried only when health is below its maximum; otherwise the base rest runs.
        if (!Creature.HealthPoints.IsMax)
        {
            int rndMin = 0;
            int rndMax = 100;

            // Random.Range(0, 100) yields 0 to 99, so a probability of 30 triggers on 30 of the
            // 100 values.
            int rnd = Random.Range(rndMin, rndMax);

            if (rnd < Creature.Template.SpecialActionProbability)
            {
                // Reset before each clip so its events map to glow on, heal, then glow off.
                eventsCounter = 0;

                return CoPlayClipOnce(clipSpecial, AnimationEvent);
            }
        }

        return base.CoRest();
    }

    //==========================================================================================
    void AnimationEvent()
    {
        eventsCounter++;

        switch (eventsCounter)
        {
            case 1:
                ToggleSpecialGlow(true);
                break;

            case 2:
                SoundManager.Instance.TryPlayOn<SoundsBattle>((m) =>
                {
                    m.PlayAlienCopHeal(BattleUnit.AudioSource);
                });

                // The second event restores a fixed amount taken from the battle parameters.
                int amount = BattleParams.Instance.AlienCopRestoreHP;

                Creature.HealthPoints.Restore(amount);
                break;

            case 3:
                ToggleSpecialGlow(false);
                break;
        }
    }

    //==========================================================================================
    protected override void Die()
    {
        // Turns the glow off in case death comes before the clip's third event.
        ToggleSpecialGlow(false);

        base.Die();
    }
}
