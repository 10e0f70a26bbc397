using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using System.Reflection;
using System.Linq.Expressions;

namespace Garriria.RevitPlugin.Utils.ExtStorage
{
	// converts POCO to entities, and vice versa
	// caches the conversion code
	internal class ExtendibleStoragePocoCache
	{
		/// <summary>
		/// Lazily created singleton. The null test outside the lock skips locking once the instance
		/// exists, and the second test inside the lock stops two threads that both saw null from
		/// each creating an instance.
		/// </summary>
		public static ExtendibleStoragePocoCache Instance
		{
			get
			{
				if (instance == null)
				{
					lock (singletonLock)
					{
						if (instance == null)
						{
							instance = new ExtendibleStoragePocoCache();
						}
					}
				}

				return instance;
			}
		}

		// caches
		Dictionary<Type, Func<Entity, object>> cached_EntitiesToObjects = new Dictionary<Type, Func<Entity, object>>();
		/// <summary>
		/// Keyed by POCO type. Both caches are only read or written under syncLock.
		/// </summary>
		Dictionary<Type, Func<object, Entity>> cached_ObjectsToEntities = new Dictionary<Type, Func<object, Entity>>();
		/// <summary>
		/// Guards both caches. It is separate from singletonLock, which guards creation of the
		/// instance.
		/// </summary>
		object syncLock = new object();

		/// <summary>
		/// Private so that Instance is the only way to obtain the cache.
		/// </summary>
		private ExtendibleStoragePocoCache()
		{

		}

		public Func<T, Entity> GetPoco2Entity<T>() where T : class
		{
			// local object type
			Type sourceObjectType = typeof(T);

			// get the function from object to entity
			Func<object, Entity> objectToEntityConverter;

			// lock it, since we might add
			lock(syncLock)
			{
				// Generation can recurse into nested and element types and add several cache
				// entries in one call, so the whole lookup and build runs under one lock. Monitor
				// locks are re-entrant, so these recursive calls on the same thread do not
				// deadlock.
				objectToEntityConverter = GetObjectToEntityFunction(sourceObjectType);
			}

			// Adapts the untyped cached converter to T. Every call for the same T shares the same
			// cached converter and only wraps it again.
			return delegate(T X) { return objectToEntityConverter(X); };
		}

		public Func<Entity, T> GetEntity2Poco<T>() where T : class
		{
			Type targetType = typeof(T);

			Func<Entity, object> converter;

			lock(syncLock)
			{
				converter = GetEntityToObjectFunction(targetType);
			}

			// The cast holds because the converter creates instances of typeof(T) itself. This
			// requires T to have a public parameterless constructor, or Activator.CreateInstance
			// throws when the delegate is called.
			return delegate(Entity X) { return (T)converter(X); };
		}

