/*
 * Runs a one-shot barrel drop. Awake starts the "<type>_drop" animation and routes its animation
 * events to a counter. The first event plays the hit sound and spawns a dust effect and a damaging
 * explosion. The second event spawns the real barrel unit for the left team and destroys this
 * dropper.
 */
using DG.Tweening;
using UnityEngine;

public class BarrelDrop : MonoBehaviour
{
	[SerializeField] private CommonBaseBehaviour barrelInstance = null;
	[SerializeField] private Animator           animator        = null;
	[SerializeField] private AnimationEventHandler animationHandler = null;
	[SerializeField] private string barrelType = "barrel";

	private CreatureTemplate.CreatureType Type
	{
		// Parsed again on every access; Enum.Parse throws unless barrelType exactly names a
		// CreatureType member.
		get { return (CreatureTemplate.CreatureType) System.Enum.Parse(typeof(CreatureTemplate.CreatureType), barrelType); }
	}

	private void Awake()
	{
		string clipName = Type + "_drop";
		animator.Play(clipName);
		animationHandler.AnimationEvent = OnAnimationEvent;
	}

	/// <summary>
	/// Counts animation events from the drop clip; any event after the second does nothing.
	/// </summary>
	private int eventCount;
	private void OnAnimationEvent()
	{
		eventCount++;

		if (eventCount == 1)
		{
			OnBehindGround();
		}
		else if (eventCount == 2)
		{
			OnHitGround();
		}
	}

	private void OnBehindGround()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.BarrelHit());

		Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
		var boom = Instantiate(GameController.Instance.Explosions.BoxColliderExplosion, transform.position, Quaternion.identity);

		// The damage upgrade value comes back as a float and is truncated to int, so 12.9 becomes
		// 12.
		int parameterValue = (int)BattleItemUpgradeManager.Instance.GetParameterValue(Type, BattleItemUpgradeManager.UpgradeType.Damage);
		boom.Init(Type, parameterValue);
	}

	private void OnHitGround()
	{
		CommonBaseBehaviour instance = Instantiate(barrelInstance, transform.position, Quaternion.identity);
		instance.Init(UnitTeam.Left);
		// The dropper is removed only once the spawned barrel has taken its place.
		Destroy(gameObject);
	}
}
