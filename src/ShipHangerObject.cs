/*
 * A hangar that links its fighter back to itself on start and drives it from the U key. A landed
 * fighter launches, opening the hangar animation and taking the ship's faction; a fighter in any
 * other state is set to landing.
 */
using System.Collections.Generic;
using UnityEngine;
public class ShipHangerObject : ShipObjectPlaceable
{

	public override void Start()
	{
		base.Start();
		this.fighter.hanger = this;
	}

	public override void Init(bool switchLayer)
	{
		base.Init(switchLayer);
	}

	public void Launch()
	{
		this.anim.SetBool("Toggle", true);
		this.fighter.state = Fighter.FighterState.Takeoff;
		this.fighter.faction = this.parentShip.faction;
	}

	public void Land()
	{
		this.anim.SetBool("Toggle", false);
	}

	public override void UpdatePart()
	{
		if (Input.GetKeyDown(KeyCode.U))
		{
			if (this.fighter.state == Fighter.FighterState.Landed)
			{
				this.Launch();
			}
			else
			{
				this.fighter.state = Fighter.FighterState.Landing;
			}
		}
	}

	public List<Vector3> dockPath;

	public Animator anim;

	public Fighter fighter;

	public Transform lift;

	private bool landed;
}
