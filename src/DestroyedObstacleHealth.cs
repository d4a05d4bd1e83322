/*
 * Obstacle health that fills through repeated Repair calls; once it is full, Repaired turns off
 * its collider and its broken-looking renderer.
 */
using UnityEngine;

public class DestroyedObstacleHealth : Health
{
    public BoxCollider col;
    public MeshRenderer brokenGenerator;

    public override void Start()
    {

    }

    public override void Update()
    {

    }

    public override bool Repair(Vector2 amount)
    {
        // amount.x is the percent of maxHP gained per second and amount.y is the percent ceiling
        // below which any gain applies; e.g. maxHP 200 and amount (10, 50) add 20 hp per second
        // while hp is under 100.
        if (hp < maxHP / 100 * amount.y)
        {
            hp += (maxHP / 100 * amount.x) * Time.deltaTime;

        }

        hp = Mathf.Clamp(hp, 0, maxHP);

        if (hp == maxHP)
        {
            Repaired();
            return true;
        }

        return false;
    }

    public void Repaired()
    {
        col.enabled = false;
        brokenGenerator.enabled = false;
    }
}
