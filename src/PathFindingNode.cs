/*
 * Finds routes between star sectors with an A* search over a graph built from the universe data,
 * where each sector is a node and each gate an edge to its destination sector.
 * InitializeSearchStarNodes builds the nodes once in the constructor; FindPath resets the
 * per-search state, expands the open node with the lowest score until the goal is reached, then
 * FindFinalPath walks parent links back to the start. The result is a list of sector indices,
 * empty when there is no route or start equals goal.
 */
using System.Collections.Generic;
using UnityEngine;

public class SearchStarNode
{
	public Vector3 position;
	public List<SearchStarNode> neighbors = new List<SearchStarNode>();
	public SearchStarNode parent;
	public float weight;
	public float travelTime = 0;
	public int starIndex;

    public bool inOpenList;
    public bool inClosedList;
    public float distanceToNeighber;
    /// <summary>
    /// Holds the A* total score (distance travelled plus heuristic) for every node except the
    /// start, where it is the heuristic alone.
    /// </summary>
    public float distanceToGoal;
    public float distanceTraveled;
}

public class StarMapPathFinder
{
    public SearchStarNode[] searchNodes;

    protected List<SearchStarNode> openList = new List<SearchStarNode>();
    protected List<SearchStarNode> closedList = new List<SearchStarNode>();

    public StarMapPathFinder()
    {
        InitializeSearchStarNodes();
    }

    /// <summary>
    /// Node i corresponds to sector i, and each gate adds a one-way edge to the node at its
    /// destinationStarId. The graph reflects GameData at the time of the call, so later sector
    /// changes need this method run again.
    /// </summary>
    public virtual void InitializeSearchStarNodes()
    {
        searchNodes = new SearchStarNode[GameData.universeData.sectors.Count];

        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            SearchStarNode node = new SearchStarNode();
            node.position = GameData.universeData.sectors[i].position;
            node.starIndex = i;

            searchNodes[i] = node;
        }

        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            SearchStarNode node = searchNodes[i];
            if (node == null)
            {
                continue;
            }


            for (int j = 0; j < GameData.universeData.sectors[i].Gates.Count; j++)
            {
                SearchStarNode neighber = searchNodes[GameData.universeData.sectors[i].Gates[j].destinationStarId];
                if (neighber == null)
                {
                    continue;
                }
                node.neighbors.Add(neighber);
            }
        }
    }

    /// <summary>
    /// Distances start at float.MaxValue so that any real path cost counts as an improvement;
    /// parent links are not cleared, because discovery overwrites them.
    /// </summary>
    protected virtual void ResetSearchStarNodes()
    {
        openList.Clear();
        closedList.Clear();

        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            SearchStarNode node = searchNodes[i];
            if (node == null)
            {
                continue;
            }
            node.inOpenList = false;
            node.inClosedList = false;
            node.distanceTraveled = float.MaxValue;
            node.distanceToGoal = float.MaxValue;
        }
    }

    /// <summary>
    /// closedList is empty during the search itself, so it is reused here to collect the chain from
    /// the goal back to just after the start, then read in reverse. For start A and route A-B-C, C
    /// and B are added and the result is [B, C]; a chain that breaks before reaching A gives an
    /// empty list.
    /// </summary>
    protected List<int> FindFinalPath(SearchStarNode startNode, SearchStarNode endNode)
    {
        closedList.Add(endNode);

        SearchStarNode currentNode = endNode.parent;

        while (currentNode != startNode)
        {
            if (currentNode == null || currentNode.parent == null)
            {
                return new List<int>();
            }

            closedList.Add(currentNode);
            currentNode = currentNode.parent;
        }

        var path = new List<int>();

        for (var i = closedList.Count - 1; i >= 0; i--)
            path.Add(closedList[i].starIndex);

        return path;
    }

    /// <summary>
    /// Linear scan for the lowest score; ties keep the earlier entry.
    /// </summary>
    protected SearchStarNode FindBestNode()
    {
        SearchStarNode best = openList[0];
        float bestScore = float.MaxValue;
        for (int i = 0; i < openList.Count; i++)
        {
            if (openList[i].distanceToGoal < bestScore)
            {
                best = openList[i];
                bestScore = best.distanceToGoal;
            }
        }
        return best;
    }

    /// <summary>
    /// Math.Round with default settings rounds midpoints to the even neighbour, so 2.5 becomes 2
    /// and 3.5 becomes 4.
    /// </summary>
    public static Vector2 roundV2(Vector2 v)
    {
        v.x = (float)System.Math.Round(v.x, 0);
        v.y = (float)System.Math.Round(v.y, 0);
        return v;
    }

    /// <summary>
    /// Returns the sector indices to visit, excluding startPoint and ending with endPoint. Both
    /// indices must be within searchNodes, or the array access throws.
    /// </summary>
    public List<int> FindPath(int startPoint, int endPoint)
    {
        //already there! no path
        if (startPoint == endPoint)
        {
            return new List<int>();
        }

        ResetSearchStarNodes();

        SearchStarNode startNode = searchNodes[startPoint];
        SearchStarNode endNode = searchNodes[endPoint];

        if (endNode == null)
        {
            Debug.Log(endNode);
            return new List<int>();
        }
        startNode.inOpenList = true;
        startNode.distanceToGoal = Heuristic(searchNodes[startPoint].position, searchNodes[endPoint].position);
        startNode.distanceTraveled = 0;

        openList.Add(startNode);
   
        while (openList.Count > 0)
        {
            SearchStarNode node = FindBestNode();
            if (node == null)
            {
                Debug.Log("No Path!");
                break;
            }

            if (node == endNode)
            {
                return FindFinalPath(startNode, endNode);
            }

            for (int i = 0; i < node.neighbors.Count; i++)
            {
                SearchStarNode neighbor = node.neighbors[i];
                if (neighbor == null)
                {
                    continue;
                }
                float distanceTraveled = node.distanceTraveled;

                // Positions convert to Vector2, so only x and y contribute to the edge cost.
                distanceTraveled += Vector2.Distance(neighbor.position, node.position);

                float distancetoGoal = Heuristic(neighbor.position, searchNodes[endPoint].position);

                if (!neighbor.inOpenList && !neighbor.inClosedList)
                {
                    neighbor.distanceTraveled = distanceTraveled;
                    neighbor.distanceToGoal = distanceTraveled + distancetoGoal;
                    neighbor.parent = node;
                    neighbor.inOpenList = true;
                    openList.Add(neighbor);
                }
                else if (neighbor.inOpenList || neighbor.inClosedList)
                {
                    if (neighbor.distanceTraveled > distanceTraveled)
                    {
                        neighbor.distanceTraveled = distanceTraveled;
                        neighbor.distanceToGoal = distanceTraveled + distancetoGoal;
                        neighbor.parent = node;
                    }
                }

            }

            // Removing the expanded node keeps each node from being expanded twice unless it is
            // rediscovered.
            openList.Remove(node);

            node.inClosedList = true;

        }


        return new List<int>();
    }

    /// <summary>
    /// Distance with diagonal steps costing 1.4 on integer-truncated differences: dx 5.7 and dy 2.3
    /// become 5 and 2, giving 1.4 * 2 + 3 = 5.8.
    /// </summary>
    protected float Heuristic(Vector2 location, Vector2 otherLocation)
    {
        var dx = (int)Mathf.Abs(location.x - otherLocation.x);
        var dy = (int)Mathf.Abs(location.y - otherLocation.y);

        if (dx > dy)
            return 1.4f * dy + (dx - dy);

        return 1.4f * dx + (dy - dx);
    }
}
