/*
 * Moves an armor-piercing round each frame and casts a ray over the distance it has travelled
 * since the last frame. It damages every Health along that ray instead of stopping at the first.
 * Each damaged Health goes into tempHits, and each recorded room lowers the inherited damage
 * counter by damageLoss. ToggleActive retires the round when that counter reaches zero or its
 * lifetime runs out, and it also relaunches the round; toggeling keeps overlapping calls out while
 * a retire is waiting.
 */
using System.Collections.Generic;
using UnityEngine;
public class BreachingRound : APRound
{

	[Header("Damage settings")]
	public float baseDamage;
	public int damageLoss;
	public ParticleSystem particleTrail;
	/// <summary>
	/// Set while the retire branch of ToggleActive waits out disableTime; any ToggleActive call
	/// during that wait, relaunch included, returns without doing anything.
	/// </summary>
	public bool toggeling;

	private List<Health> tempHits = new List<Health>();

	public override void Update()
	{
		this.transform.position += baseVelocity * Time.deltaTime;
		this.transform.position += this.transform.forward * speed * Time.deltaTime;
		
		Vector3 travelDirection = this.transform.position - previousPosition;
		float sqrDistance = travelDirection.sqrMagnitude;
		// The cast reaches 2 units past this frame's own step, and previousPosition is moved one
		// unit back along forward below, so a 5-unit step gives a 7-unit cast starting 1 unit
		// behind the last position.
		float distance = Mathf.Sqrt(sqrDistance) +2f;
		if (parentTransform != null)
		{
			Vector3 ParentMovement = parentTransform.position - lastParentPosition;
			// Parent movement changes only the direction; the cast length was already taken from
			// the round's own step.
			travelDirection += ParentMovement;
		}
		previousPosition -= this.transform.forward;

		Debug.DrawRay(previousPosition, travelDirection, RandomCollor(), 0.5f);
		RaycastHit[] allHits = Physics.RaycastAll(previousPosition, travelDirection,distance, (int)layer);

		for (int i = 0; i < allHits.Length; i++)
		{
			if (allHits[i].collider.transform.root != this.fromShip.transform)
			{
				bool shouldDive = false;
				// A hit is skipped when its collider's health, as stored below, is already in
				// tempHits, which lets the round pass through a room it already damaged.
				for (int j = 0; j < tempHits.Count; j++)
				{
					if(allHits[i].collider.transform.parent != null)
					{
						Health room = allHits[i].collider.GetComponent<Health>();

						if (room != null)
						{
							if (room == tempHits[j])
							{
								shouldDive = true;
							}
						}
					}
				}
				if(shouldDive == false)
				{
				lastHitPos = allHits[i].point;
				lastHitNormal = allHits[i].normal;

				// Dealt damage is 20% of baseDamage plus 10% of baseDamage per remaining damage
				// point: baseDamage 100 with damage 5 gives 20 + 50 = 70, and after damageLoss 2
				// the next room gets 20 + 30 = 50.
				if(damageObject == null)
				{ damageObject = new Damage(allHits[i].point, baseDamage * 0.2f + (baseDamage * (damage * 0.1f)), allHits[i], damageType, impactScale, this); }

				else 
				{
					damageObject.SetDamage(allHits[i].point, baseDamage * 0.2f + (baseDamage * (damage * 0.1f)), allHits[i], damageType, impactScale, this);
					damageObject.hasDamagedMainHull = false;
				}

				lastHitRoom = allHits[i].collider.GetComponent<Health>();
				if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);
				}

				if(lastHitRoom == null)
				{
					Impact(SurfaceType.Armor, allHits[i]);
				}
				else
				{
					tempHits.Add(lastHitRoom);
					damage -= damageLoss;
				}
				// The round retires at zero or below, but the loop still processes this frame's
				// remaining hits.
				if (damage <= 0)
				{
					StartCoroutine(ToggleActive(null, allHits[i].transform, Vector3.zero));
				}
			}
		}

		previousPosition = this.transform.position;
		if (parentTransform != null)
		{
			lastParentPosition = parentTransform.position;
		}
		currentLifeTime += Time.deltaTime;
		if (currentLifeTime > lifeTime)
		{
			StartCoroutine(ToggleActive(null, null, Vector3.zero));
		}
	}
	/// <summary>
	/// Called while enabled, this stops the trail and collider at once, and only after disableTime
	/// does it mark the round readyForUse and clear tempHits; called while disabled, it relaunches
	/// with the given parent and velocity and resets the lifetime.
	/// </summary>
	public override System.Collections.IEnumerator ToggleActive(Transform parent, Transform hitTarget, Vector3 velocity)
	{
		if (!toggeling)
		{
		if (enabled)
		{
			toggeling = true;
			particleTrail.Stop();
			enabled = false;
			if (colliderComponent != null)
			{
				colliderComponent.enabled = false;
			}
			yield return new WaitForSeconds(disableTime);
			this.readyForUse = true;
			this.transform.parent = null;
			tempHits.Clear();

			toggeling = false;
			if (indicator != null)
			{
				indicator.enabled = false;
				indicator.Clear();
			}
				if(damageObject != null)
				{
				damageObject.hasDamagedMainHull = false;
				}
		}
		else
		{
			if (colliderComponent != null)
			{
				colliderComponent.enabled = true;
			}
			this.transform.parent = parent;
			currentLifeTime = 0;
			this.baseVelocity = velocity;
			this.readyForUse = false;
			this.enabled = true;
			lastHitRoom = null;

			particleTrail.Play();

			if (indicator != null)
			{
				if (fromShip != null)
				{
					if (fromShip.faction.GetFactionStatusCompared(PlayerData.faction, null) == Faction.Status.Hostile)
					{
						indicator.enabled = true;
					}
				}

			}
		}
		}

	}

}
