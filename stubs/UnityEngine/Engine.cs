// Stand-in for the Unity engine's player loop, which the host (the example, the tests) drives:
// the object registry, the life cycle (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnDisable, OnDestroy), coroutines, Invoke, deferred Destroy, Instantiate's copy, scene loading
// through registered builders, trigger contacts and animation events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static List<Component> loading;
        static string pendingScene;
        static float fixedTime;

        public static int frameCount { get; private set; }
        public static string SceneName { get; private set; } = "";

        /// <summary>Forgets every object, scene and timer: a fresh player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.Components) c.destroyed = true;
            }
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); scenes.Clear(); contacts.Clear();
            loading = null; pendingScene = null; SceneName = ""; frameCount = 0; fixedTime = 0;
            Errors.Clear();
            Time.Reset();
            Input.Clear();
            Resources.Clear();
            PlayerPrefs.Reload();
        }

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        /// <summary>Destroys the scene's objects but the kept ones and runs the scene's builder; the
        /// built objects wake up together once it returns, as a loaded scene does.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action builder)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.kept && !g.isAsset).ToList()) DestroyNow(go);
            destroys.RemoveAll(d => !d.obj);
            SceneName = name;
            var built = new List<Component>();
            loading = built;
            try { builder(); }
            finally { loading = null; }
            foreach (Component c in built) if (c is MonoBehaviour mb && !mb.destroyed) Placeholders.Fill(mb);
            foreach (Component c in built) if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Marks a GameObject as an asset (a prefab): outside the scene, asleep, copied by Instantiate.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.isAsset = true;
            return go;
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void RunFrame(float seconds)
        {
            frameCount++;
            Time.Advance(seconds);
            foreach (MonoBehaviour mb in Live().Where(m => !m.started).ToList())
            {
                if (!Alive(mb)) continue;
                mb.started = true;
                object r = Call(mb, "Start", null);
                if (r is IEnumerator e) StartCoroutine(mb, e, null);
            }
            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Triggers();
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Animator.Tick(Time.deltaTime, seconds);
            Broadcast("LateUpdate");
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            Input.Clear();
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                LoadScene(s);
            }
        }

        // ---- registry ----
        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactiveAndAssets)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (go.destroyed || (!includeInactiveAndAssets && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.Components.ToList()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        static IEnumerable<MonoBehaviour> Live()
            => SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<MonoBehaviour>())
                .Where(m => m.enabled && !m.destroyed).ToList();
        static bool Alive(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void Keep(Object obj)
        {
            GameObject go = obj is Component c ? c.gameObject : (GameObject)obj;
            // DontDestroyOnLoad on a child marks its whole root as kept here. Unity keeps only
            // root GameObjects and warns for a child, which is then unloaded with its scene.
            go.transform.root.gameObject.kept = true;
        }

        // ---- life cycle ----
        static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in Live())
                if (Alive(mb) && mb.started) Call(mb, method, null);
        }

        internal static Component Create(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            return c;
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (loading != null) { loading.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Placeholders.Fill(mb);
                Call(mb, "Awake", null);
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            if (loading != null) { loading.AddRange(go.GetComponentsInChildren<MonoBehaviour>()); return; }
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>()) if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable", null);
                coroutines.RemoveAll(c => c.Owner == mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.enabled) Wake(mb);
            else if (mb.awoken) Call(mb, "OnDisable", null);
        }

        // ---- reflection calls ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a method by name, with no argument or the given one; null when there is none.</summary>
        internal static object Call(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try { return m.Invoke(c, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Report(e.InnerException);
                return null;
            }
        }

        /// <summary>Every exception a script threw; the engine logs it and goes on, as the player does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void SendMessage(GameObject go, string method, object value)
        {
            foreach (MonoBehaviour mb in go.Components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) Call(mb, method, value);
        }

        // ---- coroutines and Invoke ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, MethodName = methodName };
            co.Stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.Owner == owner && which(c)).ToList())
            {
                c.Done = true;
                coroutines.Remove(c);
            }
        }

        static void Step(Coroutine co)
        {
            co.SteppedFrame = frameCount;
            co.Waiting = null;
            while (!co.Done && co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.Stack.Clear(); break; }
                if (!more)
                {
                    co.Stack.Pop();
                    continue;
                }
                if (co.Done) return;
                switch (top.Current)
                {
                    case IEnumerator nested: co.Stack.Push(nested); continue;
                    case Coroutine other: co.Waiting = () => other.Done; return;
                    case WaitForSeconds w: float at = Time.time + w.Seconds; co.Waiting = () => Time.time >= at; return;
                    case WWW www: co.Waiting = () => www.isDone; return;
                    // Any other yielded value, WaitForEndOfFrame and WaitForFixedUpdate included,
                    // resumes on the next frame after Update. Unity resumes those at the end of
                    // the current frame or after the next FixedUpdate.
                    default: return;
                }
            }
            co.Done = true;
            coroutines.Remove(co);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.Done || co.SteppedFrame >= frameCount) continue;
                if (co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy) { co.Done = true; coroutines.Remove(co); continue; }
                if (co.Waiting == null || co.Waiting()) Step(co);
            }
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && i.method == method);

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList())
            {
                invokes.Remove(i);
                if (!i.mb.destroyed && i.mb.gameObject.activeInHierarchy) Call(i.mb, i.method, null);
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            // Destroying a prefab asset removes it at once here. Unity refuses Destroy on an
            // asset, logs an error and leaves it in place, deleting assets only through
            // DestroyImmediate with allowDestroyingAssets.
            if (obj is GameObject g && g.isAsset) { DestroyNow(g); return; }
            destroys.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.Components.ToList()) Kill(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                Kill(c);
                c.gameObject.Detach(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken) Call(mb, "OnDestroy", null);
                coroutines.RemoveAll(x => x.Owner == mb);
                invokes.RemoveAll(x => x.mb == mb);
            }
            c.destroyed = true;
        }

        // ---- Instantiate: copy a hierarchy, remapping references inside it ----
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.active = source.active;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            var made = map.Values.OfType<MonoBehaviour>().ToList();
            if (loading != null) loading.AddRange(made);
            else foreach (MonoBehaviour mb in made) if (mb.gameObject.activeInHierarchy && !mb.awoken) Wake(mb);
            return original is Component ? map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            map[source.transform] = go.transform;
            foreach (Component c in source.Components.Skip(1))
            {
                Component n = Create(c.GetType());
                go.AttachCopy(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.parentTransform = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engineOwn = t.Assembly == typeof(Engine).Assembly;
                    // Only what the engine serializes is copied; the rest is the clone's own (runtime
                    // listeners, caches), as the engine leaves them.
                    if (!engineOwn && !Placeholders.Serialized(f) || !Placeholders.Serializable(f.FieldType)) continue;
                    if (f.Name == "children" || f.Name == "parentTransform" || f.Name == "awoken" || f.Name == "started") continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                if (a.Rank > 1) return null;
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList list && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in list) n.Add(CopyValue(e, map));
                return n;
            }
            if (t.IsSerializable && !(v is Delegate) && !t.IsGenericType)
            {
                object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && Placeholders.Serializable(f.FieldType)) f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }

        // ---- trigger contacts: unit boxes at the transforms' positions ----
        static void Triggers()
        {
            var colliders = FindAll(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
                foreach (Collider other in colliders)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject) continue;
                    Vector3 d = trigger.transform.position - other.transform.position;
                    if (Math.Abs(d.x) >= 1 || Math.Abs(d.y) >= 1 || Math.Abs(d.z) >= 1) continue;
                    now.Add((trigger, other));
                    // Only OnTriggerEnter is sent, on the first overlapping step, and no Rigidbody
                    // is needed. Unity also sends OnTriggerStay and OnTriggerExit, and raises
                    // trigger events only when one of the pair has a Rigidbody.
                    if (!contacts.Contains((trigger, other)))
                    {
                        if (!trigger.destroyed) SendMessage(trigger.gameObject, "OnTriggerEnter", other);
                        if (!other.destroyed && !other.isTrigger) SendMessage(other.gameObject, "OnTriggerEnter", trigger);
                    }
                }
            contacts.Clear();
            contacts.UnionWith(now);
        }
    }
}
