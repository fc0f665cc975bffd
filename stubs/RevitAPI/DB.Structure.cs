// Stand-in for the host CAD application's API: structural types, the analytical model that the
// host builds beside beams and columns (a member along each one, hubs where members end), load
// combinations, cases and loads, and structural connections with their types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
  /// <summary>
  /// Beams, braces and columns each get an analytical member when they are created, and the member
  /// is paired both ways with its physical element. The ends of each member's curve are tied to
  /// hubs, which are found or made at those end points and deleted once they lose every connector.
  /// Loads, boundary conditions and connection types are plain elements set up by their Create
  /// methods.
  /// </summary>
  public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }

  public enum StructuralMaterialType { Undefined, Steel, Concrete, Wood, Other, PrecastConcrete, Generic, Aluminum }

  public enum YJustification { Left, Center, Origin, Right }

  public enum ZJustification { Top, Center, Origin, Bottom }

  public enum YZJustificationOption { Uniform, Independent }

  public enum AnalyticalStructuralRole { StructuralRoleUnset, StructuralRoleBeam, StructuralRoleColumn, StructuralRoleVerticalColumn }

  public abstract class AnalyticalElement : Element
  {
    public AnalyticalStructuralRole StructuralRole { get; set; }
    public abstract Curve GetCurve();
    public bool IsSingleCurve() => GetCurve() != null;

    public Transform GetTransform() => GetCurve() == null ? Transform.Identity : Transform.CreateAlong(GetCurve());
  }

  public class AnalyticalMember : AnalyticalElement
  {
    private Curve _curve;
    public override Curve GetCurve() => _curve;

    public void SetCurve(Curve curve)
    {
      _curve = curve;
      Hub.Attach(this);
    }

    public static AnalyticalMember Create(Document document, Curve curve)
    {
      var member = document.AddElement(new AnalyticalMember());
      member.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_AnalyticalMember);
      member.SetCurve(curve);
      return member;
    }
  }

  /// <summary>Each physical beam, brace or column is paired with the analytical member that the host made for it.</summary>
  public class AnalyticalToPhysicalAssociationManager
  {
    private readonly Document _document;
    private readonly Dictionary<ElementId, ElementId> _pairs = new Dictionary<ElementId, ElementId>();
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager> Managers =
      new System.Runtime.CompilerServices.ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager>();

    private AnalyticalToPhysicalAssociationManager(Document document) { _document = document; }

    public static AnalyticalToPhysicalAssociationManager GetAnalyticalToPhysicalAssociationManager(Document document) =>
      document == null ? null : Managers.GetValue(document, d => new AnalyticalToPhysicalAssociationManager(d));

    public void AddAssociation(ElementId analyticalElementId, ElementId physicalElementId)
    {
      _pairs[analyticalElementId] = physicalElementId;
      _pairs[physicalElementId] = analyticalElementId;
    }

    public ElementId GetAssociatedElementId(ElementId elementId) =>
      elementId != null && _pairs.TryGetValue(elementId, out var other) && _document.GetElement(other) != null ? other : ElementId.InvalidElementId;

    /// <summary>The host makes an analytical member along each new beam, brace and column.</summary>
    internal static void CreateAnalyticalMember(FamilyInstance instance)
    {
      if (instance.StructuralType != StructuralType.Beam && instance.StructuralType != StructuralType.Brace && instance.StructuralType != StructuralType.Column)
        return;
      Curve curve = instance.GetPhysicalCurve();
      if (curve == null) return;
      var member = AnalyticalMember.Create(instance.Document, curve);
      member.StructuralRole = instance.StructuralType == StructuralType.Column ? AnalyticalStructuralRole.StructuralRoleColumn : AnalyticalStructuralRole.StructuralRoleBeam;
      GetAnalyticalToPhysicalAssociationManager(instance.Document).AddAssociation(member.Id, instance.Id);
    }

    /// <summary>The member follows its physical element when that one moves.</summary>
    internal static void UpdateAnalyticalCurve(FamilyInstance instance)
    {
      if (instance.Document == null) return;
      var manager = GetAnalyticalToPhysicalAssociationManager(instance.Document);
      if (instance.Document.GetElement(manager.GetAssociatedElementId(instance.Id)) is AnalyticalMember member)
      {
        Curve curve = instance.GetPhysicalCurve();
        if (curve != null) member.SetCurve(curve);
      }
    }
  }

  /// <summary>An analytical node: one stands wherever analytical members end, with a connector for each member.</summary>
  public class Hub : Element
  {
    private XYZ _origin;
    private readonly ConnectorManager _connectors = new ConnectorManager();
    private Hub() { }

    public XYZ GetOrigin() => _origin;
    public ConnectorManager GetHubConnectorManager() => _connectors;

    internal static void Attach(AnalyticalMember member)
    {
      Document doc = member.Document;
      var hubs = doc.Elements.OfType<Hub>().ToList();
      foreach (var hub in hubs)
      {
        var mine = hub._connectors.Connectors.Cast<Connector>().Where(c => c.AllRefs.Cast<Connector>().Any(r => r.Owner == member)).ToList();
        foreach (var c in mine) hub._connectors.Connectors.Remove(c);
        if (mine.Count > 0 && hub._connectors.Connectors.IsEmpty) doc.Delete(hub.Id);
      }
      Curve curve = member.GetCurve();
      if (curve == null || !curve.IsBound) return;
      foreach (var end in new[] { curve.GetEndPoint(0), curve.GetEndPoint(1) })
      {
        var hub = doc.Elements.OfType<Hub>().FirstOrDefault(h => h._origin.IsAlmostEqualTo(end, 1e-6));
        if (hub == null)
        {
          hub = doc.AddElement(new Hub { _origin = end });
          hub.Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_AnalyticalNodes);
        }
        var connector = new Connector(hub);
        connector.AllRefs.Insert(new Connector(member));
        hub._connectors.Connectors.Insert(connector);
      }
    }
  }

  public class LoadCombination : Element
  {
    public static LoadCombination Create(Document document, string name)
    {
      var combination = document.AddElement(new LoadCombination { Name = name });
      combination.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_LoadCases);
      return combination;
    }
  }
}

