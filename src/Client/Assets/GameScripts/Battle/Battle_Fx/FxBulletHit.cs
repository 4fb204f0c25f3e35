/*
 * Plays one of three hit animation variants, chosen at random, then destroys the object once the
 * clip has ended, polling at each fixed step.
 */
using System.Collections;
using UnityEngine;

public class FxBulletHit : BaseBattleFx
{
    private const int AnimationCount = 3;

    private int currentAnimation;

    protected override void Start()
    {
        // The integer overload of Random.Range excludes its maximum, so this yields 1, 2 or 3,
        // which is appended to StateName.
        currentAnimation = Random.Range(1, AnimationCount + 1);

        Animator.Play(StateName + currentAnimation, 0, 0.0001f);
        StartCoroutine(Coroutine());
    }

    private IEnumerator Coroutine()
    {
        // The do-while waits at least one fixed step before the first IsClipEnded check.
        do
        {
            yield return WaitFor.FixedUpdate;
        }
        while(!IsClipEnded());

        Destroy(gameObject);
    }
}
