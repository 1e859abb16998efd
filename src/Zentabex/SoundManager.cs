/*
 * Keeps one SoundManager alive across scene loads and plays a named clip from Resources/Sounds
 * through its audioSource. Awake keeps the first instance and destroys later copies, such as one
 * brought in again by a reloaded scene. Instance searches the loaded scenes when no Awake has run
 * yet.
 */
using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Persistent singleton that plays the game's sounds by name, from the clips under
    /// Resources/Sounds.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager _instance;
        public AudioSource audioSource;

        public static SoundManager Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed instance as null, so the lookup
                // runs again after destruction. If no SoundManager exists, FindObjectOfType gives
                // null and reading its gameObject throws.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SoundManager>();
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

        public void Play(string soundName)
        {
            // audioSource must be assigned beforehand. The clip is loaded from Resources again on
            // every call.
            audioSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + soundName));
        }
    }
}
