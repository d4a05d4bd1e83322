/*
 * A Rocket variant that drops below its launching ship and drifts to a stop instead of flying
 * forward, arming only once it is far enough from that ship. The AvoidMines coroutine started in
 * OnEnable refreshes a push direction that Update applies to keep mines apart. Once armed, Update
 * calls the inherited ArmAndExplode for proximity detonation and lifetime, and blinks the emission
 * colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpaceMine: Rocket
{
    private bool armed;
    public Color unarmedCol = new Color(0.45f, 5f, 0.45f);
    public Color armedCol_1  = new Color(5f, 0.45f, 0.45f);
    public Color armedCol_2 = new Color(1f, 0.15f, 0.15f);
    public float blinkSpeed = 0.6f;
    Material mat;

    public override void OnEnable()
    {
        // fromShip must be set before the component is enabled. The mine copies its orientation,
        // so -transform.up in Update follows the ship's down axis.
        transform.rotation = fromShip.transform.rotation;
        currentLifeTime = 0f;
        currentSpeed = launchSpeed;
        previousPosition = transform.position;
        parentTransform = transform.parent;
        if (parentTransform != null)
        {
            lastParentPosition = parentTransform.position;
        }
        // Renderer.materials returns per-renderer instances, so recolouring element 2 affects only
        // this mine. The renderer needs at least three materials.
        mat = GetComponent<MeshRenderer>().materials[2];
        mat.SetColor("_EmissionColor",unarmedCol);

        armed = false;
        StartCoroutine(AvoidMines());
    }

    public AudioSource armSrc;
    float t;

    Vector3 avoidMinesDir = new Vector3();

    IEnumerator AvoidMines()
    {
        while (true)
        {
            // Every third frame, sums offsets away from each collider tagged Mine on layer 12
            // within 0.8 of detectionRadius, then flattens and normalizes the result. The mine's
            // own collider adds a zero offset, and with no neighbours the result stays zero.
            var hits = Physics.OverlapSphere(transform.position, detectionRadius * 0.8f, 1 << 12);

            avoidMinesDir = Vector3.zero;
            foreach (var h in hits)
            {
                if (h.gameObject.tag == "Mine")
                {
                    avoidMinesDir += transform.position - h.transform.position;
                }
            }
            avoidMinesDir.y = 0;
            avoidMinesDir.Normalize();

            yield return null;
            yield return null;
            yield return null;
        }
    }

    public override void Update()
    {
            // Speed decays toward zero at 2·deltaTime per frame. Inherited baseVelocity is scaled
            // by the speed clamped to 0..1, so it fades out once speed drops below 1.
            currentSpeed = Mathf.Lerp(currentSpeed, 0f, Time.deltaTime * 2);
            transform.position += -transform.up  * currentSpeed * Time.deltaTime;
            transform.position += baseVelocity * Mathf.Clamp01(currentSpeed) * Time.deltaTime;
            transform.position +=  avoidMinesDir * 20 * Time.deltaTime;

            Vector3 direction = transform.position - previousPosition;
            float distance = direction.sqrMagnitude;
            if (parentTransform != null)
            {
                Vector3 parentDirection = parentTransform.position - lastParentPosition;
                direction += parentDirection;
            }

        // Arming happens once, when the mine is more than 1.1 detectionRadius from the ship.
        // Lifetime only starts counting after this, since ArmAndExplode is what advances it.
        if (!armed && Vector3.Distance(fromShip.transform.position, transform.position) > detectionRadius * 1.1f)
        {
            armed = true;
            armSrc.Play();
        }

        if (armed)
        {
            ArmAndExplode();

            // t cycles over 2·blinkSpeed. For example, with 0.6 the mine shows armedCol_1 for
            // 0–0.6 s and armedCol_2 for 0.6–1.2 s, then resets.
            t += Time.deltaTime;
            mat.SetColor("_EmissionColor", armedCol_1);
            if (t > blinkSpeed)
            {
                mat.SetColor("_EmissionColor", armedCol_2);
            }
            if (t > blinkSpeed * 2)
            {
                t = 0;
            }
        }
    }
}
