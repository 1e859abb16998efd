/*
 * Speech bubble over a target. Init and UpdateMessageUI show the title and message and restart a
 * lifeTime countdown measured in real time. LateUpdate hides the container once the countdown runs
 * out, unless always-on is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Zentabex
{
    public class MessageHUD : MonoBehaviour
    {
        public Transform target;
        public Vector3 worldOffset;
        public Vector3 screenOffset;

        public Transform messageContainer;

        public Text titleText;
        public Text messageText;

        public bool isActive;
        public float lifeTime;
        private float deactiveTime;
        private bool isAlwaysOn;

        public void Init(Transform _target, string _titleText, string _messageText, bool _isAlwaysOn)
        {
            target = _target;
            isAlwaysOn = _isAlwaysOn;
            UpdateMessageUI(_titleText, _messageText);
            SetMessageHudActive(true);
        }

        void LateUpdate()
        {
            if (isAlwaysOn != true)
            {
                // realtimeSinceStartup ignores timeScale, so pausing the game neither holds the
                // bubble open nor closes it early.
                if (isActive == true && deactiveTime < Time.realtimeSinceStartup)
                {
                    SetMessageHudActive(false);
                }
            }
        }

        void SetMessageHudActive(bool value)
        {
            isActive = value;
            messageContainer.gameObject.SetActive(value);

            if (value == true)
            {
                // Each show pushes the deadline out. With lifeTime 3, a message at 10 seconds
                // hides at 13, and a new message at 12 moves that to 15.
                deactiveTime = Time.realtimeSinceStartup + lifeTime;
            }
        }

        public void UpdateMessageUI(string _titleText, string _messageText)
        {
            SetMessageHudActive(true);

            // An empty title hides the title object while the message still shows.
            if (_titleText.Equals(string.Empty))
            {
                titleText.gameObject.SetActive(false);
            }
            else
            {
                titleText.gameObject.SetActive(true);
            }

            titleText.text = _titleText;
            messageText.text = _messageText;
        }

        public void SetAlwaysOn(bool value)
        {
            isAlwaysOn = value;

            // Turning always-on off leaves the bubble visible until the current deadline passes.
            if (isAlwaysOn)
            {
                SetMessageHudActive(true);
            }
        }

        public void DestroyMessageHUD()
        {
            Debug.Log("DestroyMessageHUD()");
            Destroy(this.gameObject);
        }
    }
}
