/*
 * Lists the element types of the requested Revit categories as flat records of category, family
 * and type names and ids. Results are produced lazily, and each category is queried only when
 * enumeration reaches it. Family symbols take their family from the Family object. Other element
 * types take the family name from a parameter and leave FamilyId null.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Garriria.RevitPlugin.Revit {
    public static class RevitTypeExtensions {
        public static IEnumerable<FamilyAndTypeSearchResult> GetFamiliesForCategory(this Autodesk.Revit.DB.Document doc,
            params BuiltInCategory[] categories) {
            // Null falls back to every category in the document settings; calling with no
            // arguments passes an empty array, which yields nothing.
            var cats = categories ?? doc.Settings.Categories.OfType<Category>().Select(X => (BuiltInCategory)X.Id.IntegerValue).ToArray();
            foreach (var cat in cats.ToList()) {
                // WhereElementIsElementType keeps types and drops placed instances.
                var allElements = new FilteredElementCollector(doc).OfCategory(cat).WhereElementIsElementType().ToList();
                var families = allElements.OfType<FamilySymbol>().ToList();
                // Except leaves the types that are not FamilySymbol, such as wall types, which
                // have no Family object.
                var others = allElements.Except(families).ToList();

                foreach (var type in families) {
                    yield return new FamilyAndTypeSearchResult {
                        Category = type.Category.Name,
                        CategoryId = type.Category.Id.IntegerValue,
                        FamilyName = type.Family.Name,
                        FamilyId = type.Family.Id.IntegerValue,
                        TypeName = type.Name,
                        TypeId = type.Id.IntegerValue,
                    };
                }

                foreach (var type in others) {
                    var param = type.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                    // Types with no value for the family name parameter are skipped, rather than
                    // reported with a blank family.
                    if (param == null || param.HasValue == false) {
                        continue;
                    }

                    yield return new FamilyAndTypeSearchResult {
                        Category = type.Category.Name,
                        CategoryId = type.Category.Id.IntegerValue,
                        FamilyName = param.AsString(),
                        TypeName = type.Name,
                        TypeId = type.Id.IntegerValue,
                    };
                }
            }
        }

        public class FamilyAndTypeSearchResult {
            public string Category { get; set; }
            public int CategoryId { get; set; }
            public string FamilyName { get; set; }
            public int? FamilyId { get; set; }
            public string TypeName { get; set; }
            public int? TypeId { get; set; }
        }
    }
}
