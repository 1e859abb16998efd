/*
 * Base for objects placed on the map grid. Init copies a node's coordinates and sets the facing.
 * SetDirection turns a Random facing into one of four concrete ones and rotates the body about Y.
 * GetItemIdUsingRangeValue maps a number onto an item id through the half-open ranges in data.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zentabex
{
    public class FieldThing : Entity
    {
        public Transform body;

        public ThingType thingType;

        public string thingId;
        public ThingModel data;

        /// <summary>
        /// Copies only x and y from _grid into the inherited mapNode, then applies the facing.
        /// </summary>
        public void Init(MapNode _grid, Direction _direction)
        {
            mapNode.x = _grid.x;
            mapNode.y = _grid.y;
            SetDirection(_direction);
        }

        public void SetDirection(Zentabex.Direction _direction)
        {
            Quaternion rotation = Quaternion.identity;

            // Random is resolved first, so the rotation and the stored direction both get the same
            // concrete value.
            if (_direction == Zentabex.Direction.Random)
            {
                int random = UnityEngine.Random.Range(0, 4);

                if (random == 0) _direction = Zentabex.Direction.Up;
                else if (random == 1) _direction = Zentabex.Direction.Right;
                else if (random == 2) _direction = Zentabex.Direction.Down;
                else if (random == 3) _direction = Zentabex.Direction.Left;
            }

            // Facings map to yaw in 90-degree steps clockwise from Up. Any other value keeps the
            // identity rotation.
            if (_direction == Zentabex.Direction.Up) rotation = Quaternion.Euler(0f, 0f, 0f);
            else if (_direction == Zentabex.Direction.Right) rotation = Quaternion.Euler(0f, 90f, 0f);
            else if (_direction == Zentabex.Direction.Down) rotation = Quaternion.Euler(0f, 180f, 0f);
            else if (_direction == Zentabex.Direction.Left) rotation = Quaternion.Euler(0f, 270f, 0f);
            // body is optional; without it, only the direction field changes.
            if (body != null) body.transform.rotation = rotation;
            direction = _direction;
        }

        public string GetItemIdUsingRangeValue(int value)
        {
            string itemId = string.Empty;

            // Ranges are checked in list order, with start inclusive and end exclusive, and the
            // first match wins. For example, with ranges [0,50) and [50,100), value 50 gets the
            // second item. No match returns the empty string.
            for(int i = 0; i < data.itemRangeList.Count; ++i)
            {
                if(value >= data.itemRangeList[i].startValue)
                {
                    if(value < data.itemRangeList[i].endValue)
                    {
                        itemId = data.itemRangeList[i].itemId;
                        break;
                    }
                }
            }

            return itemId;
        }
    }
}
