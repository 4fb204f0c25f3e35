/*
 * Drives a scripted car through a small state machine. Start launches CoStates, which checks
 * CarState every fixed update: Moving plays CoMove, Slows plays the subclass's CoSlow, and
 * MoveBack calls MoveBack and ends the loop. Assigning CarState stops any hit shake, resets the
 * carcass height, refreshes the wheels and calls the CarStateChanged hook. The carcass position is
 * read and written through the corpse offsets of LayerEffects, so LayerEffects must already be
 * available when Awake runs. DOTween tweens provide the movement, the carcass bob and the hit
 * shake.
 */
using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;

public class CommonCar : MonoBehaviour
{
    public enum State
    {
        Moving = 1,
        Waiting = 2,
        Slows = 3,
        MoveBack = 4,
    }

	public enum WheelsState
	{
		RotateBackward = -1,
		Idle = 0,
		RotateForward = 1
	}

	/// <summary>
	/// The no-op default lets RaiseCarSlowsFinished invoke the event without a null check.
	/// </summary>
	public event Action CarSlowsFinished = () => {};

	[HideInInspector]
	private State state = State.Waiting;
	public State CarState 
	{
		get { return state; }
		set 
		{
			state = value;

			if (sequenceShakeCarcass != null)
			{
				// Kill(false) stops the shake where it is without completing it, so the carcass
				// height is reset explicitly.
				sequenceShakeCarcass.Kill(false);
				CarcassLocalPositionY = 0;
			}
			UpdateWheelsAnimation();
            CarStateChanged();
		} 
	}

	/// <summary>
	/// Each offset is added to the wheels' position, and one dust object is spawned per entry.
	/// </summary>
	private Vector3[] wheelsDustOffsets = new[] {new Vector3(-145, -20), new Vector3(0, -20)};
	protected Vector3[] WheelsDustOffsets 
	{ 
		get { return wheelsDustOffsets; } 
		set { wheelsDustOffsets = value; }
	}

	private int wheelsDustScaleX = 1;
	protected int WheelsDustScaleX 
	{ 
		get { return wheelsDustScaleX; } 
		set { wheelsDustScaleX = value; }
	}

	[SerializeField] private AudioSource source;
    public AudioSource CarAudioSource { get { return source; } }

	[SerializeField] private Transform wheelTransform;
	protected virtual Transform WheelsTransform { get { return wheelTransform; } }

	[SerializeField] private Animator carcassAnimator;
	[SerializeField] private GameObject firstDust;
	[SerializeField] private GameObject smallDust;

	[SerializeField] SpriteRenderer carcass;
	public virtual SpriteRenderer CarcassSprite { get { return carcass; } }

    public virtual CarLayersEffects LayerEffects { get; protected set; }

	[SerializeField] private float speed;
	[SerializeField] private float maxXPos;
	[SerializeField] private string carPrefix;
	protected class CorpseOffsetOptions
	{
		public float TimeStartSlow { get; set; }
		public float TimeEndSlow { get; set; }
		public float OffsetCarcassX { get; set; }
		public float OffsetCarcassY { get; set; }
		public float DurationCarcassUp { get; set; }
	}
	private Sequence sequenceShakeCarcass;

	protected float CarcassLocalPositionX
	{
		// X and Y are a single offset pair. Each setter writes both values, copying the current
		// other component so that it stays unchanged.
		get { return LayerEffects.GetCorpseOffset(true); }
		set { LayerEffects.SetCorpseOffset(value, LayerEffects.GetCorpseOffset(false)); }
	}

	protected float CarcassLocalPositionY
	{
        get { return LayerEffects.GetCorpseOffset(false); }
        set { LayerEffects.SetCorpseOffset(LayerEffects.GetCorpseOffset(true), value); }
	}

	private float carcassIdlePosY;
	private Coroutine stateCoroutine;

