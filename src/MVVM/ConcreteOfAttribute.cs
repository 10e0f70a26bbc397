/*
 * Marks a class as the implementation of a given interface for ConcreteFactory to register; a type
 * that is not an interface is rejected with ArgumentException.
 */
using System;

namespace Garriria.RevitPlugin.MVVM {
    internal class ConcreteOfAttribute : Attribute
    {
        public Type Interface { get; set; }

        public ConcreteOfAttribute(Type interfaceType)
        {
            if (!interfaceType.IsInterface)
            {
                throw new ArgumentException();
            }
            Interface = interfaceType;
        }
    }
}
