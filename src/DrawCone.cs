/*
 * Empty component; Start and Update do nothing.
 */
using UnityEngine;

public class DrawCone : MonoBehaviour 
{
	
	void Start () 
	{	
		
	}
	
	void Update () 
	{
	}
}
