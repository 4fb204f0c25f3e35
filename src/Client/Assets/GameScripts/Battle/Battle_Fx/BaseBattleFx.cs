/*
 * Plays a named animator state from a set start time when the effect starts; subclasses use
 * IsClipEnded to see whether the clip has run through.
 */
using UnityEngine;

// A battle effect that plays one animator state on its sprite.
public class BaseBattleFx : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private SpriteRenderer sprite;
    [SerializeField]
    private string stateName;

    protected Animator Animator
    {
        get { return animator; }
    }

    protected SpriteRenderer Sprite
    {
        get { return sprite; }
    }

    protected string StateName
    {
        get { return stateName; }
    }

    protected virtual void Start()
    {
        Animator.Play(StateName, 0, ClipData.StartTime);
    }

    protected bool IsClipEnded()
    {
        // normalizedTime reaches 1 at the end of the first pass of the clip, and goes higher when
        // the clip loops.
        return Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
    }
}
