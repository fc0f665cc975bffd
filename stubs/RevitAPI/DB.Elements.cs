// Stand-in for the host CAD application's API: the kinds of elements the add-in reads and makes
// (materials, walls, floors, foundations, openings, grids, views, phases, project information,
// shared parameters) with the values set on them. Their geometry is plain: they have no solids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class Material : Element
  {
    public ElementId StructuralAssetId { get; private set; } = ElementId.InvalidElementId;

    public static ElementId Create(Document document, string name)
    {
      if (document.Elements.OfType<Material>().Any(m => m.Name == name))
        throw new Exceptions.ArgumentException("The name is already in use.");
      return document.AddElement(new Material { Name = name }).Id;
    }

    public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
    {
      if (aspect == MaterialAspect.Structural) StructuralAssetId = propertySetId;
    }
  }

  public enum MaterialAspect { Structural }

  public enum StructuralAssetClass { Generic, Metal, Concrete, Wood }

  public class StructuralAsset
  {
    public StructuralAsset(string name, StructuralAssetClass structuralAssetClass) { Name = name; StructuralAssetClass = structuralAssetClass; }
    public string Name { get; set; }
    public StructuralAssetClass StructuralAssetClass { get; }
    public double ConcreteCompression { get; set; }
    public double MinimumYieldStress { get; set; }
    public double MinimumTensileStrength { get; set; }
    public double Density { get; set; }
    internal double YoungModulus { get; private set; }
    internal double PoissonRatio { get; private set; }
    internal double ThermalExpansionCoefficient { get; private set; }
    public void SetYoungModulus(double modulus) => YoungModulus = modulus;
    public void SetPoissonRatio(double ratio) => PoissonRatio = ratio;
    /// <summary>No parameter of the property set shows the shear modulus.</summary>
    public void SetShearModulus(double modulus) { }
    public void SetThermalExpansionCoefficient(double coefficient) => ThermalExpansionCoefficient = coefficient;
  }

  public class PropertySetElement : Element
  {
    /// <summary>The element shows the asset's values as its structural parameters.</summary>
    public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
    {
      var element = document.AddElement(new PropertySetElement { Name = structuralAsset.Name });
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_CLASS).Set((int)structuralAsset.StructuralAssetClass);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_DENSITY).Set(structuralAsset.Density);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MODULUS_OF_ELASTICITY).Set(structuralAsset.YoungModulus);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_POISSON_RATIO).Set(structuralAsset.PoissonRatio);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_THERMAL_EXPANSION_COEFF).Set(structuralAsset.ThermalExpansionCoefficient);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_CONCRETE_COMP_STRENGTH).Set(structuralAsset.ConcreteCompression);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MIN_STRENGTH).Set(structuralAsset.MinimumYieldStress);
      element.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MIN_TENSILE_STRENGTH).Set(structuralAsset.MinimumTensileStrength);
      return element;
    }
  }

  public enum MaterialFunctionAssignment { Structure }

  public enum EndCapCondition { NoEndCap }

  public class CompoundStructureLayer
  {
    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
      Width = width; Function = function; MaterialId = materialId;
    }
    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    public ElementId MaterialId { get; set; }
  }

  public class CompoundStructure
  {
    private readonly List<CompoundStructureLayer> _layers = new List<CompoundStructureLayer>();
    public EndCapCondition EndCap { get; set; }
    public IList<CompoundStructureLayer> GetLayers() => _layers.ToList();
    public double GetWidth() => _layers.Sum(l => l.Width);

    public static CompoundStructure CreateSingleLayerCompoundStructure(MaterialFunctionAssignment layerFunction, double width, ElementId materialId)
    {
      var structure = new CompoundStructure();
      structure._layers.Add(new CompoundStructureLayer(width, layerFunction, materialId));
      return structure;
    }
  }

  public class HostObject : Element
  {
    /// <summary>
    /// Always null in this stub, whatever the reference, whereas Revit returns the geometry object
    /// that the reference points to.
    /// </summary>
    public GeometryObject GetGeometryObjectFromReference(Reference reference) => null;
  }

  /// <summary>A type with layers; its width parameters follow the layers it is given.</summary>
  public class HostObjAttributes : ElementType
  {
    private CompoundStructure _structure;
    public CompoundStructure GetCompoundStructure() => _structure;
    public virtual void SetCompoundStructure(CompoundStructure structure) => _structure = structure;
  }

  public enum WallKind { Basic }

  public class WallType : HostObjAttributes
  {
    public WallKind Kind { get; internal set; } = WallKind.Basic;
    public override void SetCompoundStructure(CompoundStructure structure)
    {
      base.SetCompoundStructure(structure);
      get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).Set(structure.GetWidth());
    }
  }

  public class FloorType : HostObjAttributes
  {
    public override void SetCompoundStructure(CompoundStructure structure)
    {
      base.SetCompoundStructure(structure);
      get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM).Set(structure.GetWidth());
    }
  }

  public class Wall : HostObject
  {
    public WallType WallType
    {
      get => Document?.GetElement(TypeId) as WallType;
      set => TypeId = value?.Id ?? ElementId.InvalidElementId;
    }

    /// <summary>A wall along the curve, standing on the level, of the document's first basic wall type.</summary>
    public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
    {
      // The structural argument is ignored here, so the wall gets no structural usage from it as
      // it would in Revit.
      var wall = NewWall(document);
      wall.Location = new LocationCurve(wall, curve);
      wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(levelId);
      return wall;
    }

    /// <summary>A wall whose profile is the closed loop of curves; its location is the profile's lowest edge.</summary>
    public static Wall Create(Document document, IList<Curve> profile, bool structural)
    {
      // Only the count of curves is checked, not that they close into a loop in one vertical
      // plane, which Revit requires; the structural argument is ignored as well.
      if (profile == null || profile.Count < 3) throw new Exceptions.ArgumentException("The profile must hold at least three curves.");
      var wall = NewWall(document);
      Curve lowest = profile.OrderBy(c => c.GetEndPoint(0).Z + c.GetEndPoint(1).Z).First();
      wall.Location = new LocationCurve(wall, lowest);
      return wall;
    }

    private static Wall NewWall(Document document)
    {
      var wall = document.AddElement(new Wall());
      wall.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
      wall.WallType = document.Elements.OfType<WallType>().FirstOrDefault(t => t.Kind == WallKind.Basic);
      return wall;
    }
    public override string Name { get => WallType?.Name ?? base.Name; set => base.Name = value; }
  }

  public class Floor : HostObject
  {
    public FloorType FloorType
    {
      get => Document?.GetElement(TypeId) as FloorType;
      set => TypeId = value?.Id ?? ElementId.InvalidElementId;
    }

    public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId, bool isStructural, Line slopeArrow, double slope)
    {
      // Only emptiness is checked: the loops' geometry, isStructural, slopeArrow and slope are all
      // ignored, whereas Revit uses them to shape, slope and mark the floor.
      if (profile == null || profile.Count == 0) throw new Exceptions.ArgumentException("The profile is empty.");
      var floor = document.AddElement(new Floor { TypeId = floorTypeId });
      floor.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
      floor.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).Set(levelId);
      return floor;
    }
    public override string Name { get => FloorType?.Name ?? base.Name; set => base.Name = value; }
    /// <summary>The core thickness is the width of its type's layers.</summary>
    internal override object ShownValue(BuiltInParameter parameterId) =>
      parameterId == BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS ? FloorType?.GetCompoundStructure()?.GetWidth() : null;
  }

  /// <summary>
  /// A wall foundation type: its thickness (the width parameter) and how far it stands out on
  /// either side of its wall (left offset, base offset), shown also as its foundation thickness
  /// and its dimensions A1 (thickness), A2 and A3.
  /// </summary>
  public class WallFoundationType : ElementType
  {
    internal override object ShownValue(BuiltInParameter parameterId)
    {
      switch (parameterId)
      {
        case BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS:
        case BuiltInParameter.WALL_FOUNDATION_A1: return Held(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
        case BuiltInParameter.WALL_FOUNDATION_A2: return Held(BuiltInParameter.RBS_WALL_LEFT_OFFSET_PARAM);
        case BuiltInParameter.WALL_FOUNDATION_A3: return Held(BuiltInParameter.WALL_BASE_OFFSET);
        default: return null;
      }
    }

    internal double? Held(BuiltInParameter parameterId) => get_Parameter(parameterId) is Parameter p && p.HasValue ? p.AsDouble() : (double?)null;
  }

  public class WallFoundation : Element
  {
    public ElementId WallId { get; private set; } = ElementId.InvalidElementId;

    public static WallFoundation Create(Document document, ElementId wallFoundationTypeId, ElementId wallId)
    {
      if (!(document.GetElement(wallId) is Wall)) throw new Exceptions.ArgumentException("The element is not a wall.");
      var foundation = document.AddElement(new WallFoundation { WallId = wallId, TypeId = wallFoundationTypeId });
      foundation.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFoundation);
      return foundation;
    }

    internal override bool DependsOn(Element element) => element.Id == WallId || base.DependsOn(element);
    public override string Name { get => Document?.GetElement(TypeId)?.Name ?? base.Name; set => base.Name = value; }

    /// <summary>Its width is its wall's and what its type stands out on either side.</summary>
    internal override object ShownValue(BuiltInParameter parameterId)
    {
      if (parameterId != BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH || !(Document?.GetElement(TypeId) is WallFoundationType type)) return null;
      Parameter wallWidth = (Document.GetElement(WallId) as Wall)?.WallType?.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
      return wallWidth != null && wallWidth.HasValue ? wallWidth.AsDouble() + type.Held(BuiltInParameter.RBS_WALL_LEFT_OFFSET_PARAM) + type.Held(BuiltInParameter.WALL_BASE_OFFSET) : null;
    }
  }

  /// <summary>An opening cut in a host, by a rectangle (two corners) or by a closed loop of curves.</summary>
  public class Opening : Element
  {
    public Element Host { get; private set; }
    public bool IsRectBoundary { get; private set; }
    public IList<XYZ> BoundaryRect { get; private set; } = new List<XYZ>();
    public CurveArray BoundaryCurves { get; private set; } = new CurveArray();

    internal static Opening Create(Document document, Element host, bool isRect, IList<XYZ> rect, CurveArray curves)
    {
      var opening = document.AddElement(new Opening { Host = host, IsRectBoundary = isRect });
      if (rect != null) opening.BoundaryRect = rect.ToList();
      if (curves != null) opening.BoundaryCurves = curves;
      return opening;
    }

    internal override bool DependsOn(Element element) => element == Host;
  }

  public enum DatumEnds { End0, End1 }

  public enum DatumExtentType { Model, ViewSpecific }

  /// <summary>A grid line with its vertical extents and, per view, its extent type and curve.</summary>
  public class Grid : Element
  {
    private readonly Dictionary<(ElementId, DatumEnds), DatumExtentType> _extentTypes = new Dictionary<(ElementId, DatumEnds), DatumExtentType>();
    private readonly Dictionary<ElementId, Curve> _viewCurves = new Dictionary<ElementId, Curve>();
    private double _bottom, _top;

    public Curve Curve { get; private set; }
    public bool IsCurved => Curve is Arc;

    public static Grid Create(Document document, Line line)
    {
      var grid = document.AddElement(new Grid { Curve = line });
      grid.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Grids);
      grid._bottom = grid._top = line.GetEndPoint(0).Z;
      grid.Name = (document.Elements.OfType<Grid>().Count()).ToString();
      return grid;
    }

    /// <summary>
    /// True for any non-null view in this stub, unlike Revit, which answers by the kind of view and
    /// its range.
    /// </summary>
    public bool CanBeVisibleInView(View view) => view != null;
    public DatumExtentType GetDatumExtentTypeInView(DatumEnds datumEnd, View view) =>
      _extentTypes.TryGetValue((view.Id, datumEnd), out var t) ? t : DatumExtentType.Model;
    public void SetDatumExtentType(DatumEnds datumEnd, View view, DatumExtentType extentMode) => _extentTypes[(view.Id, datumEnd)] = extentMode;

    public IList<Curve> GetCurvesInView(DatumExtentType extentMode, View view) =>
      new List<Curve> { extentMode == DatumExtentType.ViewSpecific && _viewCurves.TryGetValue(view.Id, out var c) ? c : Curve };
    /// <summary>
    /// Only nulls are checked here; Revit also tests that the curve suits the grid in that view.
    /// </summary>
    public bool IsCurveValidInView(DatumExtentType extentMode, View view, Curve curve) => curve != null && view != null;
    public void SetCurveInView(DatumExtentType extentMode, View view, Curve curve)
    {
      if (extentMode == DatumExtentType.ViewSpecific) _viewCurves[view.Id] = curve;
      else Curve = curve;
    }

    public Outline GetExtents()
    {
      XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1);
      return new Outline(new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), _bottom), new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), _top));
    }
    public void SetVerticalExtents(double bottom, double top) { _bottom = bottom; _top = top; }
  }

  public class MultiSegmentGrid : Element
  {
    /// <summary>The multi-segment grid that the grid belongs to; grids stand alone here.</summary>
    public static ElementId GetMultiSegementGridId(Grid grid) => ElementId.InvalidElementId;
  }

  public enum ViewType { FloorPlan, EngineeringPlan, ThreeD }

  public enum ViewFamily { FloorPlan, StructuralPlan }

  public enum ViewDiscipline { Architectural = 1, Structural = 2 }

  public enum ViewDetailLevel { Medium, Fine }

  public enum PlanViewPlane { TopClipPlane }

  public enum TemporaryViewMode { TemporaryHideIsolate }

  /// <summary>The planes of a plan's view range, which lie at its level here.</summary>
  public class ViewRange
  {
    public double GetOffset(PlanViewPlane planViewPlane) => 0;
  }

  public class View : Element
  {
    private readonly HashSet<ElementId> _hidden = new HashSet<ElementId>();
    private readonly HashSet<ElementId> _temporaryHidden = new HashSet<ElementId>();

    public ViewType ViewType { get; internal set; }
    /// <summary>No view here is a template.</summary>
    public bool IsTemplate => false;
    public void HideElements(ICollection<ElementId> elementIds) { foreach (var id in elementIds) _hidden.Add(id); }
    public void HideElementsTemporary(ICollection<ElementId> elementIds) { foreach (var id in elementIds) _temporaryHidden.Add(id); }
    public void DisableTemporaryViewMode(TemporaryViewMode mode) => _temporaryHidden.Clear();
    internal bool Hides(Element element) => _hidden.Contains(element.Id) || _temporaryHidden.Contains(element.Id);
  }

  public class ViewPlan : View
  {
    public Level GenLevel { get; private set; }
    public ViewDiscipline Discipline { get; set; }
    public ViewRange GetViewRange() => new ViewRange();

    /// <summary>A plan of the level, of the kind that the view family type names.</summary>
    public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
    {
      if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type)) throw new Exceptions.ArgumentException("The view family type is not valid.");
      if (!(document.GetElement(levelId) is Level level)) throw new Exceptions.ArgumentException("The level is not valid.");
      bool structural = type.ViewFamily == ViewFamily.StructuralPlan;
      return document.AddElement(new ViewPlan
      {
        GenLevel = level,
        Name = level.Name,
        ViewType = structural ? ViewType.EngineeringPlan : ViewType.FloorPlan,
        Discipline = structural ? ViewDiscipline.Structural : ViewDiscipline.Architectural
      });
    }
  }

  public class ViewFamilyType : ElementType
  {
    public ViewFamily ViewFamily { get; internal set; }
  }

  public class Phase : Element { }

  public class ProjectInfo : Element { }

  public class ReferencePlane : Element
  {
    public Reference GetReference() => new Reference(this);
  }

  public class ReferencePoint : Element
  {
    public XYZ Position { get; set; }
  }

  public class CurveElement : Element
  {
    public Curve GeometryCurve { get; internal set; }
  }

  public class ModelCurve : CurveElement { }

  public class Sketch : Element
  {
    public SketchPlane SketchPlane { get; internal set; }
    public CurveArrArray Profile { get; internal set; } = new CurveArrArray();
  }

  public class GenericForm : Element { }

  public class Extrusion : GenericForm
  {
    public Sketch Sketch { get; internal set; }
    public double StartOffset { get; set; }
    public double EndOffset { get; set; }
  }

  public class Form : GenericForm { }

  public class Dimension : Element
  {
    public bool IsLocked { get; set; }
    /// <summary>
    /// Always true in this stub; in Revit it depends on whether the dimension's references allow
    /// locking.
    /// </summary>
    public bool CanBeLocked() => true;
  }

  public static class InstanceVoidCutUtils
  {
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, List<ElementId>> Cuts =
      new System.Runtime.CompilerServices.ConditionalWeakTable<Element, List<ElementId>>();

    public static bool CanBeCutWithVoid(Element element) => element is FamilyInstance || element is HostObject;
    /// <summary>
    /// No check is made that the cutting instance can cut at all, whereas Revit throws for an
    /// instance that cannot.
    /// </summary>
    public static void AddInstanceVoidCut(Document document, Element element, Element cuttingInstance)
    {
      var cuts = Cuts.GetOrCreateValue(element);
      if (!cuts.Contains(cuttingInstance.Id)) cuts.Add(cuttingInstance.Id);
    }
    public static void RemoveInstanceVoidCut(Document document, Element element, Element cuttingInstance) => Cuts.GetOrCreateValue(element).Remove(cuttingInstance.Id);
    public static ICollection<ElementId> GetCuttingVoidInstances(Element element) =>
      Cuts.GetOrCreateValue(element).Where(id => element.Document?.GetElement(id) != null).ToList();
  }

  /// <summary>Adaptive components: an instance placed by reference points that it owns.</summary>
  public static class AdaptiveComponentInstanceUtils
  {
    public static bool IsAdaptiveFamilySymbol(FamilySymbol symbol) => symbol?.LookupParameter("Adaptive Points")?.AsInteger() > 0;

    public static FamilyInstance CreateAdaptiveComponentInstance(Document document, FamilySymbol symbol)
    {
      var instance = document.Create.NewFamilyInstance(XYZ.Zero, symbol, Structure.StructuralType.NonStructural);
      int count = symbol.LookupParameter("Adaptive Points").AsInteger();
      for (int i = 0; i < count; i++)
        instance.PlacementPoints.Add(document.AddElement(new ReferencePoint { Position = XYZ.Zero }).Id);
      return instance;
    }

    public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance instance) => instance.PlacementPoints.ToList();
  }

  public enum ShellLayerType { Exterior, Interior }

  public static class HostObjectUtils
  {
    /// <summary>The faces of the host's side; hosts have no solid geometry here, so there are none.</summary>
    public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType shellLayerType) => new List<Reference>();
    public static IList<Reference> GetBottomFaces(HostObject hostObject) => new List<Reference>();
  }

  public static class ElementTransformUtils
  {
    /// <summary>Mirrors the elements about the plane: their locations are reflected and they turn mirrored.</summary>
    public static void MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
    {
      // mirrorCopies is ignored, so the given elements are always moved. In Revit, passing true
      // leaves them in place and mirrors new copies instead.
      Transform reflection = Transform.CreateReflection(plane);
      foreach (var id in elementsToMirror)
      {
        var element = document.GetElement(id);
        if (element is FamilyInstance fi) fi.Mirrored = !fi.Mirrored;
        if (element?.Location is LocationCurve lc) lc.Curve = lc.Curve.CreateTransformed(reflection);
        else if (element?.Location is LocationPoint lp) lp.Point = reflection.OfPoint(lp.Point);
      }
    }
  }

  /// <summary>
  /// A shared parameter of a document. Nothing makes one here (the add-in's list of shared
  /// parameters to bind is empty), so no document holds any and a lookup finds none.
  /// </summary>
  public class SharedParameterElement : Element
  {
    private SharedParameterElement() { }
    public Definition GetDefinition() => null;
    public static SharedParameterElement Lookup(Document document, Guid guid) => null;
  }

  public class ExternalDefinitionCreationOptions
  {
    /// <summary>
    /// The data type is dropped, unlike Revit, whose definition keeps it.
    /// </summary>
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId type) { Name = name; }
    public string Name { get; }
    public bool UserModifiable { get; set; } = true;
    public bool Visible { get; set; } = true;
  }

  public class Definitions
  {
    private readonly List<Definition> _definitions = new List<Definition>();
    public Definition get_Item(string name) => _definitions.FirstOrDefault(d => d.Name == name);
    public Definition Create(ExternalDefinitionCreationOptions options)
    {
      var definition = new Definition(options.Name);
      _definitions.Add(definition);
      return definition;
    }
  }

  public class DefinitionGroup
  {
    internal DefinitionGroup(string name) { Name = name; }
    public string Name { get; }
    public Definitions Definitions { get; } = new Definitions();
  }

  public class DefinitionGroups
  {
    private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();
    public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);
    public DefinitionGroup Create(string name)
    {
      var group = new DefinitionGroup(name);
      _groups.Add(group);
      return group;
    }
  }

  /// <summary>The shared parameter file of the session: its groups and definitions are kept in memory.</summary>
  public class DefinitionFile
  {
    public DefinitionGroups Groups { get; } = new DefinitionGroups();
  }

  public class CategorySet
  {
    private readonly List<Category> _categories = new List<Category>();
    public bool Insert(Category category)
    {
      if (category == null || _categories.Contains(category)) return false;
      _categories.Add(category);
      return true;
    }
  }

  public abstract class ElementBinding { }

  public class InstanceBinding : ElementBinding
  {
    /// <summary>
    /// The categories are dropped; in Revit the binding keeps them as its Categories.
    /// </summary>
    public InstanceBinding(CategorySet categories) { }
  }

  /// <summary>The definitions bound to the document's elements.</summary>
  public class BindingMap
  {
    private readonly HashSet<Definition> _bindings = new HashSet<Definition>();
    /// <summary>
    /// The binding and parameter group are ignored, so a definition only counts as bound, with no
    /// categories or group, unlike Revit.
    /// </summary>
    public bool Insert(Definition key, ElementBinding item, ForgeTypeId parameterGroup) => key != null && _bindings.Add(key);
    public bool Contains(Definition key) => key != null && _bindings.Contains(key);
    public bool Remove(Definition key) => key != null && _bindings.Remove(key);
  }

  /// <summary>The elements a command is handed; the host hands none here.</summary>
  public class ElementSet : IEnumerable
  {
    public IEnumerator GetEnumerator() => new List<Element>().GetEnumerator();
  }

  public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_SUBELEMENT }

  public abstract class ParameterValue { }

  public class ElementIdParameterValue : ParameterValue
  {
    public ElementId Value { get; set; }
  }

  /// <summary>A part of an element; elements have no subelements here.</summary>
  public class Subelement
  {
    public Category Category { get; }
    public string UniqueId { get; } = string.Empty;
    public bool HasParameter(ElementId parameterId) => false;
    public Reference GetReference() => null;
    public ParameterValue GetParameterValue(ElementId parameterId) => null;
  }

  public class SATExportOptions { }

  public abstract class FilterRule
  {
    internal abstract bool Passes(Element element);
  }

  internal class GreaterOrEqualRule : FilterRule
  {
    private readonly ElementId _parameterId;
    private readonly int _value;
    internal GreaterOrEqualRule(ElementId parameterId, int value) { _parameterId = parameterId; _value = value; }
    internal override bool Passes(Element element) =>
      element.HasParameter(_parameterId, out var p) && p.HasValue && p.AsInteger() >= _value;
  }

  public static class ParameterFilterRuleFactory
  {
    public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, int value) => new GreaterOrEqualRule(parameter, value);
  }

  public class ElementParameterFilter : ElementFilter
  {
    private readonly FilterRule _rule;
    public ElementParameterFilter(FilterRule rule) { _rule = rule; }
    public override bool PassesFilter(Element element) => _rule.Passes(element);
  }

  public class LogicalOrFilter : ElementFilter
  {
    private readonly List<ElementFilter> _filters;
    public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
    public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
  }

  public class LogicalAndFilter : ElementFilter
  {
    private readonly ElementFilter _first, _second;
    public LogicalAndFilter(ElementFilter first, ElementFilter second) { _first = first; _second = second; }
    public override bool PassesFilter(Element element) => _first.PassesFilter(element) && _second.PassesFilter(element);
  }

  public class ElementMulticategoryFilter : ElementFilter
  {
    private readonly List<ElementId> _categoryIds;
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categoryIds = categories.Select(c => new ElementId(c)).ToList(); }
    public override bool PassesFilter(Element element) => element.Category != null && _categoryIds.Contains(element.Category.Id);
  }
}
