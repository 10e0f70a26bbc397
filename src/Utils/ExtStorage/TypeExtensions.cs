/*
 * Reflection helpers for mapping a POCO type onto extensible storage. They classify a property
 * type as a list or as a nested type tagged with RevitExtendedObjectAttribute, and give the
 * element type of a list. They also take the schema GUID from that attribute and the field name
 * from an alternate-name attribute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Garriria.RevitPlugin.Utils.ExtStorage
{
    static class TypeExtensions
    {

        public static Boolean IsRevitListTypeParameter(this Type targetType)
        {
            if (targetType.IsArray == true) return true;

            if (targetType.IsGenericType == false) return false;

            // Only the first generic argument is checked, so List<int> qualifies because it
            // implements IList<int>, while Dictionary<K,V> does not, since IList<K> is not among
            // its interfaces.
            if (targetType.GetInterfaces().Contains(typeof(IList<>).MakeGenericType(targetType.GetGenericArguments()[0])) == true)
                return true;

            return false;
        }

        public static Boolean IsRevitReferringTypeParameter(this Type targetType)
        {

            if (targetType.GetCustomAttributes<RevitExtendedObjectAttribute>().FirstOrDefault() == null) return false;

            return true;
        }

        /// <summary>
        /// Callers should pass an array or a generic type, because the first generic argument is
        /// read directly.
        /// </summary>
        public static Type GetRevitListTypeElementType(this Type targetType)
        {
            if (targetType.IsArray == true) return targetType.GetElementType();

            return targetType.GetGenericArguments()[0];
        }

        public static Guid GetRevitSchemaGuid(this Type targetType)
        {
            // If the object type is overriden the ExtensibleStorage GUID has been overriden and should be followed
            RevitExtendedObjectAttribute objectAttribute = targetType.GetCustomAttributes<RevitExtendedObjectAttribute>().FirstOrDefault();

            // A type without the attribute gets an empty Guid rather than an exception.
            if (objectAttribute == null) return Guid.Empty;

            // A non-blank GUID string on the attribute takes precedence and must parse as a Guid,
            // otherwise the constructor throws; without one the type's own Type.GUID is used.
            if (string.IsNullOrWhiteSpace(objectAttribute.GUID) == false)
                return new Guid(objectAttribute.GUID);

            return targetType.GUID;
        }

        public static Boolean HasCustomPropertyAttribute<T1>(this PropertyInfo property) where T1 : Attribute
        {
            return property.GetCustomAttributes<T1>().Count() > 0;
        }

        public static String GetRevitEntityName(this PropertyInfo property)
        {
            RevitExtendedAlternateFieldnameAttribute alternateFieldname = property.GetCustomAttributes<RevitExtendedAlternateFieldnameAttribute>().FirstOrDefault();
            // The storage field name falls back to the property name when no alternate name is
            // given.
            if (alternateFieldname == null) return property.Name;
            return alternateFieldname.RevitFieldname;
        }
    }
}
