/*
 * Holds a unit's ranged weapon stats. Its kind is parsed from Name on every read, Clone makes an
 * independent copy, and the sandstorm check scales range in place.
 */
using System;

// The ranged weapon of a unit template: bullets, range, ammo and friendly fire.
public class Weapon
{
	public Weapon()
	{
		this.Damage = new Damage(DamageType.Range, 0, 0f);
		this.Cage = new AmmoCage(0);
	}

	public string Name { get; set; }

	/// <summary>
	/// A null or unknown Name fails TryParse and yields WeaponType.None (0).
	/// </summary>
	public Weapon.WeaponType Type
	{
		get
		{
			Weapon.WeaponType type;
			Enum.TryParse<Weapon.WeaponType>(this.Name, out type);
			return type;
		}
	}

	public bool BulletsVisible
	{
		get
		{
			return this.Type == Weapon.WeaponType.Shotgun || this.Type == Weapon.WeaponType.Smoker || this.Type == Weapon.WeaponType.Spas;
		}
	}

	public float OffsetX { get; set; }

	public float BulletMaxDist { get; set; }

	public int WeaponNoise { get; set; }

	public float RangeRadius { get; set; }

	public int NeedAmmoToShoot { get; set; }

	public int Charges { get; set; }

	public Damage Damage { get; private set; }

	public float BulletSpeed { get; set; }

	public AmmoCage Cage { get; set; }

	public int FriendlyFireChance { get; set; }

	public int FriendlyFireMinDist { get; set; }

	public float ShootAngle { get; set; }

	/// <summary>
	/// Damage and Cage are cloned as well, so the copy's damage and ammo share no objects with the
	/// source.
	/// </summary>
	public Weapon Clone()
	{
		Weapon clone = (Weapon)this.MemberwiseClone();
		clone.Damage = this.Damage.Clone();
		clone.Cage = this.Cage.Clone();
		return clone;
	}

	/// <summary>
	/// Scales in place, so each call multiplies again: range 100 with a multiplier of 0.8 becomes
	/// 80, then 64.
	/// </summary>
	public void CheckSandstormDebuff()
	{
		if (SandEffect.Active)
		{
			this.RangeRadius *= BattleParams.Instance.SandstormRangeMultiplier;
		}
	}

	public enum WeaponType
	{
		None,
		Pistol,
		Shotgun,
		Spas,
		Uzi,
		Mp5,
		AK47,
		Rifle,
		Smoker,
		Flamethrower,
		Turret
	}
}
