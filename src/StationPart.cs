/*
 * Station part that, on Init, moves its hull colliders under the root Ship's rigidbody transform,
 * so the root must carry a Ship.
 */
using UnityEngine;

public class StationPart : ShipObjectPlaceable
{
    public Collider[] hullColliders;

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);
        var s = transform.root.GetComponent<Ship>();
        for (int i = 0; i < hullColliders.Length; i++)
        {
            hullColliders[i].transform.SetParent(s.rigid.transform);
        }
    }
}
