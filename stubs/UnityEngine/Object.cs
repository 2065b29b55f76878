// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, Behaviour, MonoBehaviour,
// ScriptableObject): plain managed objects; a destroyed object compares equal to null like Unity's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
        string m_Name;

        public virtual string name { get => m_Name ?? ""; set => m_Name = value; }
        public int GetInstanceID() => m_InstanceId;
        public override int GetHashCode() => m_InstanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object CloneObject() { var o = (Object)MemberwiseClone(); o.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId); return o; }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) PlayerLoop.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { var g = target as GameObject ?? (target as Component)?.gameObject; if (g != null) PlayerLoop.Persistent.Add(g.transform.root.gameObject); }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var copy = Instantiate(original);
            var t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) t.SetParent(parent, worldPositionStays);
            return copy;
        }
        public static Object Instantiate(Object original)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.Clone(null, go.name + "(Clone)");
            if (original is Component c) { var g = c.gameObject.Clone(null, c.gameObject.name + "(Clone)"); return g.GetComponent(c.GetType()); }
            var copy = original.CloneObject();
            copy.m_Destroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindFirstObjectByType<T>() where T : Object => (T)PlayerLoop.Live(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => PlayerLoop.Live(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(PlayerLoop.Live(typeof(T), false).Cast<T>(), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => Sorted(PlayerLoop.Live(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>(), sortMode);
        static T[] Sorted<T>(IEnumerable<T> items, FindObjectsSortMode mode) where T : Object => mode == FindObjectsSortMode.InstanceID ? items.OrderBy(o => o.GetInstanceID()).ToArray() : items.ToArray();
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_Active = true;
        internal Transform m_Transform;
        public Transform transform => m_Transform;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        /// <summary>
        /// Always the active scene in this stub, unlike Unity, which gives the scene the object
        /// actually belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = CreateTransform(components);
            m_Components.Add(transform);
            transform.m_GameObject = this;
            PlayerLoop.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        static Transform CreateTransform(Type[] components)
        {
            foreach (var t in components) if (typeof(Transform).IsAssignableFrom(t)) return (Transform)Activator.CreateInstance(t, true);
            return new Transform();
        }

        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool before = activeInHierarchy;
            m_Active = value;
            PlayerLoop.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (typeof(UI.INeedsRectTransform).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type)) EnsureRectTransform();
            // No RequireComponent dependencies are added and DisallowMultipleComponent is not
            // checked, unlike Unity, which adds required components and refuses a second
            // disallowed one.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            PlayerLoop.ComponentAdded(c);
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.Walk().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        /// <summary>
        /// Inactive ancestors are searched too, unlike Unity, which by default returns only
        /// components on active objects.
        /// </summary>
        public T GetComponentInParent<T>() { for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; } return default; }
        /// <summary>
        /// includeInactive is ignored and components of inactive ancestors are always included,
        /// unlike Unity, which leaves them out unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { var list = new List<T>(); for (var t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>()); return list.ToArray(); }
        public bool CompareTag(string tag) => this.tag == tag;
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        /// <summary>Calls the named method on every script of the object; with RequireReceiver, no receiver is an error.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed && PlayerLoop.Find(mb.GetType(), methodName) != null) { received = true; PlayerLoop.Send(mb, methodName, value); }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in PlayerLoop.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return PlayerLoop.Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        /// <summary>
        /// A tag that is not defined just gives null here, unlike Unity, which throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag) => PlayerLoop.Objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        internal GameObject Clone(Transform parent, string newName)
        {
            var g = new GameObject(newName, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { layer = layer, tag = tag, m_Active = m_Active };
            g.transform.CopyFrom(transform);
            foreach (var c in m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                // MemberwiseClone is shallow, so reference-type fields such as lists and arrays
                // stay shared between original and copy, unlike Unity's Instantiate, which gives
                // the copy its own duplicated serialized values.
                var copy = (Component)c.CloneObject();
                copy.ResetForClone(g);
                g.m_Components.Add(copy);
            }
            foreach (var child in transform.Children.ToArray()) child.gameObject.Clone(g.transform, child.gameObject.name);
            if (parent != null) g.transform.SetParent(parent, false);
            foreach (var c in g.m_Components.ToArray()) if (!(c is Transform)) PlayerLoop.ComponentAdded(c);
            return g;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name ?? base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        internal virtual void ResetForClone(GameObject owner) { m_GameObject = owner; m_Destroyed = false; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; PlayerLoop.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnabled;
        internal int m_Order;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Awoken = m_Started = m_OnEnabled = false;
            typeof(MonoBehaviour).GetField(nameof(m_Coroutines), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this, new List<Coroutine>());
        }
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.Send(o, "Awake", null);
            PlayerLoop.Send(o, "OnEnable", null);
            return o;
        }
    }

    public partial class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }
}
