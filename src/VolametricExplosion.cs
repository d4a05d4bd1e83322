/*
 * Cycles the assigned renderer's _ChannelFactor through three sine waves a third of a cycle apart,
 * once every loopduration seconds.
 */
using UnityEngine;

public class VolametricExplosion : MonoBehaviour
{
	public float loopduration;
	public Renderer ren;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		float x = (Mathf.Sin((Time.time/loopduration)* (2 * Mathf.PI)) * 0.5f) + 0.25f;
		float y = (Mathf.Sin(((Time.time/loopduration) + 0.33333334f) * 2 * Mathf.PI) * 0.5f) + 0.25f;
		float z = (Mathf.Sin(((Time.time/loopduration) + 0.6666667f) * 2 * Mathf.PI) * 0.5f) + 0.25f;

		// After scaling, each weight ranges from about -1/3 to 1, and the three sum to about one.
		float m = 1.0f / (x + y + z);

		x *= m;
		y *= m;
		z *= m;

		ren.material.SetVector("_ChannelFactor", new Vector4(x, y, z, 0));
	}
}
