/*
 * A placeable shield whose stats come from the ship-class table at its level. Added HP is the
 * Shield stat, recharge is 2.5% of it and the regeneration boost is 25%; the heat values come from
 * the weapon heat stats. Each update, its animator and sound are switched on while the parent room
 * is intact and off while it is broken.
 */
using UnityEngine;
public class ShieldObject : ShipObjectPlaceable
{
    public float addedHP
    {
        get
        {
            return GameData.shipClasses.GetStat(this.level, ShipClasses.StatModType.Shield);
        }
    }
    public float rechargeSpeed
    {
        get
        {
            // 200 added HP recharges at 5 and boosts by 50.
            return this.addedHP * 0.025f;
        }
    }

	public float regenerationBoostHeatCost
	{
		get
		{
            return GameData.shipClasses.GetStat(this.level, ShipClasses.StatModType.HeatWeaponGeneration);
		}
	}

	public float regenerationBoostEffect
	{
		get
		{
			return this.addedHP * 0.25f;
		}
	}

	public float heatDissipationMod
	{
		get
		{
            return GameData.shipClasses.GetStat(this.level, ShipClasses.StatModType.HeatWeaponDisipation);
		}
	}

	public float heatMod
	{
		get
		{
            // This is three times the same stat that regenerationBoostHeatCost returns.
            return GameData.shipClasses.GetStat(this.level, ShipClasses.StatModType.HeatWeaponGeneration) * 3;
		}
	}

	public override void Start()
	{
		base.Start();
	}

	public override void OnPlace(Ship parentShip)
	{
		base.OnPlace(parentShip);
		this.parentShip = parentShip;
	}

	public override void UpdatePart()
	{
		base.UpdatePart();
		if (this.parentRoom != null)
		{
			if (this.parentRoom.roomHealth != null)
			{
				// The flags change only on a state change, so they are not rewritten every frame,
				// and the sound follows the animator.
				if (this.anim != null && !this.parentRoom.roomHealth.broken && !this.anim.enabled)
				{
					this.anim.enabled = true;
					if (this.src != null)
					{
						this.src.enabled = true;
					}
				}
				else if (this.parentRoom.roomHealth.broken && this.anim != null && this.anim.enabled)
				{
					this.anim.enabled = false;
					if (this.src != null)
					{
						this.src.enabled = false;
					}
				}
			}
		}
	}
    
    public float hitDelay;

    public Animator anim;

    public AudioSource src;

}
