/*
 * Creates objects by type and reports whether an interface maps to a concrete type, and to which
 * one.
 */
namespace Garriria.RevitPlugin.MVVM
{
    using System;

    internal interface IConcreteFactory
    {
        T1 FactoryCreateNew<T1>();

        bool CanResolveInterface(Type theInterface);

        Type GetConcreteTypeForInterface(Type theInterface);
    }
}
