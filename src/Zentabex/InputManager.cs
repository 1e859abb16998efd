/*
 * Turns pointer and keyboard input into player actions and attack animations, picking either an
 * on-screen d-pad or swipe controls at startup from a saved preference. Awake reads the preference
 * and wires or hides the UI buttons once. Update then runs every frame and, in swipe mode, keeps a
 * small state machine in touchStartPosition, touchStartTime, isTouching and isHolding. A quick
 * drag becomes a directional action, a quick release becomes a tap, and a press kept past the hold
 * time starts the weapon's attack animation and lets the drag turn the body instead. Every effect
 * goes through the PlayManager beside this component, reaching the player via pm.prm and the
 * camera via pm.cc.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zentabex
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Awake takes this from the same GameObject, so a PlayManager must sit beside this
        /// component for any input to work.
        /// </summary>
        private PlayManager pm;
        public ControlType controlType;
        private Vector3 touchStartPosition;
        /// <summary>
        /// Read from Time.realtimeSinceStartup, which ignores Time.timeScale, so the hold delay
        /// keeps counting while the game is slowed or paused.
        /// </summary>
        public float touchStartTime;
        /// <summary>
        /// In swipe mode this is true from the press until the touch resolves as a swipe, a tap or
        /// a released hold.
        /// </summary>
        public bool isTouching;
        /// <summary>
        /// Set once a touch outlasts holdingTime. It is cleared together with isTouching on
        /// release.
        /// </summary>
        public bool isHolding;
        /// <summary>
        /// In seconds, compared against realtimeSinceStartup.
        /// </summary>
        private float holdingTime = 0.25f;
        /// <summary>
        /// In screen pixels. The full value triggers a swipe action, and half of it turns the body
        /// during a hold.
        /// </summary>
        private float minSwipeDistance = 20f;
        /// <summary>
        /// Reset to None at the start of every swipe-mode frame, so it only carries a value during
        /// a frame with an active touch.
        /// </summary>
        public Direction direction = Direction.None;
        /// <summary>
        /// Mirrors whether the camera was last told to zoom in, so HoldZoomIn and ReleaseZoomOut
        /// each run once per change rather than every frame.
        /// </summary>
        private bool isZoom;

        [Header("UI")]
        public GameObject arrowButtonWrapper;
        public GameObject attackButtonWrappe;
        public Button arrowUpButton;
        public Button arrowRightButton;
        public Button arrowDownButton;
        public Button arrowLeftButton;
        public Button attackButton;

        private void Awake()
        {
            pm = GetComponent<PlayManager>();
            // The stored string must spell a ControlType member exactly, since Enum.Parse matches
            // case-sensitively here. "swipe" is used when the key was never saved.
            controlType = (ControlType)System.Enum.Parse(typeof(ControlType), PlayerPrefs.GetString("control", "swipe"));
            Init();
        }

        private void Init()
        {
            // Listeners are added only once, here. In any other mode both wrappers are hidden, so
            // the arrow and attack buttons can't be pressed.
            if(controlType == ControlType.dpad)
            {
                arrowUpButton.onClick.AddListener(() => {
                    // The isHolding check keeps an arrow press from also moving the player while a
                    // held attack is in progress.
                    if (!isHolding) pm.prm.player.Action(TouchInput.SwipeUp);
                });
                arrowRightButton.onClick.AddListener(() => {
                    if (!isHolding) pm.prm.player.Action(TouchInput.SwipeRight);
                });
                arrowDownButton.onClick.AddListener(() => {
                    if (!isHolding) pm.prm.player.Action(TouchInput.SwipeDown);
                });
                arrowLeftButton.onClick.AddListener(() => {
                    if (!isHolding) pm.prm.player.Action(TouchInput.SwipeLeft);
                });
            }
            else
            {
                arrowButtonWrapper.SetActive(false);
                attackButtonWrappe.SetActive(false);
            }
        }

        private void Update()
        {
            if(controlType == ControlType.dpad)
            {
                // This branch reads isTouching but never sets it, so it changes only through the
                // public field. The first true frame equips the weapon slot's item and starts the
                // hold pose and attack once. The first false frame ends the hold.
                if (isTouching)
                {
                    if (!isHolding)
                    {
                        pm.prm.SetWeaponOrToolToPlayer(pm.prm.weaponSlot.itemData);
                        isHolding = true;
                        pm.prm.player.animator.SetBool("holding", true);
                        // Weapon types map to triggers: fist, dagger, longsword and warhammer use
                        // attack_sword; broadsword and waraxe use attack_mittelhau; spear uses
                        // attack_spear. Any other type only gets the holding pose.
                        if (
                            pm.prm.player.weapon.weaponType == WeaponType.fist ||
                            pm.prm.player.weapon.weaponType == WeaponType.dagger ||
                            pm.prm.player.weapon.weaponType == WeaponType.longsword ||
                            pm.prm.player.weapon.weaponType == WeaponType.warhammer
                            )
                        {
                            pm.prm.player.isPlayerAttacking = true;
                            pm.prm.player.animator.SetTrigger("attack_sword");
                        }
                        else if (
                            pm.prm.player.weapon.weaponType == WeaponType.broadsword ||
                            pm.prm.player.weapon.weaponType == WeaponType.waraxe
                            )
                        {
                            pm.prm.player.isPlayerAttacking = true;
                            pm.prm.player.animator.SetTrigger("attack_mittelhau");
                        }
                        else if (
                            pm.prm.player.weapon.weaponType == WeaponType.bow ||
                            pm.prm.player.weapon.weaponType == WeaponType.crossbow ||
                            pm.prm.player.weapon.weaponType == WeaponType.shotgun
                            )
                        {
                            // Ranged weapons attack only with ammunition left, no reload running
                            // and no attack already under way. Otherwise the hold starts without a
                            // shot.
                            if (pm.prm.player.remainProjectile > 0 && !pm.prm.player.isProjectileReloading)
                            {
                                if (!pm.prm.player.isPlayerAttacking)
                                {
                                    pm.prm.player.isPlayerAttacking = true;
                                    pm.prm.player.animator.SetTrigger("attack_bow");
                                }
                            }
                        }
                        else if (
                            pm.prm.player.weapon.weaponType == WeaponType.spear
                            )
                        {
                            pm.prm.player.isPlayerAttacking = true;
                            pm.prm.player.animator.SetTrigger("attack_spear");
                        }

                    }
                }
                else
                {
                    if (isHolding)
                    {
                        pm.prm.player.animator.SetBool("holding", false);
                        isHolding = false;
                    }
                }   
            }
            else if(controlType == ControlType.swipe1 || controlType == ControlType.swipe2)
            {
                direction = Direction.None;
                // This runs before this frame's touch handling reads the pointer, so the camera
                // zooms in or out one frame after the hold starts or ends.
                if (!isZoom && isHolding)
                {
                    isZoom = true;
                    pm.cc.HoldZoomIn();
                }
                else if (isZoom && !isHolding)
                {
                    isZoom = false;
                    pm.cc.ReleaseZoomOut();
                }

                // This also skips the keyboard checks further down, so arrow keys and Space do
                // nothing while the pointer is over a Button, the player is dead or the craft
                // panel is open. A release there still ends the touch, without an action.
                if (IsUITouched() || pm.prm.isPlayerDead || pm.pum.isCraftPanelOpend)
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        pm.prm.player.animator.SetBool("holding", false);
                        isHolding = false;
                        isTouching = false;
                    }
                    return;
                }
                // A press that lands on a Button returns above, so no touch ever starts from it.
                if (Input.GetMouseButtonDown(0))
                {
                    touchStartPosition = Input.mousePosition;
                    isTouching = true;
                    touchStartTime = Time.realtimeSinceStartup;
                }
                if (isTouching)
                {
                    // Example: a press at t = 10.00 becomes a hold on the first frame where
                    // realtimeSinceStartup is above 10.25, provided no swipe has ended the touch
                    // first.
                    if(!isHolding && Time.realtimeSinceStartup - touchStartTime > holdingTime)
                    {
                        isHolding = true;
                        pm.prm.player.animator.SetBool("holding", true);
                        // Same weapon-to-trigger mapping as the d-pad branch, except this branch
                        // does not set isPlayerAttacking itself.
                        if(
                            pm.prm.player.weapon.weaponType == WeaponType.fist ||
                            pm.prm.player.weapon.weaponType == WeaponType.dagger ||
                            pm.prm.player.weapon.weaponType == WeaponType.longsword ||
                            pm.prm.player.weapon.weaponType == WeaponType.warhammer
                            )
                        {
                            pm.prm.player.animator.SetTrigger("attack_sword");
                        }
                        else if(
                            pm.prm.player.weapon.weaponType == WeaponType.broadsword ||
                            pm.prm.player.weapon.weaponType == WeaponType.waraxe
                            )
                        {
                            pm.prm.player.animator.SetTrigger("attack_mittelhau");
                        }
                        else if(
                            pm.prm.player.weapon.weaponType == WeaponType.bow ||
                            pm.prm.player.weapon.weaponType == WeaponType.crossbow ||
                            pm.prm.player.weapon.weaponType == WeaponType.shotgun
                            )
                        {
                            if(pm.prm.player.remainProjectile > 0 && !pm.prm.player.isProjectileReloading)
                            {
                                if (!pm.prm.player.isPlayerAttacking)
                                {
                                    pm.prm.player.animator.SetTrigger("attack_bow");
                                }
                            }
                        }
                        else if(
                            pm.prm.player.weapon.weaponType == WeaponType.spear
                            )
                        {
                            pm.prm.player.animator.SetTrigger("attack_spear");
                        }
                        
                    }
                    Vector3 touchEndPosition = Input.mousePosition;
                    // swipeVector points from the current position back to the press point, so its
                    // signs are reversed. Negative x means the pointer moved right, and positive y
                    // means it moved down, since Unity screen y grows upward.
                    float swipeDistance = Vector3.Distance(touchStartPosition, touchEndPosition); Vector3 swipeVector = touchStartPosition - touchEndPosition;
                    // Example: press at (100,100), pointer now at (150,110) gives (-50,-10), so
                    // the horizontal part wins and the direction is Right. When |x| equals |y| the
                    // vertical branch decides, and a zero vector leaves None.
                    if (swipeVector.x < 0)
                    {
                        if (Mathf.Abs(swipeVector.x) > Mathf.Abs(swipeVector.y))
                        {
                            direction = Direction.Right;
                        }
                        else
                        {
                            if (swipeVector.y > 0)
                            {
                                direction = Direction.Down;
                            }
                            else if (swipeVector.y < 0)
                            {
                                direction = Direction.Up;
                            }
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(swipeVector.x) > Mathf.Abs(swipeVector.y))
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            if (swipeVector.y > 0)
                            {
                                direction = Direction.Down;
                            }
                            else if (swipeVector.y < 0)
                            {
                                direction = Direction.Up;
                            }
                        }
                    }

                    

                    if (isHolding)
                    {
                        // Unlike the d-pad branch, swipe mode re-equips the weapon slot's item on
                        // every held frame.
                        pm.prm.SetWeaponOrToolToPlayer(pm.prm.weaponSlot.itemData);
                        //swipe distance가 일정 이상 넘어가면 플레이어 회전
                        if (swipeDistance > minSwipeDistance * 0.5f)
                        {
                            // With minSwipeDistance at 20, the body turns once the pointer is more
                            // than 10 pixels from the press point, at half the player's rotation
                            // duration. This repeats each held frame, so the facing follows the
                            // drag.
                            pm.prm.player.RotateBody(direction, pm.prm.player.rotationDuration * 0.5f, hasDirection: true, excuteCallback: true);
                        }
                        // Releasing after a hold only ends it. No tap or swipe action is sent.
                        if (Input.GetMouseButtonUp(0))
                        {
                            pm.prm.player.animator.SetBool("holding", false);
                            isHolding = false;
                            isTouching = false;
                        }
                    }
                    else if (swipeDistance > minSwipeDistance)                    
                    {
                        // The swipe fires mid-drag as soon as the distance passes 20 pixels,
                        // without waiting for release. Clearing isTouching makes the rest of that
                        // drag count for nothing until the next press. A distance above 20 means a
                        // non-zero vector, which always sets a direction, so the initial SwipeDown
                        // is only a starting value.
                        TouchInput input = TouchInput.SwipeDown;
                        if (direction == Direction.Up)
                        {
                            input = TouchInput.SwipeUp;
                        }
                        else if (direction == Direction.Right)
                        {
                            input = TouchInput.SwipeRight;
                        }
                        else if (direction == Direction.Down)
                        {
                            input = TouchInput.SwipeDown;
                        }
                        else if (direction == Direction.Left)
                        {
                            input = TouchInput.SwipeLeft;
                        }
                        pm.prm.player.Action(input);
                        pm.prm.player.animator.SetBool("holding", false);
                        isHolding = false;
                        isTouching = false;
                    }
                    else
                    {
                        // A tap needs the release to come within 0.25 seconds of the press and
                        // within 20 pixels of the press point.
                        if (Input.GetMouseButtonUp(0))
                        {
                            pm.prm.player.animator.SetBool("holding", false);
                            isHolding = false;
                            isTouching = false;
                            pm.prm.player.Action(TouchInput.Tap);
                        }
                    }
                }
                // The keyboard checks run in swipe modes on every frame not cut short above,
                // whether or not a touch is active. The d-pad mode has no keyboard input here.
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    pm.prm.player.Action(TouchInput.SwipeUp);
                }
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    pm.prm.player.Action(TouchInput.SwipeRight);
                }
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    pm.prm.player.Action(TouchInput.SwipeDown);
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    pm.prm.player.Action(TouchInput.SwipeLeft);
                }
                if(Input.GetKeyDown(KeyCode.Space))
                {
                    pm.prm.player.Action(TouchInput.Tap);
                }
            }
        }

        /// <summary>
        /// Casts the pointer position through every raycaster known to the current EventSystem and
        /// reports whether any hit object carries a Button. A scene needs an EventSystem for this
        /// to run.
        /// </summary>
        private bool IsUITouched()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);
            for (int i = 0; i < raycastResults.Count; i++)
            {
                // Only a Button on the hit object itself counts. Hits on a Button's child graphic
                // or on plain panels, images or text do not block gameplay input.
                if (raycastResults[i].gameObject.GetComponent<Button>() != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
