using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Threaded A* over map objects; nodes are built once from data and reused, so only one search may
/// run on an instance at a time.
/// </summary>
public class LocalSystemPathfinder : ThreadedJob {
	public SearchStarNode[] searchNodes;			
	public List<SceneObjectData> data;				
	private SearchStarNode startNode;				
	private SearchStarNode endNode; 				
	private List<SearchStarNode> openList = new List<SearchStarNode>();	
	private List<SearchStarNode> closedList = new List<SearchStarNode>();	
	private float dist;								
	private float lastDist;							
	private int startNodeIndex;						
	private int endNodeIndex;						
	private Vector3 startPoint;						
	private Vector3 endPoint;						
	[System.Serializable]
	public class Waypoint {
		public Vector3 position;									
		public SceneObject.Types type;								
		private Vector3 dir;

		public Waypoint (Vector3 position, SceneObject.Types type) {
			this.position = position;
			this.type = type;
		}

		/// <summary>
		/// For a transport lane, returns a point 100 units to the side of the lane, turned 90
		/// degrees about Y from the direction to nextPos; other types return their own position.
		/// </summary>
		public Vector3 GetPosition (Vector3 nextPos) {	
			if (type == SceneObject.Types.TransportLane) {
				dir = (nextPos - position).normalized;
				dir = Quaternion.Euler(0, 90, 0) * dir;
				return position + dir * 100;
			} else {
				return position;
			}
		}
	}
	
	private bool started;
	private List<Waypoint> calculatedWaypoints = new List<Waypoint>();		
	
	public LocalSystemPathfinder (List<SceneObjectData> newData) {
		// A copy: the sector hands every caller one buffer, which it clears and refills on each
		// call, while this search reads it on its thread.
		this.data = new List<SceneObjectData>(newData);
		InitializeSearchStarNodes();
	}

	/// <summary>
	/// Call each frame with the same arguments: the first call starts the thread, later calls poll
	/// it. refWaypoints is filled only on the call that sees IsDone.
	/// </summary>
	public bool FindPath(Vector3 start, Vector3 end, ref List<Waypoint> refWaypoints) {
		if (!started) {
			calculatedWaypoints.Clear();
			refWaypoints.Clear();
			started = true;
			// The search runs on the XZ plane, so Y is flattened to zero.
			startPoint = new Vector3(start.x, 0.0f, start.z);
			endPoint = new Vector3(end.x, 0.0f, end.z);
			Start();
		}
		if (IsDone) {
			started = false;
			refWaypoints = new List<Waypoint>(calculatedWaypoints);
		}
		return Update ();
	}

	//simpele version
	public List<Waypoint> FindPath(Vector3 start, Vector3 end) {
		startPoint = start;
		endPoint = end;
		return FindPath();
	}
	
