/*
 * Component holding start and end destination names, an end point, its lanes and lamps, and the
 * prefabs for new lanes and lamps.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransportLaneEditor : MonoBehaviour
{
	public string destinationStart;
	public string destinationEnd;
	public Transform end;
	public List<TransportLane> transportLanes = new List<TransportLane>();
	public TransportLane prefabLane;
	public GameObject prefabLaneLamp;
	public List<GameObject> transportLaneLamps = new List<GameObject>();

}
