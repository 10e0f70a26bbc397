/*
 * Binds shared or project parameters to categories in a document's binding map, and reads or
 * writes element parameter values by name. Element parameters are looked up first by built-in
 * parameter enum name and then by definition name, both ignoring case. Values pass through
 * per-StorageType setter and getter delegates kept in two static dictionaries; each delegate is
 * built the first time its storage type is met and then reused. Numbers are parsed with the en-US
 * culture, and the unit-aware methods convert between a display unit symbol and internal units.
 * The binding and value methods fetch the shared-parameter service from the service locator on
 * first use and keep it in a static field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Serilog;
using Element = Autodesk.Revit.DB.Element;
using Parameter = Autodesk.Revit.DB.Parameter;
using Category = Autodesk.Revit.DB.Category;
using Garriria.RevitPlugin.Revit;

namespace Garriria.RevitPlugin.Model.SharedParameters
{
    internal static class RevitParameterExtensions
    {
        /// <summary>
        /// Fixed culture, so numeric text such as "2.5" parses and prints with '.' as the decimal
        /// point whatever the machine's regional settings.
        /// </summary>
        private static CultureInfo en_US = new CultureInfo("en-US");
        /// <summary>
        /// Stays null until a public method first resolves it, and is then shared by every later
        /// call.
        /// </summary>
        private static ISharedParameters sharedParameters = null;

        /// <summary>
        /// Holds one setter per StorageType, added by CreateCachedSetterForStorageType the first
        /// time that type is written. Only Double, Integer and String ever get entries.
        /// </summary>
        private static Dictionary<StorageType, Action<object, Parameter>> cached_ValueSetters = new Dictionary<StorageType, Action<object, Parameter>>();

        /// <summary>
        /// Holds one getter per StorageType, filled the same way by
        /// CreateCachedGetterForStorageType, with the same three supported types.
        /// </summary>
        private static Dictionary<StorageType, Func<Parameter, string, object>> cached_ValueGetters = new Dictionary<StorageType, Func<Parameter, string, object>>();

        /// <summary>
        /// Walks the existing bindings and matches names ignoring case. A name match with a
        /// different data type throws. A matching TypeBinding that already holds the category
        /// returns unchanged, and one that lacks it gets the category added and is written back. If
        /// no type binding matched, the definition comes from the shared-parameter service and is
        /// inserted with a new binding for this category alone. The document is changed, so an open
        /// transaction is needed.
        /// </summary>
        public static void SetParameterTypeBinding(this Category category, string sharedOrProjectParameter, ForgeTypeId parameterType, Document doc)
        {
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            BindingMap map = doc.ParameterBindings;
            DefinitionBindingMapIterator iterator = map.ForwardIterator();
            Definition def;
            while (iterator.MoveNext())
            {
                def = iterator.Key;
                if (String.Equals(def.Name, sharedOrProjectParameter,StringComparison.OrdinalIgnoreCase))
                {
                    if (def.GetDataType() != parameterType)
                    {
                        throw new ArgumentException($"Parameter {def.Name} found, but with different type, got type {def.GetDataType().TypeId}, requested type {parameterType.TypeId}");
                    }
                    // A same-name entry bound as an instance parameter gives null here, so the
                    // loop keeps going. If nothing else matches, a new type binding is inserted
                    // for it.
                    TypeBinding typeBinding = iterator.Current as TypeBinding;
                    if (typeBinding != null)
                    {
                        if (typeBinding.Categories.Contains(category))
                        {
                            return;
                        }

                        typeBinding.Categories.Insert(category);
                        // ReInsert writes the extended binding back under the same definition.
                        map.ReInsert(def, typeBinding);
                        return;
                    }
                }
            }

            //otherwise add direct 
            sharedParameters.EnsureDefinition(sharedOrProjectParameter, parameterType);
            
            // The lookup runs only after EnsureDefinition has been called with the same name and
            // type. A null result throws rather than being inserted as a key.
            def = sharedParameters.RetrieveParameterDefinition(sharedOrProjectParameter);

            if (def == null)
            {
                throw new ArgumentException($"Parameter Not Found : {sharedOrProjectParameter}");
            }

            CategorySet categories = new CategorySet();
            categories.Insert(category);
            TypeBinding binding = new TypeBinding(categories);
            map.Insert(def, binding);
        }



        /// <summary>
        /// Follows the same steps as SetParameterTypeBinding, but for instance bindings, and on the
        /// active UI document of app. A type mismatch throws, an existing InstanceBinding is
        /// extended and reinserted, and otherwise a new InstanceBinding holding only this category
        /// is inserted.
        /// </summary>
        public static void SetParameterInstanceBinding(this Category category, string sharedOrProjectParameter, ForgeTypeId parameterType, UIApplication app)
        {
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            BindingMap map = app.ActiveUIDocument.Document.ParameterBindings;
            DefinitionBindingMapIterator iterator = map.ForwardIterator();
            Definition def;
            while (iterator.MoveNext())
            {
                def = iterator.Key;
                if (String.Equals(def.Name, sharedOrProjectParameter, StringComparison.OrdinalIgnoreCase))
                {
                    if (def.GetDataType() != parameterType)
                    {
                        throw new ArgumentException($"Parameter {def.Name} found, but with different type, got type {def.GetDataType()}, requested type {parameterType}");
                    }
                    // A type binding under the same name gives null and is passed over, just as an
                    // instance binding is in the type method.
                    InstanceBinding instanceBinding = iterator.Current as InstanceBinding;
                    if (instanceBinding != null)
                    {
                        if (instanceBinding.Categories.Contains(category))
                        {
                            return;
                        }

                        instanceBinding.Categories.Insert(category);
                        map.ReInsert(def, instanceBinding);
                        return;
                    }
                }
            }

            //otherwise add direct 
            sharedParameters.EnsureDefinition(sharedOrProjectParameter, parameterType);


            def = sharedParameters.RetrieveParameterDefinition(sharedOrProjectParameter);

            if (def == null)
            {
                throw new ArgumentException($"Parameter Not Found : {sharedOrProjectParameter}");
            }

            CategorySet categories = new CategorySet();
            categories.Insert(category);
            InstanceBinding binding = new InstanceBinding(categories);
            map.Insert(def, binding);
        }

        /// <summary>
        /// Writes value to the first parameter whose built-in enum name matches sharedParameter,
        /// and falls back to the first one whose definition name matches. For example,
        /// "ALL_MODEL_MARK" reaches the built-in Mark parameter, while a shared parameter's name
        /// goes to the second search. A missing parameter is only reported to debug output. The
        /// conversion itself is left to the cached setter.
        /// </summary>
        public static void SetParameterValue(this Element element, string sharedParameter, object value)
        {
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            // Only InternalDefinition exposes BuiltInParameter. Non-built-in parameters report
            // INVALID, so in practice they are found by the name search below.
            var parameter = element.Parameters.OfType<Parameter>()
                    .Where(X => X.Definition is InternalDefinition)
                    .Where(X => string.Equals(((X.Definition as InternalDefinition).BuiltInParameter).ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

            if (parameter == null)
            {
                parameter = element.Parameters.OfType<Parameter>()
                   .Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase))
                   .FirstOrDefault();
            }

            if (parameter == null)
            {
                Debug.WriteLine($"Parameter not found on instance {sharedParameter} ==> {element.Name}");
                return;
            }

            // Each setter is built once per storage type. For an unsupported type, the create call
            // throws and nothing is cached.
            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }
            cached_ValueSetters[parameter.StorageType](value, parameter);

        }

        /// <summary>
        /// If unit matches a display symbol for the parameter's data type, value is read as an
        /// en-US number in that unit, converted to internal units, and handed on as en-US text. For
        /// example, "304.8" with a millimetre symbol reaches a Double setter as "1", that is, one
        /// foot. With no matching symbol, value goes to the setter unchanged. A missing parameter
        /// returns silently.
        /// </summary>
        public static void SetParameterValue(this Element element, string sharedParameter,object value, string unit)
        {
            // Resolved on every call, unlike the cached shared-parameter service.
            var logger = ServiceLocator.Instance.Resolve<ILogger>();
            
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            var parameter = element.Parameters.OfType<Parameter>()
                    .Where(X => X.Definition is InternalDefinition)
                    .Where(X => string.Equals(((X.Definition as InternalDefinition).BuiltInParameter).ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

            if (parameter == null)
            {
                parameter = element.Parameters.OfType<Parameter>()
                   .Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase))
                   .FirstOrDefault();
            }

            if (parameter == null)
            {
                return;
            }

            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }

            var setter = cached_ValueSetters[parameter.StorageType];

            DisplayUnitGenerator unitGenerator = new DisplayUnitGenerator();
            // In each entry, Item2 is the symbol compared with unit, ignoring case, and Item1 is
            // the unit id used for conversion. The first match wins.
            var unitsList = unitGenerator.FetchSymbols(parameter.Definition.GetDataType());

            var matchingUnit = unitsList.Where(X => string.Equals(X.Item2, unit, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (matchingUnit != null)
            {
                Trace.TraceInformation($"Display unit found : using {matchingUnit.Item1}");
                logger.Information($"Display unit found : using {matchingUnit.Item1}");
                // When a unit matched, non-numeric value text makes double.Parse throw. The result
                // is turned back into text because the setter parses its own input.
                setter(UnitUtils.ConvertToInternalUnits(double.Parse(value.ToString(), en_US), matchingUnit.Item1).ToString(en_US), parameter);
            }
            else
            {
                setter(value, parameter);
            }
        }

        /// <summary>
        /// Finds the parameter the same way as SetParameterValue and returns its value as text, or
        /// null if nothing matches. A double is converted to the display unit when unit matches one
        /// of its symbols, and otherwise stays in internal units. Integer and string values ignore
        /// unit.
        /// </summary>
        public static string GetParameterValue(this Element element, string sharedParameter, string unit)
        {
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            var parameter = element.Parameters.OfType<Parameter>()
                    .Where(X => X.Definition is InternalDefinition)
                    .Where(X => string.Equals(((X.Definition as InternalDefinition).BuiltInParameter).ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

            if (parameter == null)
            {
                parameter = element.Parameters.OfType<Parameter>()
                   .Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase))
                   .FirstOrDefault();
            }

            if (parameter == null)
            {
                return null;
            }

            // Getters are cached like setters. Reading an ElementId or None parameter throws in
            // the create call.
            if (!cached_ValueGetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedGetterForStorageType(parameter.StorageType);
            }
            // Each read passes its own unit to the cached getter. A text parameter without a value
            // reads as null.
            return cached_ValueGetters[parameter.StorageType](parameter, unit)?.ToString();
        }

        /// <summary>
        /// Matches by definition name only, skipping the built-in enum name search, and throws
        /// ArgumentException when no parameter matches instead of returning.
        /// </summary>
        public static void SetInstanceParameterValue(this Element element, string sharedParameter, object value)
        {
            if (sharedParameters == null)
            {
                sharedParameters = ServiceLocator.Instance.GetInstance<ISharedParameters>();
            }

            var parameter = element.Parameters.OfType<Parameter>()
                    .Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

            if (parameter == null)
            {
                throw new ArgumentException($"Parameter not found on instance {sharedParameter} ==> {element.Name}");
            }

            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }

            cached_ValueSetters[parameter.StorageType](value, parameter);
        }

        public static void ClearCustomTypeParameters(this Element element)
        {
            // The "Garriria." prefix also matches "Garriria.I." names, so this clears the instance
            // parameters too. Read-only parameters are skipped, and the list is built before any
            // value is set.
            element.Parameters.OfType<Parameter>().Where(X => X.Definition.Name.StartsWith("Garriria.", StringComparison.OrdinalIgnoreCase))
                                .Where(X => !X.IsReadOnly)
                                .ToList()
                                .ForEach(X =>
                                {
                                    // Writable values are reset by storage type: integers to 0,
                                    // doubles to 0.0, strings to empty text. ElementId and None
                                    // parameters keep their values.
                                    switch (X.StorageType)
                                    {
                                        case StorageType.None:
                                            break;
                                        case StorageType.Integer:
                                            X.Set(0);
                                            break;
                                        case StorageType.Double:
                                            X.Set(0D);
                                            break;
                                        case StorageType.String:
                                            X.Set("");
                                            break;
                                        case StorageType.ElementId:
                                            break;
                                        default:
                                            break;
                                    }
                                });
        }

        public static void ClearCustomInstanceParameters(this Element element)
        {
            // Only parameters named with the "Garriria.I." prefix are reset. Read-only ones are
            // skipped.
            element.Parameters.OfType<Parameter>().Where(X => X.Definition.Name.StartsWith("Garriria.I.", StringComparison.OrdinalIgnoreCase))
                                .Where(X => !X.IsReadOnly)
                                .ToList()
                                .ForEach(X =>
                                {
                                    // Uses the same reset rules per storage type as
                                    // ClearCustomTypeParameters.
                                    switch (X.StorageType)
                                    {
                                        case StorageType.None:
                                            break;
                                        case StorageType.Integer:
                                            X.Set(0);
                                            break;
                                        case StorageType.Double:
                                            X.Set(0D);
                                            break;
                                        case StorageType.String:
                                            X.Set("");
                                            break;
                                        case StorageType.ElementId:
                                            break;
                                        default:
                                            break;
                                    }
                                });
        }

        /// <summary>
        /// Removing def from the binding map unbinds it from all its categories. This changes the
        /// document, so an open transaction is needed, as for the binding methods.
        /// </summary>
        public static void RemoveParameterFromProject(this Definition def, Document doc)
        {
            doc.ParameterBindings.Remove(def);
        }

        /// <summary>
        /// Builds and caches the setter for one storage type. Double and Integer setters leave the
        /// parameter untouched for empty or whitespace text, while the String setter writes
        /// whatever text it gets, including empty text. A null value throws at ToString. Doubles
        /// parse with en-US and integers with the current culture.
        /// </summary>
        private static void CreateCachedSetterForStorageType(StorageType storageType)
        {
            Action<object, Parameter> cachedSetProcedure;
            switch (storageType)
            {
                case StorageType.Double:
                    cachedSetProcedure = (value, parameter) =>
                    {
                        // For example, "  " sets nothing, and "2.5" sets 2.5.
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            parameter.Set(Double.Parse(value.ToString(), en_US));
                        }                       
                    };
                    break;
                case StorageType.Integer:
                    cachedSetProcedure = (value, parameter) =>
                    {
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            // Text with a fraction, such as "2.5", makes int.Parse throw a
                            // FormatException.
                            parameter.Set(int.Parse(value.ToString()));
                        }
                    };
                    break;
                case StorageType.String:
                    cachedSetProcedure = (value, parameter) =>
                    {                      
                        parameter.Set(value.ToString());                       
                    };

                    break;
                default:
                    // ElementId and None storage land here, so writing such a parameter throws
                    // before anything is cached.
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
            }
            // Add throws on a duplicate key, which is why every caller checks ContainsKey first.
            cached_ValueSetters.Add(storageType, cachedSetProcedure);
        }

        /// <summary>
        /// Builds and caches the getter for one storage type. The unit argument matters only for
        /// doubles.
        /// </summary>
        private static void CreateCachedGetterForStorageType(StorageType storageType)
        {
            Func<Parameter, string, object> cachedGetProcedure;
            switch (storageType)
            {
                case StorageType.Double:
                    // The symbol lookup runs on every read, because the list depends on the
                    // parameter's data type and unit can differ from call to call.
                    cachedGetProcedure = (p, unit) =>
                    {
                        DisplayUnitGenerator unitGenerator = new DisplayUnitGenerator();
                        var unitsList = unitGenerator.FetchSymbols(p.Definition.GetDataType());
                        var matchingUnit = unitsList.Where(X => string.Equals(X.Item2, unit, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        if (matchingUnit != null)
                        {
                            Debug.WriteLine($"Display unit found : using {matchingUnit.Item1}");
                            // For example, with a millimetre match and a stored internal value of
                            // 1 foot, this returns 304.8.
                            return UnitUtils.ConvertFromInternalUnits(p.AsDouble(), matchingUnit.Item1);
                        }
                        else
                        {
                            // With no matching symbol, the raw value in internal units is
                            // returned.
                            return p.AsDouble();
                        }
                    };
                    break;
                case StorageType.Integer:
                    cachedGetProcedure = (p, unit) =>
                    {
                        return p.AsInteger();
                    };
                    break;
                case StorageType.String:
                    cachedGetProcedure = (p, unit) =>
                    {
                        return p.AsString();
                    };
                    break;
                default:
                    // As with the setters, ElementId and None have no getter, so reading them
                    // throws here.
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
            }
            cached_ValueGetters.Add(storageType, cachedGetProcedure);
        }
    }
}
