// Stand-in for the host CAD application's API: creation calls, which add elements to the document.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
  public class Document
  {
    private readonly DB.Document _document;
    internal Document(DB.Document document) { _document = document; }

    /// <summary>A beam or brace along the curve, on the level; the host makes its analytical member too.</summary>
    public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
    {
      var instance = NewInstance(symbol, structuralType);
      instance.Location = new LocationCurve(instance, curve);
      if (level != null) instance.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).Set(level.Id);
      AnalyticalToPhysicalAssociationManager.CreateAnalyticalMember(instance);
      return instance;
    }

    /// <summary>
    /// An instance at the point. A column stands on the level: it keeps the point's X and Y, its
    /// base offset is the point's height above the level and it is ten feet high.
    /// </summary>
    public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
    {
      var instance = NewInstance(symbol, structuralType);
      if (structuralType == StructuralType.Column)
      {
        double elevation = level?.ProjectElevation ?? 0;
        instance.Location = new LocationPoint(new XYZ(location.X, location.Y, 0));
        instance.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM).Set(level?.Id ?? ElementId.InvalidElementId);
        instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).Set(level?.Id ?? ElementId.InvalidElementId);
        instance.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM).Set(location.Z - elevation);
        instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).Set(location.Z - elevation + 10.0);
      }
      else
      {
        instance.Location = new LocationPoint(location);
        if (level != null) instance.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).Set(level.Id);
      }
      AnalyticalToPhysicalAssociationManager.CreateAnalyticalMember(instance);
      return instance;
    }

    private FamilyInstance NewInstance(FamilySymbol symbol, StructuralType structuralType)
    {
      var instance = _document.AddElement(new FamilyInstance { Symbol = symbol, StructuralType = structuralType });
      instance.Name = symbol?.Name ?? string.Empty;
      BuiltInCategory category = structuralType == StructuralType.Column ? BuiltInCategory.OST_StructuralColumns
        : structuralType == StructuralType.Beam || structuralType == StructuralType.Brace ? BuiltInCategory.OST_StructuralFraming
        : structuralType == StructuralType.Footing ? BuiltInCategory.OST_StructuralFoundation : BuiltInCategory.OST_GenericModel;
      instance.Category = symbol?.Category ?? _document.Settings.Categories.get_Item(category);
      return instance;
    }
  }
}
