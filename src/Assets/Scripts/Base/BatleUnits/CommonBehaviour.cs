/*
 * Abstract base for battle units: it keeps the unit's position on its transform, derives a centred
 * bounding box from Width and Depth, holds the team and the freeze state, and computes damage
 * after resistances. Subclasses supply Scale and Creature, and override the virtual combat hooks.
 * Init must run before Team is read, because Team throws until a team is set. Attacks, deaths,
 * freeze changes and animation clip changes are reported through events.
 */
using UnityEngine;
using System;





public abstract class CommonBehaviour : MonoBehaviour, ICommonBehaviour, IBounds, ISize
{
	private UnitType type = UnitType.None;
    /// <summary>
    /// The no-op default handlers let Attacked, RaiseDied and ClipChangingCallback raise these
    /// events without a null check.
    /// </summary>
    public event WasAttackedDelegate WasAttacked = (a,b,c,d,e, f) => { };
    public event Action<ICommonBehaviour, bool> Died = (a,b) => { };

	public abstract Vector3 Scale { get; set; }

	public Vector3 XYZ
	{ 
		get { return transform.position; }
		set { transform.position = value; }
	}
	
	public Vector2 XZ
	{
		get
		{
			Vector3 xyz = transform.position;
			return new Vector2(xyz.x, xyz.z);
		}
		set 
		{ 
			// Only x and z change, so the unit keeps its height. The clickable-zone flag is then
			// recomputed for the new spot.
			Vector3 pos = transform.position;
			pos.x = value.x;
			pos.z = value.y;
			transform.position = pos;
			PositionChecker.CheckBehaviourInClicableZoneLocating(this);
		}
	}
	
	public UnitType Type
	{
		get { return type; }
		set { type = value; }
	}

	public virtual bool IsDead
	{
		get { throw new NotImplementedException(); }
	}

    public virtual CreatureTemplate.CreatureType CreatureType
    {
        get { throw new NotImplementedException(); }
    }

    private UnitTeam team;
	public UnitTeam Team 
	{ 
		get 
        {
            // None is the default until Init assigns a team, so any read before Init throws.
            if (team == UnitTeam.None)
            {
                throw new UnityException("Team not set for unit " + this);
            }
            return team; 
        }
	}
    public float Width { get; protected set; }
    public float Depth { get; protected set; }

    public abstract CreatureInstance Creature { get; protected set; }
	
	/// <summary>
	/// The box is centred on the position. For example, with x = 10 and Width = 4, Left is 8 and
	/// Right is 12; Front and Back do the same along z with Depth.
	/// </summary>
	public float Left { get { return XYZ.x - Width / 2f; } }
	public float Right { get { return XYZ.x + Width / 2f; } }
	public float Front { get { return XYZ.z - Depth / 2f; } }
	public float Back { get { return XYZ.z + Depth / 2f; } }

    public bool Disintegrated { get; private set; }

	public bool InClickableZone { get; set; }

    public bool IsFrozen{get; private set;}

    public virtual bool CanBurn
    {
        get { return true; }
    }

    public virtual int GetAttackFreeze(DamageType damageType)
    {
        throw new NotImplementedException();
    }

	public event Action<ICommonBehaviour> FreezeEffectChanged;

    public virtual void SetFreezeEffect(bool isFreezeActive)
    {
        IsFrozen = isFreezeActive;

        // While frozen, speed is scaled to 0.15 of normal; clearing the freeze restores a factor
        // of 1.
        Creature.Speed.SetFreezeMult(isFreezeActive ? 0.15f : 1);

        ApplyFreezeEffect();

		// Unlike the other events, this one has no default handler, so it may be null.
		if (FreezeEffectChanged != null)
		{
			FreezeEffectChanged(this);
		}
    }

    protected virtual void ApplyFreezeEffect()
    { }

    public event AnimationChangedDelegate AnimationChanged = (behaviour, animationHash) => { };

	public delegate void AnimationChangedDelegate(ICommonBehaviour behaviour, int animationHash);

    public virtual void Init(UnitTeam team)
    {
        this.team = team;

        PositionChecker.CheckBehaviourInClicableZoneLocating(this);
    }
	
	public virtual void Destroy()
	{}
	
	public virtual bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
        // The base class only reports the hit and returns false; overrides decide what the damage
        // does.
        WasAttacked(dealer, this, damage, dmgType, dmgDirX, options);
        return false;
	}

    public virtual void Heal(int healValue) { }

    public virtual void SpawnerInitialization(Spawner.SpawnInfo info)
    { }

    protected void MarkDisintegrated()
    {
        Disintegrated = true;
    }

    public void RaiseDied()
    {
        // The flag tells listeners whether MarkDisintegrated was called before the death was
        // raised.
        Died(this, Disintegrated);
    }

    public virtual float GetResist(DamageType dmgType)
    {
        return Creature.Template.DamageResist.GetResist(dmgType);
    }

    public virtual float GetAntiResist(DamageType dmgType)
    {
        return Creature.Template.DamageResist.GetAntiResist(dmgType);
    }

    /// <summary>
    /// The resist comes from this unit's template and the anti-resist from the dealer. A null
    /// dealer counts as an anti-resist of 0.
    /// </summary>
    public int ApplyResistToDamage(ICommonBehaviour dealer, DamageType dmgType, int damageValue)
    {
        float resist = GetResist(dmgType);
        float antiResist = 0;
        if (dealer != null)
        {
            antiResist = dealer.GetAntiResist(dmgType);
        }
        return DamageResist.ApplyResistToDamage(dmgType, damageValue, resist, antiResist);
    }

	public virtual void ClipChangingCallback(int clip)
	{
        // Forwards the clip hash unchanged to AnimationChanged listeners.
        AnimationChanged(this, clip);
	}


}
