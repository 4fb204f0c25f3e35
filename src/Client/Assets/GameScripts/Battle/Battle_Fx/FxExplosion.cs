/*
 * Explosion whose animation event deactivates the object rather than destroying it. Instances
 * therefore stay in the hierarchy as inactive objects once the animation raises its event.
 */
using UnityEngine;

public class FxExplosion : MonoBehaviour
{
    [SerializeField]
    private Animator explosionAnimator;
    [SerializeField]
    private AnimationEventHandler animationEventHandler;

    private void Awake()
    {
        animationEventHandler.AnimationEvent = () => { gameObject.SetActive(false); };
    }
}
