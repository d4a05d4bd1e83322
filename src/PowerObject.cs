/*
 * A placeable power object that reports the ship-class Power stat at its level when it is a power
 * core, and its own power field otherwise. Placement is refused while the grid's ship already has
 * a core. Placing a core sets the ship's flag, and destroying one clears it, so at most one core
 * can be placed at a time.
 */
using System.Collections.Generic;
using UnityEngine;
public class PowerObject : ShipObjectPlaceable
{
    public override int Power
    {
        get
        {
            if (this.isPowerCore)
            {
                return (int)GameData.shipClasses.GetStat(this.level, ShipClasses.StatModType.Power);
            }
            return this.power;
        }
    }
    public override bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
	{
		bool result = base.CanPlace(out overlaps, grid);
		// The base check runs first so that overlaps is filled even when a second core is
		// rejected.
		if (grid.parentShip.hasPowerCore && this.isPowerCore)
		{
			return false;
		}
		return result;
	}

	private void OnEnable()
	{
		// The sound starts each time the object is enabled, when one is assigned.
		if (this.audioSrc != null)
		{
			this.audioSrc.Play();
		}
	}

	public override void OnPlace(Ship parentShip)
	{
		base.OnPlace(parentShip);
		if (this.isPowerCore)
		{
			parentShip.hasPowerCore = true;
		}
		this.parentShip = parentShip;
	}

	public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		if (this.isPowerCore)
		{
			((Ship)this.parentShip).hasPowerCore = false;
		}
		base.DestroyObject(ref shipGrid, updateWalls, givePart);
	}

	public AudioSource audioSrc;

	public bool isPowerCore;
}
