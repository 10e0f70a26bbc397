/*
 * Finds or creates Revit materials for two kinds of key: catalog materials (IGarririaMaterial,
 * keyed by their ID string) and a fixed set of pseudo materials (MaterialLib_PseudoTypes, keyed by
 * the enum name). A material counts as known when its MaterialTracker entry holds a code that
 * matches the key ignoring case. Failing that, EnsureMaterial falls back to a material with the
 * exact same name, or creates one, then writes its parameters and stamps the tracker. Resolved ids
 * go into two per-instance dictionaries that every lookup checks first and that ClearCache
 * empties. The extension classes set parameters by built-in id, converting the value to the
 * parameter's storage type.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Utils.ExtStorage;
using System.Collections.Generic;
using System.Linq;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

namespace Garriria.RevitPlugin.Model.Materials
{
    /// <summary>
    /// Registered as a singleton. The caches therefore outlive a single document, and ElementIds
    /// are only valid for the document they came from; AddinBase clears them when another document
    /// becomes active.
    /// </summary>
    [AutoRegisterSingleton("IMaterialLib")]
    internal class MaterialLib : IMaterialLib
    {
        /// <summary>
        /// Uses the default case-sensitive string comparer while the document search ignores case,
        /// so codes differing only in case get separate entries that can point at the same element.
        /// </summary>
        private Dictionary<string, ElementId> cachedGarririaMaterials = new Dictionary<string, ElementId>();
        /// <summary>
        /// One entry per pseudo type once it has been found or created; nothing removes single
        /// entries, only ClearCache empties the whole dictionary.
        /// </summary>
        private Dictionary<MaterialLib_PseudoTypes, ElementId> cachedPseudoGarririaMaterials = new Dictionary<MaterialLib_PseudoTypes, ElementId>();

        /// <summary>
        /// Empties both caches, so later calls search the document again instead of returning ids
        /// resolved in another document.
        /// </summary>
        public void ClearCache()
        {
            cachedGarririaMaterials.Clear();
            cachedPseudoGarririaMaterials.Clear();
        }

        /// <summary>
        /// Resolves in order: the cache, then a material whose tracker code equals the enum name,
        /// then a material whose name equals it exactly, then a newly created material. Only the
        /// last two get parameters written and a tracker stamped. Creating or changing a material
        /// needs an open transaction, as the Revit API requires for document changes.
        /// </summary>
        public ElementId EnsureMaterial(MaterialLib_PseudoTypes type, Document doc)
        {
            if (cachedPseudoGarririaMaterials.ContainsKey(type))
            {
                return cachedPseudoGarririaMaterials[type]; // We checked these before so this shouldn't the search again.
            }

            // Material will be found on the preprocessed materials.
            var material = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                            .WhereElementIsNotElementType()
                                                            .OfType<Material>()
                                                            .Where(X => X.IsExtended<MaterialTracker>())
                                                            .FirstOrDefault(X => string.Equals(X.Extend<MaterialTracker>().GarririaCode, type.ToString(), System.StringComparison.OrdinalIgnoreCase));

            // A tracked material is returned as it stands; its parameters are not rewritten.
            if (material != null)
            {
                cachedPseudoGarririaMaterials.Add(type, material.Id);
                return material.Id;
            }

            // this material exists but it has been resetted. Find it by name in the document.
            Material foundByName = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                         .WhereElementIsNotElementType()
                                                         .OfType<Material>()
                                                         .FirstOrDefault(x => x.Name == type.ToString());

            // The name comparison is case-sensitive, unlike the code match above, and a material
            // found this way has its parameters overwritten below.
            if (foundByName is not null )
                material = foundByName;
            else
            {
                //we just create a new one
                material = doc.GetElement(Material.Create(doc, type.ToString())) as Material;
            }
            type.PseudoToMaterialProperties(material);

            material.UpdateExtend<MaterialTracker>(X =>
            {
                X.GarririaCode = type.ToString();
                // The timestamp is a fixed value; pseudo materials are matched only by code in
                // this class and their timestamp is never compared.
                X.TimeStamp = new System.DateTime(2018, 1, 1);
            });
            // Add cannot collide here because the key was checked on entry and nothing in between
            // writes to this dictionary.
            cachedPseudoGarririaMaterials.Add(type, material.Id);
            return material.Id;
        }

        /// <summary>
        /// Lookup only: never creates a material and has no fallback by name. It returns null
        /// rather than InvalidElementId when nothing matches, and it caches a document hit.
        /// </summary>
        public ElementId GetMaterialId(MaterialLib_PseudoTypes type, Document doc)
        {
            if (cachedPseudoGarririaMaterials.ContainsKey(type))
            {
                return cachedPseudoGarririaMaterials[type]; // We checked these before so this shouldn't the search again.
            }

            // Material will be found on the preprocessed materials.
            var material = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                            .WhereElementIsNotElementType()
                                                            .OfType<Material>()
                                                            .Where(X => X.IsExtended<MaterialTracker>())
                                                            .FirstOrDefault(X => string.Equals(X.Extend<MaterialTracker>().GarririaCode, type.ToString(), System.StringComparison.OrdinalIgnoreCase));

            if (material != null)
            {
                cachedPseudoGarririaMaterials.Add(type, material.Id);
                return material.Id;
            }
            return null;
        }

        /// <summary>
        /// Three outcomes once the cache misses. A tracked material with an equal TimeStamp is
        /// reused unchanged. A tracked material with a different TimeStamp keeps its element but
        /// has its parameters and tracker rewritten. An untracked key falls back to a name match or
        /// a new material. The tracker then holds the catalog TimeStamp, so the next search returns
        /// early.
        /// </summary>
        public ElementId EnsureMaterial(IGarririaMaterial material, Document doc)
        {
            if (cachedGarririaMaterials.ContainsKey(material.ID))
            {
                return cachedGarririaMaterials[material.ID]; // We checked these before so this shouldn't the search again.
            }

            // Material will be found on the preprocessed materials.
            var found = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                            .WhereElementIsNotElementType()
                                                            .OfType<Material>()
                                                            .Where(X => X.IsExtended<MaterialTracker>())
                                                            .FirstOrDefault(X => string.Equals(X.Extend<MaterialTracker>().GarririaCode, material.ID, System.StringComparison.OrdinalIgnoreCase));

            // When the stamps differ, control skips the early return and falls through to rewrite
            // this same element.
            if (found != null)
            {
                // we found it by looking up the code in our extensible storage
                if (found.Extend<MaterialTracker>().TimeStamp == material.TimeStamp)
                {
                    // we found a material with the right time stamp
                    cachedGarririaMaterials.Add(material.ID, found.Id);
                    return cachedGarririaMaterials[material.ID];  // returned existing material
                }
            }
            else
            {
                // if not found by code, lets look it up by name

                Material foundByName = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                            .WhereElementIsNotElementType()
                                                            .OfType<Material>().FirstOrDefault(x=>x.Name == material.Name);


                // A material found by name keeps whatever thermal aspect it already has; only a
                // newly created material gets a thermal asset below.
                if (foundByName != null)
                    found = foundByName;
                else
                {
                    // Material.Create returns an ElementId, so the element is fetched to get the
                    // Material.
                    found = doc.GetElement(Material.Create(doc, material.Name)) as Material;

                    // add the Lambda value to the thermal asset
                    (from m in material.Properties where m.Code == "ZZLAMBDA" select m).FirstOrDefault(z => {
                        // FirstOrDefault is used for its side effect: the predicate returns true,
                        // so it runs only for the first ZZLAMBDA property and the result is
                        // discarded. double.TryParse uses the current culture; a value it rejects
                        // leaves the material without a thermal asset.
                        if (double.TryParse(z.Value, out double val))
                        {
                            var asset  = new ThermalAsset($"{material.Name}_th", ThermalMaterialType.Solid) {
                                Name = material.Name,
                                ThermalConductivity = val};

                            //Asset sounds like it needs to be saved to a proper asset library, but if the PropertySetElement
                            // is created based on the document, it works fine.
                            var pse = PropertySetElement.Create(doc, asset);
                            // Links the new property set to the material's thermal aspect.
                            found.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, pse.Id);
                        }
                        return true;
                        });
                }
            }

            // Runs for stale tracked, name-matched and newly created materials alike.
            material.SetMaterialProperty(found);


            found.UpdateExtend<MaterialTracker>(X =>
            {
                X.GarririaCode = material.ID;
                X.TimeStamp = material.TimeStamp;
            });
            cachedGarririaMaterials.Add(material.ID, found.Id);

            return cachedGarririaMaterials[material.ID];
        }

        /// <summary>
        /// Like the pseudo lookup but never creates. It returns InvalidElementId when nothing
        /// matches, and a document hit is not added to the cache.
        /// </summary>
        public ElementId GetMaterialId(string materialCode, Document doc)
        {
            if (cachedGarririaMaterials.ContainsKey(materialCode))
            {
                return cachedGarririaMaterials[materialCode]; // We checked these before so this shouldn't the search again.
            }

            // Material will be found on the preprocessed materials.
            var found = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                            .WhereElementIsNotElementType()
                                                            .OfType<Material>()
                                                            .Where(X => X.IsExtended<MaterialTracker>())
                                                            .FirstOrDefault(X => string.Equals(X.Extend<MaterialTracker>().GarririaCode, materialCode, System.StringComparison.OrdinalIgnoreCase));

            if (found != null)
            {
                return found.Id;
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Returns the tracker and id of the material with this code, or null. A cached id is
        /// turned back into an element, so a deleted element or one without a tracker also yields
        /// null.
        /// </summary>
        public System.Tuple<MaterialTracker, ElementId> GetMaterialState(string materialCode, Document doc)
        {
            Material found = null;
            if (cachedGarririaMaterials.ContainsKey(materialCode))
            {
                found = doc.GetElement(cachedGarririaMaterials[materialCode]) as Material; // We checked these before so this shouldn't the search again.
            }
            else
            {

                // Material will be found on the preprocessed materials.
                found = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials)
                                                                .WhereElementIsNotElementType()
                                                                .OfType<Material>()
                                                                .Where(X => X.IsExtended<MaterialTracker>())
                                                                .FirstOrDefault(X => string.Equals(X.Extend<MaterialTracker>().GarririaCode, materialCode, System.StringComparison.OrdinalIgnoreCase));
            }
            if (found != null && found.IsExtended<MaterialTracker>())
            {
                return new System.Tuple<MaterialTracker, ElementId>(found.Extend<MaterialTracker>(), found.Id);
            }
            return null;
        }
    }

    /// <summary>
    /// Writes catalog material data onto a Revit material through built-in parameters; a parameter
    /// the element lacks is skipped.
    /// </summary>
    internal static class TempMaterialExtensions
    {
        /// <summary>
        /// Sets a fixed class text, the catalog ID as name, the colour, and the thermal
        /// conductivity when a ZZLAMBDA property exists.
        /// </summary>
        public static void SetMaterialProperty(this IGarririaMaterial material, Material mat)
        {
            SetParameter(mat, BuiltInParameter.STRUCTURAL_ASSET_CLASS, "Contoso Garriria");
            SetParameter(mat, BuiltInParameter.STRUCTURAL_ASSET_NAME, material.ID.ToString());

            // Swaps the red and blue bytes before storing the colour.
            int rgb = material.RGB.RGBtoBGR();
            SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, rgb);
            // On a double parameter this text goes through SetValueString, so it is read as
            // display text rather than as a raw internal value.
            var lambda = (from property in material.Properties where property.Code == "ZZLAMBDA" select property).FirstOrDefault();
            if (lambda != null)
               SetParameter(mat, BuiltInParameter.PHY_MATERIAL_PARAM_THERMAL_CONDUCT, lambda.Value);
        }
        /// <summary>
        /// Masks the three bytes and swaps red with blue, e.g. 0x112233 gives R 0x11, G 0x2200 and
        /// B 0x330000, returning 0x332211; bits above the low three bytes are dropped.
        /// </summary>
        private static int RGBtoBGR(this int rgb)
        {
            int R = rgb & 0xff0000;
            int G = rgb & 0x00ff00;
            int B = rgb & 0x0000ff;

            R = R >> 16;
            B = B << 16;

            return R | G | B;
        }
        /// <summary>
        /// Finds the parameter by scanning the element's built-in parameters. Integer and Double
        /// storage take the text through SetValueString, String storage takes it as is, and any
        /// other storage type leaves the parameter unchanged.
        /// </summary>
        private static void SetParameter(Element el, BuiltInParameter parameter, string value) {
            var elementParameter = (from Parameter X in el.Parameters where X.Definition is InternalDefinition select X).Where(X => ((InternalDefinition)X.Definition).BuiltInParameter == parameter).FirstOrDefault();
            if (elementParameter == null) {
                return;
            }
            switch (elementParameter.StorageType) {
                case StorageType.Integer:
                case StorageType.Double:
                    elementParameter.SetValueString(value);
                    break;
                case StorageType.String:
                    elementParameter.Set(value);
                    break;
            }
        }
        /// <summary>
        /// Integer and Double storage get the int overload of Set, String storage gets its decimal
        /// text, and other storage types are left unchanged.
        /// </summary>
        private static void SetParameter(Element el, BuiltInParameter parameter, int value) {
            var elementParameter = (from Parameter X in el.Parameters where X.Definition is InternalDefinition select X).Where(X => ((InternalDefinition)X.Definition).BuiltInParameter == parameter).FirstOrDefault();
            if (elementParameter == null) {
                return;
            }
            switch (elementParameter.StorageType) {
                case StorageType.Integer:
                case StorageType.Double:
                    elementParameter.Set(value);
                    break;
                case StorageType.String:
                    elementParameter.Set(value.ToString());
                    break;
            }
        }
    }

    /// <summary>
    /// Gives each pseudo material a fixed class text, its enum name and a type text, then a
    /// per-type colour.
    /// </summary>
    internal static class MaterialLib_PseudoTypes_Extensions
    {
        public static void PseudoToMaterialProperties(this MaterialLib_PseudoTypes type, Material mat)
        {
            SetParameter(mat, BuiltInParameter.STRUCTURAL_ASSET_CLASS, "Contoso Garriria");
            SetParameter(mat, BuiltInParameter.STRUCTURAL_ASSET_NAME, type.ToString());
            // Default type text; the Air and Profile cases overwrite it below, because a later set
            // replaces the earlier value.
            SetParameter(mat, BuiltInParameter.STRUCTURAL_MATERIAL_TYPE_TEXT, "Composed layer");
            // The colours are fixed integers passed to the int overload; a type not listed here
            // keeps its current colour.
            switch (type)
            {
                case MaterialLib_PseudoTypes.GARRIRIA_SummaryBoard:
                    SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, 13553358);
                    break;
                case MaterialLib_PseudoTypes.GARRIRIA_SummaryFrame:
                    SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, 8024684);
                    break;
                case MaterialLib_PseudoTypes.GARRIRIA_SummarySystem:
                    SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, 0);
                    break;
                case MaterialLib_PseudoTypes.GARRIRIA_Air:
                    SetParameter(mat, BuiltInParameter.STRUCTURAL_MATERIAL_TYPE_TEXT, "Summary Air layer");
                    SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, 16777215);
                    break;
                case MaterialLib_PseudoTypes.GARRIRIA_Profile:
                    SetParameter(mat, BuiltInParameter.STRUCTURAL_MATERIAL_TYPE_TEXT, "Garriria Profile");
                    SetParameter(mat, BuiltInParameter.MATERIAL_PARAM_COLOR, 16772546);
                    break;
            }
        }

        /// <summary>
        /// Same rules as the string overload in TempMaterialExtensions: missing parameter is a
        /// no-op, numeric storage goes through SetValueString.
        /// </summary>
        private static void SetParameter(Element el, BuiltInParameter parameter, string value)
        {
            var elementParameter = (from Parameter X in el.Parameters where X.Definition is InternalDefinition select X).Where(X => ((InternalDefinition)X.Definition).BuiltInParameter == parameter).FirstOrDefault();
            if (elementParameter == null)
            {
                return;
            }
            switch (elementParameter.StorageType)
            {
                case StorageType.Integer:
                case StorageType.Double:
                    elementParameter.SetValueString(value);
                    break;
                case StorageType.String:
                    elementParameter.Set(value);
                    break;
            }
        }
        /// <summary>
        /// Same rules as the int overload in TempMaterialExtensions.
        /// </summary>
        private static void SetParameter(Element el, BuiltInParameter parameter, int value)
        {
            var elementParameter = (from Parameter X in el.Parameters where X.Definition is InternalDefinition select X).Where(X => ((InternalDefinition)X.Definition).BuiltInParameter == parameter).FirstOrDefault();
            if (elementParameter == null )
            {
                return;
            }
            switch (elementParameter.StorageType)
            {
                case StorageType.Integer:
                case StorageType.Double:
                    elementParameter.Set(value);
                    break;
                case StorageType.String:
                    elementParameter.Set(value.ToString());
                    break;
            }

        }
    }
}
