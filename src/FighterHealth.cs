using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Fighter health: reaching 0 hp sends the fighter to land, and while Landed it regenerates 10 hp
/// per second.
/// </summary>
public class FighterHealth : Health
{

    public Fighter fighter;
    public FighterHealth()
    {

    }

    public override void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);
        hp = Mathf.Clamp(hp, 0, maxHP);
        if (hp <= 0)
        {
            // Zero hp does not destroy the fighter; it switches it to Landing.
            fighter.state = Fighter.FighterState.Landing;
        }

        if (fighter.state == Fighter.FighterState.Landed)
        {
            // This also adds one frame's regen on every hit while Landed, on top of Update.
            hp += 10f * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
    }
    public override void Update()
    {
        base.Update();

        if (fighter.state == Fighter.FighterState.Landed)
        {
            hp += 10f * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
    }
}
