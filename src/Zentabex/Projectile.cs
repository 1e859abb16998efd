/*
 * Runs a grid-placed projectile whose lifetime comes from its range. Init snaps it to a cell, sets
 * its facing, and stores attack, range and source. Its ProjectileTip forwards trigger hits to
 * OnProjectileHit, which calls TakeDamage on a Player, Enemy, Box or Door according to the
 * collider's tag. Any hit, or the end of the lifetime, calls DestroyProjectile.
 */
using UnityEngine;

namespace Zentabex
{
    public class Projectile : Entity
    {
        public Transform body;
        public Animator animator;
        private float lifeTime = 0f;

        public int attack = 0;
        public int range = 0;
        public LayerMask attackMask;
        public Animator[] animators;

        public string from;

        public ParticleSystem deathEffect;
        public Transform tipTransform;

        public void Start()
        {
            // lifeTime is read here, so Init must run before Start. If lifeTime is left at 0, the
            // projectile is destroyed almost at once.
            Invoke("DestroyProjectile", lifeTime);
        }

        public void Init(MapNode _grid, Direction _direction, int _attack, int _range, bool _isGravity, LayerMask _attackMask, string _from)
        {
            this.mapNode.x = _grid.x;
            this.mapNode.y = _grid.y;
            this.transform.position = pm.mm.GetPositionFromMapNode(mapNode);

            SetDirection(_direction);

            this.attack = _attack;
            this.range = _range;
            // Lifetime scales linearly with range, so a range of 3 gives 0.4 s.
            this.lifeTime = 0.13333334f * range;
            this.attackMask = _attackMask;

            this.from = _from;
        }

        public void SetDirection(Direction _direction)
        {
            Quaternion rotation = Quaternion.identity;
            if (_direction == Direction.Up)
            {
                rotation = Quaternion.Euler(0, 0, 0);
            }
            else if (_direction == Direction.Right)
            {
                rotation = Quaternion.Euler(0, 90, 0);
            }
            else if (_direction == Direction.Down)
            {
                rotation = Quaternion.Euler(0, 180, 0);
            }
            else if (_direction == Direction.Left)
            {
                rotation = Quaternion.Euler(0, 270, 0);
            }
            body.transform.rotation = rotation;

            this.direction = _direction;
        }

        public void OnProjectileHit(Collider other)
        {
            // The hit is routed by tag, and the damage carries the projectile's direction and
            // source string.
            if (other.gameObject.CompareTag("Player"))
            {
                Player player = other.GetComponent<Player>();
                player.TakeDamage(attack, direction, false, from);
            }
            else if (other.gameObject.CompareTag("Enemy"))
            {
                Enemy enemy = other.GetComponent<Enemy>();
                enemy.TakeDamage(attack, direction, false, from);
            }
            else if (other.gameObject.CompareTag("Box"))
            {
                Box box = other.GetComponent<Box>();
                box.TakeDamage(attack, direction, false, from);
            }
            else if (other.gameObject.CompareTag("Door"))
            {
                Door door = other.GetComponent<Door>();
                door.TakeDamage(attack, direction, false, from);
            }

            // Every collider that reaches this point destroys the projectile, including ones with
            // none of the four tags.
            DestroyProjectile();
        }

        public void DestroyProjectile()
        {
            if (deathEffect != null)
            {
                // The effect spawns at the tip and is removed after twice its start lifetime.
                ParticleSystem deathEffectInstance = Instantiate(deathEffect, tipTransform.position, Quaternion.identity);
                Destroy(deathEffectInstance.gameObject, deathEffectInstance.main.startLifetimeMultiplier * 2);
            }

            Destroy(gameObject);
        }
    }
}