namespace Autodesk.Revit.DB.Structure
{
  public enum LoadCaseCategory { Dead, Live, Wind, Snow, RoofLive, Accidental, Temperature, Seismic }

  public enum LoadOrientTo { Project, WorkPlane, HostLocalCoordinateSystem }

  public class LoadNature : Element
  {
    public static LoadNature Create(Document document, string name) => document.AddElement(new LoadNature { Name = name });
  }

  public class LoadCase : Element
  {
    public ElementId NatureId { get; private set; }

    /// <summary>
    /// The subcategory argument is dropped in this stub, unlike the host, which keeps it on the
    /// load case.
    /// </summary>
    public static LoadCase Create(Document document, string name, ElementId natureId, LoadCaseCategory subcategory) =>
      document.AddElement(new LoadCase { Name = name, NatureId = natureId });
  }

  /// <summary>A load: its case is the one its load case parameter names.</summary>
  public abstract class LoadBase : Element
  {
    private LoadCase Case => Document?.GetElement(get_Parameter(BuiltInParameter.LOAD_CASE_ID_PARAM).AsElementId()) as LoadCase;
    public string LoadCaseName => Case?.Name ?? string.Empty;
    public string LoadNatureName => (Document?.GetElement(Case?.NatureId) as LoadNature)?.Name ?? string.Empty;
    public LoadOrientTo OrientTo { get; set; }
    /// <summary>Loads are not hosted here, so none may follow a host's coordinate system.</summary>
    public bool IsOrientToPermitted(LoadOrientTo orientTo) => orientTo != LoadOrientTo.HostLocalCoordinateSystem;
  }

  public class PointLoad : LoadBase
  {
    public XYZ Point { get; internal set; } = XYZ.Zero;
    public XYZ ForceVector { get; internal set; } = XYZ.Zero;
    public XYZ MomentVector { get; internal set; } = XYZ.Zero;
  }

  public class LineLoad : LoadBase
  {
    public XYZ StartPoint { get; internal set; } = XYZ.Zero;
    public XYZ EndPoint { get; internal set; } = XYZ.Zero;
    public XYZ ForceVector1 { get; internal set; } = XYZ.Zero;
    public XYZ ForceVector2 { get; internal set; } = XYZ.Zero;
    public XYZ MomentVector1 { get; internal set; } = XYZ.Zero;
    public XYZ MomentVector2 { get; internal set; } = XYZ.Zero;
  }

  public class AreaLoad : LoadBase
  {
    private readonly List<CurveLoop> _loops = new List<CurveLoop>();
    public XYZ ForceVector1 { get; internal set; } = XYZ.Zero;
    public XYZ ForceVector2 { get; internal set; } = XYZ.Zero;
    public XYZ ForceVector3 { get; internal set; } = XYZ.Zero;
    /// <summary>
    /// Nothing here adds to the private loop list, so GetLoops always gives an empty list in this
    /// stub, unlike the host, where an area load returns the loops of its outline.
    /// </summary>
    public IList<CurveLoop> GetLoops() => _loops.ToList();
  }

