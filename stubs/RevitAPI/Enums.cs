// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB;

// Any distinct values work; categories are negative like the host's.
public enum BuiltInCategory
{
    INVALID = -1,
    OST_Walls = -2000011,
    OST_Floors = -2000032,
    OST_Ceilings = -2000038,
    OST_Materials = -2000700,
    OST_ProjectInformation = -2003101,
}

public enum BuiltInParameter
{
    INVALID = -1,
    SYMBOL_FAMILY_NAME_PARAM = -1002002,
    WALL_USER_HEIGHT_PARAM = -1001300,
    CURVE_ELEM_LENGTH = -1004005,
    ALL_MODEL_MODEL = -1002101,
    ALL_MODEL_MANUFACTURER = -1002102,
    ALL_MODEL_URL = -1010105,
    ALL_MODEL_DESCRIPTION = -1010104,
    FIRE_RATING = -1001033,
    MATERIAL_PARAM_COLOR = -1010100,
    STRUCTURAL_ASSET_CLASS = -1012101,
    STRUCTURAL_ASSET_NAME = -1012102,
    STRUCTURAL_MATERIAL_TYPE_TEXT = -1012103,
    PHY_MATERIAL_PARAM_THERMAL_CONDUCT = -1012104,
}

public enum StorageType { None, Integer, Double, String, ElementId }

public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

public enum ShellLayerType { Exterior, Interior }

public enum EndCapCondition { NoEndCap, StructurallyAndAnalyticallyCapped }

public enum OpeningWrappingCondition { None, Exterior, Interior, ExteriorAndInterior }

public enum MaterialAspect { Structural, Thermal }

public enum ThermalMaterialType { Solid, Liquid, Gas }

/// <summary>
/// Revit's enum also has Pending, Error and Proceed, which this stub lacks.
/// </summary>
public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

public enum ChangePriority { Annotations, DoorsOpeningsWindows, FloorsRoofsStructuralWalls }
