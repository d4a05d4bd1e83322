/*
 * Station health that regenerates when left alone and is mirrored each frame into the static
 * stationHP. Start reads that value back, so a newly started station resumes from the last stored
 * HP.
 */
using UnityEngine;

public class StationHealth : Health
{
	public bool dead;
	public float rechargeSpeed = 10;
	public float lastHit;
	public static float stationHP;

	public override void Start()
	{
		hp = stationHP;

		Init();
	}

	public override void Update()
	{
        lastHit += Time.deltaTime;

        // Regeneration starts 4 seconds after the last hit. With rechargeSpeed 10, it adds 10 HP
        // per second.
        if (lastHit >= 4)
            hp += Time.deltaTime * rechargeSpeed;

		hp = Mathf.Clamp(hp, 0, maxHP);

        stationHP = hp;
    }

	public override void ApplyDamage(Damage damage)
	{
		if (dead)
			return;

		base.ApplyDamage(damage);

		if (hp <= 0)
			Die();

        lastHit = 0;
    }

	public void Die()
	{
		Destroy(gameObject);
	}
}
