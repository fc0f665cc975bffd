// Stand-in for the host CAD application's API: structural types, the analytical model that the
// host builds beside beams and columns (a member along each one, hubs where members end), and
// load combinations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
  public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }

  public enum StructuralMaterialType { Undefined, Steel, Concrete, Wood, Other, PrecastConcrete, Generic, Aluminum }

  public enum YJustification { Left, Center, Origin, Right }

  public enum ZJustification { Top, Center, Origin, Bottom }

  public enum YZJustificationOption { Uniform, Independent }

  public enum AnalyticalStructuralRole { StructuralRoleUnset, StructuralRoleBeam, StructuralRoleColumn, StructuralRoleVerticalColumn, StructuralRoleMember }

  public abstract class AnalyticalElement : Element
  {
    public AnalyticalStructuralRole StructuralRole { get; set; }
    public abstract Curve GetCurve();

    /// <summary>X along the member from its start, Y horizontal, Z up as far as it can.</summary>
    public Transform GetTransform()
    {
      var t = Transform.Identity;
      Curve c = GetCurve();
      if (c == null) return t;
      XYZ x = (c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize();
      XYZ y = XYZ.BasisZ.CrossProduct(x);
      y = y.IsZeroLength() ? XYZ.BasisY : y.Normalize();
      t.Origin = c.GetEndPoint(0); t.BasisX = x; t.BasisY = y; t.BasisZ = x.CrossProduct(y);
      return t;
    }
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
    private readonly ConnectorManager _connectors;
    private Hub() { _connectors = new ConnectorManager(this); }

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
