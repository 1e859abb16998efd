/*
 * Handles a breakable map box that may hold an item. TakeDamage reacts only to hits whose source
 * is "Player" or "Bomb". A hit at least as large as the remaining health breaks the box, plays
 * effects and calls Die, which marks it dead. On the next Update, DestroyBox spawns the contents
 * as an item, unregisters the box, clears its map cell and destroys it. Player hits smaller than
 * health leave health unchanged and only make the player speak and play a sound.
 */
using UnityEngine;

namespace Zentabex
{
    public class Box : FieldThing, IDamageable
    {
        public string contents;
        public int startingHealth = 0;
        public int health = 0;
        public bool dead;
        public HealthHUD healthHUD = null;
        public Vector3 hudOffset;
        public ParticleSystem deathEffect;

        private void Update()
        {
            if (dead)
            {
                DestroyBox();
            }
        }

        public void Init(MapNode _grid, Direction _direction, string _contents)
        {
            base.Init(_grid, _direction);
            this.health = startingHealth;
            this.contents = _contents;
        }

        public virtual void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
        {
            // from is dereferenced with Equals, so it must not be null.
            if (from.Equals("Player"))
            {
                // The health HUD is created lazily on the first player hit.
                if (healthHUD == null && !dead)
                {
                    healthHUD = pm.pum.MakeHealthHUD(gameObject.transform, this.startingHealth, hudOffset, false);
                }

                // The HUD shows health as it was before this hit.
                healthHUD.UpdateHealthUI(this.health, this.startingHealth);

                // Damage is all-or-nothing, and health is never partly reduced. For example, with
                // health 3 a hit of 2 leaves health at 3, while a hit of 3 breaks the box.
                if (damage >= health)
                {
                    pm.pum.MakeCanvasMessageHud(gameObject.transform, damage.ToString(), Color.red, Vector3.zero);
                    health = 0;
                    DeathEffect(_direction);
                    SoundManager.Instance.Play("box_break");
                }
                else
                {
                    pm.prm.player.Speak("", LanguageManager.Instance.GetTranslate("sc_box_msg1"));
                    SoundManager.Instance.Play("box_notbreak");
                }

                if (health <= 0 && !dead)
                {
                    Die(from);
                }
            }
            else if (from.Equals("Bomb"))
            {
                // Bomb hits weaker than the remaining health are ignored with no message or sound.
                if (damage >= health)
                {
                    pm.pum.MakeCanvasMessageHud(gameObject.transform, damage.ToString(), Color.red, Vector3.zero);
                    health = 0;
                    DeathEffect(_direction);
                    SoundManager.Instance.Play("box_break");
                }

                if (health <= 0 && !dead)
                {
                    Die(from);
                }
            }
        }

        public void DeathEffect(Direction _direction)
        {
            if (deathEffect != null)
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

                // The effect spawns 0.5 units above the box, facing the direction of the hit.
                Instantiate(deathEffect, transform.position + new Vector3(0, 0.5f, 0), rotation);
            }
        }

        protected void Die(string from)
        {
            if (healthHUD != null)
            {
                healthHUD.DestroyHealthHUD();
            }

            dead = true;

            if (from.Equals("Player"))
            {
                // Only boxes broken by the player count toward the quest.
                QuestManager.Instance.AddQuestValue("box");
            }
        }

        private void DestroyBox()
        {
            // Null or empty contents drop nothing.
            if (contents != null && !contents.Equals(string.Empty))
            {
                SYNONEX.ObjectProperty objectProperty = new SYNONEX.ObjectProperty();
                objectProperty.objectId = contents;
                pm.om.SpawnObject(mapNode, MapObjectType.item, objectProperty, -1, 1, false);
            }

            // The item is spawned before this box is removed from the dictionary and its cell is
            // cleared.
            pm.om.RemoveObjectInDic(this.mapNode, this.gameObject.GetInstanceID());
            pm.mm.map.SetObjectData(this.mapNode, MapObjectType.empty);
            pm.mm.map.UpdateGridValues(this.mapNode);

            Destroy(gameObject);
        }
    }
}