		// this creates or patch the schema used for
		// serialization
		// this needs to be called atleast once for each type
		public void EnsureSchema(Type targetPocoType)
		{
			// see if we have a schema already
			if (Schema.Lookup(targetPocoType.GetRevitSchemaGuid()) != null)
			{
				// nothing to do, we're done already
				return;
			}

			// --
			// otherwise try to create it

			// get the construction attributes
			// if some of these are NULL, we cannot setup
			RevitExtendedObjectAttribute objectSchemaAttribute = targetPocoType.GetCustomAttributes<RevitExtendedObjectAttribute>().FirstOrDefault();

			// if we don't have this attribute, there is nothing we can do: exit
			if (objectSchemaAttribute == null)
			{
				// fail construction, we're done already
				return;
			}

			// --
			// construct the schema
			// when encountering fields referring nested objects,
			// ensure the nested objects are also created

			// if we don't have the schema guid attribute, take the type's guid
			Guid schemaGuid = String.IsNullOrWhiteSpace(objectSchemaAttribute.GUID) ? targetPocoType.GUID : new Guid(objectSchemaAttribute.GUID);
			// The name comes from the attribute as given. Revit requires a valid schema name, so
			// SetSchemaName throws when this value is not one.
			string schemaName = objectSchemaAttribute.Name;
			string schemaDescription = objectSchemaAttribute.Description;

			// A schema guid can be registered only once per session. The Lookup check above keeps
			// this builder from running twice for the same guid.
			SchemaBuilder sb = new SchemaBuilder(schemaGuid);
			sb.SetSchemaName(schemaName);

			// Documentation is optional, and blank text is skipped.
			if (!String.IsNullOrWhiteSpace(schemaDescription))
			{
				sb.SetDocumentation(schemaDescription);
			}

			// set the access level for reading this schema
			RevitExtendedObjectReadAccessAttribute readAccessAttribute = targetPocoType.GetCustomAttributes<RevitExtendedObjectReadAccessAttribute>().FirstOrDefault();
			RevitExtendedObjectWriteAccessAttribute writeAccessAttribute = targetPocoType.GetCustomAttributes<RevitExtendedObjectWriteAccessAttribute>().FirstOrDefault();

			// The type's attribute may set its own read access, and public is the default.
			if (readAccessAttribute != null)
			{
				readAccessAttribute.SetAccessLevel(sb);
			}
			else
			{
				// default to public access
				sb.SetReadAccessLevel(AccessLevel.Public);
			}
			if (writeAccessAttribute != null)
			{
				writeAccessAttribute.SetAccessLevel(sb);
			}
			else
			{
				// default to public access
				sb.SetWriteAccessLevel(AccessLevel.Public);
			}

			// add fields for the properties in the schem
			targetPocoType.GetProperties().Where(X => X.GetCustomAttributes<RevitExtendedIgnoreFieldAttribute>().Count() == 0)
				.ToList()
				.ForEach(delegate(PropertyInfo prop)
				{
					// get optional description for this field
					RevitExtendedDescriptionAttribute descAttribute = prop.GetCustomAttributes<RevitExtendedDescriptionAttribute>().FirstOrDefault();
					// Optional unit spec for this field. It is applied after the field is created.
					RevitExtendedUnitTypeAttribute unitTypeAttribute = prop.GetCustomAttributes<RevitExtendedUnitTypeAttribute>().FirstOrDefault();

					FieldBuilder fb = null;

					// object entity field name is either based on the attribute settings
					// or the property name
					string propEntityName = prop.GetRevitEntityName();

					// Lists of referrees are seen as arrays
					if (prop.PropertyType.IsRevitListTypeParameter())
					{
						// For list properties the schema field is typed by the element type.
						Type elementType = prop.PropertyType.GetRevitListTypeElementType();

						// ensure array element construction, if it's a referring entity
						EnsureSchema(elementType);

						// construct an array field
						if (elementType.IsCompatibleSimpleType())
						{
							// A simple element type is stored directly as an array field of that
							// type.
							fb = sb.AddArrayField(propEntityName, elementType);
						}
						else if (elementType.IsRevitReferringTypeParameter())
						{
							// construct an array field of referring type
							fb = sb.AddArrayField(propEntityName, typeof(Entity));
							// The nested schema must already exist before its guid is used as the
							// sub-schema, so EnsureSchema on the element type runs first.
							fb.SetSubSchemaGUID(elementType.GetRevitSchemaGuid());
						}
						else
						{
							// Lists of any other element type cannot be stored.
							throw new Exception("Unsuported type for Revit extensible storage array");
						}
					}
					else if (prop.PropertyType.IsRevitReferringTypeParameter())
					{
						// ensure nested objects construction
						// so that we can refer them later on
						EnsureSchema(prop.PropertyType);

						// construct the referred entity field
						fb = sb.AddSimpleField(propEntityName, typeof(Entity));

						// set the base schema guid
						fb.SetSubSchemaGUID(prop.PropertyType.GetRevitSchemaGuid());
					}
					else if (prop.PropertyType.IsCompatibleSimpleType())
					{
						// simple fields can be created on the fly
						fb = sb.AddSimpleField(propEntityName, prop.PropertyType);
					}
					else
					{
						// Schema creation stops at the first property that cannot be stored,
						// before Finish, so no partial schema is registered.
						throw new NotSupportedException(String.Format("Cannot propagate object type {0} into Revit Extensible Storage", prop.PropertyType));
					}

					// set the description
					if (descAttribute != null)
					{
						// Documentation for the field.
						fb.SetDocumentation(descAttribute.Description);
					}

					if (unitTypeAttribute != null)
					{
						// SpecId must be a valid Revit spec identifier for the field's type,
						// because SetSpec rejects specs that do not fit it.
						fb.SetSpec(new ForgeTypeId(unitTypeAttribute.SpecId));
					}
				});

			// schema construction complete
			sb.Finish();

			// at this point, let the caller unit the transaction
			// and the UI thread return, and further build this
			// later, if this is needed at all
		}

		// -------------------
		// code generation for POCO to Entity
		// -------------------
		private Func<object, Entity> GetObjectToEntityFunction(Type sourceObjectType)
		{
			// The converter is added to the cache only after generation returns. Nested and
			// element converters therefore land in the cache first, and a type reached twice is
			// generated only once.
			if (!cached_ObjectsToEntities.ContainsKey(sourceObjectType))
			{
				// this method generates a function like this
				// given a parameter of a POCO type, create and return
				// a Revit Entity describing that POCO
				//
				// entity schema pattern: <poco.schema.guid>;
				// poco property pattern: <poco.property.name>
				//
				// for each eligible poco property Prop
				//  resultingEntity.Set<typetranslation>(<poco.schema.guid>, <poco.prop.name>, <poco.Prop>);
				// tag each Entity with the Guid linking it to it's Schema

				cached_ObjectsToEntities.Add(sourceObjectType, GenerateObjectToEntityFunction(sourceObjectType));
			}

			return cached_ObjectsToEntities[sourceObjectType];
		}

