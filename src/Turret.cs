/*
 * Point-defence weapon that tracks hazards listed on its parent ship inside a maxAngle cone, leads
 * the chosen target with AimAhead, and fires when the aim point is within maxDistance.
 */
using UnityEngine;

public class Turret : WeaponObject
{
	public float maxDistance = 100f;
	private Hazard currentTarget;
	private Vector3 aimPos;
	private Vector3 lastPos;
	private Vector3 targetVelocity;

	public void Update()
	{
		// The aiming pointer shows only in the ship builder while the point-defence display is on.
		pointerRenderer.enabled = (ShipBuilder.inBuilder && ShipBuilderMenu.showPointDefence);
	}

	public override void UpdatePart()
	{
			// Without a live, dangerous target, every hazard is scanned and the last one inside
			// maxAngle of forward becomes the target; nothing is aimed or fired in this pass.
			if (currentTarget == null || currentTarget.hazard == null || !currentTarget.hazard.dangerous)
			{
				for (int i = 0; i < parentShip.hazards.Count; i++)
				{
					if (parentShip.hazards[i].hazard)
					{
						aimPos = parentShip.hazards[i].hazard.transform.position;
					}
					aimPos.y = 0f;
					dir = (aimPos - base.transform.position).normalized;
					if (Vector3.Angle(dir, base.transform.forward) < maxAngle)
					{
						currentTarget = parentShip.hazards[i];
					}
				}
			}
			else
			{
				// Target velocity is estimated from the position change since the previous pass,
				// divided by deltaTime.
				targetVelocity = (currentTarget.hazard.transform.position - lastPos) / Time.deltaTime;
				lastPos = currentTarget.hazard.transform.position;
				aimPos = AIShipModules.AimAhead(parentShip.rigid, currentTarget.hazard.transform.position, targetVelocity, 400);
				aimPos.y = 0f;
				dir = (aimPos - base.transform.position).normalized;
				// A target that is inactive or outside the cone is dropped, but this pass still
				// aims and may fire.
				if (!currentTarget.hazard.gameObject.activeSelf)
				{
					currentTarget = null;
				}
				if (Vector3.Angle(dir, base.transform.forward) > maxAngle)
				{
					currentTarget = null;
				}
				// The aim point is set to the pivot's height, so LookAt turns the gun only about
				// the vertical axis.
				aimPos.y = gunPivot.transform.position.y;
				gunPivot.transform.LookAt(aimPos);
				if (Vector3.Distance(gunPivot.transform.position, aimPos) < this.maxDistance)
				{
					switch (weapontype)
					{
						case WeaponType.Ammo:
							{
								// Ammo shots need remaining defence ammo and fireCooldown at or
								// above rateOfFire, and each spends one round.
								if (parentShip.defenceAmmo > 0 && fireCooldown >= rateOfFire)
								{
									fireCooldown = 0f;
									parentShip.StartCoroutine(FireWeapon());
									parentShip.defenceAmmo--;
								}
								break;
							}
						case WeaponType.Heat:
							{
								// Heat shots are blocked while overheated, and each adds
								// HeatGeneration times rateOfFire.
								if (fireCooldown >= rateOfFire && !overheated)
								{
									parentShip.StartCoroutine(FireWeapon());
									fireCooldown = 0f;
									Heat += HeatGeneration * rateOfFire;
								}
								break;
							}
					}
				}
			}
		base.UpdatePart();
	}

	public override Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
	{
		Projectile projectile = GetProjectile();
		projectileSpeed = projectile.speed;
		projectile.fromShip = parentShip;
		// Damage is the ship-class DPS stat at this level times damageMod; the yaw gets a random
		// spread of up to randomAngle either way, and the projectile starts with the ship's
		// velocity.
		projectile.damage = GameData.shipClasses.GetStat(level, ShipClasses.StatModType.DPS) * damageMod;
		projectile.fromObjectID = parentShip.persistentID;
		projectile.faction = parentShip.faction;
		projectile.transform.position = pos;
		projectile.mouseClickPos = aimPos;
		projectile.transform.rotation = Quaternion.LookRotation(muzzlePoint.forward);
		projectile.transform.eulerAngles += new Vector3(0f, Random.Range(-randomAngle, randomAngle), 0f);
		parentShip.StartCoroutine(projectile.ToggleActive(null, null, parentShip.rigid.velocity));
		return projectile;
	}
}
