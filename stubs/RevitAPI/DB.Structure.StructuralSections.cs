// Stand-in for the host CAD application's API: the definition data of a structural element's
// section, read from the element's location and its justification parameters, and the section
// shapes of family types.
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB.Structure.StructuralSections
{
  /// <summary>
  /// Only GetStructuralElementDefinitionData computes anything: it reads a family instance placed
  /// along a curve and fills a StructuralElementDefinitionData. The section classes describe shapes
  /// that nothing here can fill.
  /// </summary>
  public enum StructuralSectionErrorCode { Success, InvalidElement }

  public class StructuralElementDefinitionData
  {
    public Curve Curve { get; internal set; }
    public Curve CenterCurve { get; internal set; }
    public bool IsMirrored { get; internal set; }
    public XYZ Normal { get; internal set; }
    public YJustification YJust { get; internal set; }
    public ZJustification ZJust { get; internal set; }
    public double YOffset { get; internal set; }
    public double ZOffset { get; internal set; }
    public double StartShortening { get; internal set; }
    public double EndShortening { get; internal set; }
  }

  public enum StructuralSectionShape { NotDefined, WFlange, WideFlanges, WideFlangeTapered, IAsymmetrical, CShape, BuildUpC, BuildUpCTaper, ZShape, Other }

  public enum StructuralSectionGeneralShape { NotDefined, W, W1, T, U, LA, LZ, HSS, R, F, S, CorU, CEx }

  /// <summary>
  /// Every section property is get-only with no setter, so in this stub a section keeps zero
  /// dimensions and NotDefined shapes, unlike the host, whose sections carry the dimensions of the
  /// family type.
  /// </summary>
  public class StructuralSection
  {
    /// <summary>
    /// IsValidObject is fixed at true in this stub, unlike the host, where it turns false once the
    /// object it wraps is no longer valid.
    /// </summary>
    public bool IsValidObject => true;
    public StructuralSectionShape StructuralSectionShape { get; }
    public StructuralSectionGeneralShape StructuralSectionGeneralShape { get; }
  }

  public class StructuralSectionGeneralI : StructuralSection
  {
    public double FlangeFillet { get; }
    public double FlangeThickness { get; }
    public double Height { get; }
    public double SlopedFlangeAngle { get; }
    public double WebFillet { get; }
    public double WebThickness { get; }
    public double Width { get; }
  }

  public class StructuralSectionIWelded : StructuralSection
  {
    public double BottomFlangeThickness { get; }
    public double BottomFlangeWidth { get; }
    public double CentroidVertical { get; }
    public double Height { get; }
    public double TopFlangeThickness { get; }
    public double TopFlangeWidth { get; }
    public double WebThickness { get; }
  }

  public class StructuralSectionGeneralT : StructuralSection
  {
    public double CentroidVertical { get; }
    public double FlangeFillet { get; }
    public double FlangeThickness { get; }
    public double Height { get; }
    public double SlopedFlangeAngle { get; }
    public double WebFillet { get; }
    public double WebThickness { get; }
    public double Width { get; }
  }

  public class StructuralSectionGeneralU : StructuralSection
  {
    public double CentroidHorizontal { get; }
    public double FlangeFillet { get; }
    public double FlangeThickness { get; }
    public double Height { get; }
    public double SlopedFlangeAngle { get; }
    public double WebFillet { get; }
    public double WebThickness { get; }
    public double Width { get; }
  }

  public class StructuralSectionGeneralW : StructuralSection
  {
    public double CentroidHorizontal { get; }
    public double CentroidVertical { get; }
    public double FlangeFillet { get; }
    public double FlangeThickness { get; }
    public double Height { get; }
    public double WebFillet { get; }
    public double WebThickness { get; }
    public double Width { get; }
  }

  public class StructuralSectionGeneralR : StructuralSection
  {
    public double Diameter { get; }
    public double WallNominalThickness { get; }
  }

  public class StructuralSectionGeneralF : StructuralSection
  {
    public double Height { get; }
    public double Width { get; }
  }

  public class StructuralSectionGeneralLZ : StructuralSection
  {
    public double Height { get; }
    public double InnerFillet { get; }
    public double WallNominalThickness { get; }
    public double Width { get; }
  }

  public class StructuralSectionGeneralS : StructuralSection
  {
    public double Diameter { get; }
  }

  public class StructuralSectionGeneralLA : StructuralSection
  {
    public double Width { get; }
    public double Height { get; }
    public double WallNominalThickness { get; }
    public double InnerFillet { get; }
    public double LipLength { get; }
    public double CentroidHorizontal { get; }
    public double CentroidVertical { get; }
  }

  public class StructuralSectionGeneralH : StructuralSection
  {
    public double Width { get; }
    public double Height { get; }
    public double WallNominalThickness { get; }
    public double InnerFillet { get; }
    public double OuterFillet { get; }
  }

  public class StructuralSectionGeneralC : StructuralSection
  {
    public double Width { get; }
    public double Height { get; }
    public double WallNominalThickness { get; }
    public double InnerFillet { get; }
    public double LipLength { get; }
    public double CentroidHorizontal { get; }
  }

  public class StructuralSectionGeneralCEx : StructuralSectionGeneralC
  {
    public double FoldLength { get; }
  }

  public static class StructuralSectionUtils
  {
    /// <summary>The host works a type's section out of its family's geometry; that is not done here, so a type has none.</summary>
    public static StructuralSection GetStructuralSection(Document document, ElementId familySymbolId) => null;

    /// <summary>
    /// For a family instance along a curve: the curve, the section's normal (the Z of the instance's
    /// frame, the X of a column's, whose Z runs along it), its justifications and offsets, and its
    /// shortenings (the opposite of the end extensions).
    /// </summary>
    public static StructuralSectionErrorCode GetStructuralElementDefinitionData(Document document, ElementId elementId, out StructuralElementDefinitionData data)
    {
      data = null;
      if (!(document?.GetElement(elementId) is FamilyInstance fi) || !(fi.Location is LocationCurve lc) || lc.Curve == null)
        return StructuralSectionErrorCode.InvalidElement;
      Transform t = fi.GetTransform();
      data = new StructuralElementDefinitionData
      {
        Curve = lc.Curve,
        CenterCurve = lc.Curve,
        IsMirrored = fi.Mirrored,
        Normal = fi.StructuralType == StructuralType.Column ? t.BasisX : t.BasisZ,
        YJust = (YJustification)fi.get_Parameter(BuiltInParameter.Y_JUSTIFICATION).AsInteger(),
        ZJust = (ZJustification)fi.get_Parameter(BuiltInParameter.Z_JUSTIFICATION).AsInteger(),
        YOffset = fi.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE).AsDouble(),
        ZOffset = fi.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE).AsDouble(),
        StartShortening = -fi.get_Parameter(BuiltInParameter.START_EXTENSION).AsDouble(),
        EndShortening = -fi.get_Parameter(BuiltInParameter.END_EXTENSION).AsDouble()
      };
      return StructuralSectionErrorCode.Success;
    }
  }
}
