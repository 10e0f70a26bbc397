/*
 * Synchronises a Revit element type's parameters with the properties of a Garriria system
 * according to a level of detail (LOD). Properties are filtered by LOD, by the language in the
 * settings and, when the document's settings hide them, by non-neutral codes. They are then
 * left-joined to the parameter mapping on upper-cased code. Mapped properties are written, after
 * value translation, to their local parameter; unmapped ones get a parameter bound by label to the
 * type's category. Lowering a level resets values above it to zero or empty, and the document-wide
 * variants read each type's stored JSON system and relink it through TypeLogic with the new level.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Configuration;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.SharedParameters;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Utils.EntityGuards;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace Garriria.RevitPlugin.Model.Types;

/// <summary>
/// Extension methods for Garriria systems and documents; they keep no state of their own and
/// resolve every service from ServiceLocator on each call.
/// </summary>
internal static class ParameterLogic
{
    /// <summary>
    /// Makes the type show exactly the properties up to lod. It first clears everything above lod,
    /// then writes each property whose LOD compares at or below lod and whose language matches.
    /// With lod 300, a property at 200 is written and one at 400 is reset.
    /// </summary>
    public static void EnsureParametersForLOD(this IGarririaSystem system, ILOD lod, ElementType objectType, Document doc)
    {
        // Clearing runs before writing, so if a higher and a lower property resolve to the same
        // parameter, the lower property's write is the value that remains.
        system.DecreaseLodOnObject(lod, objectType, doc);
        var lang = Properties.Settings.Default.Language;
        // Properties with a null LOD are never written. The language test ignores case, so "EN"
        // and "en" both pass.
        var toAdd = system.Properties
            .Where(X => X.LOD != null)
            .Where(X => X.LOD.CompareTo(lod) <= 0)
            .Where(X => string.Equals(X.Lang, lang, StringComparison.OrdinalIgnoreCase))
            .ToList();

        var mapper = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>();
        var mapping = mapper.GetElementParameterMapping();
        var log = ServiceLocator.Instance.Resolve<ILogger>();

        // The filter applies only when the settings entity exists and DisplayNonNeutral is false;
        // with no entity stored in the document, nothing is filtered. Codes are matched with
        // ordinal, case-sensitive equality here.
        if (ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc) != null &&
            !ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc).DisplayNonNeutral)
        {
            toAdd = toAdd
                .Where(X =>
                    !mapper.GetNonNeutralCodes().Any(Z => string.Equals(Z, X.Code))
                )
                .ToList();
        }

        // GroupJoin followed by SelectMany with DefaultIfEmpty forms a left outer join. A property
        // with no mapping yields one row with a null Mapping, and a property matching two mappings
        // yields two rows, so it is written twice. Keys are upper-cased, so code "ab1" meets
        // mapping "AB1".
        var propertiesWithMapping = toAdd.GroupJoin(mapping, X => X.Code.ToUpper(), Y => Y.GarririaParameter.ToUpper(),
                (a, tmp) => new { a, tmp })
            .SelectMany(a => a.tmp.DefaultIfEmpty(),
                (a, c) => new { GarririaProperty = a.a, Mapping = c }).ToList();

        // A row takes the mapped path only when the mapping exists and names a non-blank local
        // parameter; otherwise the Garriria label itself is used as the parameter name.
        foreach (var property in propertiesWithMapping)
            if (property.Mapping != null && !string.IsNullOrWhiteSpace(property.Mapping.LocalParameter))
            {
                var value = property.GarririaProperty.Value;
                // An empty or null translator list leaves the value as it is. Otherwise, the first
                // translator whose Garriria text equals the value, ignoring case, supplies its
                // Internal text: "yes" with a translator {Garriria "Yes", Internal "1"} is written
                // as "1".
                if (property.Mapping.Translators != null && property.Mapping.Translators.Count() > 0)
                {
                    var propertyValueMapping = property.Mapping.Translators.FirstOrDefault(X =>
                        string.Equals(X.Garriria, value, StringComparison.OrdinalIgnoreCase));
                    if (propertyValueMapping != null)
                        value = propertyValueMapping.Internal;
                }

                // A non-blank unit selects the overload that passes the unit; a blank or null unit
                // writes the value as given.
                if (string.IsNullOrWhiteSpace(property.GarririaProperty.Unit))
                    objectType.SetParameterValue(property.Mapping.LocalParameter, value);
                else
                    objectType.SetParameterValue(property.Mapping.LocalParameter, value, property.GarririaProperty.Unit);
            }
            else
            {
                // determine parameter type
                var parameterType = property.Mapping == null || property.Mapping.ForgeTypeId == null
                    ? SpecTypeId.String.Text
                    : property.Mapping.ForgeTypeId;
                // A binding failure is logged to Trace and Serilog at information level and is
                // otherwise ignored, so the value write below still runs against whatever
                // parameter exists.
                try
                {
                    objectType.Category.SetParameterTypeBinding(property.GarririaProperty.Label, parameterType, doc);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation(e.Message);
                    log.Information(e.Message);
                }

                // Text parameters are written without a unit even when the property has one. Other
                // types use the unit overload only when the unit is non-blank.
                if (parameterType == SpecTypeId.String.Text)
                    objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value);
                else
                {
                    if (string.IsNullOrWhiteSpace(property.GarririaProperty.Unit))
                        objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value);
                    else
                        objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value,
                            property.GarririaProperty.Unit);
                }
            }
    }

    /// <summary>
    /// Resets, on one type, every parameter that belongs to a property whose LOD compares above
    /// lod. There is no language filter here, so properties of every language above the level are
    /// cleared.
    /// </summary>
    public static void DecreaseLodOnObject(this IGarririaSystem system, ILOD lod, ElementType objectType, Document doc)
    {
        // mapping
        var mapping = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>().GetElementParameterMapping()
            .ToList();

        ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
        var definitionsToDelete = new List<Definition>();

        foreach (var mixed in system.Properties.Where(X => X.LOD != null && X.LOD.CompareTo(lod) > 0).ToList()
                     .GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                         (a, tmp) => new { a, tmp })
                     .SelectMany(a => a.tmp.DefaultIfEmpty(),
                         (a, c) => new { Parameter = a.a, Mapping = c })
                     .ToList())
        {
            // The parameter name is the mapped local parameter when one is set, otherwise the
            // property label, matching the names used when writing.
            var name = string.IsNullOrWhiteSpace(mixed.Mapping?.LocalParameter)
                ? mixed.Parameter.Label
                : mixed.Mapping.LocalParameter;
            // Built-in parameters are matched first, by the exact, case-sensitive enum name of
            // their BuiltInParameter compared with name.
            var targetParameter = objectType.Parameters.OfType<Parameter>()
                .Where(X => X.Definition is InternalDefinition)
                .FirstOrDefault(X =>
                    string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), name));

            // Failing a built-in match, the first parameter whose definition name equals name,
            // ignoring case, is taken.
            if (targetParameter == null)
                targetParameter = objectType.Parameters.OfType<Parameter>()
                    .Where(X => X.Definition != null)
                    .FirstOrDefault(X => string.Equals(X.Definition.Name, name, StringComparison.OrdinalIgnoreCase));

            if (targetParameter != null)
            {
                if (mixed.Mapping == null || string.IsNullOrWhiteSpace(mixed.Mapping.LocalParameter))
                    if (!definitionsToDelete.Any(Z => string.Equals(Z.Name, targetParameter.Definition.Name,
                            StringComparison.OrdinalIgnoreCase)))
                        definitionsToDelete.Add(targetParameter.Definition);

                // Values are reset by storage type: Double to 0.0, Integer to 0, String to empty.
                // Other storage types, such as ElementId, keep their value.
                switch (targetParameter.StorageType)
                {
                    case StorageType.Double:
                        targetParameter.Set(0.0);
                        break;
                    case StorageType.Integer:
                        targetParameter.Set(0);
                        break;
                    case StorageType.String:
                        targetParameter.Set("");
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Reads current values from the type into a clone of the system, so the system passed in stays
    /// unchanged. Only levels up to the type's stored one are read; the others keep the system's values.
    /// </summary>
    public static IGarririaSystem RevitTypeToSystem(this IGarririaSystem system, ElementType objectType, Document doc)
    {
        //instantiate new based on current
        var clone = system.Clone() as IGarririaSystem;

        // The stored LOD number comes from the type's GarririaElementStorage, and properties are
        // compared to it by LodNumber rather than through CompareTo.
        var lang = Properties.Settings.Default.Language;
        var currentLod = objectType.Extend<GarririaElementStorage>().CurrentLOD;
        var toAdd = system.Properties
            .Where(X => X.LOD != null)
            .Where(X => X.LOD.LodNumber <= currentLod)
            .Where(X => string.Equals(X.Lang, lang, StringComparison.OrdinalIgnoreCase))
            .ToList();

        var mapper = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>();
        var mapping = mapper.GetElementParameterMapping();

        // This uses the same non-neutral filter as writing, so hidden codes are neither read back
        // nor changed on the clone.
        if (ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc) != null &&
            !ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc).DisplayNonNeutral)
        {
            toAdd = toAdd
                .Where(X =>
                    !mapper.GetNonNeutralCodes().Any(Z => string.Equals(Z, X.Code))
                )
                .ToList();
        }

        var propertiesWithMapping = toAdd.GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                (a, tmp) => new { a, tmp })
            .SelectMany(a => a.tmp.DefaultIfEmpty(),
                (a, c) => new { GarririaProperty = a.a, Mapping = c }).ToList();

        foreach (var property in propertiesWithMapping)
            if (property.Mapping != null && !string.IsNullOrWhiteSpace(property.Mapping.LocalParameter))
            {
                //get translators
                var toSet = property.GarririaProperty.Value;
                // The translated value is worked out only to recognise an untranslated read-back.
                // For example, take stored value "Yes" with Internal "1". If the parameter reads
                // "1", the clone keeps "Yes"; if it reads "2", the clone gets "2".
                if (property.Mapping.Translators != null && property.Mapping.Translators.Count() > 0)
                {
                    var propertyValueMapping = property.Mapping.Translators.FirstOrDefault(X =>
                        string.Equals(X.Garriria, toSet, StringComparison.OrdinalIgnoreCase));
                    if (propertyValueMapping != null)
                        toSet = propertyValueMapping.Internal;
                }

                // On a clone, FirstOrDefault then Value throws if no property there has the same
                // Code.
                var valueToSet = objectType.GetParameterValue(property.Mapping.LocalParameter,
                    property.GarririaProperty.Unit);
                // The translated stored value still in the model reads back as the stored value.
                if (string.Equals(valueToSet, toSet))
                    valueToSet = property.GarririaProperty.Value;

                // Clone properties are matched by Code with exact equality. The row's property
                // comes from the original system, so the clone's copy is what changes.
                clone.Properties.FirstOrDefault(X => X.Code == property.GarririaProperty.Code)
                    .Value = valueToSet;
            }
            else
            {
                // Unmapped properties are read back from the parameter named by their label, using
                // the property's unit.
                var valueToSet = objectType.GetParameterValue(property.GarririaProperty.Label,
                    property.GarririaProperty.Unit);

                clone.Properties.FirstOrDefault(X => X.Code == property.GarririaProperty.Code)
                    .Value = valueToSet;
            }

        // Properties above the stored level, in other languages, or filtered out as non-neutral
        // keep the values the clone copied from the system.
        return clone;
    }

    /// <summary>
    /// Lowers every stored wall, ceiling and floor type whose stored LOD number is above lod. For
    /// example, a type stored at 400 with target 300 is processed, while one stored at 300 or lower
    /// is skipped. Each processed type's stored system is deserialised, its parameters above lod
    /// are reset, and the system is relinked with lod.
    /// </summary>
    public static void DecreaseLodAllObjects(this Document doc, ILOD lod, CancellationToken cancellationToken)
    {
        // Three collectors, one per category, are concatenated, and only types carrying
        // GarririaElementStorage are kept. The storage is read once per type and kept next to it.
        var storedTypes = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Walls)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .Concat(
                new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Ceilings)
                    .WhereElementIsElementType()
                    .OfType<ElementType>()
            )
            .Concat(
                new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Floors)
                    .WhereElementIsElementType()
                    .OfType<ElementType>()
            ).Where(X => X.IsExtended<GarririaElementStorage>())
            .Select(X => new { X, Store = X.Extend<GarririaElementStorage>() })
            .ToList();

        var mapper = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>();
        var mapping = mapper.GetElementParameterMapping().ToList();

        var systemSerializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();

        // Definitions are gathered across all types and removed only after the loop, so every type
        // is reset before any parameter leaves the project. A name already present, ignoring case,
        // is not added again.
        var definitionsToDelete = new List<Definition>();

        foreach (var e in storedTypes)
        {
            var store = e.Store;
            if (store.CurrentLOD > lod.LodNumber)
            {
                var garririaType = e.X;

                // The cancellation token is handed only to the deserialiser; the loops here do not
                // check it.
                var garririaSystem =
                    systemSerializer.DeserializeToSystem(store.JsonObject, cancellationToken);

                // Only properties whose LOD compares above lod are reset, in any language, joined
                // to the mapping the same way as when writing.
                foreach (var mixed in garririaSystem.Properties.Where(X => X.LOD != null && X.LOD.CompareTo(lod) > 0)
                             .ToList()
                             .GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                                 (a, tmp) => new { a, tmp })
                             .SelectMany(a => a.tmp.DefaultIfEmpty(),
                                 (a, c) => new { Parameter = a.a, Mapping = c })
                             .ToList())
                {
                    // The name is chosen, and the parameter looked up, exactly as in
                    // DecreaseLodOnObject: built-in enum name first, then definition name ignoring
                    // case.
                    var name = string.IsNullOrWhiteSpace(mixed.Mapping?.LocalParameter)
                        ? mixed.Parameter.Label
                        : mixed.Mapping.LocalParameter;
                    var targetParameter = garririaType.Parameters.OfType<Parameter>()
                        .Where(X => X.Definition is InternalDefinition)
                        .FirstOrDefault(X =>
                            string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), name));

                    if (targetParameter == null)
                        targetParameter = garririaType.Parameters.OfType<Parameter>()
                            .Where(X => X.Definition != null)
                            .FirstOrDefault(X =>
                                string.Equals(X.Definition.Name, name, StringComparison.OrdinalIgnoreCase));

                    if (targetParameter != null)
                    {
                        // remove the item from the project if shared
                        if (mixed.Mapping == null || string.IsNullOrWhiteSpace(mixed.Mapping.LocalParameter))
                            if (!definitionsToDelete.Any(Z => string.Equals(Z.Name, targetParameter.Definition.Name,
                                    StringComparison.OrdinalIgnoreCase)))
                                definitionsToDelete.Add(targetParameter.Definition);

                        // The reset rules match DecreaseLodOnObject: zero for numbers, empty for
                        // strings, and anything else is left alone.
                        switch (targetParameter.StorageType)
                        {
                            case StorageType.Double:
                                targetParameter.Set(0.0);
                                break;
                            case StorageType.Integer:
                                targetParameter.Set(0);
                                break;
                            case StorageType.String:
                                targetParameter.Set("");
                                break;
                            default:
                                break;
                        }
                    }
                }

                // update type
                TypeLogic.LinkGarririaSystemToRevitTypeAndReturnTypeId(garririaSystem, garririaType.Id.IntegerValue,
                    lod, doc);
            }
        }

        // Each collected definition is removed once, after the values on all types were reset.
        foreach (var definition in definitionsToDelete)
            definition.RemoveParameterFromProject(doc);
    }

    /// <summary>
    /// Raises every stored wall, ceiling and floor type whose stored LOD number is below lod. Each
    /// property at or below lod in the current language is written from the type's stored system,
    /// and the system is then relinked with lod. Nothing is cleared, because raising only adds
    /// levels.
    /// </summary>
    public static void IncreaseLodAllObjects(this Document doc, ILOD lod, CancellationToken cancellationToken)
    {
        var lang = Properties.Settings.Default.Language;

        // fetch all with extension
        var storedTypes = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Walls)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .Concat(
                new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Ceilings)
                    .WhereElementIsElementType()
                    .OfType<ElementType>()
            )
            .Concat(
                new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Floors)
                    .WhereElementIsElementType()
                    .OfType<ElementType>()
            ).Where(X => X.IsExtended<GarririaElementStorage>())
            .Select(X =>
                new { X, Store = X.Extend<GarririaElementStorage>() })
            .ToList();

        // The mapping is materialised once and reused for every type.
        var mapper = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>();
        var mapping = mapper.GetElementParameterMapping()
            .ToList();

        var systemSerializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();

        var log = ServiceLocator.Instance.Resolve<ILogger>();

        foreach (var e in storedTypes)
        {
            var store = e.Store;
            // Types already at or above the target number are skipped, so a type stored at 300 is
            // untouched by a raise to 300.
            if (store.CurrentLOD < lod.LodNumber)
            {
                var garririaType = e.X;

                var garririaSystem =
                    systemSerializer.DeserializeToSystem(store.JsonObject, cancellationToken);

                // Written properties are selected with the same rules as EnsureParametersForLOD:
                // non-null LOD comparing at or below lod, and a language match ignoring case.
                var toAdd = garririaSystem.Properties
                    .Where(X => X.LOD != null)
                    .Where(X => X.LOD.CompareTo(lod) <= 0)
                    .Where(X => string.Equals(X.Lang, lang, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // The non-neutral filter is checked per type against the document settings; with
                // no settings entity stored, every code is written.
                if (ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>()
                        .GetEntity(doc) != null &&
                    !ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(doc)
                        .DisplayNonNeutral)
                {
                    toAdd = toAdd
                        .Where(X =>
                            !mapper.GetNonNeutralCodes().Any(Z => string.Equals(Z, X.Code))
                        )
                        .ToList();
                }

                // This left join has the same rules as elsewhere: one row per matching mapping, or
                // one row with a null Mapping.
                var propertiesWithMapping = toAdd.GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                        (a, tmp) => new { a, tmp })
                    .SelectMany(a => a.tmp.DefaultIfEmpty(),
                        (a, c) => new { Parameter = a.a, Mapping = c }).ToList();

                foreach (var property in propertiesWithMapping)
                    if (property.Mapping != null && !string.IsNullOrWhiteSpace(property.Mapping.LocalParameter))
                    {
                        var value = property.Parameter.Value;
                        if (property.Mapping.Translators != null && property.Mapping.Translators.Count() > 0)
                        {
                            var propertyValueMapping = property.Mapping.Translators.FirstOrDefault(X =>
                                string.Equals(X.Garriria, value, StringComparison.OrdinalIgnoreCase));
                            if (propertyValueMapping != null)
                                value = propertyValueMapping.Internal;
                        }

                        if (string.IsNullOrWhiteSpace(property.Parameter.Unit))
                        {
                            garririaType.SetParameterValue(property.Mapping.LocalParameter, value);
                        }
                        else
                        {
                            // Writes that carry a unit are logged to Trace and Serilog before the
                            // value is set, showing the parameter, value and unit.
                            Trace.TraceInformation(
                                $"Setting parameter {property.Mapping.LocalParameter } Value {value} unit {property.Parameter.Unit}");
                            log.Information(
                                $"Setting parameter {property.Mapping.LocalParameter } Value {value} unit {property.Parameter.Unit}");
                            garririaType.SetParameterValue(property.Mapping.LocalParameter, value,
                                property.Parameter.Unit);
                        }
                    }
                    else
                    {
                        // determine parameter type
                        var parameterType = property.Mapping == null || property.Mapping.ForgeTypeId == null
                            ? SpecTypeId.String.Text
                            : property.Mapping.ForgeTypeId;
                        // Unlike EnsureParametersForLOD, binding is not wrapped in a try block, so
                        // an exception from it leaves this method and the remaining types are not
                        // processed.
                        garririaType.Category.SetParameterTypeBinding(property.Parameter.Label, parameterType, doc);

                        // Text parameters get the raw value without a unit; other types pass the
                        // unit only when it is non-blank.
                        if (parameterType == SpecTypeId.String.Text)
                        {
                            garririaType.SetParameterValue(property.Parameter.Label, property.Parameter.Value);
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(property.Parameter.Unit))
                                garririaType.SetParameterValue(property.Parameter.Label, property.Parameter.Value);
                            else
                            {
                                Trace.TraceInformation(
                                    $"Setting parameter {property.Mapping.LocalParameter } Value {property.Parameter.Value} unit {property.Parameter.Unit}");
                                log.Information(
                                    $"Setting parameter {property.Mapping.LocalParameter } Value {property.Parameter.Value} unit {property.Parameter.Unit}");
                                garririaType.SetParameterValue(property.Parameter.Label, property.Parameter.Value,
                                    property.Parameter.Unit);
                            }
                        }
                    }

                // update type
                TypeLogic.LinkGarririaSystemToRevitTypeAndReturnTypeId(garririaSystem, garririaType.Id.IntegerValue,
                    lod, doc);
            }
        }
    }

    /// <summary>
    /// Writes or clears only the properties whose code is in the non-neutral list, at or below the
    /// LOD number lod and in the current language. When makeneutral is false they are written as in
    /// EnsureParametersForLOD; when true their parameters are reset to zero or empty. No parameter
    /// is unbound or removed in either case.
    /// </summary>
    public static void ProcessNeutral(this IGarririaSystem system, int lod, ElementType objectType, Document doc,
        bool makeneutral)
    {
        var lang = Properties.Settings.Default.Language;

        var properties = system.Properties.Where(X => X.LOD != null && X.LOD.LodNumber <= lod)
            .Where(X => string.Equals(X.Lang, lang, StringComparison.OrdinalIgnoreCase))
            .ToList();

        var specialCodes = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>()
            .GetNonNeutralCodes();

        // Unlike the display filter elsewhere, codes here are compared ignoring case, so "x1" in
        // the list selects property code "X1".
        properties = properties.Where(X => specialCodes.Any(Z => string.Equals(Z, X.Code, StringComparison.OrdinalIgnoreCase))).ToList();

        var mapping = ServiceLocator.Instance.GetInstance<IGarririaParameterMappingProvider>()
            .GetElementParameterMapping();

        // The write path below binds unmapped labels without a try block, so a binding failure
        // propagates to the caller.
        if (makeneutral == false)
        {
            var propertiesWithMapping = properties.GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                    (a, tmp) => new { a, tmp })
                .SelectMany(a => a.tmp.DefaultIfEmpty(),
                    (a, c) => new { GarririaProperty = a.a, Mapping = c }).ToList();

            foreach (var property in propertiesWithMapping)
                if (property.Mapping != null && !string.IsNullOrWhiteSpace(property.Mapping.LocalParameter))
                {
                    //get translators
                    var toSet = property.GarririaProperty.Value;
                    if (property.Mapping.Translators != null && property.Mapping.Translators.Count() > 0)
                    {
                        var propertyValueMapping = property.Mapping.Translators.FirstOrDefault(X =>
                            string.Equals(X.Garriria, toSet, StringComparison.OrdinalIgnoreCase));
                        if (propertyValueMapping != null)
                            toSet = propertyValueMapping.Internal;
                    }


                    if (string.IsNullOrWhiteSpace(property.GarririaProperty.Unit))
                        objectType.SetParameterValue(property.Mapping.LocalParameter, toSet);
                    else
                        objectType.SetParameterValue(property.Mapping.LocalParameter, toSet,
                            property.GarririaProperty.Unit);
                }
                else
                {
                    // determine parameter type
                    var parameterType = property.Mapping == null || property.Mapping.ForgeTypeId == null
                        ? SpecTypeId.String.Text
                        : property.Mapping.ForgeTypeId;
                    objectType.Category.SetParameterTypeBinding(property.GarririaProperty.Label, parameterType, doc);

                    if (parameterType == SpecTypeId.String.Text)
                        objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value);
                    else
                    {
                        if (string.IsNullOrWhiteSpace(property.GarririaProperty.Unit))
                            objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value);
                        else
                            objectType.SetParameterValue(property.GarririaProperty.Label, property.GarririaProperty.Value,
                                property.GarririaProperty.Unit);
                    }
                }
        }
        else
        {
            // Clearing uses the same name choice and lookup order as DecreaseLodOnObject, but
            // definitions are only reset, not collected for removal.
            foreach (var mixed in properties.GroupJoin(mapping, a => a.Code.ToUpper(), b => b.GarririaParameter.ToUpper(),
                             (a, tmp) => new { a, tmp })
                         .SelectMany(a => a.tmp.DefaultIfEmpty(),
                             (a, c) => new { Parameter = a.a, Mapping = c }).ToList())
            {
                var name = string.IsNullOrWhiteSpace(mixed.Mapping?.LocalParameter)
                    ? mixed.Parameter.Label
                    : mixed.Mapping.LocalParameter;
                var targetParameter = objectType.Parameters.OfType<Parameter>()
                    .Where(X => X.Definition is InternalDefinition)
                    .FirstOrDefault(X =>
                        string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), name));

                if (targetParameter == null)
                    targetParameter = objectType.Parameters.OfType<Parameter>()
                        .Where(X => X.Definition != null)
                        .FirstOrDefault(X =>
                            string.Equals(X.Definition.Name, name, StringComparison.OrdinalIgnoreCase));

                // A property with no matching parameter on the type is skipped silently.
                if (targetParameter != null)
                    switch (targetParameter.StorageType)
                    {
                        case StorageType.Double:
                            targetParameter.Set(0.0);
                            break;
                        case StorageType.Integer:
                            targetParameter.Set(0);
                            break;
                        case StorageType.String:
                            targetParameter.Set("");
                            break;
                        default:
                            break;
                    }
            }
        }
    }

    /// <summary>
    /// Reapplies every stored Garriria type in the language now set in the settings. Parameters
    /// named after labels of other-language properties are collected for removal, and each type is
    /// rewritten at its stored level through EnsureParametersForLOD.
    /// </summary>
    public static void ChangeLanguage(this Document doc)
    {
        var types = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().FetchAllGarririaElementTypes(doc)
            .ToList();

        // Types without GarririaElementStorage are dropped, since both their stored LOD and their
        // stored JSON come from it.
        types = types.Where(X => X.IsExtended<GarririaElementStorage>()).ToList();

        var systemSerializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
        var lods = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs();

        // The list spans all types. The group-join with DefaultIfEmpty and the null filter in the
        // loop form an anti-join: a definition whose name is already listed, compared exactly, is
        // not added again. Removal runs once, after every type is rewritten.
        var definitionsToDelete = new List<Definition>();

        foreach (var type in types)
        {
            var store = type.Extend<GarririaElementStorage>();
            // FirstOrDefault yields null when no available LOD has the stored number; that null is
            // passed unchanged to EnsureParametersForLOD.
            var lod = lods.FirstOrDefault(X => X.LodNumber == store.CurrentLOD);
            var garririaSystem =
                systemSerializer.DeserializeToSystem(store.JsonObject, CancellationToken.None);

            // fetch properties that are not of the current language and that have a label
            var oldProps = garririaSystem.Properties
                .Where(X => !string.Equals(X.Lang, Properties.Settings.Default.Language, StringComparison.OrdinalIgnoreCase))
                .Where(X => !string.IsNullOrWhiteSpace(X.Label))
                .Select(X => X.Label)
                .ToList();

            // remove unused items
            type.Parameters.OfType<Parameter>()
                .Where(X => oldProps.Any(Z => string.Equals(Z, X.Definition.Name, StringComparison.OrdinalIgnoreCase))
                ).Select(X => X.Definition).ToList()
                .GroupJoin(definitionsToDelete, a => a.Name, b => b.Name, (a, tmp) => new { a, tmp })
                .SelectMany(a => a.tmp.DefaultIfEmpty(),
                    (a, c) => new { a, c })
                .Where(a => a.c == null)
                .Select(a => a.a.a)
                .ToList()
                .ForEach(X => definitionsToDelete.Add(X));

            // Writing runs per type before any old definition is removed, so values in the new
            // language are set while the old parameters still exist.
            garririaSystem.EnsureParametersForLOD(lod, type, doc);
        }

        // delete
        foreach (var definition in definitionsToDelete)
            definition.RemoveParameterFromProject(doc);
    }
}
