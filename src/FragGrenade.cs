/*
 * Moves a grenade along the points handed to Throw, reaching each point before heading for the
 * next, and explodes at the last one. The explosion sweeps spheres of radius from the landing
 * point on fixed layer masks. Two masks push rigidbodies with explosion force. Another sends
 * ApplyDamage to whatever a line of sight from the grenade first meets, scaled by distance.
 * ToggleActive then hides the mesh, and OnDisable drops the path, so the grenade stays still until
 * Throw is called again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FragGrenade : Projectile
{
    public float radius = 3;

    private List<Vector3> path;
    private int pathIndex;

	public MeshRenderer mesh;

    private Transform parentTransform;
    private Vector3 lastPos;
    /// <summary>
    /// Only stores the list, and Update follows it from the next frame; pathIndex is reset in
    /// OnEnable, not here.
    /// </summary>
    public void Throw(List<Vector3> value)
    {
        this.path = value;
    }

    private void OnEnable()
    {
        parentTransform = this.transform.parent;
        this.pathIndex = 0;
    }

    private void OnDisable()
    {
        path = null;
    }

    private void Update()
    {
        if (this.path == null)
        {
            return;
        }
        if (parentTransform != null)
        {
        }
        // MoveTowards lands exactly on the point once it is within one frame's step, which lets
        // the equality check below succeed.
        this.transform.position = Vector3.MoveTowards(this.transform.position, path[this.pathIndex], Time.deltaTime * this.speed);
        if (this.transform.position == path[this.pathIndex])
        {
            this.pathIndex += 1;
            // With a 3-point list, index 3 exceeds 2, so the grenade explodes and retires.
            if (this.pathIndex > path.Count - 1)
            {
                Explode();
                StartCoroutine(ToggleActive(null, null, Vector3.zero));
            }
        }
    }

    private void Explode()
    {
        Ray ray = new Ray(this.transform.position + Vector3.up * 0.3f, Vector3.up);
        RaycastHit[] hits = Physics.SphereCastAll(ray, this.radius, this.radius, 1 << 17);
        hits = Physics.SphereCastAll(ray, this.radius, this.radius, 1 << 12);
        foreach (RaycastHit raycastHit in hits)
        {
            // Force is proportional to each body's mass, so bodies at the same distance get the
            // same acceleration, ten times larger on this mask than on the next.
            raycastHit.rigidbody.AddExplosionForce(raycastHit.rigidbody.mass * 2000f, this.transform.position, this.radius);
        }
        hits = Physics.SphereCastAll(ray, this.radius, this.radius, 1 << 11);
        foreach (RaycastHit raycastHit in hits)
        {
            raycastHit.rigidbody.AddExplosionForce(raycastHit.rigidbody.mass * 200f, this.transform.position, this.radius);
        }
        hits = Physics.SphereCastAll(ray, this.radius, this.radius, 1 << 10);
        foreach (RaycastHit raycastHit in hits)
        {
            Debug.Log(raycastHit.transform.name);
            Debug.DrawLine(this.transform.position + Vector3.up, raycastHit.transform.position + Vector3.up, Color.red, 3f);
            RaycastHit lineHit;
            if (Physics.Linecast(this.transform.position + Vector3.up, raycastHit.transform.position + Vector3.up, out lineHit))
            {
                float distance = Vector3.Distance(this.transform.position, raycastHit.transform.position);
                // With radius 3 and a target 1.5 units away, falloff = (3 - 1.5) / 3 = 0.5, so
                // damage 40 gives 20; the product is truncated to int, and targets at or beyond
                // radius get 0.
                float falloff = Mathf.Max(0f, radius - distance);
                falloff /= 3f;
                // A fresh Damage is built for each target, and DontRequireReceiver lets the
                // message reach whatever the line met, whether or not it has an ApplyDamage
                // handler.
                lineHit.collider.transform.SendMessage("ApplyDamage", new Damage(lineHit.point, (int)(damage * falloff), lineHit, damageType, impactScale, this), SendMessageOptions.DontRequireReceiver);
                // Every target with a line of sight takes damage.
            }
        }
    }
    /// <summary>
    /// Retiring disables the component, which runs OnDisable and drops the path, then marks the
    /// grenade readyForUse after disableTime; relaunching only shows the mesh and re-enables it.
    /// </summary>
    public override System.Collections.IEnumerator ToggleActive(Transform parent, Transform hitTarget, Vector3 velocity)
    {
        if (this.enabled)
        {
            this.enabled = false;
            this.mesh.enabled = false;

            if (hitTarget != null)
            {
            }

            if (indicator != null)
            {
                indicator.enabled = false;
                indicator.Clear();
            }
            yield return new WaitForSeconds(this.disableTime);
            this.readyForUse = true;
            if(damageObject != null)
            {
                damageObject.hasDamagedMainHull = false;
            }
        }
        else
        {
			this.readyForUse = false;
            this.mesh.enabled = true;
            this.enabled = true;
            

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
