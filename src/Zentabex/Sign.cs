using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// A sign keeps a title and a message and shows them over itself when read.
    /// </summary>
    public class Sign : FieldThing
    {
        public string title;
        public string message;
        public Vector3 hudOffset;
        public MessageHUD messageHUD;

        public void Init(string _title, string _message)
        {
            title = _title;
            message = _message;
        }

        public void Notice(string _title, string _message)
        {
            if (messageHUD == null)
            {
                messageHUD = pm.pum.MakeMessageHUD(gameObject.transform, _title, _message, hudOffset, false);
            }
            else
            {
                messageHUD.UpdateMessageUI(_title, _message);
            }
        }
    }
}