	protected virtual void Awake()
	{
		// Stores the resting height before any tween moves the carcass; CoMove and the hit shake
		// both work relative to it.
		carcassIdlePosY = CarcassLocalPositionY;
	}

    protected virtual void Start()
    {
        stateCoroutine = StartCoroutine(CoStates());
    }

	protected virtual void OnDestroy()
	{
		// Kills the shake and stops the state loop so that no tween or coroutine keeps touching a
		// destroyed object.
		if (sequenceShakeCarcass != null)
		{
			sequenceShakeCarcass.Kill();
		}
		if (stateCoroutine != null)
		{
			StopCoroutine(stateCoroutine);
			stateCoroutine = null;
		}
	}

	IEnumerator CoStates()
	{
		while(true)
		{
			IEnumerator e;
			switch(CarState)
			{
				case State.Moving:
					e = CoMove();
					// The nested routines are stepped by hand, so they run inside the same
					// Coroutine handle that OnDestroy stops.
					while (e.MoveNext())
						yield return e.Current;
					break;
				case State.Waiting: yield return WaitFor.FixedUpdate; break;
				// MoveBack ends CoStates, so later state changes start no new routine.
				case State.MoveBack: MoveBack(); yield break;
				case State.Slows:
					e = CoSlow();
					while (e.MoveNext())
						yield return e.Current;
					break;
			}
		}
	}

