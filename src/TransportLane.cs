/*
 * Transport lane scene object holding boost and trigger colliders for both sides, an effect object
 * and neighbouring scene objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransportLane : SceneObject {
	
	public Collider leftBoost;
	public Collider leftTrigger;
	public Collider RightBoost;
	public Collider RightTrigger;
	public GameObject laneEffect;
	public List<SceneObject> pathNeighbors = new List<SceneObject>();
}
