/*
 * Plays the sound named in tombstoneSound through the SoundManager singleton when
 * PlayTobmstoneSound is called.
 */
using UnityEngine;

namespace Zentabex
{
    public class Tombstone : MonoBehaviour
    {
        public string tombstoneSound;
        public void PlayTobmstoneSound()
        {
            SoundManager.Instance.Play(tombstoneSound);
        }
    }
}
