/*
 * Runs a synchronous A* search and hands its result to a callback. RequestPath finds the scene's
 * MapManager on every call and maps both cells to grid nodes through it. It passes on FindPath's
 * array, with an empty array and false in place of null. Costs and parent links live on the
 * MapManager's shared Node objects, so each search overwrites what the last one left; only the
 * closed set is new per call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// A* over MapManager's grid, four neighbours a node. Walkers cross walkable nodes and floating
    /// enemies flyable ones; the start and the goal count whatever stands on them, since the
    /// asker and its target occupy them. The answer comes at once: the path from the next step to
    /// the goal, or failure.
    /// </summary>
    public static class PathRequestManager
    {
        public static void RequestPath(MapNode pathStart, MapNode pathEnd, Action<MapNode[], bool> callback, bool isFloating)
        {
            MapManager mm = UnityEngine.Object.FindObjectOfType<MapManager>();
            MapNode[] path = FindPath(mm, pathStart, pathEnd, isFloating);
            callback(path ?? new MapNode[0], path != null);
        }

        public static MapNode[] FindPath(MapManager mm, MapNode pathStart, MapNode pathEnd, bool isFloating)
        {
            Node startNode = mm.NodeFromMapNode(pathStart);
            Node targetNode = mm.NodeFromMapNode(pathEnd);
            // Asking for a path to the cell you already stand on counts as a failure: this null
            // becomes an empty array and false in RequestPath.
            if (startNode == targetNode)
            {
                return null;
            }

            Heap<Node> openSet = new Heap<Node>(mm.MaxSize);
            HashSet<Node> closedSet = new HashSet<Node>();
            startNode.gCost = 0;
            startNode.hCost = GetDistance(startNode, targetNode);
            startNode.parent = null;
            openSet.Add(startNode);

            while (openSet.Count > 0)
            {
                Node currentNode = openSet.RemoveFirst();
                closedSet.Add(currentNode);

                if (currentNode == targetNode)
                {
                    return RetracePath(startNode, targetNode);
                }

                foreach (Node neighbour in mm.GetNeighbours(currentNode))
                {
                    bool passable = isFloating ? neighbour.flyable : neighbour.walkable;
                    // The goal is let through even when blocked, because the target stands on it.
                    // Closed nodes are skipped since their cost is already settled.
                    if ((!passable && neighbour != targetNode) || closedSet.Contains(neighbour))
                    {
                        continue;
                    }

                    int newCost = currentNode.gCost + GetDistance(currentNode, neighbour);
                    bool inOpenSet = openSet.Contains(neighbour);
                    // A node not yet in this search's open set may still carry a cost from an
                    // earlier search, so it is always overwritten rather than compared.
                    if (newCost < neighbour.gCost || !inOpenSet)
                    {
                        neighbour.gCost = newCost;
                        neighbour.hCost = GetDistance(neighbour, targetNode);
                        neighbour.parent = currentNode;
                        if (!inOpenSet)
                        {
                            openSet.Add(neighbour);
                        }
                        else
                        {
                            openSet.UpdateItem(neighbour);
                        }
                    }
                }
            }
            return null;
        }

        static MapNode[] RetracePath(Node startNode, Node endNode)
        {
            List<MapNode> path = new List<MapNode>();
            // Walks parent links back from the goal and stops before the start, so a route start,
            // A, B, goal yields [A, B, goal].
            for (Node currentNode = endNode; currentNode != startNode; currentNode = currentNode.parent)
            {
                path.Add(currentNode.mapNode);
            }
            path.Reverse();
            return path.ToArray();
        }

        static int GetDistance(Node a, Node b)
        {
            // Manhattan distance in tens, matching one orthogonal step each: from (2,3) to (5,1)
            // it is 10 * (3 + 2) = 50.
            return 10 * (Mathf.Abs(a.gridX - b.gridX) + Mathf.Abs(a.gridY - b.gridY));
        }
    }
}
