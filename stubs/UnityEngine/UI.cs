// Stand-in for Unity's UI, events and event-system packages (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems). Nothing is drawn: Text, Image, Slider and GridLayoutGroup keep their
// values; Button runs its onClick listeners; the event system finds no UI under the pointer, so
// clicks come through onClick, which the host invokes by the button's name.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>() ?? gameObject.AddComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        float current;
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class GridLayoutGroup : Behaviour
    {
        public int constraintCount = 2;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        static EventSystem instance;
        public static EventSystem current => instance == null ? instance = new GameObject("EventSystem").AddComponent<EventSystem>() : instance;

        /// <summary>Nothing is drawn here, so no UI element is ever under the pointer.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
