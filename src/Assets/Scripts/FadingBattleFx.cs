using System.Collections;
using DG.Tweening;
using UnityEngine;

// A battle effect (blood, sparks, shots) that plays its animation, stays a while on its last frame and fades out.
public class FadingBattleFx : BaseBattleFx
{
    [SerializeField]
    private AnimationEventHandler animationHandler;
    [SerializeField]
    private float lifeTime = 3f;
    [SerializeField]
    private float fadeTime = 1f;

    public AnimationEventHandler AnimationHandler
    {
        get { return animationHandler; }
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(CoFade());
    }

    private IEnumerator CoFade()
    {
        while (!IsClipEnded())
        {
            yield return WaitFor.FixedUpdate;
        }

        yield return new WaitForSeconds(lifeTime);
        yield return DOTween.ToAlpha(() => Sprite.color, c => Sprite.color = c, 0f, fadeTime).WaitForCompletion();

        Destroy(gameObject);
    }
}
