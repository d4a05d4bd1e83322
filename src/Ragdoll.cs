/*
 * Switches a humanoid between Animator-driven motion and a physics ragdoll, then blends back to
 * animation when the ragdoll ends. Setting ragdolled drives a three-state machine. True moves from
 * animated to ragdolled by making the rigidbodies dynamic and disabling the Animator. False moves
 * to blendToAnim, snapshots every transform and triggers a stand-up animation. LateUpdate then
 * realigns the root to the fallen body and fades the stored pose into the animated one, returning
 * to animated at the end.
 */
using UnityEngine;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class Ragdoll : MonoBehaviour
{
    Character character;
    GrounderBipedIK groundIK;
    BipedIK bipedIK;
    private enum RagdollState
    {
        animated,
        ragdolled,
        blendToAnim
    }

    public Transform root;
    RagdollState state = RagdollState.animated;
    /// <summary>
    /// Reads true during blendToAnim as well, so setting either value then changes nothing until
    /// the blend finishes.
    /// </summary>
    public bool ragdolled
    {
        get
        {
            return state != RagdollState.animated;
        }
        set
        {
            if (value == true)
            {
                if (state == RagdollState.animated)
                {
                    setKinematic(false);
                    anim.enabled = false;
                    state = RagdollState.ragdolled;
                }
            }
            else
            {
				if(state == RagdollState.ragdolled)
				{
					setKinematic(true);
					ragdollingEndTime = Time.time;
					anim.enabled = true;
                    anim.SetLayerWeight(3, 1);
					state = RagdollState.blendToAnim;
					for (int i = 0; i < bodyParts.Count; i++)
					{
						bodyParts[i].storedRotation = bodyParts[i].transform.rotation;
						bodyParts[i].storedPosition = bodyParts[i].transform.position;
					}

					// Reference points of the fallen body for LateUpdate: midpoint of the toes,
					// head and hips. IsFaceUp is true when the hips' forward axis points upward.
					ragdolledFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftToes).position+ anim.GetBoneTransform(HumanBodyBones.RightToes).position);
					ragdolledHeadPosition = anim.GetBoneTransform(HumanBodyBones.Head).position;
					ragdolledHipPosition = anim.GetBoneTransform(HumanBodyBones.Hips).position;
					if (anim.GetBoneTransform(HumanBodyBones.Hips).forward.y > 0)
					{
						anim.SetBool("IsFaceUp", true);
					}
					else
					{
						anim.SetBool("IsFaceUp", false);
					}

					anim.SetTrigger("StandUp");

				}
            }
        }
    }

    public float ragdollToMecanimBlendTime = 0.5f;
    float mecanimToGetUpTransitionTime = 0.05f;

    /// <summary>
    /// Starts far in the past, so no blend window is active before the first stand-up.
    /// </summary>
    float ragdollingEndTime = -100;
    public bool toggle = false;

    Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;
    /// <summary>
    /// Kinematic true is the animated setup, with colliders off and IK on; false is the ragdoll
    /// setup. The Character and its controller are only switched off here, never back on.
    /// </summary>
    void setKinematic(bool newValue)
    {
        for (int i = 0; i < rigids.Count; i++)
        {
            rigids[i].isKinematic = newValue;
            
        }
        for (int i = 0; i < ragDollColiders.Count; i++)
        {
            ragDollColiders[i].enabled = !newValue;
        }
        groundIK.enabled = newValue;
        bipedIK.enabled = newValue;
        if(character != null)
        {
            if (newValue == false)
            {
                character.enabled = newValue;
                character.characterController.enabled = newValue;

            }
        }

    }

    List<Rigidbody> rigids = new List<Rigidbody>();
    List<Collider> ragDollColiders = new List<Collider>();
    public class BodyPart
    {
        public Transform transform;
        public Vector3 storedPosition;
        public Quaternion storedRotation;
    };

    List<BodyPart> bodyParts = new List<BodyPart>();
    Animator anim;

    void Start()
    {
        character = GetComponent<Character>();
        groundIK = GetComponent<GrounderBipedIK>();
        bipedIK = GetComponent<BipedIK>();
        // Rigidbodies come from the whole hierarchy, while colliders come only from under root.
        rigids = new List<Rigidbody>(GetComponentsInChildren<Rigidbody>());
        ragDollColiders = new List<Collider>(root.GetComponentsInChildren<Collider>());
        setKinematic(true);

        // Records every transform, including this one; LateUpdate skips the root itself.
        foreach (Component c in GetComponentsInChildren(typeof(Transform)))
        {
            BodyPart b = new BodyPart();
            b.transform = c as Transform;
            bodyParts.Add(b);
        }
        
        anim = GetComponent<Animator>();
    }
    void Update()
    {
        if (toggle)
        {
            ragdolled = !ragdolled;
            toggle = false;
        }
    }

    void LateUpdate()
    {
        if (state == RagdollState.blendToAnim)
        {

            // In the first 0.05 seconds after stand-up begins, shifts the root so the animated
            // hips land on the ragdolled hips, then drops it onto the highest surface below that
            // is not part of this character.
            if (Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime)
            {


                Vector3 animatedToRagdolled = ragdolledHipPosition - anim.GetBoneTransform(HumanBodyBones.Hips).position;
                Vector3 newRootPosition = this.transform.position +  animatedToRagdolled;

				RaycastHit[] hits = Physics.RaycastAll(new Ray(newRootPosition, Vector3.down));
				// Height starts at 0, so if no hit lies above zero the root ends at y 0.
				newRootPosition.y = 0;
				for (int i = 0; i < hits.Length; i++)
				{
					if (!hits[i].transform.IsChildOf(this.transform))
					{
						newRootPosition.y = Mathf.Max(newRootPosition.y, hits[i].point.y);
					}
				}
                this.transform.position = newRootPosition;

                // Turns the root about the vertical so the animated head-to-feet direction,
                // flattened to the ground plane, matches the fallen body's.
                Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
                ragdolledDirection.y = 0;

                Vector3 meanFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
                Vector3 animatedDirection = anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
                animatedDirection.y = 0;

                this.transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
            }
            // Example with the defaults: 0.3 s after the end this gives 1 - (0.3 - 0.05) / 0.5 =
            // 0.5. Before 0.05 s it clamps to 1, and at 0.55 s it reaches 0.
            float blendAmount = 1.0f- (Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime;
            blendAmount = Mathf.Clamp01(blendAmount);
			for (int i = 0; i < bodyParts.Count; i++)
			{
				
				if(bodyParts[i].transform != this.transform)
				{
					// Only the hips take back their stored position; the other bones blend
					// rotation only and follow the hips.
					if (bodyParts[i].transform == anim.GetBoneTransform(HumanBodyBones.Hips))
					{
						bodyParts[i].transform.position = Vector3.Lerp(bodyParts[i].transform.position, bodyParts[i].storedPosition, blendAmount);
					}

					bodyParts[i].transform.rotation = Quaternion.Slerp(bodyParts[i].transform.rotation, bodyParts[i].storedRotation, blendAmount);                    
				}
			}

            if (blendAmount == 0)
            {
                state = RagdollState.animated;
                return;
            }
        }

    }
}
