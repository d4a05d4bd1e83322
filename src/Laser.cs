/*
 * Drives a continuous beam drawn by a LineRenderer. Each call to fire widens the beam, keeps the
 * loop sound going and damages the first Health on the forward ray. Update narrows the beam once
 * fire has not been called for 0.3 seconds. It also redraws the beam to the ray hit or full length
 * and ties both audio volumes to width. fireCharge waits 1.5 seconds, snaps width to 1 and applies
 * one hit. The inherited Impact overloads do nothing here; the beam-end effect comes from the
 * three-argument Impact.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Laser : Projectile
{
	public LineRenderer lr;
	public ParticleSystem[] impacts;

	public float laserSizeSpeed;

	public AudioSource fireLoopSrc;
	public AudioSource firesChargeSrc;


	public float width;

	private Vector3 hitPos;
	private float lastFire;

	public ParticleSystem chargeFX;


	public float widthNoiseScrollSpeed = 1f;
	public float widthNoiseAmount = 0.6f;
	public float texScrollSpeed = 2f;

	Vector2 texOff = new Vector2(0, 0);
	float widthPulsingValue = 1f; 

	public float length = 300f;
	public float hitSpeed = 6f;

	void Start()
	{
		lr = GetComponent<LineRenderer>();

		// The texture repeats once per 10 units of beam, so 30 times over the default 300.
		lr.material.mainTextureScale = new Vector2(length * 0.1f, 1f);
	}

	void Update()
	{
		lastFire += Time.deltaTime;
		if (lastFire > 0.3f)
		{
			width -= laserSizeSpeed * 0.5f * Time.deltaTime;
			width = Mathf.Clamp(width, 0f, 1f);
		}
		// PerlinNoise gives about 0 to 1, so the drawn width swings between 1 - widthNoiseAmount
		// and 1 + widthNoiseAmount times width: 0.4 to 1.6 at the default 0.6.
		widthPulsingValue = 1 - widthNoiseAmount + widthNoiseAmount * 2 * (Mathf.PerlinNoise(Time.time * widthNoiseScrollSpeed, 0));
		lr.startWidth = width * widthPulsingValue;
		lr.endWidth = width * widthPulsingValue;
		if (width > 0f)
		{

			texOff.x -= Time.deltaTime * texScrollSpeed;
			if (texOff.x > 1)
			{
				texOff.x = 0;
			}
			lr.material.mainTextureOffset = texOff;
			lr.SetPosition(0, this.transform.position);
			RaycastHit hit;
			if (Physics.Raycast(this.transform.position, this.transform.forward, out hit, length, (int)layer))
			{

				hitPos = hit.point;
			}
			else { hitPos = this.transform.position + (this.transform.forward * length); }

			Impact(SurfaceType.Armor, hitPos, true);
			lr.SetPosition(1, hitPos);
		}
		fireLoopSrc.volume = width;
		firesChargeSrc.volume = width;
		// The loop sound stops once the beam has shrunk to width 0.
		if (fireLoopSrc.volume == 0)
		{
			fireLoopSrc.Stop();
		}

	}
	public void fire(float damageAmount)
	{
		// The charge sound plays only when firing starts from a closed beam.
		if (width == 0f) { firesChargeSrc.Play(); }
		if (!fireLoopSrc.isPlaying)
		{
			fireLoopSrc.Play();
		}
		lastFire = 0;
		width += laserSizeSpeed * Time.deltaTime;
		width = Mathf.Clamp(width, 0f, 1f);
		lastHitRoom = null;
		damage = damageAmount;
		RaycastHit hit;
		if (Physics.Raycast(this.transform.position, this.transform.forward, out hit, length, (int)layer))
		{
			lastHitPos = hit.point;
			lastHitNormal = hit.normal;

			// A hit on the laser's own hierarchy shrinks the beam twice as fast as this call grew
			// it, so the beam closes and deals no damage.
			if (hit.transform.root == this.transform.root)
			{
				width -= laserSizeSpeed * 2f * Time.deltaTime;
				width = Mathf.Clamp(width, 0f, 1f);
				return;
			}
			if (damageObject == null)
			{ damageObject = new Damage(hit.point, damage, hit, damageType, impactScale, this); }

			else 
			{ damageObject.SetDamage(hit.point, damage, hit, damageType, impactScale, this);
				damageObject.hasDamagedMainHull = false;
			}
			
			// With a zero damageAmount the hit position and normal are still stored, but no Health
			// is touched.
			if (damage > 0f)
			{
				lastHitRoom = hit.collider.GetComponent<Health>();
				if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);
			}
		}
	}
	public override void Impact(SurfaceType type, RaycastHit target)
	{
	}

	public override void Impact(SurfaceType type, Transform target)
	{
	}

	/// <summary>
	/// impacts is indexed by the SurfaceType value, so it needs an entry for each surface passed
	/// in; the effect is aimed along lastHitNormal and started only when it is not already
	/// emitting.
	/// </summary>
	public void Impact(SurfaceType type, Vector3 pos, bool fire)
	{
		impacts[(int)type].transform.position = pos;
		if (lastHitNormal != Vector3.zero)
		{
			impacts[(int)type].transform.rotation = Quaternion.LookRotation(lastHitNormal);
		}
		if (fire && !impacts[(int)type].isEmitting)
		{
			impacts[(int)type].Play();
		}
		
	}
	public void fireCharge()
	{
		chargeFX.Play();
		StartCoroutine(chargeFireHelper());
	}
	/// <summary>
	/// Reuses the damage last set by fire; a hit without Health goes to the two-argument Impact,
	/// which does nothing in this class.
	/// </summary>
	private System.Collections.IEnumerator chargeFireHelper()
	{
		yield return new WaitForSeconds(1.5f);
		firesChargeSrc.Play();
		width = 1f;
		lastHitRoom = null;
		RaycastHit hit;
		if (Physics.Raycast(this.transform.position, this.transform.forward, out hit, length, (int)layer))
		{
			lastHitPos = hit.point;
			lastHitNormal = hit.normal;
			if (damageObject == null)
			{ damageObject = new Damage(hit.point, damage, hit, damageType, impactScale, this); }

			else { damageObject.SetDamage(hit.point, damage, hit, damageType, impactScale, this); }
			lastHitRoom = hit.collider.GetComponent<Health>();
			if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);

			if (lastHitRoom == null)
			{
				Impact(SurfaceType.Armor, hit);
			}

		}
	}

}