	public List<Waypoint> FindPath() {
		// Equal points or an empty map give an empty path; searchNodes must already exist from the
		// constructor.
		if (startPoint == endPoint || searchNodes.Length == 0) {
			return new List<Waypoint>();
		}
		
		// Must run before the new start and end nodes are made, because it unlinks the previous
		// search's virtual nodes from the graph.
		ResetSearchStarNodes();

		// Set our initial values to invalid
		lastDist = 1e+11f;
		startNodeIndex = 0;
		
		// Get the nearest start node
		for (int i = 0; i < data.Count; i++) {
			dist = Vector3.Distance(data[i].position, startPoint);
			
			if (dist < lastDist) {
				lastDist = dist;
				startNodeIndex = i;
			}
		}
		
		// Make a virtual node from our actual 2D start location
		startNode = new SearchStarNode();
		// Weight 60 on the virtual nodes, against 800 on map nodes, makes any hop touching them
		// cost distance / 60 in travel time.
		startNode.weight = 60;
		startNode.position = startPoint;
		
		// Allow the algorithm to actually "touch" our inital node
		startNode.neighbors.Add(searchNodes[startNodeIndex]);
		searchNodes[startNodeIndex].neighbors.Add(startNode);
		
		// Set our initial values to invalid
		lastDist = 1e+11f;
		endNodeIndex = 0;	
		
		// Get the nearest end node	
		for (int i = 0; i < data.Count; i++) {
			dist = Vector3.Distance(data[i].position, endPoint);
			
			if (dist < lastDist) {
				lastDist = dist;
				endNodeIndex = i;
			}
		}	
		
		// Make a virtual node from our actual 2D end location
		endNode = new SearchStarNode();
		endNode.weight = 60;
		endNode.position = endPoint;

		// Override what the algorithm would set those values to so it never tries to expand this node		
		endNode.inOpenList = true;
		endNode.distanceTraveled = float.MaxValue;
		endNode.distanceToGoal = float.MaxValue;
		endNode.travelTime = float.MaxValue;
		
		openList.Add(endNode);
		
		// Allow the algorithm to actually "touch" our final node
		searchNodes[endNodeIndex].neighbors.Add(endNode);
		endNode.neighbors.Add(searchNodes[endNodeIndex]);

		// A freshly made node is never null, so this branch does not return.
		if (endNode == null) {
			return new List<Waypoint>();
		}
		
		// Init start node
		startNode.inOpenList = true;
		startNode.distanceToGoal = Heuristic(startPoint, endPoint);
		startNode.distanceTraveled = 0;		
		startNode.travelTime = 0;
		
		openList.Add(startNode);
		
		while(openList.Count > 0) {
			SearchStarNode currentNode = FindBestNode();			
			
			if (currentNode == null) {
				break; // No path found (shouldn't really happen)
			}
			
			if (currentNode == endNode) {
				List<Waypoint> ret = new List<Waypoint>();
				
				// Add our actual 2D start location
				ret.Add(new Waypoint(startNode.position, SceneObject.Types.SceneObject));
				
				// Add our path
				ret.AddRange(FindFinalPath(startNode, endNode));
				
				return ret;
			}
			
			for (int i = 0; i < currentNode.neighbors.Count; i++) {				
				SearchStarNode neighbor = currentNode.neighbors[i];				

					if (neighbor == null) {
						continue;
					}
					
					//calculate travelled dist
					float distanceTraveled = currentNode.distanceTraveled;				
					distanceTraveled += Vector3.Distance(neighbor.position, currentNode.position);

					float timeTraveld = currentNode.travelTime;

					// Mixed weights, such as a map node and a virtual node, use speed 60; equal
					// weights use the shared weight, so a 1600-unit hop costs 2 between map nodes
					// and about 26.7 to or from a virtual node.
					if (currentNode.weight != neighbor.weight) {
						timeTraveld += Vector3.Distance(neighbor.position, currentNode.position) / 60;
					} else {
						timeTraveld += Vector3.Distance(neighbor.position, currentNode.position) / currentNode.weight;
					}	
					
					//get distance to end
					float heuristic = Heuristic(neighbor.position, endPoint);
					
					
							// Cost comparison uses distanceTraveled, not travelTime; travelTime is
							// only carried along for FindFinalPath.
							if (!neighbor.inOpenList && !neighbor.inClosedList)	{
								neighbor.distanceTraveled = distanceTraveled;
								neighbor.distanceToGoal = distanceTraveled + heuristic;
								neighbor.travelTime = timeTraveld;
								neighbor.parent = currentNode;
								neighbor.inOpenList = true;
				
								openList.Add(neighbor);
							} else if (neighbor.inOpenList || neighbor.inClosedList) {
								if (neighbor.distanceTraveled > distanceTraveled) {
									neighbor.distanceTraveled = distanceTraveled;
									neighbor.distanceToGoal = distanceTraveled + heuristic;    
									neighbor.travelTime = timeTraveld;
									neighbor.parent = currentNode;
								}									
							}					
			}
			
			openList.Remove(currentNode);	
			
			// Add this node to the closed list			
			currentNode.inClosedList = true;	
		}
		
		// No path found (shouldn't really happen)
		return new List<Waypoint>();
	}	
	
	protected override void ThreadFunction () {
		calculatedWaypoints = FindPath();
	}

