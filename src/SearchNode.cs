/*
*
* SEARCH NODE :
* Node with only which node is near it for pathfinding.
*
*/
using UnityEngine;

/// <summary>
/// Grid pathfinding node holding neighbours plus open/closed flags and costs for one search.
/// </summary>
public class SearchNode {

	public Vector2 Position;
	/*
	 * A WATERCELL Node is not wather ? then it's a WALKABLE NODE
	 */
	public bool Walkable;
	
	/* The Neighbors Nodes */
	public SearchNode[] Neighbors;
	/* The Node's parent, for path retracing only */
	public SearchNode Parent;
	
	public bool InOpenList;
	public bool InClosedList;
	
	/* For the search */
	public float DistanceToGoal;
	public float DistanceTraveled;
}
