// Stand-in for UnityEngine.GameObject: a named node holding components, with its own active flag;
// becoming active in the hierarchy wakes its behaviours (Awake, OnEnable) as the engine would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> Components = new();
        [NonSerialized] private bool _activeSelf = true;
        [NonSerialized] private bool _activeInHierarchy;
        [NonSerialized] private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
            _activeInHierarchy = true;
            foreach (Type type in components ?? Array.Empty<Type>())
            {
                if (type != null && type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeInHierarchy && !Destroyed;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            RefreshActive();
        }

        internal void InitShell(bool activeSelf)
        {
            _activeSelf = activeSelf;
            _activeInHierarchy = false;
        }

        internal void RefreshActive()
        {
            var changed = new List<GameObject>();
            UpdateActive(changed);
            foreach (GameObject gameObject in changed)
            {
                foreach (Component component in gameObject.Components.ToArray())
                {
                    if (gameObject._activeInHierarchy)
                        (component as Behaviour)?.OnActivated();
                    else
                        (component as Behaviour)?.OnDeactivated();
                }
            }
        }

        private void UpdateActive(List<GameObject> changed)
        {
            Transform parent = _transform.parent;
            bool active = _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            if (active == _activeInHierarchy)
                return;
            _activeInHierarchy = active;
            changed.Add(this);
            foreach (Transform child in _transform.Children)
                child.gameObject.UpdateActive(changed);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = AddComponentSilently(type);
            if (_activeInHierarchy)
                (component as Behaviour)?.OnActivated();
            return component;
        }

        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        private void Attach(Component component)
        {
            component.Bind(this);
            Components.Add(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>
        /// DestroyNow marks every component of the object destroyed, so on a destroyed object this
        /// returns null here, whereas Unity throws MissingReferenceException when a destroyed
        /// GameObject is used.
        /// </summary>
        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
                return;
            found.AddRange(gameObject.Components.Where(c => !c.Destroyed).OfType<T>());
            foreach (Transform child in gameObject._transform.Children)
                Collect(child.gameObject, includeInactive, found);
        }

        internal override void DestroyNow()
        {
            if (Destroyed)
                return;
            foreach (Transform child in _transform.Children.ToArray())
                child.gameObject.DestroyNow();
            if (_activeInHierarchy)
            {
                foreach (Component component in Components.ToArray())
                    (component as Behaviour)?.OnDeactivated();
            }
            foreach (Component component in Components.ToArray())
                component.DestroyNow();
            _transform.SetParent(null, false);
            base.DestroyNow();
            _transform.DestroyNow();
        }
    }
}
