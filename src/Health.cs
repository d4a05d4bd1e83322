/*
 * Holds hp for a damage receiver: ApplyDamage subtracts the damage computed for this surface type
 * and clamps hp into 0..maxHP, while the other virtual hooks do nothing until a subclass overrides
 * them.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    public float maxHP;
    public float hp = 100;
    public SurfaceType surfaceType;

    public virtual void Start()
    {
    }

    public virtual void Init()
    {
        hp = maxHP;
    }

    public virtual void Update()
    {
    }
    public virtual bool Repair(Vector2 amount)
    {
        return false;
    }
    public virtual void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);
        hp = Mathf.Clamp(hp, 0, maxHP);
    }
    public virtual void Stun(Vector3 point, float time)
    {
    }
}
