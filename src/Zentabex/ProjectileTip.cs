/*
 * Forwards each trigger entry on the tip's collider to the owning Projectile's OnProjectileHit.
 */
using UnityEngine;

namespace Zentabex
{
    public class ProjectileTip : MonoBehaviour
    {
        public Projectile projectile;

        private void OnTriggerEnter(Collider other)
        {
            projectile.OnProjectileHit(other);
        }
    }
}
