/*
 * Plays the "pop" animation trigger after the given delay plus 0.1 s, so Init(0.5f) pops at 0.6 s.
 */
using UnityEngine;

namespace Zentabex
{
    public class ReviveHeart : MonoBehaviour
    {
        public Animator animator;
        public void Init(float delay)
        {
            Invoke("StartAnimation", 0.1f + delay);
        }

        void StartAnimation()
        {
            animator.SetTrigger("pop");
        }
    }
}