	// We've found the end node, so now we need to iterate backwards to recreate our path
	private List<Waypoint> FindFinalPath(SearchStarNode startNode, SearchStarNode endNode) {
		
		closedList.Add(endNode);
						
		SearchStarNode parentNode = endNode.parent;		
						
		// Walks parents from the end back to the start; a broken chain gives an empty list, so the
		// caller returns only the start waypoint.
		while (parentNode != startNode) {			
			if (parentNode == null || parentNode.parent == null) {
				return new List<Waypoint>();
			}
			
			closedList.Add(parentNode);
			
			// Backtrack!		
			parentNode = parentNode.parent;
		}				

		List<Waypoint> ret = new List<Waypoint>();

		// Hack to remove the extra iteration
		if (closedList[0].travelTime < Vector3.Distance(startNode.position, endNode.position) / 60f) {
			for (int i = closedList.Count-1; i >= 0; i--) {
				ret.Add(new Waypoint(closedList[i].position, SceneObject.Types.TransportLane));
			}
		} else {
			ret.Add(new Waypoint(endNode.position, SceneObject.Types.SceneObject));
		}	
		
		return ret;
	}

	// Find the starnode that has the shortest distance to goal	
	protected SearchStarNode FindBestNode() {		
		// Linear scan over the open list; ties keep the earliest entry, and a list of only
		// max-cost nodes returns openList[0].
		SearchStarNode ret = openList[0];
		float bestDist = float.MaxValue;
		
		for (int i = 0; i < openList.Count; i++)
		{
			if (openList[i].distanceToGoal < bestDist) {				
				ret = openList[i];				
				bestDist = ret.distanceToGoal;
			}
		}
		
		return ret;
	}
	
	// Initialize our 2D nodes so we can just swap out the locations later
	public void InitializeSearchStarNodes() {
		// Every map node gets weight 800; links come from pathNeighbors matched against
		// persistentID, skipping self-links. Duplicate IDs add duplicate links.
		searchNodes = new SearchStarNode[data.Count];		
		
		// Create nodes
		for (int i = 0; i < data.Count; i++) {
			SearchStarNode node = new SearchStarNode();
			node.position = data[i].position;
			node.starIndex = i;		
			node.weight = 800;
			searchNodes[i] = node;
		}
		
		// Create neighbors
		for (int x = 0; x < data.Count; x++) {
			SearchStarNode node = searchNodes[x];
			
			if (node == null) {
				continue;
			}
			
			for (int i = 0; i < data[x].pathNeighbors.Count; i++) {			
				for (int z = 0; z < data.Count; z++) {
					if (searchNodes[z] != node && data[x].pathNeighbors[i] == data[z].persistentID) {
						SearchStarNode neighbor = searchNodes[z];

						if (neighbor != null) {
							node.neighbors.Add(neighbor);
						}
					}
				}
			}
		}
	}
	
	// This is kinda hacky but it lets us reuse our 2D nodes on each new path initialization
	protected void ResetSearchStarNodes() {
		openList.Clear();
		closedList.Clear();

		// Removes the previous virtual nodes from the graph; on the first call both are null and
		// Remove finds nothing.
		searchNodes[startNodeIndex].neighbors.Remove(startNode);
		searchNodes[endNodeIndex].neighbors.Remove(endNode);

		for (int i = 0; i < data.Count; i++) {
			SearchStarNode node = searchNodes[i];
			
			if (node == null) {
				continue;
			}
			
			node.inOpenList = false;
			node.inClosedList = false;
			node.parent = null;
			node.travelTime = float.MaxValue;
			node.distanceTraveled = float.MaxValue;
			node.distanceToGoal = float.MaxValue;
		}
	}
	
	/// <summary>
	/// Octile-style estimate on X and Z, truncated to whole units: dx 10, dz 4 gives 1.4*4 + 6 =
	/// 11.6.
	/// </summary>
	protected float Heuristic(Vector3 location, Vector3 otherLocation) {
		int xDistance = (int)Mathf.Abs(location.x - otherLocation.x);
		int yDistance = (int)Mathf.Abs(location.z - otherLocation.z);
		
		if(xDistance > yDistance) {
			return 1.4f*yDistance + (xDistance - yDistance);
		}
		
		return 1.4f*xDistance + (yDistance - xDistance);			
	}
}
