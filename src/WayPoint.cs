/*
 * Scene object marking a waypoint; it adds nothing to SceneObject.
 */
using UnityEngine;

public class WayPoint : SceneObject {
	
}
