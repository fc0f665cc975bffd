// Stand-in for the host CAD application's API: creation calls, which add elements to the
// document (or, for a family document, to the family being defined).
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
  public class Document
  {
    private readonly DB.Document _document;
    internal Document(DB.Document document) { _document = document; }

    /// <summary>Boundary conditions at the analytical node of the reference.</summary>
    public BoundaryConditions NewPointBoundaryConditions(Reference reference,
      TranslationRotationValue X_Translation, double X_TranslationSpringModulus, TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
      TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus, TranslationRotationValue X_Rotation, double X_RotationSpringModulus,
      TranslationRotationValue Y_Rotation, double Y_RotationSpringModulus, TranslationRotationValue Z_Rotation, double Z_RotationSpringModulus)
    {
      if (!(_document.GetElement(reference) is Hub hub)) throw new Exceptions.ArgumentException("The reference is not an analytical node.");
      return BoundaryConditions.Create(_document, BoundaryConditionsType.Point, hub.GetOrigin(), null,
        (X_Translation, X_TranslationSpringModulus), (Y_Translation, Y_TranslationSpringModulus), (Z_Translation, Z_TranslationSpringModulus),
        (X_Rotation, X_RotationSpringModulus), (Y_Rotation, Y_RotationSpringModulus), (Z_Rotation, Z_RotationSpringModulus));
    }

    /// <summary>Boundary conditions along the analytical member of the reference.</summary>
    public BoundaryConditions NewLineBoundaryConditions(Reference reference,
      TranslationRotationValue X_Translation, double X_TranslationSpringModulus, TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
      TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus, TranslationRotationValue X_Rotation, double X_RotationSpringModulus)
    {
      if (!(_document.GetElement(reference) is AnalyticalMember member)) throw new Exceptions.ArgumentException("The reference is not an analytical member.");
      return BoundaryConditions.Create(_document, BoundaryConditionsType.Line, null, member.GetCurve(),
        (X_Translation, X_TranslationSpringModulus), (Y_Translation, Y_TranslationSpringModulus), (Z_Translation, Z_TranslationSpringModulus),
        (X_Rotation, X_RotationSpringModulus));
    }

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

    public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
      NewFamilyInstance(location, symbol, (Level)null, structuralType);

    /// <summary>An instance at the point on its host, its X axis turned towards the reference direction.</summary>
    public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType structuralType)
    {
      var instance = NewInstance(symbol, structuralType);
      instance.Host = host;
      var point = new LocationPoint(location);
      if (referenceDirection != null && !new XYZ(referenceDirection.X, referenceDirection.Y, 0).IsZeroLength())
        point.Rotation = System.Math.Atan2(referenceDirection.Y, referenceDirection.X);
      instance.Location = point;
      return instance;
    }

    /// <summary>A rectangular opening in the wall between the two corners.</summary>
    public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd) =>
      Opening.Create(_document, wall, true, new List<XYZ> { pntStart, pntEnd }, null);

    /// <summary>An opening in the host bounded by the curves.</summary>
    public Opening NewOpening(Element hostElement, CurveArray profile, bool bPerpendicularFace)
    {
      if (profile == null || profile.IsEmpty) throw new Exceptions.ArgumentException("The profile is empty.");
      // bPerpendicularFace is not passed on and has no effect here, unlike Revit, where it chooses
      // whether the opening is cut perpendicular to the host's face or vertically.
      return Opening.Create(_document, hostElement, false, null, profile);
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

namespace Autodesk.Revit.Creation
{
  public class Application
  {
    internal Application() { }
    public CategorySet NewCategorySet() => new CategorySet();
    public Options NewGeometryOptions() => new Options();
    public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
  }

  /// <summary>Creation calls of a family document: forms and curves that make up the family.</summary>
  public class FamilyItemFactory
  {
    private readonly DB.Document _document;
    internal FamilyItemFactory(DB.Document document) { _document = document; }

    /// <summary>
    /// isSolid is not kept anywhere, so a void extrusion comes out the same as a solid one in this
    /// stub, unlike Revit, where false makes a void.
    /// </summary>
    public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
    {
      if (profile == null || profile.IsEmpty) throw new Exceptions.ArgumentException("The profile is empty.");
      var sketch = _document.AddElement(new Sketch { SketchPlane = sketchPlane, Profile = profile });
      return _document.AddElement(new Extrusion { Sketch = sketch, EndOffset = end });
    }

    public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
    {
      var curve = _document.AddElement(new ModelCurve());
      curve.GeometryCurve = geometryCurve.CreateTransformed(Transform.Identity);
      curve.GeometryCurve.Reference = new Reference(curve);
      return curve;
    }

    /// <summary>
    /// After its checks, this stub adds a Form with no geometry and does not use isSolid, the
    /// profile references or the direction, whereas Revit builds the extruded form from them.
    /// </summary>
    public Form NewExtrusionForm(bool isSolid, ReferenceArray profile, XYZ direction)
    {
      if (profile == null || profile.Size == 0 || direction == null || direction.IsZeroLength())
        throw new Exceptions.ArgumentException("The profile or the direction is not valid.");
      return _document.AddElement(new Form());
    }

    /// <summary>
    /// The Dimension added here is empty: the view is not used and the two references are not
    /// locked together, whereas Revit makes an alignment constraint between them in that view.
    /// </summary>
    public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
    {
      if (reference1 == null || reference2 == null) throw new Exceptions.ArgumentException("A reference is missing.");
      return _document.AddElement(new Dimension());
    }
  }
}
