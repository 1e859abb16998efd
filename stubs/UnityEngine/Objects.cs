// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform. Destroyed objects compare equal to null as in the engine; the life
// cycle, coroutines and frames are run by Engine (Engine.cs), which the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int instanceId = ++lastId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object obj) => Engine.Keep(obj);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Instantiate(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Instantiate(original, position, rotation, parent);
        public static T FindObjectOfType<T>() where T : Object => Engine.FindAll(typeof(T), false).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T), false).OfType<T>().ToArray();
        public static Object FindObjectOfType(Type type) => Engine.FindAll(type, false).FirstOrDefault();
        public static Object[] FindObjectsOfTypeAll(Type type) => Resources.FindObjectsOfTypeAll(type);
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;
        internal bool kept;

        /// <summary>
        /// Tag is a plain field in this stub, so any string can be stored; Unity throws when a tag
        /// that is not defined in the project is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { owner = this });
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && !isAsset && active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal IReadOnlyList<Component> Components => components;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Engine.Create(type);
            c.owner = this;
            if (c is RectTransform rect)
            {
                // A RectTransform is the object's transform: it takes the plain one's place.
                rect.Replace(transform);
                components[0] = rect;
            }
            else components.Add(c);
            Engine.Added(c);
            return c;
        }
        internal void AttachCopy(Component c) { c.owner = this; components.Add(c); }
        internal void Detach(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.active)) return;
            list.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform.children.ToList()) Collect(child.gameObject, list, includeInactive);
        }

        public void SendMessage(string methodName, object value = null) => Engine.SendMessage(this, methodName, value);

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag; Unity throws for such a tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner?.name; set => owner.name = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner != null && owner.activeInHierarchy) Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
            => Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, methodName, null), methodName);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, c => c == routine);
        public void StopCoroutine(string methodName) => Engine.StopCoroutine(this, c => c.MethodName == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutine(this, c => true);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform is null || parentTransform.destroyed ? null : parentTransform;
            set => SetParent(value);
        }
        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                Vector3 p = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                Vector3 s = parent.lossyScale;
                localPosition = new Vector3(s.x != 0 ? p.x / s.x : 0, s.y != 0 ? p.y / s.y : 0, s.z != 0 ? p.z / s.z : 0);
            }
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            bool now = gameObject.activeInHierarchy;
            if (!was && now) Engine.Activate(gameObject);
            else if (was && !now) Engine.Deactivate(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        internal void Replace(Transform plain)
        {
            localPosition = plain.localPosition;
            localRotation = plain.localRotation;
            localScale = plain.localScale;
            parentTransform = plain.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(plain)] = this;
            foreach (Transform child in plain.children) child.parentTransform = this;
            children.AddRange(plain.children);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal Func<bool> Waiting;
        internal int SteppedFrame = -1;
        internal bool Done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// The header text is dropped in this stub; Unity's HeaderAttribute keeps it in its header
    /// field for the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
