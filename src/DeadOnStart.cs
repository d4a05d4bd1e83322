using UnityEngine;
using RootMotion.FinalIK;

public class DeadOnStart : MonoBehaviour
{
	public RootMotion.FinalIK.RagdollUtility ragdoll;
	float timer;
	bool sleeping;

	// Use this for initialization
	void Start () 
	{
	}

	
	// Update is called once per frame
	void Update () 
	{
		// The ragdoll is forced on every frame until the 10-second mark.
		if(!ragdoll.isRagdoll)
			ragdoll.EnableRagdoll();

		// Locks and disables the ragdoll once; sleeping stops it repeating.
		if(timer > 10 && !sleeping)
		{
			ragdoll.enabled = false;
			ragdoll.Lock();
			sleeping = true;
		}
		else
			timer += Time.deltaTime;
	}
}
