using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    /// <summary>
    /// A floating text over its target (damage, critical, short notes) that goes away after its
    /// life time.
    /// </summary>
    public class CanvasMessageHudScript : MonoBehaviour
    {
        public Text messageText;
        public Transform target;
        public Vector3 offset;
        public float lifeTime = 1f;

        public void Init(Transform _target, string message, Color color, Vector3 localOffset)
        {
            target = _target;
            offset = localOffset;
            messageText.text = message;
            messageText.color = color;
            Destroy(gameObject, lifeTime);
        }

        void LateUpdate()
        {
            if (target != null)
            {
                transform.position = target.position + offset;
            }
        }
    }
}
