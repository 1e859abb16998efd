/*
 * Keeps one SpriteManager alive across scene loads and loads sprites by name from
 * Resources/Sprites. Awake keeps the first instance and destroys later copies. Instance searches
 * the loaded scenes when no Awake has run yet.
 */
using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Persistent singleton that hands out the game's sprites by name, from Resources/Sprites.
    /// </summary>
    public class SpriteManager : MonoBehaviour
    {
        private static SpriteManager _instance;

        public static SpriteManager Instance
        {
            get
            {
                // If no SpriteManager exists, FindObjectOfType gives null and reading its
                // gameObject throws.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SpriteManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        public Sprite GetSprite(string spriteName)
        {
            // Gives null when no sprite of that name is found under a Resources/Sprites folder.
            return Resources.Load<Sprite>("Sprites/" + spriteName);
        }
    }
}
