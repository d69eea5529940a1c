// Stand-in for Peppermint.DataBinding: objects that announce their property changes, named sources,
// and bindings that set a target's member (property or field, by reflection) from the same-named
// member of a data context's source when bound and again on each change of that name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Peppermint.DataBinding
{
    public class BindableObject
    {
        public event Action<object, string> PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, propertyName);
    }

    // The base of views; the views here announce nothing themselves.
    public class BindableMonoBehaviour : MonoBehaviour
    {
    }

    public sealed class BindingManager
    {
        private readonly Dictionary<string, object> _sources = new();

        public static BindingManager Instance { get; } = new();

        public void AddSource(object source, string name)
        {
            lock (_sources)
                _sources[name] = source;
        }

        public object GetSource(string name)
        {
            lock (_sources)
                return _sources.TryGetValue(name, out object source) ? source : null;
        }

        // Called from finalizers too, hence the lock.
        public void RemoveSource(object source)
        {
            lock (_sources)
            {
                foreach (KeyValuePair<string, object> pair in new List<KeyValuePair<string, object>>(_sources))
                {
                    if (ReferenceEquals(pair.Value, source))
                        _sources.Remove(pair.Key);
                }
            }
        }
    }

    public interface IBinding
    {
        void Bind(object source);
        void Unbind();
    }

    public class Binding : IBinding
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly string _sourcePath;
        private readonly object _target;
        private readonly string _targetPath;
        private object _source;

        public Binding(string sourcePath, object target, string targetPath)
        {
            _sourcePath = sourcePath;
            _target = target;
            _targetPath = targetPath;
        }

        public void Bind(object source)
        {
            Unbind();
            _source = source;
            if (source is BindableObject notifier)
                notifier.PropertyChanged += OnPropertyChanged;
            UpdateTarget();
        }

        public void Unbind()
        {
            if (_source is BindableObject notifier)
                notifier.PropertyChanged -= OnPropertyChanged;
            _source = null;
        }

        private void OnPropertyChanged(object sender, string propertyName)
        {
            if (propertyName == _sourcePath)
                UpdateTarget();
        }

        private void UpdateTarget()
        {
            if (_source == null || _target is UnityEngine.Object unityTarget && unityTarget == null)
                return;
            MemberInfo sourceMember = Find(_source.GetType(), _sourcePath, false);
            MemberInfo targetMember = Find(_target.GetType(), _targetPath, true);
            if (sourceMember == null || targetMember == null)
            {
                Debug.LogWarning($"Binding {_sourcePath} -> {_target.GetType().Name}.{_targetPath}: member not found");
                return;
            }
            try
            {
                if (targetMember is PropertyInfo targetProperty)
                    targetProperty.SetValue(_target, Convert(GetValue(sourceMember), targetProperty.PropertyType));
                else
                {
                    var targetField = (FieldInfo)targetMember;
                    targetField.SetValue(_target, Convert(GetValue(sourceMember), targetField.FieldType));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
            }
        }

        private object GetValue(MemberInfo member) =>
            member is PropertyInfo property ? property.GetValue(_source) : ((FieldInfo)member).GetValue(_source);

        private static MemberInfo Find(Type type, string name, bool writable)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, Members);
                if (property != null && (writable ? property.CanWrite : property.CanRead))
                    return property;
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                    return field;
            }
            return null;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }
    }

    public interface IDataContext
    {
        object Source { get; set; }
    }

    // The component holding a view's bindings; setting Source binds them all to it.
    public class DataContext : MonoBehaviour, IDataContext
    {
        [NonSerialized] private readonly List<IBinding> _bindings = new();
        [NonSerialized] private object _source;

        public object Source
        {
            get => _source;
            set
            {
                foreach (IBinding binding in _bindings.ToArray())
                    binding.Unbind();
                _source = value;
                if (value == null)
                    return;
                foreach (IBinding binding in _bindings.ToArray())
                    binding.Bind(value);
            }
        }

        internal void Register(IEnumerable<IBinding> bindings)
        {
            foreach (IBinding binding in bindings)
            {
                if (_bindings.Contains(binding))
                    continue;
                _bindings.Add(binding);
                if (_source != null)
                    binding.Bind(_source);
            }
        }

        internal void Unregister(IEnumerable<IBinding> bindings)
        {
            foreach (IBinding binding in bindings)
            {
                _bindings.Remove(binding);
                binding.Unbind();
            }
        }
    }

    public static class BindingListExtensions
    {
        public static void AddBinding(this List<IBinding> bindings, Transform transform, out IDataContext dataContext)
        {
            DataContext context = transform.GetComponent<DataContext>() ?? transform.gameObject.AddComponent<DataContext>();
            context.Register(bindings.ToArray());
            dataContext = context;
        }

        public static void RemoveBinding(this List<IBinding> bindings, IDataContext dataContext)
        {
            if (bindings == null)
                return;
            if (dataContext is DataContext context)
                context.Unregister(bindings.ToArray());
            else
                bindings.ForEach(binding => binding.Unbind());
        }
    }
}
