/*
 * Maps interfaces to concrete classes and builds a new instance of the mapped class on each
 * request. The constructor scans this assembly for classes marked with ConcreteOfAttribute and
 * registers each one against the interface named in its attribute. Callers then use
 * CanResolveInterface, GetConcreteTypeForInterface or FactoryCreateNew. Both dictionaries are
 * keyed by interface and are filled together, so they stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garriria.RevitPlugin.MVVM {
    [AutoRegisterSingletonAttribute("IConcreteFactory")]
    internal class ConcreteFactory : IConcreteFactory
    {
        /// <summary>
        /// Holds one creation delegate per interface; FactoryCreateNew casts it to
        /// Func&lt;object&gt; before calling it.
        /// </summary>
        private Dictionary<Type, object> cache = new Dictionary<Type, object>();
        private Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>(); 

        public ConcreteFactory() {
            ServiceLocator.LoadableTypes(Assembly.GetAssembly(GetType())).Where(X => X.GetCustomAttributes(true).OfType<ConcreteOfAttribute>().Count() > 0)
                .Select(X =>
                {
                    return new Tuple<Type, Type>(X, X.GetInterfaces().FirstOrDefault(
                        Y => Y.Equals(X.GetCustomAttributes(true).OfType<ConcreteOfAttribute>().FirstOrDefault().Interface)));
                }).ToList().ForEach(X =>
                {
                    RegisterConcrete(X.Item2, X.Item1);
                });
        }

        internal void RegisterConcrete<T1>(Type concreteType) {
            var interfaceType = typeof(T1);
            // If the interface is already registered, the call does nothing, so the first
            // registration wins.
            if (!cache.ContainsKey(interfaceType)) {
                cache.Add(interfaceType, new Func<T1>(() => { return (T1) Activator.CreateInstance(concreteType); }));
                concreteTypes.Add(interfaceType, concreteType);
            }
        }

        internal void RegisterConcrete(Type interfaceType, Type concreteType)
        {
            if (!cache.ContainsKey(interfaceType))
            {
                // Activator.CreateInstance needs a public parameterless constructor on the
                // concrete class.
                cache.Add(interfaceType, new Func<object>(() => { return Activator.CreateInstance(concreteType); }));
                concreteTypes.Add(interfaceType, concreteType);
            }
        }

        public T1 FactoryCreateNew<T1>() {
            Type key = typeof (T1);
            if (!cache.ContainsKey(key)) {
                throw new ArgumentOutOfRangeException("Factory not found");
            }
            return (T1) ((Func<object>) cache[key])();
        }

        public bool CanResolveInterface(Type theInterface) {
            return cache.ContainsKey(theInterface);
        }

        public Type GetConcreteTypeForInterface(Type theInterface) {
            // Throws KeyNotFoundException for an interface that was never registered, so check
            // CanResolveInterface first.
            return concreteTypes[theInterface];
        }
    }
}
