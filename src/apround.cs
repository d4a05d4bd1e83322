/*
 * Moves itself each frame and finds hits by raycasting across the distance covered since the last
 * frame, so hits between frame positions are caught. A hit damages the Health component if one is
 * present. The round deactivates on armor, on rooms with hp left, or when its lifetime runs out.
 */
using UnityEngine;

public class APRound : Projectile {
    public TrailRenderer trail;

    protected Vector3 previousPosition;
    [HideInInspector]
    public Transform parentTransform;
    [HideInInspector]
    public Vector3 lastParentPosition;
    public float trailWith;


    private Vector3 forward;
    public virtual void OnEnable()
    {
        // Clears the trail and resets tracking on every enable, so a reused round draws no streak
        // and casts no ray from its old position.
        if (trail != null)
        {
            trail.Clear();
        }
        previousPosition = transform.position;
        parentTransform = transform.parent;
        if (parentTransform != null)
        {
            lastParentPosition = parentTransform.position;
        }
    }


    public Color RandomCollor()
    {
        return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1);
    }

    public virtual void FixedUpdate()
    {

    }

    public virtual void Update()
    {
        forward = transform.forward;

        trail.widthMultiplier = trailWith * (1+CameraController.camLerpPos);

        transform.position += (baseVelocity + forward * speed) * Time.deltaTime;
        Vector3 rayDirection = transform.position - previousPosition;
        float sqrMagnitude = rayDirection.sqrMagnitude;
        // The ray length is the distance moved plus 2, and its origin is stepped one unit back
        // along forward. So the cast covers a little before and after the movement.
        float distance = Mathf.Sqrt(sqrMagnitude) + 2;


        if (parentTransform != null)
        {
            Debug.Log("test");
            Vector3 parentToMove = parentTransform.position - lastParentPosition;
            rayDirection += parentToMove;
        }



        previousPosition -= forward;
        if (Physics.Raycast(previousPosition, rayDirection, out RaycastHit hit, distance, layer.value))
        {
            // Hits on the firing ship's own hierarchy are ignored; rounds with no ship, as set by
            // the turret, can hit anything.
            if (fromShip == null || hit.collider.transform.root != fromShip.transform)
            {
                lastHitRoom = null;
                lastHitPos = hit.point;
                lastHitNormal = hit.normal;
                if (damageObject == null)
                    damageObject = new Damage(hit.point, damage, hit, damageType, impactScale, this);
                else
                    damageObject.SetDamage(hit.point, damage, hit, damageType, impactScale, this);

                lastHitRoom = hit.collider.GetComponent<Health>();
                if(lastHitRoom)
                    lastHitRoom.ApplyDamage(damageObject);
                if (lastHitRoom == null)
                {
                    Impact(SurfaceType.Armor, hit);                  
                    StartCoroutine(ToggleActive(null, hit.transform, Vector3.zero));
                }
                else
                {
                    // A room at zero hp stops the round only when Random.Range(0, 10), which
                    // yields 0 through 9, is 3 or less: 4 chances in 10. Otherwise the round flies
                    // on.
                    if (lastHitRoom.hp > 0 || Random.Range(0, 10) <= 3)
                    {
                        StartCoroutine(ToggleActive(null, hit.transform, Vector3.zero));
                    }
                }

            }
        }

        previousPosition = transform.position;
        if (parentTransform != null)
        {
            lastParentPosition = parentTransform.position;
        }
        currentLifeTime += Time.deltaTime;
        if (currentLifeTime > lifeTime)
        {
            StartCoroutine(ToggleActive(null, null, Vector3.zero));
        }
    }
}
