/*
 * Plays a particle effect after a configurable delay. Awake stops the particle so it does not run
 * on spawn, and each ShowAttackEffect call starts a coroutine that waits delay seconds and then
 * plays it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class AttackEffect : MonoBehaviour
    {
        public float delay = 0f;
        public ParticleSystem particle;

        private void Awake()
        {
            particle.Stop();
        }

        public void ShowAttackEffect(Direction direction)
        {
            Debug.Log("ShowAttackEffect()");
            StartCoroutine(ShowAttackEffectCo(direction));
        }

        private IEnumerator ShowAttackEffectCo(Direction _direction)
        {
            yield return new WaitForSeconds(delay);

            particle.Play();
        }
    }
}