		private Func<Entity, object> GetEntityToObjectFunction(Type targetType)
		{
			// Same caching rule as the object-to-entity cache. Nested converters are cached before
			// the outer one is added.
			if (!cached_EntitiesToObjects.ContainsKey(targetType))
			{
				// this method generates a function like this
				// given a parameter of an Entity instance, create and
				// return a POCO instance whose properties are populated
				// from the POCO description within the Entity parameter
				cached_EntitiesToObjects.Add(targetType, GenerateEntityToObjectFunction(targetType));
			}

			return cached_EntitiesToObjects[targetType];
		}

		#region Code generation

		// runtime code generation to populate
		// POCO to Entity conversion code
		private Func<object, Entity> GenerateObjectToEntityFunction(Type sourceObjectType)
		{
			// The converter captures only the schema guid. The schema must already exist in the
			// session (see EnsureSchema) when the converter is called, because new Entity(guid)
			// needs a registered schema.
			Guid targetSchema = sourceObjectType.GetRevitSchemaGuid();

			// we're assuming that the schema has been pre-built (EnsureSchema())
			Func<Entity> resultingEntityFactory = delegate()
			{
				return new Entity(targetSchema);
			};

			// --
			// this code cannot be easily de-duplicated
			List<Action<object, Entity>> propertySetters = new List<Action<object, Entity>>();

			// the object type must have all the properties attribute with the extended object attribute
			foreach (PropertyInfo prop in sourceObjectType.GetProperties()
				.Where(Z => !Z.HasCustomPropertyAttribute<RevitExtendedIgnoreFieldAttribute>()))
			{
				// prepare a closure which takes a poco object instance
				// fills a Revit Entity object instance with data from
				// the poco instance
				if (prop.PropertyType.IsCompatibleSimpleType())
				{
					// simple type such as string, bool, numbr
					propertySetters.Add(GenerateEntitySetter_SimpleType(prop));
				}
				else if (prop.PropertyType.IsRevitListTypeParameter())
				{
					propertySetters.Add(GenerateEntitySetter_ListType(prop));
				}
				else if (prop.PropertyType.IsRevitReferringTypeParameter())
				{
					propertySetters.Add(GenerateEntitySetter_ReferredType(prop));
				}
			}

			// return a closure which creates an empty Entity object
			// and calls subsequently the prop setter functions
			return delegate(object poco)
			{
				// Each call builds a fresh Entity, so no state is shared between conversions.
				// Setters run in property order against that one entity.
				Entity resultingEntity = resultingEntityFactory();

				// invoke each setter
				propertySetters.ForEach(delegate(Action<object, Entity> X) { X(poco, resultingEntity); });

				// done
				return resultingEntity;
			};
		}

		// https://forums.autodesk.com/t5/revit-api-forum/extensible-storage-compliance-with-specs-and-units/td-p/6912698
		private Action<object, Entity> GenerateEntitySetter_SimpleType(PropertyInfo property)
		{
			// --
			// resolve property type to the intended overload for setting fields on the entity
			// --

			// Entity.Set<T> where T : meaning any type
			// Entity.Set<T> where T enum
			// Entity.Set<T> where T ForgeTypeId
			// Entity.Set<T> where T IList<E> where E ValueTypes, enum, Guid
			// Entity.Set<T> where T IList<E> where E Entity

			// closure variables
			string entityFieldname = property.GetRevitEntityName();

			// The display unit decides, as in the getter, so a value is written and read back in
			// the same unit.
			if (property.HasCustomPropertyAttribute<RevitExtendedDefaultDisplayUnitTypeAttribute>())
			{
				// -
				// case 4: set units
				// -

				string unitType = property.GetCustomAttributes<RevitExtendedDefaultDisplayUnitTypeAttribute>().First().DefaultDisplayUnitType;
				ForgeTypeId unitTypeId = new ForgeTypeId(unitType);

				// look for a method matching: StorageValue Set<T>(string fieldname, T value, ForgeTypeId unit)
				MethodBase[] setterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Set")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { property.PropertyType }))
					.ToArray();

				// DefaultBinder picks, from all closed Set<T> candidates, the overload whose
				// parameters match (string, T, ForgeTypeId). A null result means the property type
				// has no such overload, and the error is raised here at generation time rather
				// than on every write.
				MethodBase setterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public, 
					setterMethods, new Type[] { typeof(string), property.PropertyType, typeof(ForgeTypeId) }, null);

				if (setterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity setter for object type {0} using unit Type {1}", property.PropertyType, unitType));
				}

				// create a closure for the translator
				return delegate(object poco, Entity entity)
				{
					// silly but must be done
					object returnTypedEntityFieldValue = property.GetValue(poco);

					// added null value filtering not to store empty fields
					if (returnTypedEntityFieldValue == null)
					{
						// A null property value clears the field instead of writing it. A value
						// left in the entity from earlier is removed, and a later read returns the
						// field's default.
						entity.Clear(entityFieldname);
					}
					else
					{
						// call the method
						// generated code runs here:
						// entity.Set(entityFieldname, returnTypedEntityFieldValue, unitTypeId);
						setterMethod.Invoke(entity, new Object[] { entityFieldname, returnTypedEntityFieldValue, unitTypeId });
					}
				};
			}
			else
			{
				// no units, just instert the value
				MethodBase[] setterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Set")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { property.PropertyType }))
					.ToArray();

				// -
				// case 1,2,3: set normal type
				// -
				MethodBase setterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					setterMethods,
					new Type[] { typeof(string), property.PropertyType }, null);

