/*
 * Defines a grid coordinate value and a base component that stores an entity's map cell and
 * facing, and reaches the scene's PlayManager through the object tagged "PlayManager".
 */
using UnityEngine;
using Zentabex;

[System.Serializable]
public struct MapNode
{
    public int x, y; // 좌표

    public MapNode(int _x, int _y)
    {
        x = _x;
        y = _y;
    }
    /// <summary>
    /// Declared with new, so it hides object.ToString instead of overriding it; calls through
    /// object or string formatting still use the default text. Gives, e.g., (3,-1).
    /// </summary>
    public new string ToString()
    {
        return "(" + x.ToString() + "," + y.ToString() + ")";
    }
}

public class Entity : MonoBehaviour
{
    private PlayManager _pm;
    public PlayManager pm
    {
        get
        {
            // Looks the manager up on first access if Awake has not cached it yet.
            if (_pm == null)
            {
                _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
            }
            return _pm;
        }
    }

    [SerializeField]
    public MapNode mapNode;
    public Direction direction;

    public void Awake()
    {
        _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
    }

    public void Init(MapNode _grid, Direction _direction)
    {
        mapNode.x = _grid.x;
        mapNode.y = _grid.y;
        direction = _direction;
    }
}
