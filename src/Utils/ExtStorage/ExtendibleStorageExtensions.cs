/*
 * Reads, attaches, replaces and removes Revit extensible-storage entities on an Element, using a
 * POCO class T1 as the shape of the stored data. Each method looks up the schema by the GUID
 * derived from T1's attributes. Where Revit has no such schema registered yet, it asks
 * ExtendibleStoragePocoCache to create one. Conversion between Entity and POCO goes through
 * converter delegates that the same cache supplies.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Garriria.RevitPlugin.Utils.ExtStorage
{
    public static class ExtendibleStorageExtensions
    {

        /// <summary>
        /// Returns true only when a schema for T1 is already registered and the element holds an
        /// entity of that schema; unlike the methods below, it never creates the schema.
        /// </summary>
        public static Boolean IsExtended<T1>(this Element element) where T1 : class, new()
        {

            if (element == null) throw new ArgumentNullException();

            Type pocoType = typeof(T1);

            Schema schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            if (schema == null) return false;

            if (element.GetEntitySchemaGuids().Any(Z => { return (Z == schema.GUID); }) == false) return false;

            return true;
        }

        public static T1 Extend<T1>(this Element element) where T1 : class, new()
        {

            if (element == null) throw new ArgumentNullException();

            Type pocoType = typeof(T1);

            Schema schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            if (schema == null)
            {
                // Registers the schema so the second lookup finds it; the entity read and the
                // converters below depend on a schema existing.
                ExtendibleStoragePocoCache.Instance.EnsureSchema(pocoType);
                schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            }

            // When an entity exists it is converted into a fresh POCO; otherwise a default
            // instance comes back, and edits to it reach the element only if passed to
            // UpdateExtend.
            if (element.IsExtended<T1>() == true)
            {
                Entity entity = element.GetEntity(schema);

                return ExtendibleStoragePocoCache.Instance.GetEntity2Poco<T1>().Invoke(entity);
            }
            else
            {
                // Instantiate without persisting at Revit.DB level
                return new T1();
            }
        }

        public static void UpdateExtend<T1>(this Element element, Action<T1> action) where T1 : class, new()
        {

            if (element == null) throw new ArgumentNullException();

            Type pocoType = typeof(T1);

            Schema schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            if (schema == null)
            {
                ExtendibleStoragePocoCache.Instance.EnsureSchema(pocoType);
                schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            }

            T1 poco;
            if (element.IsExtended<T1>() == true)
            {
                Entity entity = element.GetEntity(schema);

                poco = ExtendibleStoragePocoCache.Instance.GetEntity2Poco<T1>().Invoke(entity);
            }
            else
            {
                poco = new T1();
            }
            // The action mutates the POCO in place; nothing reaches the element until SetEntity
            // below replaces any entity of the same schema, which as a document change needs an
            // open Revit transaction.
            action.Invoke(poco);

            element.SetEntity(ExtendibleStoragePocoCache.Instance.GetPoco2Entity<T1>().Invoke(poco));
        }

        /// <summary>
        /// Writes the given POCO as-is, overwriting the stored entity without first reading it.
        /// </summary>
        public static void UpdateExtend<T1>(this Element element, T1 poco) where T1 : class, new()
        {

            Type pocoType = typeof(T1);

            Schema schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            if (schema == null)
            {
                ExtendibleStoragePocoCache.Instance.EnsureSchema(pocoType);
                schema = Schema.Lookup(pocoType.GetRevitSchemaGuid());
            }

            Entity entity = ExtendibleStoragePocoCache.Instance.GetPoco2Entity<T1>().Invoke(poco);

            element.SetEntity(entity);
        }

        public static void Reduce<T1>(this Element element) where T1 : class, new()
        {

            // Elements without an entity of this schema are left untouched, so repeated calls are
            // harmless; IsExtended also throws for a null element.
            if (element.IsExtended<T1>() == false) return;

            Schema schema = Schema.Lookup(typeof(T1).GetRevitSchemaGuid());

            element.DeleteEntity(schema);
        }

    }
}
