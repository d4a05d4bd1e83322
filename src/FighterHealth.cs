using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Fighter health: reaching 0 hp sends the fighter to land, and while Ready it regenerates 10 hp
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

        if (fighter.state == Fighter.FighterState.Ready)
        {
            // This also adds one frame's regen on every hit while Ready, on top of Update.
            hp += 10f * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
    }
    public override void Update()
    {
        base.Update();

        if (fighter.state == Fighter.FighterState.Ready)
        {
            hp += 10f * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
    }
}
