// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        // Objects outside scenes (assets, configs), held weakly so that unused ones can go.
        private static readonly List<WeakReference<Object>> s_Assets = new List<WeakReference<Object>>();
        private static int s_PruneAt = 1024;
        private string m_Name = "";
        internal bool m_Doomed;
        internal bool m_Destroyed;

        public Object()
        {
            if (this is GameObject || this is Component) return;
            s_Assets.Add(new WeakReference<Object>(this));
            if (s_Assets.Count >= s_PruneAt)
            {
                s_Assets.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_Destroyed);
                s_PruneAt = Math.Max(1024, s_Assets.Count * 2);
            }
        }

        public string name
        {
            get { return this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }

        // As in Unity, a destroyed object compares equal to null.
        private static bool Same(Object x, Object y)
        {
            if ((object)x == null) return (object)y == null || y.m_Destroyed;
            if ((object)y == null) return x.m_Destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y) { return Same(x, y); }
        public static bool operator !=(Object x, Object y) { return !Same(x, y); }
        public override bool Equals(object other) { return (other == null || other is Object) && Same(this, other as Object); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Unity prints the type's full name, as in "Cube (UnityEngine.GameObject)", while this
        /// stub prints only the short type name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        // Deferred to the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if ((object)obj != null) EngineLoop.Queue(obj);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored, so results come in the order their GameObjects were created,
            // while Unity sorts by instance ID when asked with InstanceID.
            var found = new List<T>();
            foreach (GameObject go in GameObject.s_All)
                if (go.activeInHierarchy) go.Collect(found);
            return found.ToArray();
        }

        internal static T[] FindAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.s_All) go.Collect(found);
            s_Assets.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_Destroyed);
            foreach (WeakReference<Object> w in s_Assets)
                if (w.TryGetTarget(out Object o) && o is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { m_GameObject = this };
            m_Components.Add(transform);
            s_All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            if (activeInHierarchy) EngineLoop.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!m_Components.Exists(c => r.m_Type0.IsInstanceOfType(c))) AddComponent(r.m_Type0);
            var added = (Component)Activator.CreateInstance(componentType, true);
            added.m_GameObject = this;
            m_Components.Add(added);
            if (added is MonoBehaviour b) EngineLoop.Register(b);
            return added;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        internal void Collect<T>(List<T> found) where T : Object
        {
            if (this is T self) found.Add(self);
            foreach (Component c in m_Components)
                if (c is T t) found.Add(t);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
    }

    // Parenting carries positions only; rotation and scale are the object's own.
    public class Transform : Component
    {
        private Vector3 m_LocalPosition;
        private Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public Transform parent { get { return m_Parent; } }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
            set { m_LocalPosition = m_Parent == null ? value : value - m_Parent.position; }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            Detach();
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            if (worldPositionStays) position = world;
            if (gameObject.activeInHierarchy) EngineLoop.AwakeTree(gameObject);
        }

        internal void Detach()
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var created = (T)Activator.CreateInstance(typeof(T), true);
            EngineLoop.Send(created, EngineLoop.AwakeMessage);
            return created;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
