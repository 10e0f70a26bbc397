/*
 * Maps an IGarririaSystem's target (ceiling, floor or wall) to a Revit built-in category and
 * queries a document for element types and instances. A type counts only when it is a
 * HostObjAttributes with a non-null compound structure, so types without a layered build-up are
 * filtered out. The single-result methods return the first match in collector order, or null,
 * while the list methods materialise their results with ToList so the collectors run once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;

namespace Garriria.RevitPlugin.Model.SystemConstants;

[AutoRegisterSingleton("IGarririaSystemToTargetElementType")]
internal class GarririaSystemToTargetElementType : IGarririaSystemToTargetElementType
{
    /// <summary>
    /// Any TargetType other than the three handled values throws NotImplementedException, and every
    /// fetch method that takes a system inherits that.
    /// </summary>
    public BuiltInCategory TranslateCategory(IGarririaSystem system)
    {
        switch (system.TargetType)
        {
            case GarririaSystemTarget.Ceiling:
                return BuiltInCategory.OST_Ceilings;
            case GarririaSystemTarget.Floor:
                return BuiltInCategory.OST_Floors;
            case GarririaSystemTarget.Wall:
                return BuiltInCategory.OST_Walls;
            default:
                throw new NotImplementedException("Enum value not implemented");
        }
    }

    /// <summary>
    /// Returns null when no type in the category has a compound structure.
    /// </summary>
    public ElementType FetchTargettedElementType(IGarririaSystem system, Document doc)
    {
        var category = TranslateCategory(system);

        return new FilteredElementCollector(doc)
            .OfCategory(category)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .FirstOrDefault(X => (X as HostObjAttributes)?.GetCompoundStructure() != null);
    }

    /// <summary>
    /// Searches every category, not just the three system ones, and the name match is exact and
    /// case-sensitive.
    /// </summary>
    public ElementType FetchTargettedElementTypeByName(string systemName, Document doc)
    {
        return new FilteredElementCollector(doc)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .Where(x => x.Name == systemName)
            .FirstOrDefault(X => (X as HostObjAttributes)?.GetCompoundStructure() != null);
    }

    public IEnumerable<ElementType> FetchAllTargetElementTypes(IGarririaSystem system, Document doc)
    {
        var category = TranslateCategory(system);

        return new FilteredElementCollector(doc)
            .OfCategory(category)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .Where(X => (X as HostObjAttributes)?.GetCompoundStructure() != null)
            .ToList();
    }

    /// <summary>
    /// The result lists wall types first, then floor types, then ceiling types.
    /// </summary>
    public IEnumerable<ElementType> FetchAllGarririaElementTypes(Document doc)
    {
        return new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Walls)
            .WhereElementIsElementType()
            .OfType<ElementType>()
            .Where(X => (X as HostObjAttributes)?.GetCompoundStructure() != null)
            .Concat(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors)
                .WhereElementIsElementType()
                .OfType<ElementType>()
                .Where(X => (X as HostObjAttributes)?.GetCompoundStructure() != null))
            .Concat(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Ceilings)
                .WhereElementIsElementType()
                .OfType<ElementType>()
                .Where(X => (X as HostObjAttributes)?.GetCompoundStructure() != null))
            .ToList();
    }

    /// <summary>
    /// Scans every non-type element in the document and keeps those whose type id equals the given
    /// type's id, so the cost grows with model size.
    /// </summary>
    public List<ElementId> FetchAllElementsUsingGarririaElementType(Document doc, ElementType elementType)
    {
        return new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .Where(x => x.GetTypeId() == elementType.Id)
            .Select(x => x.Id)
            .ToList();
    }
}
