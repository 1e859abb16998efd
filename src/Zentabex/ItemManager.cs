using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Holds no state or behaviour of its own.
    /// </summary>
    public class ItemManager : MonoBehaviour
    {
        public ItemManager()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
            
        }
    }
}
