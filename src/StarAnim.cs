/*
 * Rotates a material's _ChannelFactor weights through three sine waves a third of a cycle apart,
 * repeating every loopduration seconds and scaled by multilplier.
 */
using UnityEngine;

public class StarAnim : MonoBehaviour
{
	public float loopduration;
	Renderer ren;
	public float multilplier;

	// Use this for initialization
	void Start ()
	{
		ren = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		float x = (Mathf.Sin((Time.time/loopduration)* (2 * Mathf.PI)) * 0.5f) + 0.25f;
		float y = (Mathf.Sin(((Time.time/loopduration) + 0.33333334f) * 2 * Mathf.PI) * 0.5f) + 0.25f;
		float z = (Mathf.Sin(((Time.time/loopduration) + 0.6666667f) * 2 * Mathf.PI) * 0.5f) + 0.25f;

		// The three sines cancel out, so the sum is about 0.75 and m about 4/3.
		float m = 1.0f / (x + y + z);

		x *= m;
		y *= m;
		z *= m;

		ren.material.SetVector("_ChannelFactor", new Vector4(x, y, z, 0) * multilplier);
	}
}
