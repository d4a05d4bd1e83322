using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;

/// <summary>
/// Frame-sliced version of the same search for use as a coroutine; the result is left in
/// calculatedWaypoints when the enumerator ends.
/// </summary>
public class LocalSystemPathfinderCoroutine {
	public SearchStarNode[] searchNodes;			
	private List<SceneObjectData> data;				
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
	public List<Waypoint> calculatedWaypoints = new List<Waypoint>();	
	public bool running;
	
	public LocalSystemPathfinderCoroutine (List<SceneObjectData> newData) {
		this.data = newData;
		InitializeSearchStarNodes();
	}

	private Stopwatch sw = new Stopwatch();

	/// <summary>
	/// Shared by every instance so the per-frame budget is split between all running searches.
	/// </summary>
	public static int amountOfFinders = 0;

	/// <summary>
	/// Each yield returns 0; the caller must keep stepping the enumerator until it ends before
	/// reading calculatedWaypoints.
	/// </summary>
	public IEnumerator<float> FindPath (Vector3 start, Vector3 end) {
		amountOfFinders++;
		// Restarting the stopwatch gives this run a fresh time slice.
		sw.Stop();
		sw.Reset();
		sw.Start();
		
		startPoint = start;
		endPoint = end;

		// Decrement on every exit path so the shared counter matches the number of running
		// searches.
		if (startPoint == endPoint || searchNodes.Length == 0) {
			calculatedWaypoints = new List<Waypoint>();
			amountOfFinders--;
			yield break;
		}
		
		// Must run before the new start and end nodes are made, because it unlinks the previous
		// search's virtual nodes.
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
		
		if (endNode == null) {
			calculatedWaypoints = new List<Waypoint>();
			amountOfFinders--;
			yield break;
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
			
			// Reached only once the end node has the lowest cost among open nodes.
			if (currentNode == endNode) {
				List<Waypoint> ret = new List<Waypoint>();
				
				// Add our actual 2D start location
				ret.Add(new Waypoint(startNode.position, SceneObject.Types.SceneObject));
				
				// Add our path
				ret.AddRange(FindFinalPath(startNode, endNode));

				calculatedWaypoints = ret;
				amountOfFinders--;
				yield break;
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
					
					// Mixed weights use speed 60; equal weights use the shared weight.
					if (currentNode.weight != neighbor.weight) {
						timeTraveld += Vector3.Distance(neighbor.position, currentNode.position) / 60;
					} else {
						timeTraveld += Vector3.Distance(neighbor.position, currentNode.position) / currentNode.weight;
					}	
					
					//get distance to end
					float heuristic = Heuristic(neighbor.position, endPoint);
					
					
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

					// Yields once the slice exceeds 4 ms divided by the active searches, for
					// example 2 ms each with two running.
					if (sw.ElapsedMilliseconds > 4f / amountOfFinders) {
						sw.Stop();
						sw.Reset();
						sw.Start();
						yield return 0f;
					}
			}
			
			// Remove only after the neighbour loop, because a yield can happen inside it.
			openList.Remove(currentNode);	
			
			// Add this node to the closed list			
			currentNode.inClosedList = true;	
			
			// Checks the budget again after each expansion, as nodes with no neighbours never
			// reach the inner check.
			if (sw.ElapsedMilliseconds > 4f / amountOfFinders) {
				sw.Stop();
				sw.Reset();
				sw.Start();
				yield return 0f;
			}
		}
		
		// No path found (shouldn't really happen)
		calculatedWaypoints = new List<Waypoint>();
		amountOfFinders--;
	}	
	
	// We've found the end node, so now we need to iterate backwards to recreate our path
	private List<Waypoint> FindFinalPath(SearchStarNode startNode, SearchStarNode endNode) {
		
		closedList.Add(endNode);
		
		SearchStarNode parentNode = endNode.parent;		
		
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
	/// Octile-style estimate on X and Z, with each axis truncated to an int before use.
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
