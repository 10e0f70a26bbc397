// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB.Analysis;

public enum gbXMLBuildingType { NoOfBuildingTypes, Office, Residential, School, Warehouse }

// One per document, created with the document.
public class EnergyDataSettings : Element
{
    public gbXMLBuildingType BuildingType { get; set; } = gbXMLBuildingType.Office;

    public static EnergyDataSettings GetFromDocument(Document document) =>
        new FilteredElementCollector(document).OfType<EnergyDataSettings>().FirstOrDefault();
}