				// Here the overload matched is (string, T), without a unit. A property type that
				// Entity.Set does not accept fails here, while the converter is built.
				if (setterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity setter for object type {0} ", property.PropertyType));
				}

				// create a closure for the translator
				return delegate(object poco, Entity entity)
				{
					// silly but must be done
					object returnTypedEntityFieldValue = property.GetValue(poco);

					// added null value filtering not to store empty fields
					if (returnTypedEntityFieldValue == null)
					{
						// Null again clears the field rather than storing anything.
						entity.Clear(entityFieldname);
					}
					else
					{
						// call the method
						// generated code runs here:
						// entity.Set(entityFieldname, returnTypedEntityFieldValue);
						setterMethod.Invoke(entity, new Object[] { entityFieldname, returnTypedEntityFieldValue });
					}
				};
			}
		}

		// https://forums.autodesk.com/t5/revit-api-forum/extensible-storage-compliance-with-specs-and-units/td-p/6912698
		private Action<object, Entity> GenerateEntitySetter_ListType(PropertyInfo property)
		{
			// --
			// resolve property type to the intended overload for setting fields on the entity
			// --

			// Entity.Set<T> where T : meaning any type
			// Entity.Set<T> where T enum
			// Entity.Set<T> where T ForgeTypeId
			// Entity.Set<T> where T IList<E> where E ValueTypes, enum, Guid
			// Entity.Set<T> where T IList<E> where E Entity

			// closure variables
			string entityFieldname = property.GetRevitEntityName();
			// For list properties the element type, not the list type, decides which field type is
			// used.
			Type elementType = property.PropertyType.GetRevitListTypeElementType();

			if (elementType.IsCompatibleSimpleType())
			{
				// simple type elements such as string, bool, numbr
				// generate and run this code
				// Entity.Set<T>(field name, IList<elementType>)
				MethodBase[] setterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Set")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { typeof(IList<>).MakeGenericType(new Type[] {  elementType }) }))
					.ToArray();

				// Revit array fields are written as IList<E>, so the setter is closed over
				// IList<elementType> whatever concrete list or array type the property uses. The
				// property value is passed straight through, so it must be assignable to
				// IList<elementType>.
				MethodBase setterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					setterMethods,
					new Type[] { typeof(string), typeof(IList<>).MakeGenericType(new Type[] { elementType }) }, null);

				// get a setter closure
				if (setterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity setter for object type {0} ", property.PropertyType));
				}

				// create a closure for the translator
				return delegate(object poco, Entity entity)
				{
					// silly but must be done
					object possibleEntityFieldValue = property.GetValue(poco);

					// added null value filtering not to store empty fields
					if (possibleEntityFieldValue == null)
					{
						// A null list clears the field. An empty list is stored as given in this
						// branch.
						entity.Clear(entityFieldname);
					}
					else
					{
						// call the method
						// generated code runs here:
						// entity.Set<>(entityFieldname, possibleEntityFieldValue)
						setterMethod.Invoke(entity, new Object[] { entityFieldname, possibleEntityFieldValue });
					}
				};
			}
			else if (elementType.IsRevitReferringTypeParameter())
			{
				// handling referring type arrays
				// generate and run this code
				// Entity.Set<T>(field name, IList<elementType>)
				MethodBase[] setterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Set")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { typeof(IList<>).MakeGenericType(new Type[] { typeof(Entity) }) }))
					.ToArray();

				// Arrays of nested objects are written as IList<Entity>, matching the array field
				// of type Entity that EnsureSchema declares for referring element types.
				MethodBase setterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					setterMethods,
					new Type[] { typeof(string), typeof(IList<>).MakeGenericType(new Type[] { typeof(Entity) }) }, null);

				// get a setter closure
				if (setterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity setter for object type {0} ", property.PropertyType));
				}

				// also make a translator for each orginal element
				Func<object, Entity> translator = GetObjectToEntityFunction(elementType);

				// create a closure for the translator
				return delegate(object poco, Entity entity)
				{
					// silly but must be done
					object possibleEntityFieldValue = property.GetValue(poco);

					// added null value filtering not to store empty fields
					if (possibleEntityFieldValue == null)
					{
						// A null list clears the array field.
						entity.Clear(entityFieldname);
					}
					else
					{
						// prepare a list of child entities
						IList values = (IList)possibleEntityFieldValue;

						// added null value filtering not to store empty fields
						if (values.Count == 0)
						{
							// An empty list also clears the field, so a cleared field and an empty
							// list read back the same way, as the field's default.
							entity.Clear(entityFieldname);
						}
						else
						{
							// Child entities keep the order of the source list. With source items
							// a, b, c, index 0 of the stored array is the entity built from a.
							List<Entity> childEntities = new List<Entity>();
							foreach (object element in values)
							{
								// Each element goes through the cached converter of the element
								// type, which builds a new Entity of that element's schema. Null
								// elements are passed on unchanged to that converter.
								childEntities.Add(translator(element));
							}

							// call the method
							// generated code runs here:
							// entity.Set<>(entityFieldname, childEntities)
							setterMethod.Invoke(entity, new Object[] { entityFieldname, childEntities });
						}
					}
				};
			}
			else
			{
				// Only simple and referring element types are supported for lists. Any other
				// element type fails while the converter is built.
				throw new Exception(String.Format("Failed to generate entity setter for object type {0} ", property.PropertyType));
			}
		}

		// https://forums.autodesk.com/t5/revit-api-forum/extensible-storage-compliance-with-specs-and-units/td-p/6912698
		private Action<object, Entity> GenerateEntitySetter_ReferredType(PropertyInfo property)
		{
			// --
			// we know that property.PropertyType is identified
			// as an emulator of a referring type
			// --

			// --
			// resolve property type to the intended overload for setting fields on the entity
			// --

			// Entity.Set<T> where T : meaning any type
			// Entity.Set<T> where T enum
			// Entity.Set<T> where T ForgeTypeId
			// Entity.Set<T> where T IList<E> where E ValueTypes, enum, Guid
			// Entity.Set<T> where T IList<E> where E Entity

			// closure variables
			string entityFieldname = property.GetRevitEntityName();

			// generate and run this code
			// Entity.Set<T>(field name, Entity)
			MethodBase[] setterMethods = typeof(Entity).GetMethods()
				.Where(X => X.Name == "Set")
				.Where(X => X.GetGenericArguments().Length == 1)
				.Select(X => X.MakeGenericMethod(new Type[] { typeof( Entity)}))
				.ToArray();

			// A single nested object is stored as one Entity field whose sub-schema guid
			// EnsureSchema has set.
			MethodBase setterMethod = Type.DefaultBinder.SelectMethod(
				BindingFlags.Public,
				setterMethods,
				new Type[] { typeof(string), typeof(Entity) }, null);

			// get a setter closure
			if (setterMethod == null)
			{
				// Failing here keeps an unsupported property from surfacing only on the first
				// write.
				throw new Exception(String.Format("Failed to generate entity setter for object type {0} ", property.PropertyType));
			}

			// also make a translator for each orginal element
			Func<object, Entity> translator = GetObjectToEntityFunction(property.PropertyType);

			// create a closure for the translator
			return delegate(object poco, Entity entity)
			{
				// silly but must be done
				object possibleEntityFieldValue = property.GetValue(poco);

				// added null value filtering not to store empty fields
				if (possibleEntityFieldValue == null)
				{
					// A null nested object clears the field, so no empty sub-entity is stored.
					entity.Clear(entityFieldname);
				}
				else
				{
					// call the method
					// generated code runs here:
					// entity.Set<>(entityFieldname, translator(possibleEntityFieldValue))
					setterMethod.Invoke(entity, new Object[] { entityFieldname, translator(possibleEntityFieldValue) });
				}
			};
		}

		// runtime code generation to populate
		// POCO from Entity conversion code
		private Func<Entity, object> GenerateEntityToObjectFunction(Type targetType)
		{
			// create a factory for new objects of targetType
			Func<object> resultingObjectFactory = delegate()
			{
				// Needs a public parameterless constructor on the target type. Otherwise every
				// read throws MissingMethodException.
				return Activator.CreateInstance(targetType);
			};

			// --
			// this code cannot be easily de-duplicated
			List<Action<Entity, object>> propertySetters = new List<Action<Entity, object>>();

			// the object type must have all the properties attribute with the extended object attribute
			foreach (PropertyInfo prop in targetType.GetProperties()
				.Where(Z => !Z.HasCustomPropertyAttribute<RevitExtendedIgnoreFieldAttribute>()))
			{
				// prepare a closure which takes an entity object instance and
				// fills in the poco instance, with data from
				// the entity instance
				if (prop.PropertyType.IsCompatibleSimpleType())
				{
					// simple type such as string, bool, numbr
					propertySetters.Add(GenerateEntityGetter_SimpleType(prop));
				}
				else if (prop.PropertyType.IsRevitListTypeParameter())
				{
					// array such as string[], bool[], numbr[]
					propertySetters.Add(GenerateEntityGetter_ListType(prop));
				}
				else if (prop.PropertyType.IsRevitReferringTypeParameter())
				{
					// entity type
					propertySetters.Add(GenerateEntityGetter_ReferredType(prop));
				}
			}

			// return a closure which creates an empty object object
			// and calls subsequently the prop setter functions
			// the POCO must have a default constructor
			return delegate(Entity entity)
			{
				// A new object per entity. Properties that no setter touches keep the values from
				// the constructor.
				object resultingObject = resultingObjectFactory();

				// invoke each setter
				propertySetters.ForEach(delegate(Action<Entity, object> X) { X(entity, resultingObject); });

				// done
				return resultingObject;
			};
		}

		private Action<Entity, object> GenerateEntityGetter_SimpleType(PropertyInfo property)
		{
			// closure variables
			string entityFieldname = property.GetRevitEntityName();

			// --
			// resolve property type to the intended overload for getting the field on the entity
			// --

			// StorageValue Entity.Get<T>(field name) where ...
			// T Entity.Get<T>(field name, ForgeTypeId unitType) where T float, T double

			if (property.HasCustomPropertyAttribute<RevitExtendedDefaultDisplayUnitTypeAttribute>())
			{
				// -
				// case 4: get units
				// -

				string unitType = property.GetCustomAttributes<RevitExtendedDefaultDisplayUnitTypeAttribute>().First().DefaultDisplayUnitType;
				ForgeTypeId unitTypeId = new ForgeTypeId(unitType);

				// look for a method matching: T Entity.Get<T>(field name, ForgeTypeId unitType) where ...
				MethodBase[] getterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Get")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { property.PropertyType }))
					.ToArray();

				// Finds Get<T>(string, ForgeTypeId), which returns the stored value converted into
				// the given unit.
				MethodBase getterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					getterMethods, new Type[] { typeof(string), typeof(ForgeTypeId) }, null);

				if (getterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity getter for object type {0} using unit Type {1}", property.PropertyType, unitType));
				}

				// create a closure for the translator
				return delegate(Entity entity, object poco)
				{
					// call the method
					// generated code runs here:
					// entity.Get(entityFieldname, unitTypeId);
					object entityFieldValue = getterMethod.Invoke(entity, new Object[] { entityFieldname, unitTypeId });
					// Writes whatever Get returned. For a field that is not set this is the type's
					// default, for example 0 for double or null for string.
					property.SetValue(poco, entityFieldValue);
					property.GetValue(poco);
				};
			}
			else
			{
				// look for a method matching StorageValue Get<T>(string fieldname)
				MethodBase[] getterMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Get")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { property.PropertyType }))
					.ToArray();

				// -
				// case 1,2,3: get normal type
				// -
				MethodBase getterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					getterMethods,
					new Type[] { typeof(string) }, null);

				// Get<T>(string) for a property type that Entity does not support fails here while
				// the converter is built.
				if (getterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity getter for object type {0}", property.PropertyType));
				}

				// create a closure for the translator
				return delegate(Entity entity, object poco)
				{
					// call the method
					// generated code runs here:
					// entity.Get(entityFieldname);
					object entityFieldValue = getterMethod.Invoke(entity, new Object[] { entityFieldname });
					// Same rule as the unit case: an unset field yields the default value for T.
					property.SetValue(poco, entityFieldValue);
					property.GetValue(poco);
				};
			}
		}

		// https://forums.autodesk.com/t5/revit-api-forum/extensible-storage-compliance-with-specs-and-units/td-p/6912698

		// https://stackoverflow.com/a/33377835/12456907
		private MethodBase GenerateIListToArrayMethodBase(Type elementType)
		{
			// look for an extension method matching
			// Enumerable.ToArray<T>() where T int, string, ForgeTypeId, Guid, Entity

			MethodBase[] toArrayMethods = typeof(Enumerable).GetMethods()
				.Where(X => X.Name == "ToArray")
				.Where(X => X.GetGenericArguments().Length == 1)
				.Select(X => X.MakeGenericMethod(new Type[] { elementType }))
				.ToArray();

			// Picks Enumerable.ToArray<T>(IEnumerable<T>). It is invoked with a null target
			// because it is a static extension method.
			return Type.DefaultBinder.SelectMethod(
				BindingFlags.Static,
				toArrayMethods,
				new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType }) }, null);
		}

		/// <summary>
		/// Builds a delegate that turns a sequence of object into a sequence typed as
		/// destinationType. The typed sequence can then be passed to ToArray&lt;T&gt; or to a list
		/// constructor that takes IEnumerable&lt;T&gt;.
		/// </summary>
		private Func<IEnumerable<object>, object> ConvertObjectEnumeratorToTypedEnumerator(Type destinationType)
		{
			// make a lambda of the form:
			// Func<object, ReferredType> Select<object, ReferredType>(IEnumerable<object> sequence, object obj => X as ReferredType) { return X as ReferredType; }
			var param = Expression.Parameter(typeof(object), "objectParameter");
			// TypeAs yields null for an item that is not of destinationType instead of throwing. A
			// wrong type therefore shows up as a null element.
			var body = Expression.TypeAs(param, destinationType);
			var lambda = Expression.Lambda(body, param);
			var castFunction = lambda.Compile();

			// look for an extension method matching
			// Func<T, R> Select<T, R>(IEnumerable<T> sequence, Func<T, R>) where T Object ... R ReferredType
			MethodBase[] selectMethods = typeof(Enumerable).GetMethods()
				.Where(X => X.Name == "Select")
				.Where(X => X.GetGenericArguments().Length == 2)
				.Select(X => X.MakeGenericMethod(new Type[] { typeof(object), destinationType }))
				.ToArray();

			// Selects Select<object, R>(IEnumerable<object>, Func<object, R>). The overload with
			// an index argument has a different delegate type, so the binder excludes it.
			MethodBase selectorMethod = Type.DefaultBinder.SelectMethod(
				BindingFlags.Static,
				selectMethods,
				new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { typeof(object) }), typeof(Func<,>).MakeGenericType(new Type[] { typeof(object), destinationType }) }, null);

			return delegate(IEnumerable<object> objectEnumerable)
			{
				// Select is lazy. The items are cast only when the caller enumerates the result,
				// here inside ToArray or the list constructor.
				return selectorMethod.Invoke(null, new Object[] { objectEnumerable, castFunction });
			};
		}

		private Action<Entity, object> GenerateEntityGetter_ListType(PropertyInfo property)
		{
			// closure variables
			string entityFieldname = property.GetRevitEntityName();
			// Element type of an array or generic list property. The element type decides which
			// Get overload is used.
			Type elementType = property.PropertyType.GetRevitListTypeElementType();

			if (elementType.IsCompatibleSimpleType())
			{
				// look for an extension method matching
				// StorageValue Get<T>(string fieldname) where T IList<int | string | ForgeTypeId | Guid | Entity>
				MethodBase[] extensionMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Get")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { typeof(IList<>).MakeGenericType(new Type[] { elementType }) }))
					.ToArray();

				// Array fields are read back as IList<elementType>, mirroring how the setter
				// writes them.
				MethodBase getterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					extensionMethods,
					new Type[] { typeof(string) }, null);

				// get a setter closure
				if (getterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity getter for object type {0}", property.PropertyType));
				}

				// Arrays cannot be filled from IList<T> directly, so arrays go through ToArray and
				// other list types through a constructor.
				if (property.PropertyType.IsArray)
				{
					MethodBase converter = GenerateIListToArrayMethodBase(elementType);

					// create a closure for the converter
					return delegate(Entity entity, object poco)
					{
						// call the method
						// generated code runs here:
						// entity.Get<IList<T>>(entityFieldname);

						// https://stackoverflow.com/a/33377835/12456907
						// Convert enumerable IList<T> to array T[]
						object entityFieldValue = getterMethod.Invoke(entity, new object[] { entityFieldname });
						// The null check is kept for safety. The stored list is converted only
						// when Get returned one.
						if (entityFieldValue == null)
						{
							property.SetValue(poco, null);
						}
						else
						{
							property.SetValue(poco, converter.Invoke(null, new object[] { entityFieldValue }));
						}
					};
				}
				else
				{
					// The list property type must expose a constructor taking
					// IEnumerable<elementType>, as List<T> does. Without one, generation fails
					// here instead of on the first read.
					ConstructorInfo converter = property.PropertyType.GetConstructor(new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType }) });

					if (converter == null)
					{
						throw new Exception(String.Format("Failed to generate poco property constructor for type {0}", property.PropertyType));
					}

					// create a closure for the converter
					return delegate(Entity entity, object poco)
					{
						// call the method
						// generated code runs here:
						// entity.Get<IList<T>>(entityFieldname);

						// https://stackoverflow.com/a/33377835/12456907
						// Convert enumerable IList<T> to List<T>
						object entityFieldValue = getterMethod.Invoke(entity, new object[] { entityFieldname });
						if (entityFieldValue == null)
						{
							property.SetValue(poco, null);
						}
						else
						{
							// Copies the items into a new collection of the property type, so the
							// object does not hold the list returned by the entity.
							property.SetValue(poco, converter.Invoke(new object[] { entityFieldValue }));
						}
					};
				}
			}
			else if (elementType.IsRevitReferringTypeParameter())
			{
				// look for an extension method matching
				// StorageValue Get<T>(string fieldname) where T IList<Entity>
				MethodBase[] extensionMethods = typeof(Entity).GetMethods()
					.Where(X => X.Name == "Get")
					.Where(X => X.GetGenericArguments().Length == 1)
					.Select(X => X.MakeGenericMethod(new Type[] { typeof(IList<>).MakeGenericType(new Type[] { typeof(Entity) }) }))
					.ToArray();

				// Nested object arrays are read as IList<Entity>, matching the array field
				// declared with sub-schema elements.
				MethodBase getterMethod = Type.DefaultBinder.SelectMethod(
					BindingFlags.Public,
					extensionMethods,
					new Type[] { typeof(string) }, null);

				// get a setter closure
				if (getterMethod == null)
				{
					throw new Exception(String.Format("Failed to generate entity getter for object type {0}", property.PropertyType));
				}

				// also make a converter from each deep entity to the
				// original object element type
				Func<Entity, object> translator = GetEntityToObjectFunction(elementType);

				// this function converts a IEnumerable<object> to IEnumerable<elementType>
				Func<IEnumerable<object>, object> listConverter = ConvertObjectEnumeratorToTypedEnumerator(elementType);

				// Each child entity is first converted to object by the element type's converter
				// and then cast to the element type. Only after that is it turned into an array or
				// list.
				if (property.PropertyType.IsArray)
				{
					// https://stackoverflow.com/a/33377835/12456907
					// Convert enumerable IList<T> to array T[]
					MethodBase converter = GenerateIListToArrayMethodBase(elementType);

					// create a closure for the converter
					return delegate (Entity entity, object poco)
					{
						// call the method
						// generated code runs here:
						// entity.Get<IList<Entity>>(entityFieldname);

						object entityFieldValue = getterMethod.Invoke(entity, new object[] { entityFieldname });
						// Null from Get leaves the property null. An empty stored array gives an
						// empty array or list.
						if (entityFieldValue == null)
						{
							property.SetValue(poco, null);
						}
						else
						{
							// Order is kept. Child entity 0 becomes element 0 of the resulting
							// collection.
							List<object> typedObjectList = ((IList<Entity>)entityFieldValue)
								.ToList()
								.Select(X => translator(X))
								.ToList();
							// listConverter yields IEnumerable<elementType>, which is the argument
							// type ToArray<elementType> needs.
							property.SetValue(poco, converter.Invoke(null, new object[] { listConverter(typedObjectList) }));
						}
					};
				}
				else
				{
					// https://stackoverflow.com/a/33377835/12456907
					// Convert enumerable IList<T> to List<T>
					ConstructorInfo converter = property.PropertyType.GetConstructor(new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType }) });

					if (converter == null)
					{
						throw new Exception(String.Format("Failed to generate poco property constructor for type {0}", property.PropertyType));
					}

					// create a closure for the converter
					return delegate (Entity entity, object poco)
					{
						// call the method
						// generated code runs here:
						// entity.Get<IList<Entity>>(entityFieldname);

						object entityFieldValue = getterMethod.Invoke(entity, new object[] { entityFieldname });
						// Null from Get leaves the property null, as in the array branch.
						if (entityFieldValue == null)
						{
							property.SetValue(poco, null);
						}
						else
						{
							List<object> typedObjectList = ((IList<Entity>)entityFieldValue)
								.ToList()
								.Select(X => translator(X))
								.ToList();
							// The constructor receives the typed sequence. The same constructor
							// rule as for simple element lists applies.
							property.SetValue(poco, converter.Invoke(new object[] { listConverter(typedObjectList) }));
						}
					};
				}
			}

			// Reached only when the element type is neither simple nor referring.
			throw new Exception(String.Format("Failed to generate entity getter for object type {0}", property.PropertyType));
		}

		// https://forums.autodesk.com/t5/revit-api-forum/extensible-storage-compliance-with-specs-and-units/td-p/6912698

		private Action<Entity, object> GenerateEntityGetter_ReferredType(PropertyInfo property)
		{
			// closure variables
			string entityFieldname = property.GetRevitEntityName();

			// look for an extension method matching
			// StorageValue Get<T>(string fieldname) where T Entity
			MethodBase[] extensionMethods = typeof(Entity).GetMethods()
				.Where(X => X.Name == "Get")
				.Where(X => X.GetGenericArguments().Length == 1)
				.Select(X => X.MakeGenericMethod(new Type[] { typeof(Entity) }))
				.ToArray();

			// The property type itself is the nested POCO type, and its converter is looked up
			// from the cache.
			Type referredType = property.PropertyType;

			MethodBase getterMethod = Type.DefaultBinder.SelectMethod(
				BindingFlags.Public,
				extensionMethods,
				new Type[] { typeof(string) }, null);

			// get a setter closure
			if (getterMethod == null)
			{
				throw new Exception(String.Format("Failed to generate entity getter for object type {0}", property.PropertyType));
			}

			// also make a converter from each deep entity to the
			// original object element type
			Func<Entity, object> converter = GetEntityToObjectFunction(referredType);

			// The nested converter is resolved once while this converter is built, not on every
			// read.
			return delegate(Entity entity, object poco)
			{
				// call the method
				// generated code runs here:
				// entity.Get<Entity>(entityFieldname);

				object entityFieldValue = getterMethod.Invoke(entity, new object[] { entityFieldname });
				if (entityFieldValue == null)
				{
					property.SetValue(poco, null);
				}
				else
				{
					// A new nested object is built from the stored sub-entity each time the outer
					// object is read.
					property.SetValue(poco, converter((entityFieldValue as Entity)));
				}
			};
		}

		#endregion

		/// <summary>
		/// Lock used only while the singleton is first created.
		/// </summary>
		private static volatile object singletonLock = new object();
		/// <summary>
		/// Read outside the lock in Instance, then checked again inside it.
		/// </summary>
		private static ExtendibleStoragePocoCache instance = null;

	}
}
