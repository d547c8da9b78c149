// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour): plain working version of what the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static Object Instantiate(Object original) { return Instantiate(original, null); }
        public static Object Instantiate(Object original, Transform parent)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return (Object)original.MemberwiseClone();
            var map = new Dictionary<Object, Object>();
            var clone = GameObject.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            if (parent != null)
                clone.transform.SetParent(parent, false);
            clone.Activate();
            return original is Component ? map[original] : clone;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.IsInitOnly)
                        continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : value;
            if (value is Events.UnityEventBase e)
                return e.Clone(target => (Object)Remap(target, map));
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        /// <summary>
        /// With a delay of zero the destruction runs in this frame's timer pass and then at end of
        /// frame, so a Destroy called after that pass (in LateUpdate, OnGUI or an end-of-frame
        /// routine) takes effect only in the next frame; Unity always finishes a destroy before
        /// rendering the current frame.
        /// </summary>
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj != null)
                PlayerLoop.Schedule(Time.time + t, () => PlayerLoop.AtEndOfFrame(() => DestroyImmediate(obj)));
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
                go.DestroyHierarchy();
            else if (obj is Component c && !(obj is Transform) && c != null)
                c.gameObject.RemoveComponent(c);
            else if (obj != null)
                obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub, which has no scenes to load; in Unity it keeps the target's
        /// root object alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            // Every object here starts with a RectTransform in component slot zero, which the
            // transform property casts to Transform; in Unity a new GameObject gets a plain
            // Transform.
            Attach(new RectTransform());
            foreach (var type in components)
                AddComponent(type);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && !_asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        private bool _asset;

        // Stand-in only: a prefab asset, which never wakes itself; its clones (Instantiate) are scene objects.
        public static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name) { _asset = true };
            foreach (var type in components)
                prefab.AddComponent(type);
            return prefab;
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
                return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            ActivationChanged(was);
        }

        internal void ActivationChanged(bool was)
        {
            if (was == activeInHierarchy)
                return;
            if (activeInHierarchy)
                Activate();
            else
                foreach (var go in SelfAndDescendants().Where(g => g == this || g.activeSelf).ToList())
                    foreach (var behaviour in go.Components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                        behaviour.Disable();
        }

        internal void Activate()
        {
            var objects = SelfAndDescendants().Where(g => g.activeInHierarchy).ToList();
            foreach (var go in objects)
                foreach (var c in go.Components.OfType<Behaviour>().ToList())
                    c.Awaken();
            foreach (var go in objects)
                foreach (var c in go.Components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                    c.Enable();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.Children.ToList())
                foreach (var go in child.gameObject.SelfAndDescendants())
                    yield return go;
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer, _activeSelf = source._activeSelf };
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.CopyFrom(source.transform);
            foreach (var c in source.Components.Skip(1))
                map[c] = clone.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.Children)
                CloneHierarchy(child.gameObject, map).transform.SetParentQuiet(clone.transform);
            return clone;
        }

        private Component Attach(Component c)
        {
            c.owner = this;
            Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (var require in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is Behaviour b && activeInHierarchy)
            {
                b.Awaken();
                if (b.enabled)
                    b.Enable();
            }
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b && b.enabled && activeInHierarchy)
                b.Disable();
            (c as MonoBehaviour)?.Destroyed();
            Components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyHierarchy()
        {
            if (destroyed)
                return;
            bool was = activeInHierarchy;
            _activeSelf = false;
            ActivationChanged(was);
            foreach (var go in SelfAndDescendants().ToList())
            {
                foreach (var c in go.Components.OfType<MonoBehaviour>().ToList())
                    c.Destroyed();
                foreach (var c in go.Components)
                    c.destroyed = true;
                go.destroyed = true;
                All.Remove(go);
            }
            transform.SetParentQuiet(null);
        }

        public Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }
        public Component GetComponent(string type) { return Components.FirstOrDefault(c => c.GetType().Name == type); }
        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            // Parents are searched whether or not their GameObjects are active, so a component on
            // an inactive object can be returned; Unity's GetComponentInParent by default returns
            // only components on active GameObjects.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var root = All.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                var found = root == null ? null : root.transform.Find(parts[1]);
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(owner.GetComponentsInChildren<T>()); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awake, started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled)
                    return;
                _enabled = value;
                if (owner != null && owner.activeInHierarchy && awake)
                {
                    if (value) Enable(); else Disable();
                }
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && owner != null && owner.activeInHierarchy; } }

        internal void Awaken()
        {
            if (awake)
                return;
            awake = true;
            PlayerLoop.Message(this, "Awake");
        }
        internal virtual void Enable()
        {
            PlayerLoop.Register(this);
            PlayerLoop.Message(this, "OnEnable");
        }
        internal virtual void Disable()
        {
            PlayerLoop.Message(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void Disable()
        {
            base.Disable();
            if (!owner.activeInHierarchy)
                StopAllCoroutines();
        }
        internal void Destroyed()
        {
            if (awake && !destroyed)
                PlayerLoop.Message(this, "OnDestroy");
            StopAllCoroutines();
            CancelInvoke();
        }

        public static void print(object message) { Debug.Log(message); }

        /// <summary>
        /// Neither overload checks that the GameObject is active, so a routine starts even on an
        /// inactive object, where Unity logs an error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = PlayerLoop.FindMethod(GetType(), methodName);
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutines(this, c => c.Routine == routine); }
        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, c => c.MethodName == methodName); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoop.CancelInvokes(this, null); }
    }
}
