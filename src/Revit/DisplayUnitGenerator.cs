/*
 * Answers two unit questions for Revit parameters and specs, caching each answer. HasDisplayUnit
 * checks whether GetUnitTypeId throws for a parameter and stores the result per data type in a
 * static dictionary. DisplayUnitGenerator lists, for each measurable spec, every valid unit paired
 * with the label of each of its valid symbols, and caches these lists per instance.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Revit
{
    public static class DisplayUnitExtension
    {
        /// <summary>
        /// Shared by all callers for the life of the process. The first parameter checked for a
        /// data type decides the answer for every later parameter with that data type.
        /// </summary>
        private static Dictionary<ForgeTypeId, bool> _resultCache
            = new Dictionary<ForgeTypeId, bool>();
        public static bool HasDisplayUnit(this Parameter parameter)
        {
            var dataType = parameter.Definition.GetDataType();
            if (!_resultCache.ContainsKey(dataType))
            {
                try
                {
                    var _ = parameter.GetUnitTypeId();
                    _resultCache.Add(dataType, true);
                }
                catch
                {
                    _resultCache.Add(dataType, false);
                }
            }
            return _resultCache[dataType];
        }
    }

    public class DisplayUnitGenerator
    {
        public List<Tuple<ForgeTypeId, string>> FetchSymbols(ForgeTypeId specId)
        {
            // The cached list object itself is returned, so a caller that changes it also changes
            // what later calls for the same spec receive.
            if (!symbolCache.ContainsKey(specId))
            {
                symbolCache.Add(specId, GenerateSymbols(specId));
            }
            return symbolCache[specId];
        }
        private List<Tuple<ForgeTypeId, string>> GenerateSymbols(ForgeTypeId specId)
        {
            List<Tuple<ForgeTypeId, string>> symbols = new List<Tuple<ForgeTypeId, string>>();

            // A spec that is not measurable yields an empty list, and that empty list is cached
            // like any other.
            if (UnitUtils.IsMeasurableSpec(specId))
            {
                var validUnits = UnitUtils.GetValidUnits(specId);

                foreach (ForgeTypeId unit in validUnits)
                {
                    var validSymbols = FormatOptions.GetValidSymbols(unit);
                    foreach (var item in validSymbols)
                    {
                        string label = item.TypeId;

                        if (!string.IsNullOrEmpty(label))
                        {
                            symbols.Add(new Tuple<ForgeTypeId, string>(unit, LabelUtils.GetLabelForSymbol(item)));
                        }
                    }
                }
            }
            return symbols;
        }

        private Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>> symbolCache = new Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>>();
    }
}
