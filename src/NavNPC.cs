/*
 * Walks a character toward targetPos with a NavMeshAgent that only plans. Because the agent's
 * position is not applied automatically, Update turns its next step into local run-animation
 * speeds and keeps the character near the agent. OnAnimatorMove then places the character on the
 * agent's next position. OnAnimatorIK turns the head smoothly toward the agent's steering target.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class NavNPC : MonoBehaviour
{
    public NavMeshAgent agent;
    public Vector3 targetPos;
    Animator anim;

    public Transform head;
    public Vector3 lookAtTargetPosition;
    Vector3 lookAtPosition;
    float lookAtWeight;    
    public float lookAtCoolTime = 0.2f;
    public float lookAtHeatTime = 0.2f;
    public bool looking = true;


    Vector2 smoothDeltaPosition = Vector2.zero;
    Vector2 velocity = Vector2.zero;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        anim = GetComponent<Animator>();
        anim.SetBool("Run", true);

        // With updatePosition off, the agent simulates movement and this script moves the
        // transform itself.
        agent.updatePosition = false;

        // Without a head the whole component is disabled, so movement stops as well as look-at.
        if(!head)
        {
            Debug.LogError("No head transform - LookAt disabled");
            enabled = false;
            return;
        }
        lookAtTargetPosition = head.position + transform.forward;
        lookAtPosition = lookAtTargetPosition;
    }

    void Update()
    {
        agent.destination = targetPos;
        // The agent's next step expressed in the character's frame: x sideways, y forward.
        Vector3 pos = agent.nextPosition - transform.position;
        float dirX = Vector3.Dot(transform.right, pos);
        float dirZ = Vector3.Dot(transform.forward, pos);


        Vector2 deltaPosition = new Vector2(dirX, dirZ);

        // Smoothing weight over a 0.15 s window, e.g. at 60 fps about 0.11 of the new step per
        // frame.
        float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
        smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

        // Skips the division on a near-zero frame time and keeps the previous velocity.
        if (Time.deltaTime > 1e-5f)
        { 
            velocity = smoothDeltaPosition / Time.deltaTime;
        }

        bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;
        anim.SetBool("Run", shouldMove);
        anim.SetFloat("SpeedH", velocity.x);
        anim.SetFloat("Speed", velocity.y);


        lookAtTargetPosition = agent.steeringTarget + transform.forward;

        //Keep position on navmesh
        if (pos.magnitude > agent.radius)
            transform.position = agent.nextPosition - 0.9f * pos;
    }

    void OnAnimatorMove()
    {
        transform.position = agent.nextPosition;
    }

    //a callback for calculating IK
    void OnAnimatorIK()
    {
        lookAtTargetPosition.y = head.position.y;

        float lookAtTargetWeight = looking ? 1f : 0f;

        Vector3 curDir = lookAtPosition - head.position;
        Vector3 futDir = lookAtTargetPosition - head.position;

        // Turns at most 6.28 radians, one full turn, per second toward the target.
        curDir = Vector3.RotateTowards(curDir, futDir, 6.28f * Time.deltaTime, float.PositiveInfinity);
        lookAtPosition = head.position + curDir;

        // Fades the weight in over lookAtHeatTime and out over lookAtCoolTime, e.g. a full change
        // from 0 to 1 takes 0.2 s with the defaults.
        float blendTime = lookAtTargetWeight > lookAtWeight ? lookAtHeatTime : lookAtCoolTime;
        lookAtWeight = Mathf.MoveTowards(lookAtWeight, lookAtTargetWeight, Time.deltaTime / blendTime);

        anim.SetLookAtWeight(lookAtWeight, 0.2f, 0.5f, 0.7f, 0.5f);
        
        anim.SetLookAtPosition(lookAtPosition);
    }
}