  public enum BoundaryConditionsType { Point, Line, Area }

  public enum TranslationRotationValue { Fixed, Release, Spring }

  /// <summary>
  /// Boundary conditions at an analytical node (a point) or along an analytical member (a line).
  /// Each direction (X, Y, Z translation, then X, Y, Z rotation) is fixed (0), released (1) or a
  /// spring (2) in its direction parameter (-1140502 down to -1140507), the spring's modulus in its
  /// own (-1140508 down to -1140513); a line holds its rotation about X only.
  /// </summary>
  public class BoundaryConditions : Element
  {
    private BoundaryConditionsType _type;
    private Curve _curve;
    public XYZ Point { get; private set; }
    public BoundaryConditionsType GetBoundaryConditionsType() => _type;
    public Curve GetCurve() => _curve;
    /// <summary>Only area conditions have an outline, and none are made here.</summary>
    public IList<CurveLoop> GetLoops() => new List<CurveLoop>();

    internal static BoundaryConditions Create(Document document, BoundaryConditionsType type, XYZ point, Curve curve, params (TranslationRotationValue value, double spring)[] directions)
    {
      var boundary = document.AddElement(new BoundaryConditions { _type = type, Point = point, _curve = curve });
      boundary.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_BoundaryConditions);
      for (int i = 0; i < directions.Length; i++)
      {
        boundary.get_Parameter((BuiltInParameter)(-1140502 - i)).Set((int)directions[i].value);
        boundary.get_Parameter((BuiltInParameter)(-1140508 - i)).Set(directions[i].spring);
      }
      return boundary;
    }
  }

  public class StructuralConnectionApprovalType : ElementType
  {
    /// <summary>A name not yet used by an approval type of the document.</summary>
    public static bool IsValidApprovalTypeName(Document document, string name) =>
      !string.IsNullOrEmpty(name) && !document.Elements.OfType<StructuralConnectionApprovalType>().Any(t => t.Name == name);

    public static StructuralConnectionApprovalType Create(Document document, string name)
    {
      if (!IsValidApprovalTypeName(document, name)) throw new Exceptions.ArgumentException("The name is already in use.");
      return document.AddElement(new StructuralConnectionApprovalType { Name = name });
    }

    public static void GetAllStructuralConnectionApprovalTypes(Document document, out ICollection<ElementId> ids) =>
      ids = document.Elements.OfType<StructuralConnectionApprovalType>().Select(t => t.Id).ToList();
  }

  public class StructuralConnectionHandlerType : ElementType
  {
    public Guid ConnectionGuid { get; private set; }
    public bool IsCustom() => ConnectionGuid == Guid.Empty;

    public static StructuralConnectionHandlerType Create(Document document, string name, Guid guid, string familyName) =>
      Create(document, name, guid, familyName, new ElementId(BuiltInCategory.OST_StructConnections));

    public static StructuralConnectionHandlerType Create(Document document, string name, Guid guid, string familyName, ElementId categoryId)
    {
      var type = document.AddElement(new StructuralConnectionHandlerType { Name = name, ConnectionGuid = guid });
      type.Category = document.Settings.Categories.get_Item((BuiltInCategory)categoryId.Value);
      return type;
    }
  }

  /// <summary>A connection between elements, of a connection type.</summary>
  public class StructuralConnectionHandler : Element
  {
    public ElementId ApprovalTypeId { get; set; } = ElementId.InvalidElementId;
    public int SingleElementEndIndex { get; set; } = -1;
    public bool OverrideTypeParams { get; set; }

    /// <summary>
    /// Apart from checking that there is something to connect, this stub keeps neither the ids to
    /// connect nor the schema id, unlike the host, whose handler records the elements it joins.
    /// </summary>
    public static StructuralConnectionHandler Create(Document document, IList<ElementId> idsToConnect, ElementId typeId, string extensibleStorageSchemaId)
    {
      if (idsToConnect == null || idsToConnect.Count == 0) throw new Exceptions.ArgumentException("There is nothing to connect.");
      var type = document.GetElement(typeId) as StructuralConnectionHandlerType;
      var connection = document.AddElement(new StructuralConnectionHandler { TypeId = typeId });
      connection.Category = type?.Category ?? document.Settings.Categories.get_Item(BuiltInCategory.OST_StructConnections);
      connection.Name = type?.Name ?? string.Empty;
      return connection;
    }
  }

  public static class StructuralFramingUtils
  {
    /// <summary>Keeps the beam's end from joining others; joins are not computed here, so there is nothing to undo.</summary>
    public static void DisallowJoinAtEnd(FamilyInstance familyInstance, int end) { }
  }
}
