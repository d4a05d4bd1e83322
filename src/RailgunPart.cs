/*
 * A railgun weapon head whose length grows with the RailgunExtension chain hanging from firstPart.
 * SetEndMesh runs before conversion and on each builder update. It counts the chain, slides the
 * end mesh back one tile per segment plus one, and moves a roofed claim onto the grid tile just
 * past the last segment. Firing charges for fireDelayTime, waits a random delay, then fires each
 * muzzle. Each breaching round's damage is the chain length plus one, and each shot pushes the
 * ship away from the gun. Destroying the head destroys the whole chain and releases the claimed
 * tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class RailgunPart : WeaponObject
{
	public int extentions;
	public Color chargeColor;
    public AudioSource railgunCharge;

	/// <summary>
	/// Charge time in seconds before the first muzzle can fire.
	/// </summary>
	public float fireDelayTime = 3f;

	private float fireDelayCooldown;
	private Vector3 p = new Vector3(0f, 0f, -6f);

	public RailgunExtension firstPart;

	public Transform backInside;

	public Transform backRoof;

	public Transform endMesh;

	public override void Init(bool switchLayer)
	{
		base.Init(switchLayer);
	}

	public override bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
	{
		List<Renderer> blocking = new List<Renderer>();
		// The base result is kept and combined with the tile checks at the end.
		bool baseAllows = base.CanPlace(out blocking, grid);
		bool tilesFree = true;
		Vector3 headPos = base.transform.position;
		// This is the same pivot correction that extensions use for a rotated object more than one
		// tile wide.
		if (this.needsRotateFlip && (int)base.transform.eulerAngles.y == 90 && this.size.x > 1f)
		{
			headPos.z -= this.size.x / 2f * GlobalGrid.tileSize;
		}
		Vector3 tilePos = new Vector3(headPos.x, 0f, headPos.z);
		tilePos /= GlobalGrid.tileSize;
		// Own tile: a wall in slot 2 blocks placement.
		if (ShipBuilder.currentShip.shipGrid.TileIsInBounds((int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)) && ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].Walls[2] != null)
		{
			blocking.AddRange(ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].Walls[2].shipObject.renderes);
			tilesFree = false;
		}
		// The tile directly behind, where a first extension would attach, must be unclaimed.
		tilePos -= base.transform.forward;
		if (ShipBuilder.currentShip.shipGrid.TileIsInBounds((int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)) && ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].claim != TileClaim.Empty)
		{
			for (int i = 0; i < ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects.Count; i++)
			{
				blocking.AddRange(ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[i].shipObject.renderes);
			}
			tilesFree = false;
		}
		overlaps = blocking;
		return baseAllows && tilesFree;
	}

	public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		// The chain goes first: each extension destroys the ones behind it, and the first
		// extension clears firstPart.
		if (this.firstPart != null)
		{
			this.firstPart.DestroyObject(ref shipGrid, updateWalls, givePart);
		}
		// A zero claimed vector means no tile is held; otherwise the end claim is taken off that
		// tile and its roof refreshed.
		if (this.claimed != Vector3.zero)
		{
			((Ship)this.parentShip).shipGrid.tiles[(int)this.claimed.x, (int)this.claimed.z].tileWallsDatas.Remove(this.endPartClaim);
			((Ship)this.parentShip).shipGrid.tiles[(int)this.claimed.x, (int)this.claimed.z].UpdateRoof();
		}
		base.DestroyObject(ref shipGrid, updateWalls, givePart);
	}

	public override void PreConvertInit()
	{
		this.SetEndMesh();
		this.backRoof.transform.SetParent(base.transform);
		this.backInside.transform.SetParent(base.transform);
	}

	public override void ShipBuilderUpdate()
	{
		this.SetEndMesh();
	}

	public override IEnumerator FireWeapon()
	{
		// Both timers reset, then each frame the pointer color is driven by the charge fraction
		// until fireDelayCooldown exceeds fireDelayTime; with the default 3 s at 60 fps that takes
		// about 180 frames.
		this.fireCooldown = 0f;
		this.fireDelayCooldown = 0f;
        if(railgunCharge != null)
        {
            this.railgunCharge.Play();
        }
		bool pointing = true;
		while (pointing)
		{
			this.fireDelayCooldown += Time.deltaTime;
			this.updatePointerColor(this.fireDelayCooldown / this.fireDelayTime, this.chargeColor, this.chargeColor);
			for (int i = 0; i < this.muzzlePoints.Length; i++)
			{
				if (this.fireDelayCooldown > this.fireDelayTime)
				{
					pointing = false;
				}
			}
			yield return new WaitForEndOfFrame();
		}

        if (railgunCharge != null)
        {
            this.railgunCharge.Stop();
        }

        // After an extra random wait, the camera shakes only when this is the player's ship.
        float randomDelay = UnityEngine.Random.Range(0, this.randomFireDelay);

        yield return new WaitForSeconds(randomDelay);

        if (this.parentShip.shipHealth.isPlayerShip)
		{
			CameraController.AddShakeTrauma(this.camShake);
		}
        
        // Each muzzle waits timeBetweenMuzzles before firing, so the first shot is delayed too. A
        // multiFireAmount above zero fires that many rounds from the muzzle at once; otherwise one
        // round is fired.
        for (int j = 0; j < this.muzzlePoints.Length; j++)
		{
			yield return new WaitForSeconds(this.timeBetweenMuzzles);
			if (this.multiFireAmount > 0)
			{
				for (int k = 0; k < this.multiFireAmount; k++)
				{
					this.FireProjectile(this.muzzlePoints[j].transform.rotation, this.muzzlePoints[j].transform.position, this.muzzlePoints[j].transform);
				}
			}
			else
			{
				this.FireProjectile(this.muzzlePoints[j].transform.rotation, this.muzzlePoints[j].transform.position, this.muzzlePoints[j].transform);
			}
			this.muzzlePoints[j].Fire();
		}
		yield break;
	}

	public void SetEndMesh()
	{
		// The claim data is created once and reused, so Remove finds the same instance that
		// AddShipObject received.
		if (this.endPartClaim == null)
		{
			this.endPartClaim = new TileWallsData();
			this.endPartClaim.claim = TileClaim.Claimed;
			this.endPartClaim.roof = true;
		}
		if (this.firstPart != null)
		{
			// Count(0) returns the number of segments in the chain.
			this.extentions = this.firstPart.Count(0);
		}
		else
		{
			this.extentions = 0;
		}
		this.endMesh.transform.localPosition = this.p;
		// Two extensions put the end mesh three tiles back along local -z.
		this.endMesh.transform.localPosition = Vector3.back * (1 + this.extentions) * GlobalGrid.tileSize;
		// The target tile is (1 + extentions) steps behind the head's grid position; a head at
		// (5,0,5) facing +z with two extensions claims (5,0,2). The claim is moved only when this
		// target changes, so repeated updates do not stack claims.
		if (this.claimed != this.shipObjectData.gridPosition - base.transform.forward * (1 + this.extentions))
		{
			if (this.claimed != Vector3.zero)
			{
				((Ship)this.parentShip).shipGrid.tiles[(int)this.claimed.x, (int)this.claimed.z].tileWallsDatas.Remove(this.endPartClaim);
				((Ship)this.parentShip).shipGrid.tiles[(int)this.claimed.x, (int)this.claimed.z].UpdateRoof();
			}
			this.claimed = this.shipObjectData.gridPosition - base.transform.forward * (1 + this.extentions);
			((Ship)this.parentShip).shipGrid.tiles[(int)this.claimed.x, (int)this.claimed.z].AddShipObject(null, this.endPartClaim);
		}
	}

	public override void UpdatePart()
	{
		if (this.parentShip.shipHealth.isPlayerShip && this.railgunCharge != null)
		{
			// On the player's ship, the charge sound's spread is set to 180 before the base
			// update.
			railgunCharge.spread = 180;
		}
        base.UpdatePart();

    }

	public override Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
	{
		// The pooled projectile is cast to BreachingRound, so this weapon's projectile must be
		// one, or the cast throws.
		BreachingRound breachingRound = (BreachingRound)this.GetProjectile();
		breachingRound.baseDamage = this.Damage;
		// Damage counts the head plus each segment: no extensions gives 1, three gives 4. The
		// weapon's Damage goes into baseDamage separately.
		if (this.firstPart != null)
		{
			breachingRound.damage = (float)(this.firstPart.Count(0) + 1);
		}
		else
		{
			breachingRound.damage = 1f;
		}
		this.projectileSpeed = breachingRound.speed;
		// Recoil is an impulse from the gun toward the ship's centre, sized by mass clamped to
		// 1..1000 times 0.01; a mass of 500 gives 5, and a mass of 5000 gives 10.
		this.parentShip.rigid.AddForce((this.parentShip.transform.position - base.transform.position).normalized * Mathf.Clamp(this.parentShip.rigid.mass, 1f, 1000f) * 0.01f, ForceMode.Impulse);
		breachingRound.fromShip = this.parentShip;
		breachingRound.fromObjectID = this.parentShip.persistentID;
		breachingRound.faction = this.parentShip.faction;
		breachingRound.transform.position = pos;
		breachingRound.transform.rotation = Quaternion.LookRotation(muzzlePoint.forward);
		// A random yaw within plus or minus randomAngle is added around the muzzle's forward.
		breachingRound.transform.eulerAngles += new Vector3(0f, UnityEngine.Random.Range(-this.randomAngle, this.randomAngle), 0f);
		// The round's activation coroutine runs on the ship and inherits the ship's velocity.
		this.parentShip.StartCoroutine(breachingRound.ToggleActive(null, null, this.parentShip.rigid.velocity));
		return breachingRound;
	}

	/// <summary>
	/// Grid tile that holds the end claim; zero means none.
	/// </summary>
	public Vector3 claimed;

	private TileWallsData endPartClaim;
}
