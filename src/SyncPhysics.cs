/*
 * The server writes its rotation into a SyncVar every frame, and clients ease toward the
 * replicated value.
 */
using UnityEngine.Networking;
using UnityEngine;
 
public class SyncPhysics : NetworkBehaviour
{
	[SyncVar]
	Quaternion rotation;

    void Start()
    {
    }
 
    void Update ()
    {
        TransmintRotations();
    }
 
    void TransmintRotations()
    {
        if (isServer)
        {
            rotation = transform.rotation;
        }
        else
        {
            // A factor of deltaTime*15 closes about a quarter of the gap per frame at 60 fps.
            transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime*15);
        }
    }
     
    [Command]
	void CmdProvideRotation(Quaternion rot)
	{
		// this will run on the server!
		rotation = rot;
	}
}
