// Stand-in for Unity's GameObject: a named node with a Transform and components, an active flag,
// component look-ups and SendMessage. Awake/OnEnable/OnDisable delivery lives in Loop.cs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _constructing;      // set while Instantiate builds a copy: no messages yet
        internal bool _dontDestroyOnLoad;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool constructing)
        {
            this.name = name;
            _constructing = constructing;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineLoop.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            // Any string is accepted here. Unity throws when the tag is not defined in the
            // project.
            set => _tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => _tag == tag;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed) return false;
                var p = _transform._parent;
                return p == null || p._gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            EngineLoop.RefreshActivation(this);
        }

        // ---- components ---------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a concrete Component type");
                return null;
            }
            if (componentType == typeof(Transform)) return _transform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);

            var c = (Component)Activator.CreateInstance(componentType, true);
            return AttachComponent(c);
        }

        internal Component AttachComponent(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (!_constructing && activeInHierarchy) EngineLoop.ActivateComponent(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t && !c._destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (type.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in _components)
                if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components)
                if (c is T t && !c._destroyed) list.Add(t);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(this, typeof(T), includeInactive, list, false);
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }

        static bool CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) return false;
            foreach (var c in go._components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                {
                    into.Add(c);
                    if (firstOnly) return true;
                }
            }
            foreach (var child in go._transform._children)
                if (CollectInChildren(child._gameObject, type, includeInactive, into, firstOnly) && firstOnly) return true;
            return false;
        }

        // ---- messages by name ---------------------------------------------------------------------

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        /// <summary>Calls the method (any visibility, with the value or no argument) on every component here.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Components are reached even when this object is inactive. Unity sends no messages to
            // inactive GameObjects.
            foreach (var c in _components.ToArray())
                if (!c._destroyed && c._gameObject == this) received |= EngineLoop.SendByName(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
