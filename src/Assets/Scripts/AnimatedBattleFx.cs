using System.Collections;
using UnityEngine;

// A battle effect that plays its animator's own state once (or the controller it is given) and is gone.
public class AnimatedBattleFx : BaseBattleFx
{
    public void Init(RuntimeAnimatorController controller, Vector3 offset)
    {
        Animator.runtimeAnimatorController = controller;
        Sprite.transform.localPosition = offset;
    }

    protected override void Start()
    {
        StartCoroutine(CoPlay());
    }

    private IEnumerator CoPlay()
    {
        while (!IsClipEnded())
        {
            yield return WaitFor.FixedUpdate;
        }

        Destroy(gameObject);
    }
}
