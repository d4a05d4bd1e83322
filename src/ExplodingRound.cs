/*
 * Flies a shell straight ahead and bursts it once it has flown as long as the trip to
 * mouseClickPos takes at its speed. The burst plays one impact. It then casts a ray toward each
 * collider within explodeRange that is not part of the firing ship. A collider is damaged only
 * when it is that ray's first hit.
 */
using UnityEngine;

public class ExplodingRound : APRound
{
	public float explodeRange;
	private float timeToArrive;

	public override void OnEnable()
	{
		base.OnEnable();
		// For example, 120 units at speed 40 gives 3 seconds; the time is fixed at enable, and
		// drift from baseVelocity is not counted.
		timeToArrive = Vector3.Distance(transform.position, mouseClickPos) / speed;
	}
	public override void Update()
	{
		this.transform.position += baseVelocity * Time.deltaTime;
		this.transform.position += this.transform.forward * speed * Time.deltaTime;

		currentLifeTime += Time.deltaTime;

		if (currentLifeTime > timeToArrive)
		{
			Explode();
		}

	}
	void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, explodeRange);
	}
	private void Explode()
	{
		lastHitPos = transform.position;
		lastHitNormal = Vector3.up;
		
		Collider[] col = Physics.OverlapSphere(transform.position, explodeRange, (int)layer);

		if(col.Length > 0)
		{
		Impact(SurfaceType.Armor, col[0].transform);
		}
		else
		{
			Impact(SurfaceType.Armor,null);
		}

		for (int j = 0; j < col.Length; j++)
		{
			if (col[j].transform.root != fromShip.transform)
			{
				Vector3 last = (col[j].transform.position - transform.position).normalized;
				RaycastHit hit;

				// The ray starts 3 units behind the burst point, away from the collider, so
				// colliders touching the burst still lie ahead of it.
				if (Physics.Raycast(transform.position - (last * 3), last * 3, out hit, explodeRange, (int)layer))
				{

					Debug.DrawRay(transform.position - (last * 3), (last * 3) * explodeRange, Color.red, 2f);

					if (damageObject == null)
					{ damageObject = new Damage(transform.position, damage, hit, damageType, impactScale, this); }

					else
					{
						damageObject.SetDamage(transform.position, damage, hit, damageType, impactScale, this);
						damageObject.hasDamagedMainHull = false;
					}


					// A ray blocked by another collider first leaves the target undamaged.
					if (col[j].transform == hit.collider.transform)
					{
						lastHitRoom = hit.collider.GetComponent<Health>();
						if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);
					}

				}
			}
		}
		StartCoroutine(ToggleActive(null, transform, Vector3.zero));
	}
}
