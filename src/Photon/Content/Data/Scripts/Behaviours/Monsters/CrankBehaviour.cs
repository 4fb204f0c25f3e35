/*
 * Adds a separate hand sprite that shares the body's material and animator controller. The hand is
 * shown only during the Move clip, and its world X is pinned while it is visible. The body's
 * movement is switched on and off by counting walk animation events.
 */
using UnityEngine;

public class CrankBehaviour : ZombieBehaviour
{
    private enum MoveEvent
    {
        None        = 0,
        Move        = 1,
        Stop        = 2
    }
	
    /// <summary>
    /// Walk events since the Move clip last started: 1 starts movement and 2 stops it.
    /// </summary>
    private int eventCounter;
    private Animator handAnimator;
    private float handPositionX;
    private bool freezeHand;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();

        GameObject handObject = new GameObject("Hand");
        handObject.transform.SetParent(BattleUnit.AnimatorSprite.transform.parent);
        SpriteRenderer handSpriteRenderer = handObject.AddComponent<SpriteRenderer>();
        handSpriteRenderer.material = BattleUnit.AnimatorSprite.material;
        handAnimator = handObject.AddComponent<Animator>();
        handAnimator.runtimeAnimatorController = BattleUnit.Animator.runtimeAnimatorController;

        // The offset by Vector3.forward places the hand one unit further along Z than the body's
        // sprite.
        handAnimator.transform.localPosition = BattleUnit.Animator.transform.localPosition + Vector3.forward;
        handPositionX = handAnimator.transform.position.x;
        handAnimator.gameObject.SetActive(false);
    }

    protected override void ApplyFreezeEffect()
    {
        base.ApplyFreezeEffect();

        if (handAnimator == null)
            return;

        // A frozen unit's hand plays at 0.15 speed, otherwise at normal speed.
        handAnimator.speed = IsFrozen
            ? 0.15f
            : 1f;
    }

    public override void ClipChangingCallback(int clip)
    {
        base.ClipChangingCallback(clip);

        // Entering Move restarts the hand animation, copies the body's scale for facing, records
        // the hand's world X and resets the counter. It also halts the mover until the first walk
        // event.
        if (clip == ClipData.HashMove)
        {
            handAnimator.gameObject.SetActive(true);
            handAnimator.Play(ClipData.HashHand, 0, 0f);
            handAnimator.transform.localScale = BattleUnit.AnimatorSprite.transform.localScale;
            handAnimator.transform.localPosition = BattleUnit.Animator.transform.localPosition + Vector3.forward;
            handPositionX = handAnimator.transform.position.x;

            freezeHand = true;
            eventCounter = 0;
            Creature.Speed.SetCustomMoverMult(0);
            return;
        }

        // Any other clip hides the hand and releases the pin.
        handAnimator.gameObject.SetActive(false);
        freezeHand = false;
    }

    private void FixedUpdate()
    {
        // Fixed world X keeps the hand in place while its parent moves.
        if (freezeHand)
        {
            handAnimator.transform.position = new Vector3(
            handPositionX, handAnimator.transform.position.y, handAnimator.transform.position.z);
        }
    }

    protected override void OnWalkTriggered()
    {
        eventCounter++;

        // The first event sets the mover multiplier to 1 and the second sets it to 0. Any later
        // event only logs a warning and leaves the multiplier unchanged.
        switch (eventCounter)
        {
            case (int) MoveEvent.Move:
                Creature.Speed.SetCustomMoverMult(1);
                break;
            case (int) MoveEvent.Stop:
                Creature.Speed.SetCustomMoverMult(0);
                break;
            default:
                string msg = $"Unexpected event for {GetType()} {this.name}; eventCounter: {eventCounter}";
                Debug.LogWarning(msg);
                break;
        }

        base.OnWalkTriggered();
    }
}
