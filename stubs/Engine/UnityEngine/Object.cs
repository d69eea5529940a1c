// Stand-in for UnityEngine.Object: the base of engine objects. Instantiate clones a GameObject
// hierarchy (new component instances, serialized fields copied, references into the clone remapped);
// Destroy takes effect at the end of the frame, DestroyImmediate at once; a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool Destroyed;
        [NonSerialized] private string _name;

        public virtual string name
        {
            // Reading or setting the name of a destroyed object still works in this stub, whereas
            // Unity throws MissingReferenceException for it.
            get => _name;
            set => _name = value;
        }

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a);
            bool bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
                return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => IsAlive(o);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject)
                return (T)(Object)Cloner.CloneAsset(original);
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            GameObject clone = Cloner.CloneHierarchy(source, parent);
            if (original is GameObject)
                return (T)(Object)clone;
            // If the original's object holds two or more components of the original's type, this
            // returns the first one on the clone, while Unity returns the copy of the exact
            // component passed in.
            return (T)(Object)clone.GetComponent(original.GetType());
        }

        public static void Destroy(Object obj)
        {
            if (IsAlive(obj))
                EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj))
                obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            Destroyed = true;
        }

        private static class Cloner
        {
            public static Object CloneAsset(Object original)
            {
                var clone = (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, clone, new Dictionary<object, object>());
                clone.name = original.name + "(Clone)";
                return clone;
            }

            public static GameObject CloneHierarchy(GameObject source, Transform parent)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject clone = CreateShells(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component component)
                        CopyFields(component, (Component)pair.Value, map);
                }
                clone.transform.SetParent(parent, false);
                clone.RefreshActive();
                return clone;
            }

            private static GameObject CreateShells(GameObject source, Dictionary<object, object> map)
            {
                var clone = new GameObject(source.name, source.transform is RectTransform ? typeof(RectTransform) : null);
                clone.InitShell(source.activeSelf);
                map[source] = clone;
                map[source.transform] = clone.transform;
                foreach (Component component in source.Components)
                {
                    if (component is Transform)
                        continue;
                    map[component] = clone.AddComponentSilently(component.GetType());
                }
                foreach (Transform child in source.transform.Children)
                {
                    GameObject childClone = CreateShells(child.gameObject, map);
                    childClone.transform.SetParent(clone.transform, false);
                }
                return clone;
            }

            public static void CopyFields(object source, object target, Dictionary<object, object> map)
            {
                for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
                {
                    bool engineType = type.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                              BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(field, engineType))
                            continue;
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                    }
                }
            }

            private static bool IsSerialized(FieldInfo field, bool engineType)
            {
                if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    return false;
                if (engineType)
                    return true;
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    return false;
                return IsSerializableType(field.FieldType);
            }

            private static bool IsSerializableType(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                    return true;
                // Jagged arrays and lists of lists pass here because the element check recurses,
                // while Unity's serializer does not serialize nested collections.
                if (type.IsArray)
                    return IsSerializableType(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return IsSerializableType(type.GetGenericArguments()[0]);
                if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine") && type.IsValueType)
                    return true;
                return type.IsDefined(typeof(SerializableAttribute)) && !type.IsInterface && !type.IsAbstract && !type.IsGenericType;
            }

            private static object CopyValue(object value, Dictionary<object, object> map)
            {
                switch (value)
                {
                    case null:
                        return null;
                    case Object obj:
                        return map.TryGetValue(obj, out object mapped) ? mapped : obj;
                    case string:
                        return value;
                    case Array array:
                        Array copy = Array.CreateInstance(array.GetType().GetElementType()!, array.Length);
                        for (int i = 0; i < array.Length; i++)
                            copy.SetValue(CopyValue(array.GetValue(i), map), i);
                        return copy;
                    case IList list when value.GetType().IsGenericType &&
                                         value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                        var listCopy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                            listCopy.Add(CopyValue(item, map));
                        return listCopy;
                }
                Type type = value.GetType();
                if (type.IsPrimitive || type.IsEnum || type.IsValueType)
                    return value;
                if (!type.IsDefined(typeof(SerializableAttribute)) || type.GetConstructor(Type.EmptyTypes) == null)
                    return value;
                object clone = Activator.CreateInstance(type);
                CopyFields(value, clone, map);
                return clone;
            }
        }
    }
}
