// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: components on a GameObject, and
// the lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationQuit) found by reflection and sent by the EngineLoop as Unity's player loop would.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        internal void Bind(GameObject owner) => _gameObject = owner;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (Destroyed)
                return;
            // A Transform is kept without a word here; Unity also keeps it but logs an error.
            if (this is Transform && !_gameObject.Destroyed)
                return;
            if (!_gameObject.Destroyed && _gameObject.activeInHierarchy)
                (this as Behaviour)?.OnDeactivated();
            (this as MonoBehaviour)?.Send("OnDestroy");
            base.DestroyNow();
            _gameObject.Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] private bool _awoken;
        [NonSerialized] private bool _onEnableSent;
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (gameObject.activeInHierarchy)
                    Refresh();
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;

        internal void OnActivated()
        {
            if (Destroyed)
                return;
            if (!_awoken)
            {
                _awoken = true;
                AwakeBehaviour();
            }
            Refresh();
        }

        internal void OnDeactivated()
        {
            if (_onEnableSent)
            {
                _onEnableSent = false;
                DisableBehaviour();
            }
        }

        private void Refresh()
        {
            bool on = _enabled && gameObject.activeInHierarchy && !Destroyed;
            if (on && !_onEnableSent)
            {
                _onEnableSent = true;
                EnableBehaviour();
            }
            else if (!on && _onEnableSent)
            {
                _onEnableSent = false;
                DisableBehaviour();
            }
        }

        internal virtual void AwakeBehaviour()
        {
        }

        internal virtual void EnableBehaviour()
        {
        }

        internal virtual void DisableBehaviour()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        [NonSerialized] internal bool Started;

        internal bool Send(string message)
        {
            MethodInfo method = Find(GetType(), message);
            if (method == null)
                return false;
            try
            {
                // The result is dropped, so a message written as an IEnumerator coroutine runs
                // none of its body, where Unity starts it as a coroutine.
                object result = method.Invoke(this, null);
                return true;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return true;
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            lock (Messages)
            {
                if (Messages.TryGetValue((type, message), out MethodInfo cached))
                    return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                 BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = found;
                return found;
            }
        }

        internal override void AwakeBehaviour()
        {
            EngineLoop.Track(this);
            Send("Awake");
        }

        internal override void EnableBehaviour() => Send("OnEnable");

        internal override void DisableBehaviour() => Send("OnDisable");
    }
}
