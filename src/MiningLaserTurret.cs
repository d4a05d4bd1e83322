/*
 * Animates one laser turret: it sweeps yaw and pitch between random targets around its start
 * angles, raycasts along that aim each physics step to place the beam end and impact particles,
 * and cycles the beam on for a randomised time and off for a fixed pause. Update runs timing, aim
 * and beam width, and FixedUpdate uses the fwd direction that Anim last computed.
 */
using UnityEngine;

public class MiningLaserTurret : MonoBehaviour
{
    public float aimAngleY = 10;
    public float aimAngleX = 5;
    public float lerpTime;
    public float beamLength = 500;
    public float beamYOff = 10;
    public float beamAnimDuration = 30;
    public float beamAnimRand = 10;
    /// <summary>
    /// Length of the current on phase; it is rolled again as beamAnimDuration plus or minus
    /// beamAnimRand after every on phase.
    /// </summary>
    private float beamAnimActual = 30;
    public float beamAnimDisable = 6;
    public float beamWidth = 2.5f;
    private float beamWidthActual;
    private float beamWidthTime;
    public LineRenderer beam;
    public ParticleSystem impact;
    public LayerMask mask;
    public TrailRenderer trail;
    private float animTime;
    private bool beamEnabled = true;
    private Color beamColor;
    private Vector3 impactPoint;
    private float startYAngle;
    private float yAngle;
    private float targetYAngle;
    private float startXAngle;
    private float xAngle;
    private float targetXAngle;
    private Vector3 fwd;

    void Start()
    {
        startYAngle = transform.eulerAngles.y;
        yAngle = startYAngle;
        targetYAngle = startYAngle + Random.Range(-aimAngleY, aimAngleY);
        startXAngle = transform.eulerAngles.x;
        xAngle = startXAngle;
        targetXAngle = startXAngle + Random.Range(-aimAngleX, aimAngleX);

        beam.SetPosition(0, transform.position + new Vector3(0, beamYOff, 0));
    }


    void Update()
    {
        animTime += Time.deltaTime;

        if (beamEnabled)
        {
            Anim();

            // The beam narrows in the last second of an on phase and widens otherwise; with
            // beamAnimActual 30 and a full-width beam, it starts shrinking at animTime 29 and
            // reaches zero width at 30, because width progress changes by one unit per second.
            if (animTime > beamAnimActual - 1)
            {
                BeamWidth(-1);
            }
            else
            {
                BeamWidth(1);
            }

            if (animTime > beamAnimActual)
            {
                animTime = 0;
                beamAnimActual = beamAnimDuration + Random.Range(-beamAnimRand, beamAnimRand);
                beamEnabled = false;
                beam.enabled = false;
                impact.Stop();
            }
        }
        else
        {
            // The trail is switched off once its own lifetime has passed since the beam stopped,
            // so it can fade out first.
            if (animTime > trail.time)
            {
                trail.enabled = false;
            }

            if (animTime > beamAnimDisable)
            {
                animTime = 0;
                beamEnabled = true;
            }
        }
    }

    void FixedUpdate()
    {
        if (beamEnabled)
        {
            FixedAnim();
        }
    }

    float time;
    void Anim()
    {
        time += Time.deltaTime;

        // At each lerpTime interval the old target becomes the new start and a fresh random target
        // is picked, so the aim moves in joined segments.
        if (time > lerpTime)
        {
            time = 0;
            yAngle = targetYAngle;
            targetYAngle = startYAngle + Random.Range(-aimAngleY, aimAngleY);
            xAngle = targetXAngle;
            targetXAngle = startXAngle + Random.Range(-aimAngleX, aimAngleX);
        }

        // Only yaw is applied to the transform; pitch is folded into fwd below instead of tilting
        // the object.
        transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(yAngle, targetYAngle, time / lerpTime), 0);

        fwd = transform.TransformDirection(Vector3.forward);
        fwd = Quaternion.AngleAxis(Mathf.LerpAngle(xAngle, targetXAngle, time / lerpTime), Vector3.right) * fwd;
    }

    void FixedAnim()
    {
        RaycastHit hit;

        if (Physics.Raycast(transform.position + new Vector3(0, beamYOff, 0), fwd, out hit, beamLength, mask))
        {
            beam.enabled = true;
            beam.SetPosition(1, hit.point);
            impact.transform.position = hit.point;
            impact.transform.rotation = Quaternion.LookRotation(-fwd);
            
            // Particles and trail restart only when impact is stopped, which happens after a miss
            // or at the end of an on phase.
            if (impact.isStopped)
            {
                impact.Play();
                trail.enabled = true;
            }
        }
        else
        {
            beam.enabled = false;
            impact.Stop();
        }
    }

    void BeamWidth(float widthMult)
    {
        beamWidthTime += Time.deltaTime * widthMult;

        beamWidthTime = Mathf.Clamp01(beamWidthTime);
        beamWidthActual = Mathf.Lerp(0, beamWidth, beamWidthTime);

        beam.startWidth = beamWidthActual;
        beam.endWidth = beamWidthActual;
    }
}
