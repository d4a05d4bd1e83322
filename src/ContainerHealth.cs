/*
 * Turns damage from weapons and from collisions into container ejection. Whichever path drops hp
 * to 0 either ejects a container that is still kinematic or starts its pinata coroutine, then
 * refills hp. A two-second lockout between triggers is shared through lasthit.
 */
using UnityEngine;

public class ContainerHealth : Health
{

    public EjectableContainer con;
    private float lasthit;

    public void OnEnable()
    {
        hp = maxHP;
    }

    public override void ApplyDamage(Damage damage)
    {
        base.ApplyDamage(damage);
        if(hp <= 0)
        {
            if(Time.time - lasthit > 2)
            {
                if (con.rigid.isKinematic)
                {
                    con.EjectContainer();
                }
                else
                {
                    StartCoroutine(con.GoPinata());
                }
                hp = maxHP;
            }
            // This runs on every hit at zero hp, even one blocked by the lockout, so repeated hits
            // keep pushing the next trigger back.
            lasthit = Time.time;
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        // A hit at relative speed 7.9 removes 7 hp, since the cast truncates toward zero.
        hp -= (int)collision.relativeVelocity.magnitude;
        hp = Mathf.Clamp(hp, 0, maxHP);
        if (hp <= 0)
        {
            if (Time.time - lasthit > 2)
            {
                if (con.rigid.isKinematic)
                {
                    con.EjectContainer();
                }
                else
                {
                    StartCoroutine(con.GoPinata());
                }
                hp = maxHP;
            }
            lasthit = Time.time;
        }
    }
}
