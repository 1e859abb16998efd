using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// A water block shows one of its shapes (1 alone, 2 end, 3 straight, 4 corner, 5 T, 6 cross)
    /// turned to the direction given.
    /// </summary>
    public class WaterBlock : MonoBehaviour
    {
        public List<GameObject> appearances = new List<GameObject>();
        public int appearanceId;
        public Direction direction;

        public void Init(int _appearanceId, Direction _direction)
        {
            appearanceId = _appearanceId;
            direction = _direction;
            for (int i = 0; i < appearances.Count; i++)
            {
                appearances[i].SetActive(i == appearanceId - 1);
            }
            transform.rotation = Quaternion.Euler(0, (int)_direction * 90, 0);
        }
    }
}
