/*
 * Handles a two-cell door that occupies mapNode and the cell at x+1. Init marks the partner cell
 * nonstandable, and Start also registers the door object under that cell. Damage flashes the body,
 * lowers health and shows a health HUD, and when health reaches zero the door opens. Gates can't
 * be opened by damage or interaction and only show a message. Opening sets the animator trigger
 * and, in the same call, disables the collider and makes both cells standable.
 */
using UnityEngine;
using System.Collections;

namespace Zentabex
{
    public class Door : FieldThing, IDamageable
    {
        private Renderer[] bodyRenderer;
        private Material[] bodyMaterial;
        public Material damagedMaterial;
        public Material originalMaterial;

        public int startingHealth;
        public int health;
        public bool isOpen;
        public Animator animator;
        public Transform healthHUDPosition;
        public HealthHUD healthHUD;
        public MessageHUD messageHUD;
        public Vector3 hudOffset;
        public Collider collider;

        public bool isGate = false;

        public string openSound = "door_open";
        public string closeSound = "door_close";

        private void Awake()
        {
            bodyRenderer = body.GetComponentsInChildren<Renderer>();
            // originalMaterial comes from the first renderer only, and after a flash every
            // renderer is restored to this one material.
            originalMaterial = bodyRenderer[0].material;
            bodyMaterial = new Material[bodyRenderer.Length];
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyMaterial[i] = new Material(bodyRenderer[i].material);
            }
        }

        public void Init(MapNode _grid, Direction _direction)
        {
            base.Init(_grid, _direction);
            // This is the door's second cell, directly to the right.
            MapNode nextDoorNode = new MapNode(mapNode.x + 1, mapNode.y);
            this.pm.mm.map.SetObjectData(nextDoorNode, MapObjectType.nonstandable);
            this.pm.mm.map.SetObjectPropertyToObjectPropertyDic(nextDoorNode, new SYNONEX.ObjectProperty());
            this.health = startingHealth;
        }

        private void Start()
        {
            MapNode nextDoorNode = new MapNode(mapNode.x + 1, mapNode.y);
            // Registering the door under the partner cell lets object lookups there find this door
            // as well.
            this.pm.om.AddObjectToDic(nextDoorNode, gameObject);
            this.pm.mm.map.UpdateGridValues(nextDoorNode);
        }

        public void Interaction()
        {
            Debug.Log("Door.Interaction()");
            // Interaction does nothing on an open door. A closed normal door opens, and a closed
            // gate shows its message.
            if (!isOpen)
            {
                if (!isGate)
                {
                    if (!isOpen)
                    {
                        OpenDoor();
                        SoundManager.Instance.Play(openSound);
                    }
                }
                else if (isGate)
                {
                    if (!isOpen)
                    {
                        Speak("", "defeat boss enemy to open the door");
                        SoundManager.Instance.Play(closeSound);
                    }
                }
            }
        }

        public virtual void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
        {
            Debug.Log("Door.TakeDamage()");
            Debug.Log("isOpen: " + isOpen);
            Debug.Log("isGate: " + isGate);
            Debug.Log("------------------");
            if (!isOpen)
            {
                if (!isGate)
                {
                    DamageEffect();
                    health -= damage;

                    if (healthHUD == null)
                    {
                        // The HUD is created on the first damaging hit and attached at
                        // healthHUDPosition.
                        healthHUD = pm.pum.MakeHealthHUD(healthHUDPosition, startingHealth, hudOffset, false);
                    }

                    healthHUD.UpdateHealthUI(health, startingHealth);

                    // Health can go below zero. For example, with startingHealth 3, two hits of 2
                    // leave -1 and open the door on the second hit.
                    if (health <= 0 && !isOpen)
                    {
                        OpenDoor();
                        healthHUD.DestroyHealthHUD();
                        SoundManager.Instance.Play(openSound);
                    }
                }
                else
                {
                    if (!isOpen)
                    {
                        Speak("", "defeat boss enemy to open the door");
                        SoundManager.Instance.Play(closeSound);
                    }
                }
            }
        }

        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
        }

        IEnumerator DamageEffectCo()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyRenderer[i].material = damagedMaterial;
            }
            // Each hit swaps all renderers to damagedMaterial for 0.05 s.
            yield return new WaitForSeconds(0.05f);
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyRenderer[i].material = originalMaterial;
            }
        }

        protected void Die()
        {

        }

        public void OpenDoor()
        {
            isOpen = true;
            animator.SetTrigger("open");
            // This is called right after the trigger, so the cells become walkable the moment
            // opening starts, without waiting for the animation.
            OnOpenAnimationComplete();
        }

        public void OnOpenAnimationComplete()
        {
            collider.enabled = false;
            // Clearing thingType makes the opened door count as no thing.
            thingType = ThingType.none;
            this.pm.mm.map.SetObjectData(this.mapNode, MapObjectType.standable);
            this.pm.mm.map.UpdateGridValues(this.mapNode);
            MapNode nextDoorNode = new MapNode(mapNode.x + 1, mapNode.y);
            this.pm.mm.map.SetObjectData(nextDoorNode, MapObjectType.standable);
            this.pm.mm.map.UpdateGridValues(nextDoorNode);
        }

        public void Speak(string title, string message)
        {
            // The message HUD is built once and reused for later messages.
            if (messageHUD == null)
            {
                messageHUD = pm.pum.MakeMessageHUD(gameObject.transform, title, message, hudOffset, false);
            }
            else
            {
                messageHUD.UpdateMessageUI(title, message);
            }
        }
    }
}
