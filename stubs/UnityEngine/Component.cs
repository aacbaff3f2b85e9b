// Stand-in for Unity's Component and Behaviour: the link to the GameObject, look-ups through it,
// and the enabled flag (OnEnable/OnDisable are delivered by EngineLoop, Loop.cs).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        // player-loop bookkeeping (Loop.cs); never copied by Instantiate
        internal bool _awoken;
        internal bool _started;
        internal bool _enableDelivered;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?._transform;

        internal override string GetNameInternal() => _gameObject != null ? _gameObject.name : base.GetNameInternal();
        internal override void SetNameInternal(string value)
        {
            if (_gameObject != null) _gameObject.name = value; else base.SetNameInternal(value);
        }

        /// <summary>Whether the loop treats this component as switched on (Behaviour.enabled; plain Components always are).</summary>
        internal virtual bool EnabledSelf => true;

        public string tag
        {
            get => _gameObject?.tag;
            set { if (_gameObject != null) _gameObject.tag = value; }
        }

        public bool CompareTag(string tag) => _gameObject != null && _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject != null ? _gameObject.GetComponent<T>() : default;
        public Component GetComponent(Type type) => _gameObject?.GetComponent(type);
        public Component GetComponent(string type) => _gameObject?.GetComponent(type);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => _gameObject != null ? _gameObject.GetComponents<T>() : new T[0];
        public Component[] GetComponents(Type type) => _gameObject?.GetComponents(type) ?? new Component[0];
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject != null ? _gameObject.GetComponentInChildren<T>(includeInactive) : default;
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => _gameObject?.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject != null ? _gameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => _gameObject?.GetComponentsInChildren(type, includeInactive) ?? new Component[0];
        public T GetComponentInParent<T>() => _gameObject != null ? _gameObject.GetComponentInParent<T>() : default;
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject != null ? _gameObject.GetComponentInParent<T>(includeInactive) : default;
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject != null ? _gameObject.GetComponentsInParent<T>(includeInactive) : new T[0];

        public void SendMessage(string methodName) => _gameObject?.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject?.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject?.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject?.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => _gameObject?.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => _gameObject?.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => _gameObject?.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => _gameObject?.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => _gameObject?.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        internal override bool EnabledSelf => _enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineLoop.RefreshEnabled(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;
    }
}
