/*
 * Works as a static container that maps a requested type to an implementation type and a singleton
 * flag. Resolve builds instances through the implementation's single public constructor and
 * resolves each constructor parameter recursively from the same registry. Registered singletons
 * are cached after their first construction. Every access takes one shared lock, which is
 * re-entrant for the same thread, so the recursive Resolve calls inside the lock do not deadlock.
 * Registering the same type twice throws, because every registration uses Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class IoC
{
    private static readonly Dictionary<Type, (Type TClass, bool Singleton)> Registration;
    /// <summary>
    /// Written on every resolve but read back only for singletons, so non-singleton types get a new
    /// object on each call.
    /// </summary>
    private static readonly Dictionary<Type, (object Object, bool Singleton)> Instances;

    private static readonly object[] EmptyArguments = Array.Empty<object>();

    private static readonly object SyncLock = new();

    static IoC()
    {
        Registration = new Dictionary<Type, (Type TClass, bool Singleton)>();
        Instances = new Dictionary<Type, (object Object, bool Singleton)>();
    }

    public static object Resolve(Type type)
    {
        lock (SyncLock)
        {
            if (!Registration.ContainsKey(type))
            {
                throw new Exception("Type not registered.type");
            }

            if (Registration[type].Singleton && Instances.ContainsKey(type))
            {
                return Instances[type].Object;
            }

            // A null implementation comes from Register<TC> and means the registered type
            // constructs itself.
            ConstructorInfo[] constructors = (Registration[type].TClass ?? type).GetConstructors();
            if (constructors.Length > 1)
            {
                throw new Exception("Cannot resolve a type that has more than one constructor.");
            }

            ConstructorInfo constructor = constructors[0];
            ParameterInfo[] parameters = constructor.GetParameters();
            if (parameters.Length == 0)
            {
                Instances[type] = (constructor.Invoke(EmptyArguments), Registration[type].Singleton);
            }
            else
            {
                object[] values = new object[parameters.Length];
                foreach (ParameterInfo parameter in parameters)
                {
                    // Arguments are placed by parameter position, and each parameter type must
                    // itself be registered or this throws.
                    values[parameter.Position] = Resolve(parameter.ParameterType);
                }

                Instances[type] = (constructor.Invoke(values), Registration[type].Singleton);
            }

            return Instances[type].Object;
        }
    }

    public static T Resolve<T>()
    {
        // Throws InvalidCastException if the resolved object is not a T.
        return (T)Resolve(typeof(T));
    }

    public static void Register<T, TC>() where TC : class, T
    {
        lock (SyncLock)
        {
            Registration.Add(typeof(T), (typeof(TC), false));
        }
    }

    public static void RegisterSingleton<T, TC>() where TC : class, T
    {
        lock (SyncLock)
        {
            Registration.Add(typeof(T), (typeof(TC), true));
        }
    }

    public static void Register<TC>(bool asSingleton = false) where TC : class
    {
        lock (SyncLock)
        {
            Registration.Add(typeof(TC), (null, asSingleton));
        }
    }
}
