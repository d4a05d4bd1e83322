/*
 * Flies a missile in three stages chosen by Update's switch. In stage 0 it climbs toward height
 * 25. In stage 1 it keeps climbing while turning toward the target's ground position, with a
 * random yaw offset. In stage 2 it cruises forward and steers onto fromShip's aim point. Launch,
 * started when ToggleActive relaunches the missile, advances the stage after half a second and
 * again once height 25 is reached. In cruise the missile steers toward height 25 while a downward
 * ray finds the fixed mask; otherwise it descends along heightSetSequence, and below height 2 it
 * damages the first thing its movement ray meets.
 */
using System.Collections;
using UnityEngine;
public class CruiseMissile : Projectile
{
	/// <summary>
	/// Clamped to at most 2 each frame; a value below 0 matches no case and the missile does not
	/// move.
	/// </summary>
	public int stage;
	public float time;

	/// <summary>
	/// Rate at which time advances along heightSetSequence: at 0.3 the curve's 0 to 1 span takes
	/// about 3.3 seconds of descent.
	/// </summary>
	public float decentSpeed = 0.3f;
	public AnimationCurve heightSetSequence;

	public ParticleSystem smokeTrail;
	public ParticleSystem thrusterParticle;
	public AudioSource flyingSrc;

	private Vector3 targetPos;
	private Vector3 lastPos;

	public float angularMultiplyer;
	public MeshRenderer ren;

	/// <summary>
	/// Yaw offset in degrees, drawn from -70 up to 70 on each relaunch and applied by Target when
	/// randomOffset is set.
	/// </summary>
	private float randomAngle;
	private void Update()
	{
		if(stage > 2)
		{
			stage = 2;
		}
		if(fromShip)
		{
			targetPos = fromShip.aimPos;
		}

		switch (stage)
		{
			case 0:
				this.transform.position += baseVelocity * Time.deltaTime;
				// MoveTowards caps the climb at 25 units per second and stops exactly at height
				// 25, which is the condition Launch waits for.
				this.transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(this.transform.position.x, 25f, this.transform.position.z), 25f *Time.deltaTime);
				break;

			case 1:
				this.Target(500f, new Vector3(targetPos.x, this.transform.position.y, targetPos.z), true);
				this.transform.position += baseVelocity * Time.deltaTime;
				this.transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(this.transform.position.x, 25f, this.transform.position.z), 25f *Time.deltaTime);
				// Keeping lastPos current here gives stage 2's first hit ray a start point from
				// the previous frame.
				lastPos = this.transform.position;
				break;

			case 2:
				this.transform.position += this.transform.forward * Time.deltaTime * speed;

				if (Physics.Raycast(this.transform.position, Vector3.down, 25f, 2097152))
				{
					this.Target(angularMultiplyer, new Vector3(targetPos.x, 25f, targetPos.z), true);
				}
				else
				{
					{
						// time is clamped to the curve's 0 to 1 range and is reset only on
						// relaunch; at 60 fps with decentSpeed 0.3 it grows by 0.005 per frame,
						// and the height is taken straight from the curve.
						time += Time.deltaTime * decentSpeed;

						time = Mathf.Clamp(time, 0f, 1f);
						this.transform.position = new Vector3(this.transform.position.x, heightSetSequence.Evaluate(time), this.transform.position.z);

						this.Target(angularMultiplyer, new Vector3(targetPos.x, heightSetSequence.Evaluate(time), targetPos.z), false);
					}


				}


				// Hits are checked only below height 2, along this frame's movement from lastPos,
				// and hits on other projectiles are ignored.
				if (this.transform.position.y < 2f)
				{
					Vector3 vector = this.transform.position - lastPos;

					Debug.DrawRay(lastPos, vector, Color.green, 0.1f);

					float distance = Vector3.Distance(this.transform.position, lastPos);

					RaycastHit hit;
					if (Physics.Raycast(lastPos, vector, out hit, distance, (int)this.layer) && hit.transform.GetComponent<Projectile>() == null)
					{
						lastHitPos = hit.point;
						lastHitNormal = hit.normal;

						if(damageObject == null)
						{ damageObject = new Damage(hit.point, this.damage, hit, damageType, impactScale, this); }
						
						else { damageObject.SetDamage(hit.point, this.damage, hit, damageType, impactScale, this); }

						lastHitRoom = hit.collider.GetComponent<Health>();
						if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);

						if (lastHitRoom == null)
						{
							Impact(SurfaceType.Armor, hit);
						}

						StartCoroutine(ToggleActive(null, hit.transform, Vector3.zero));
					}

				}
					lastPos = this.transform.position;
					currentLifeTime += Time.deltaTime;
					if (currentLifeTime > this.lifeTime)
					{
						StartCoroutine(ToggleActive(null, null, Vector3.zero));
					}
				
				break;
		}
	}
	/// <summary>
	/// Turns by at most rSpeed degrees per second toward tPos; with randomOffset the direction is
	/// first rotated by randomAngle about the vertical axis.
	/// </summary>
	private void Target(float rSpeed, Vector3 tPos, bool randomOffset)
	{
		Vector3 normalized = (tPos - this.transform.position).normalized;
		if (randomOffset)
		{
			normalized = Quaternion.Euler(0f, randomAngle, 0f) * normalized;
		}
		this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(normalized), rSpeed * Time.deltaTime);
	}

	private IEnumerator Launch()
	{
		this.stage = 0;
		yield return new WaitForSeconds(0.5f);
		this.stage++;
		yield return new WaitWhile(() => this.transform.position.y < 25f);
		this.stage++;
		yield break;
	}
	/// <summary>
	/// Retires the missile at once, with no damage and no impact effect.
	/// </summary>
	public void ExplodeDueToAABullet()
	{
		StartCoroutine(ToggleActive(null, null, Vector3.zero));
	}
	/// <summary>
	/// The retire branch hides the mesh and silences audio and particles immediately, then waits
	/// disableTime before marking the missile readyForUse; the relaunch branch draws a new
	/// randomAngle, resets lifetime and descent time, and restarts Launch, so stage goes back to 0.
	/// </summary>
	public override System.Collections.IEnumerator ToggleActive(Transform parent, Transform hitTarget, Vector3 velocity)
	{
		if (enabled)
		{
			flyingSrc.enabled = false;
			smokeTrail.Stop();
			thrusterParticle.Stop();
			flyingSrc.Stop();
			enabled = false;
			ren.enabled = false;
			if (colliderComponent != null)
			{
				colliderComponent.enabled = false;
			}
			if (indicator != null)
			{
				indicator.enabled = false;
				indicator.Clear();
			}
			yield return new WaitForSeconds(disableTime);
			readyForUse = true;
			this.transform.parent = null;
			if (damageObject != null)
			{
				damageObject.hasDamagedMainHull = false;
			}
		}
		else
		{
			flyingSrc.enabled = true;
			randomAngle = Random.Range(-70, 70);
			smokeTrail.Play();
			thrusterParticle.Play();
			flyingSrc.Play();
			lastHitRoom = null;

			if (colliderComponent != null)
			{
				colliderComponent.enabled = true;
			}
			this.transform.parent = parent;
			currentLifeTime = 0;
			time = 0f;
			StartCoroutine(Launch());

			this.baseVelocity = velocity;
			this.readyForUse = false;
			this.enabled = true;
			
			this.ren.enabled = true;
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
		yield return null;

	}
}
