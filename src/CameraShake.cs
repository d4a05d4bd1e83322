/*
 * Jitters this object on x and z around the position it had at Start, in whole-unit steps, for
 * shakeTime seconds while shake is set, then restores it and clears all shake state.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour 
{
	public static bool shake = false;
	public static float shakeTime = 0;
	public static float shakeAmmount = 0;
	
	static float time;
	static Vector3 startPos;
	public Canvas canvas;

	void Start()
	{
		startPos = transform.position;
	}

	void FixedUpdate() 
	{
		if(shake)
		{
			ShakeCam();
		}
	}

	void ShakeCam()
	{
		if(time == 0)
		{
		}

		int x = (int)startPos.x + Random.Range((int)-shakeAmmount, (int)shakeAmmount);
		int z = (int)startPos.z + Random.Range((int)-shakeAmmount, (int)shakeAmmount);

		transform.position = new Vector3(x, startPos.y, z);

		time += Time.deltaTime;

		if(time > shakeTime)
		{
			transform.position = startPos;
			time = 0;
			shakeTime = 0;
			shakeAmmount = 0;
			shake = false;
		}
	}
	/// <summary>
	/// A request replaces the running shake only if it is stronger; a weaker one keeps the current
	/// length and strength.
	/// </summary>
	public static void Shake(float shakeLength, float ammount, float delay)
	{
		if(ammount > shakeAmmount)
		{
			shakeTime = shakeLength;
			shakeAmmount = ammount;
			time = 0;
		}
		shake = true;
	}
}
