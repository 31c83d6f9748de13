// Stand-in for the Unity engine's object model: Object (with Unity's null semantics), GameObject,
// Component, Behaviour and MonoBehaviour. Messages (Awake, OnEnable, Start, Update, OnDisable,
// OnDestroy) are found by reflection and called as the engine calls them; EngineLoop runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }

        /// <summary>Destroys at once (the engine waits for the end of the frame). Null is ignored.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => m_Destroyed = true;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.m_Destroyed;
            if (y is null) return x.m_Destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;
        public override bool Equals(object other) => (other is Object || other == null) && this == (Object)other;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_ActiveSelf = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            m_Components.Add(rt);
            s_All.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            SyncTree(transform);
        }

        // Brings every behaviour under t in line with its object's new active state.
        internal static void SyncTree(Transform t)
        {
            foreach (Component c in t.gameObject.m_Components.ToArray())
                (c as Behaviour)?.Sync();
            foreach (Transform child in t.m_Children.ToArray())
                SyncTree(child);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Behaviour b)
            {
                Behaviour.s_All.Add(b);
                b.Sync();
            }
            return c;
        }

        public Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, true, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, false, true);
            return found.ToArray();
        }

        // Self first (always searched, as in Unity), then children depth first; an inactive child
        // hides its whole branch.
        static bool Collect<T>(Transform t, bool includeInactive, List<T> found, bool firstOnly, bool self = false)
        {
            if (!self && !includeInactive && !t.gameObject.activeInHierarchy) return false;
            foreach (Component c in t.gameObject.m_Components)
                if (c is T x) { found.Add(x); if (firstOnly) return true; }
            foreach (Transform child in t.m_Children)
                if (Collect(child, includeInactive, found, firstOnly)) return true;
            return false;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; !(t is null); t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.m_Components)
                        if (c is T x) return x;
            return default;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in m_Components.ToArray()) Destroy(c);
            transform.m_Parent?.m_Children.Remove(transform);
            transform.m_Parent = null;
            transform.m_Destroyed = true;
            s_All.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (this is Transform) return; // the engine refuses to destroy a Transform on its own
            m_GameObject.m_Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        internal static readonly List<Behaviour> s_All = new List<Behaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        bool m_Enabled = true;
        internal bool m_Awoken, m_Live, m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; Sync(); }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;

        // Awake once the object is first active; OnEnable/OnDisable whenever "active and enabled" flips.
        internal void Sync()
        {
            if (m_Destroyed) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Send("Awake");
                if (m_Destroyed) return;
                active = gameObject.activeInHierarchy;
            }
            if (!active && this is MonoBehaviour mb) mb.StopAllCoroutines();
            bool live = active && m_Enabled;
            if (live == m_Live) return;
            m_Live = live;
            Send(live ? "OnEnable" : "OnDisable");
        }

        /// <summary>Calls the named message if this type declares one (most derived wins); exceptions are logged.</summary>
        internal object Send(string message)
        {
            Type type = GetType();
            if (!s_Messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Messages[(type, message)] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal override void DestroyNow()
        {
            if (m_Live) { m_Live = false; Send("OnDisable"); }
            if (m_Awoken) Send("OnDestroy");
            (this as MonoBehaviour)?.StopAllCoroutines();
            s_All.Remove(this);
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the first step at once; null (with an error logged) when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Coroutine.s_All.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutine.s_All)
                if (c.m_Owner == this) c.m_Done = true;
        }
    }
}
