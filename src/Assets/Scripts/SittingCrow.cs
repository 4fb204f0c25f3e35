/*
 * Crow that idles until told to fly, then accelerates away. Awake randomizes idle timing, starting
 * velocity and acceleration. A click asks the owning place to launch all crows. StartFly sets
 * facing and triggers the take-off animation, but movement begins only when that animation raises
 * its event. After that, FixedUpdate integrates velocity until |x| passes 2000.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SittingCrow : MonoBehaviour
{
	private void Awake()
	{
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnStartFly));
		this.animator.speed = UnityEngine.Random.Range(0.9f, 1f);
		this.animator.Play("Crow_idle", 0, UnityEngine.Random.Range(0f, 1f));
		float num = UnityEngine.Random.Range(MaxVelocity, MinVelocity);
		float y = UnityEngine.Random.Range(2f, 10f);
		this.velocity = new Vector3(num, y, 0f);
		this.accel = new Vector3(UnityEngine.Random.Range(40f, 80f), UnityEngine.Random.Range(80f, 130f), 0f);
		this.animationEventHandler.AnimationEvent += this.OnAnimationEvent_startMove;
	}

	public void Init(SittingCrowsPlace place)
	{
		this.place = place;
	}

	private void OnStartFly()
	{
		if (TutorialManager.IsStripesAreShown)
		{
			return;
		}
		this.place.StartCrownsFly();
		this.button.interactable = false;
	}

	public void StartFly(int sign)
	{
		// Ignores repeated launch requests once this crow has started.
		if (this.startedFly)
		{
			return;
		}
		this.animator.SetTrigger("GoToStart");
		this.animator.speed = 1f;
		this.startedFly = true;
		this.sign = sign;
		// Faces the sprite along the flight direction: sign 1 gives an x scale of −1.
		this.spriteTransform.localScale = new Vector3((float)(-(float)sign), 1f, 1f);
		float a = 1f;
		float b = 4f;
		// Maps horizontal speed above 140 onto a flap speed between 1 and 4: an x speed of 145
		// gives t 0.5 and speed 2.5. Lerp clamps t, so 150 or more caps at 4.
		float num = (Mathf.Abs(this.velocity.x) - MinVelocity) / 10f;
		float animationFlyFps = Mathf.Lerp(a, b, num);
		this.animationFlyFps = animationFlyFps;
	}

	private void OnAnimationEvent_startMove()
	{
		this.startMoveAnimationEvent = true;
		this.animator.speed = this.animationFlyFps;
	}

	private void FixedUpdate()
	{
		if (!this.startMoveAnimationEvent)
		{
			return;
		}
		float fixedDeltaTime = Time.fixedDeltaTime;
		this.velocity += this.accel * fixedDeltaTime;
		// Only x uses sign; acceleration is unsigned, so speed grows in the chosen direction.
		float x = base.transform.position.x + (float)this.sign * this.velocity.x * fixedDeltaTime;
		float y = base.transform.position.y + this.velocity.y * fixedDeltaTime;
		base.transform.position = new Vector3(x, y, base.transform.position.z);
		if (Mathf.Abs(base.transform.position.x) > 2000f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnCompleteFly()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnDestroy()
	{
		this.animationEventHandler.AnimationEvent -= this.OnAnimationEvent_startMove;
	}

	private const float MinVelocity = 140f;

	private const float MaxVelocity = 150f;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Button button;

	[SerializeField]
	private Transform spriteTransform;

	[SerializeField]
	private AnimationEventHandler animationEventHandler;

	private SittingCrowsPlace place;

	private Vector3 velocity;

	private Vector3 accel;

	private int sign;

	private bool startedFly;

	private bool startMoveAnimationEvent;

	private float animationFlyFps;
}
