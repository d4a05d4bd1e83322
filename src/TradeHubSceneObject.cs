/*
 * Trade hub scene object whose dock lanes are lists of entrance and exit Transforms, unlike
 * SceneObjectData's Vector3 lanes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TradeHubSceneObject : SceneObject {

	public List<DockLane> dockLanes = new List<DockLane>();
	
	[System.Serializable]
	public class DockLane
	{
		public List<Transform> laneEntrance = new List<Transform>();
		public List<Transform> laneExit = new List<Transform>();
	}
}
