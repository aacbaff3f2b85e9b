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

        public bool CompareTag(string tag) => _gameObject != null && _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject != null ? _gameObject.GetComponent<T>() : default;
        public Component GetComponent(Type type) => _gameObject?.GetComponent(type);
        public Component GetComponent(string type) => _gameObject?.GetComponent(type);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject != null ? _gameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];

        public void SendMessage(string methodName) => _gameObject?.SendMessage(methodName);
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
