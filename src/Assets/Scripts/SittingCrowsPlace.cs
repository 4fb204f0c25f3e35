/*
 * Spawns one to three crows at separated random spots and launches them all once. Launch happens
 * on battle noise, on a click on any crow, or when something listed enters the trigger. Spawning
 * retries random positions until each lies outside every earlier crow's ellipse, then sorts crows
 * left to right. CrownsFly acts only on its first run: it plays a sound, destroys the colliders,
 * drops the noise subscription and launches crows one by one, 0.1–0.3 s apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SittingCrowsPlace : MonoBehaviour
{
	private void Awake()
	{
		this.SpawnSittingCrowns();
	}

	private void OnEnable()
	{
		Events.Instance.BattleNoise += this.OnBattleNoise;
	}

	private void OnDisable()
	{
		Events.Instance.BattleNoise -= this.OnBattleNoise;
	}

	private bool IsCrowPositionSuitable(Vector3 pos)
	{
		foreach (SittingCrow sittingCrow in this.crows)
		{
			Vector3 position = sittingCrow.transform.position;
			// Ellipse test with radii 15 in x and 30 in z. A crow at (−50, 0, 50) blocks (−40, 0,
			// 70), since 100/225 + 400/900 ≈ 0.89 ≤ 1.
			if ((pos.x - position.x) * (pos.x - position.x) / 225f + (pos.z - position.z) * (pos.z - position.z) / 900f <= 1f)
			{
				return false;
			}
		}
		return true;
	}

	private Vector3 CreateNewCrowPoisition()
	{
		// The integer Range excludes its upper bound, so x is a whole number from −100 to −20.
		float x = UnityEngine.Random.Range(-100, -19);
		float z = UnityEngine.Random.Range(20f, 92f);
		return new Vector3(x, 0f, z);
	}

	private void SpawnSittingCrowns()
	{
		int num = UnityEngine.Random.Range(1, 4);
		for (int i = 0; i < num; i++)
		{
			Vector3 vector = this.CreateNewCrowPoisition();
			while (!this.IsCrowPositionSuitable(vector))
			{
				vector = this.CreateNewCrowPoisition();
			}
			SittingCrow sittingCrow = UnityEngine.Object.Instantiate<SittingCrow>(this.sittingCrowPrefab);
			sittingCrow.Init(this);
			this.crows.Add(sittingCrow);
			sittingCrow.transform.position = vector;
		}
		this.crows = (from x in this.crows
		orderby x.transform.position.x
		select x).ToList<SittingCrow>();
	}

	public void StartCrownsFly()
	{
		base.StartCoroutine(this.CrownsFly(1, true));
	}

	private IEnumerator CrownsFly(int sign, bool wasTouch)
	{
		if (!this.flew)
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
			{
				m.FinalWave();
			});
			this.flew = true;
			UnityEngine.Object.Destroy(this.colliders);
			Events.Instance.BattleNoise -= this.OnBattleNoise;
			for (int i = 0; i < this.crows.Count; i++)
			{
				if (wasTouch)
				{
					// After a touch, each crow picks its own random direction; otherwise all crows
					// share the sign passed in.
					sign = ((UnityEngine.Random.Range(0f, 1f) >= 0.5f) ? -1 : 1);
				}
				this.crows[i].StartFly(sign);
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
			}
		}
		yield break;
	}

	private void OnBattleNoise(int noiseAmount)
	{
		base.StartCoroutine(this.CrownsFly(1, false));
	}

	private void OnTriggerEnter(Collider coll)
	{
		CommonUnitBehaviour component = coll.GetComponent<CommonUnitBehaviour>();
		if (component != null)
		{
			if (UnitsManager.IsHumanPerson(component.CreatureType))
			{
				base.StartCoroutine(this.CrownsFly(1, false));
			}
			else if (UnitsManager.IsZombie(component.CreatureType) || UnitsManager.IsBandit(component.CreatureType))
			{
				// Zombies and bandits reverse the x-sorted list and send crows leftward, so the
				// crow with the largest x leaves first.
				this.crows.Reverse();
				base.StartCoroutine(this.CrownsFly(-1, false));
			}
		}
		else
		{
			// Any other collider launches crows with random directions if it carries one of the
			// listed component types.
			for (int i = 0; i < SittingCrowsPlace.CrowsCollidableTypes.Length; i++)
			{
				Component component2 = coll.GetComponent(SittingCrowsPlace.CrowsCollidableTypes[i]);
				if (component2 != null)
				{
					base.StartCoroutine(this.CrownsFly(1, true));
					return;
				}
			}
		}
	}

	public static void TrySpawn(SittingCrowsPlace prefab)
	{
		if (GameController.Settings.Mode != GameController.Mode.Campaign)
		{
			return;
		}
		// 40% chance: Range(0, 100) yields 0–99, and only values 0–39 spawn.
		if (UnityEngine.Random.Range(0, 100) < 40)
		{
			UnityEngine.Object.Instantiate<SittingCrowsPlace>(prefab);
		}
	}

	[SerializeField]
	private SittingCrow sittingCrowPrefab;

	[SerializeField]
	private GameObject colliders;

	private List<SittingCrow> crows = new List<SittingCrow>();

	private bool flew;

	private const float CrowRadiusX = 15f;

	private const float CrowRadiusZ = 30f;

	private const int LeftBorder = -100;

	private const int RightBorder = -20;

	private const int MaxSittingCrowsCount = 3;

	private static readonly Type[] CrowsCollidableTypes = new Type[]
	{
		typeof(BarrelDrop),
		typeof(GeneratorBehaviour),
		typeof(FireZoneEffect),
		typeof(MedkitBehaviour),
		typeof(TurretBehaviour)
	};
}
