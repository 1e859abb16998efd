/*
 * Grid cell for path search. Each node stores whether ground and flying movers may enter it, its
 * world position and its grid coordinates, plus the path costs and parent link that a search fills
 * in. Nodes are ordered by fCost, with hCost breaking ties, so a heap can keep the cheapest
 * candidate on top.
 */
using UnityEngine;

public class Node : IHeapItem<Node>, System.IComparable<Node>
{
    public MapNode mapNode
    {
        get { return new MapNode(gridX, gridY); }
    }

    public bool walkable;
    public bool flyable;
    public Vector3 worldPosition;

    public int gridX;
    public int gridY;

    public int gCost;
    public int hCost;
    public Node parent;

    int heapIndex;

    public Node (bool _walkable, bool _flyable, Vector3 _worldPos, int _gridX, int _gridY)
    {
        walkable = _walkable;
        flyable = _flyable;
        worldPosition = _worldPos;
        gridX = _gridX;
        gridY = _gridY;
    }

    public int fCost
    {
        get { return gCost + hCost; }
    }

    public int HeapIndex
    {
        get { return heapIndex; }
        set { heapIndex = value; }
    }

    /// <summary>
    /// Returns the negated comparison so that a lower cost ranks higher. For example, fCost 10
    /// against 14 gives 1, not -1.
    /// </summary>
    public int CompareTo(Node nodeToCompare)
    {
        int compare = fCost.CompareTo(nodeToCompare.fCost);
        if (compare == 0)
        {
            compare = hCost.CompareTo(nodeToCompare.hCost);
        }

        return -compare;
    }

    public string ToString()
    {
        return "(" + gridX + "," + gridY + ")";
    }
}
