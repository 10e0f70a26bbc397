using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace Garriria.RevitPlugin
{
    /// <summary>
    /// Marks the class that the service locator creates once for the interface of the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class AutoRegisterSingletonAttribute : Attribute
    {
        public string InterfaceName { get; }

        public AutoRegisterSingletonAttribute(string interfaceName)
        {
            InterfaceName = interfaceName;
        }
    }

    /// <summary>
    /// Process-wide registry of the add-in's services. A request is answered by a registered
    /// instance, else by the [AutoRegisterSingleton] class for the interface (created once), else by
    /// the MEF export of this assembly, else by a new instance from the concrete factory.
    /// </summary>
    internal class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        private readonly object syncLock = new object();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private List<Type> singletonTypes;
        private CompositionContainer container;

        public void RegisterServiceByInstance<T>(T instance)
        {
            lock (syncLock)
            {
                instances[typeof(T)] = instance;
            }
        }

        public bool IsRegistered<T>()
        {
            lock (syncLock)
            {
                return instances.ContainsKey(typeof(T));
            }
        }

        public T Resolve<T>() => GetInstance<T>();

        public T GetInstance<T>()
        {
            var key = typeof(T);
            lock (syncLock)
            {
                if (instances.TryGetValue(key, out var registered))
                {
                    return (T)registered;
                }

                singletonTypes ??= LoadableTypes(GetType().Assembly)
                    .Where(X => !X.IsAbstract && X.GetCustomAttributes<AutoRegisterSingletonAttribute>().Any()).ToList();
                var singleton = singletonTypes.FirstOrDefault(X =>
                    X.GetCustomAttribute<AutoRegisterSingletonAttribute>().InterfaceName == key.Name && key.IsAssignableFrom(X));
                if (singleton != null)
                {
                    var created = (T)Activator.CreateInstance(singleton, true);
                    instances[key] = created;
                    return created;
                }

                container ??= new CompositionContainer(new TypeCatalog(LoadableTypes(GetType().Assembly)));
                var export = container.GetExports<T>().FirstOrDefault();
                if (export != null)
                {
                    return export.Value;
                }
            }

            var factory = GetInstance<MVVM.IConcreteFactory>();
            if (factory.CanResolveInterface(key))
            {
                return factory.FactoryCreateNew<T>();
            }
            throw new InvalidOperationException($"No service registered for {key.FullName}");
        }

        /// <summary>
        /// The types of the assembly that load; where the windows' framework is absent, the view
        /// types do not.
        /// </summary>
        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(X => X != null);
            }
        }
    }
}