	protected virtual IEnumerator CoMove()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayBusSound(source, CarState));
		UpdateCarcass();
		// The carcass drops to -1, then after 1.5 s it rises to the idle height plus 2 over 1 s.
		CarcassLocalPositionY = -1;
        // Here speed is used as the tween duration in seconds, not as a velocity.
        transform.DOMoveX(maxXPos, speed).SetEase(Ease.InOutCubic);
		DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, carcassIdlePosY + 2, 1).SetDelay(1.5f).Play();
		float t = Time.fixedTime;
		// Timeline in fixed time: large dust at 0.3 s, small dust at about 1.2 s and 1.5 s, then a
		// further wait of speed seconds. The state therefore returns to Waiting about 1.5 s after
		// the move tween ends.
		while (Time.fixedTime - t < 0.3f)
			yield return WaitFor.FixedUpdate;
		SpawnDust(false);

		t = Time.fixedTime;
		while (Time.fixedTime - t < 0.6)
			yield return WaitFor.FixedUpdate;
								
		for (int i = 0; i < 2; i++)
		{
			float t1 = Time.fixedTime;
			while (Time.fixedTime - t1 < 0.3f)
				yield return WaitFor.FixedUpdate;

			SpawnDust(true);
		}
		t = Time.fixedTime;
		while (Time.fixedTime - t < speed)
			yield return WaitFor.FixedUpdate;
		
		CarState = State.Waiting;
	}

	protected virtual void MoveBack()
	{
		UpdateCarcass();
	}

    protected IEnumerator MoveBackCompleted()
    {
        // Callers run this as a coroutine; it deactivates the car object 5 seconds later.
        yield return new WaitForSeconds(5);
        gameObject.SetActive(false);
    }

	protected virtual IEnumerator CoSlow()
	{
		throw new NotImplementedException("CoSlow() is not implemented for: " + GetType());
	}

	protected virtual void UpdateWheelsAnimation()
	{ /* Shoul be surcharged*/ }

	protected virtual WheelsState GetWheelsAnimationState()
	{
		switch(CarState)
		{
			case State.Moving: return WheelsState.RotateForward;
			case State.Waiting: case State.Slows: return WheelsState.Idle;
			case State.MoveBack: return WheelsState.RotateBackward;
			// A value outside the four states throws instead of picking a wheel direction.
			default: throw new Exception("Unexpected state for car wheels: " + CarState);
		}
	}

	protected virtual void UpdateCarcass()
	{
		// The animator state name is built from the prefix; for example, "bus" gives "bus_move".
		carcassAnimator.Play(carPrefix + "_move");
	}

	protected void SpawnDust(bool small)
	{
		var go = small ? smallDust : firstDust;
		for (int i = 0; i < WheelsDustOffsets.Length; i++)
		{
			var dust = Instantiate(go) as GameObject;
			// A WheelsDustScaleX of -1 mirrors the dust horizontally.
			dust.transform.localScale = new Vector3(WheelsDustScaleX, 1, 1);
			dust.transform.position = WheelsTransform.position + WheelsDustOffsets[i];
		}
	}

	public virtual void ShakeCarcassOnHit()
	{
		var currTime = Time.time;
	    // Hits within 0.2 s of the last accepted shake are ignored. timeShakeStart starts at
	    // -float.MaxValue, so the first hit always passes.
	    if (currTime-timeShakeStart < 0.2f)
	    {
	        return;
	    }
		if (sequenceShakeCarcass != null)
		{
			sequenceShakeCarcass.Kill();
		}

        timeShakeStart = currTime;
        {
			var t = CarcassSprite.transform;
			// OnKill clears the field once the sequence dies, so the CarState setter and OnDestroy
			// only see a live shake. The sequence dips 3 units in 0.1 s and returns to rest in 0.3
			// s, snapping to whole units.
			sequenceShakeCarcass = DOTween.Sequence().OnKill(() => sequenceShakeCarcass = null)
					.Append(t.DOLocalMoveY(carcassIdlePosY - 3, 0.1f, true).SetEase(Ease.Linear))
					.Append(t.DOLocalMoveY(carcassIdlePosY, 0.3f, true).SetEase(Ease.Linear));
		}
	}
    private float timeShakeStart = -float.MaxValue;

	 void Flip(Transform t)
     {
         // Если у объекта есть потомки, то переворачиваем и их
         for(int i = 0; i < t.childCount; i++)
         {
             Transform tpr = t.GetChild(i);
 
             // Переворачиваем спрайт
             SpriteRenderer sr = tpr.GetComponent<SpriteRenderer>();
             if(sr != null)
             {
                 sr.flipX = !sr.flipX;
             }
 
             // Переворачиваем координаты
             Vector3 cc = tpr.localPosition;
             tpr.localPosition = new Vector3(-cc.x, cc.y, cc.z);
 
             // Повторение рекурсии для потомков
             Flip(tpr);
         }
     }
     /// <summary>
     /// Hook called after every CarState assignment, once the wheels have been refreshed.
     /// </summary>
     protected virtual void CarStateChanged()
     {}
     
     protected void RaiseCarSlowsFinished()
     {
         CarSlowsFinished();
     }

     protected void InsertCorpseOffsetToSequence(Sequence sequence, CorpseOffsetOptions options)
     {
		// The start offsets are captured when this is called, not when the sequence plays. For
		// example, with start 1, end 2 and up 0.5, the carcass moves linearly to start plus offset
		// between 1 s and 2 s, then eases back from 2 s to 2.5 s.
		float offsetX = options.OffsetCarcassX, offsetY = options.OffsetCarcassY;

		float startX = CarcassLocalPositionX;
		float startY = CarcassLocalPositionY;
		
		float t1 = options.TimeStartSlow;
		float t2 = options.TimeEndSlow;
		float t3 = t2 + options.DurationCarcassUp; 

		sequence.Insert(t1, DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, startY + offsetY, t2 - t1).SetEase(Ease.Linear));
		sequence.Insert(t2, DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, startY, t3 - t2).SetEase(Ease.InQuad));
		
		sequence.Insert(t1, DOTween.To(() => CarcassLocalPositionX, c => CarcassLocalPositionX = c, startX + offsetX, t2 - t1).SetEase(Ease.Linear));
		sequence.Insert(t2, DOTween.To(() => CarcassLocalPositionX, c => CarcassLocalPositionX = c, startX, t3 - t2).SetEase(Ease.InQuad));

	}
}
