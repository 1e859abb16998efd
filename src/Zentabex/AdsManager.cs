/*
 * Keeps one ads object alive across scene loads and passes a placement and its options to Unity
 * Ads' Advertisement.Show.
 */
using UnityEngine;
using UnityEngine.Advertisements;

namespace Zentabex
{
    /// <summary>
    /// Persistent singleton that shows a rewarded ad for a placement; the result goes to the
    /// options' callback.
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        private static AdsManager _instance;

        public static AdsManager Instance
        {
            get
            {
                // Adopts the object in the scene when asked before its Awake ran; with none in the
                // scene, the next line throws on the null.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AdsManager>();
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
                // A later copy, such as one in a reloaded scene, destroys its whole GameObject.
                Destroy(this.gameObject);
            }
        }

        public void ShowAd(ShowOptions options, string placementId)
        {
            Debug.Log("AdsManager.ShowAd(" + placementId + ")");
            Advertisement.Show(placementId, options);
        }
    }
}
