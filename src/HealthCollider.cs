/*
 * Forwards repair, damage and stun calls to linkedHealth, so this component acts on another
 * Health; these overrides leave its own hp untouched.
 */
using UnityEngine;


public class HealthCollider : Health
{

    public Health linkedHealth;
    public HealthCollider(RoomHealth r)
    {
        linkedHealth = r;
    }
    public override bool Repair(Vector2 amount)
    {
        return linkedHealth.Repair(amount);
    }
    public override void ApplyDamage(Damage damage)
    {
        linkedHealth.ApplyDamage(damage);
    }
    public override void Stun(Vector3 point, float time)
    {
        linkedHealth.Stun(point,time);
    }
}
