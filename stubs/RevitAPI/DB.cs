// Stand-in for the host CAD application's API: a document that holds its elements by id,
// elements whose parameters hold the values set on them, collectors that filter the held
// elements, and transactions that keep their state (a roll-back takes out what was added).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
  public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
  {
    public ElementId(long id) { Value = id; }
    public ElementId(int id) : this((long)id) { }
    public ElementId(BuiltInParameter parameterId) : this((long)parameterId) { }
    public ElementId(BuiltInCategory categoryId) : this((long)categoryId) { }

    public long Value { get; }
    public static ElementId InvalidElementId => new ElementId(-1L);

    public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
    public override bool Equals(object obj) => Equals(obj as ElementId);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    public override string ToString() => Value.ToString();
  }

  public class Element
  {
    private Dictionary<BuiltInParameter, Parameter> _builtInParameters = new Dictionary<BuiltInParameter, Parameter>();
    private Dictionary<string, Parameter> _namedParameters = new Dictionary<string, Parameter>();

    public Document Document { get; internal set; }
    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    public string UniqueId => Document == null ? string.Empty : $"{Document.Guid}-{Id.Value:x8}";
    public virtual string Name { get; set; } = string.Empty;
    public Category Category { get; internal set; }
    public virtual Location Location { get; internal set; }
    public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

    /// <summary>A built-in parameter comes into being on first use, holding no value.</summary>
    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
      if (parameterId == BuiltInParameter.INVALID) return null;
      if (!_builtInParameters.TryGetValue(parameterId, out var p))
        _builtInParameters[parameterId] = p = new Parameter(this, new ElementId(parameterId), parameterId.ToString());
      return p;
    }

    /// <summary>A named parameter comes into being on first use, holding no value.</summary>
    public Parameter LookupParameter(string name)
    {
      if (string.IsNullOrEmpty(name)) return null;
      if (!_namedParameters.TryGetValue(name, out var p))
        _namedParameters[name] = p = new Parameter(this, new ElementId(-100 - _namedParameters.Count), name);
      return p;
    }

    public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

    internal virtual void OnParameterChanged(Parameter parameter) { }
    internal virtual bool DependsOn(Element element) => false;

    /// <summary>A copy of this element, not yet in a document, with copies of its parameters.</summary>
    internal Element CloneElement()
    {
      var copy = (Element)MemberwiseClone();
      copy.Document = null;
      copy.Id = ElementId.InvalidElementId;
      copy._builtInParameters = _builtInParameters.ToDictionary(kv => kv.Key, kv => kv.Value.CopyTo(copy));
      copy._namedParameters = _namedParameters.ToDictionary(kv => kv.Key, kv => kv.Value.CopyTo(copy));
      return copy;
    }

    public override string ToString() => $"{GetType().Name} {Id} {Name}";
  }

  public class ElementType : Element
  {
    public virtual ElementType Duplicate(string name)
    {
      var copy = (ElementType)CloneElement();
      copy.Name = name;
      return Document.AddElement(copy);
    }
  }

  public abstract class Location
  {
  }

  public class LocationPoint : Location
  {
    public LocationPoint(XYZ point) { Point = point; }
    public XYZ Point { get; set; }
    public double Rotation { get; internal set; }
  }

  public class LocationCurve : Location
  {
    private readonly Element _owner;
    private Curve _curve;
    internal LocationCurve(Element owner, Curve curve) { _owner = owner; _curve = curve; }
    public Curve Curve
    {
      get => _curve;
      set { _curve = value; (_owner as FamilyInstance)?.OnCurveChanged(); }
    }
  }

  public enum StorageType { None, Integer, Double, String, ElementId }

  public class Definition
  {
    internal Definition(string name) { Name = name; }
    public string Name { get; }
  }

  public class Parameter
  {
    private object _value;

    internal Parameter(Element element, ElementId id, string name)
    {
      Element = element; Id = id; Definition = new Definition(name);
    }

    public Element Element { get; }
    public ElementId Id { get; }
    public Definition Definition { get; }
    public bool IsReadOnly { get; internal set; }
    public bool HasValue => _value != null;
    public StorageType StorageType =>
      _value is int ? StorageType.Integer : _value is double ? StorageType.Double :
      _value is string ? StorageType.String : _value is ElementId ? StorageType.ElementId : StorageType.None;

    public bool Set(int value) => Store(value);
    public bool Set(double value) => Store(value);
    public bool Set(string value) => Store(value);
    public bool Set(ElementId value) => Store(value);

    private bool Store(object value)
    {
      if (IsReadOnly) return false;
      _value = value;
      Element?.OnParameterChanged(this);
      return true;
    }

    internal Parameter CopyTo(Element element) => new Parameter(element, Id, Definition.Name) { _value = _value, IsReadOnly = IsReadOnly };

    public int AsInteger() => _value is int i ? i : _value is double d ? (int)d : 0;
    public double AsDouble() => _value is double d ? d : _value is int i ? i : 0.0;
    public string AsString() => _value as string;
    public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
    public string AsValueString() => _value is ElementId id ? Element?.Document?.GetElement(id)?.Name : _value?.ToString();
  }

  public class Category
  {
    internal Category(BuiltInCategory builtInCategory, string name)
    {
      BuiltInCategory = builtInCategory; Id = new ElementId(builtInCategory); Name = name;
    }
    public ElementId Id { get; }
    public string Name { get; }
    public BuiltInCategory BuiltInCategory { get; }

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document?.Settings.Categories.get_Item(categoryId);
  }

  public class Categories : IEnumerable<Category>
  {
    private readonly Dictionary<BuiltInCategory, Category> _categories = new Dictionary<BuiltInCategory, Category>();

    public Category get_Item(BuiltInCategory categoryId)
    {
      if (categoryId == BuiltInCategory.INVALID) return null;
      if (!_categories.TryGetValue(categoryId, out var c))
      {
        // "OST_StructuralFraming" is shown as "Structural Framing"
        string name = categoryId.ToString();
        if (name.StartsWith("OST_")) name = name.Substring(4);
        name = System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        _categories[categoryId] = c = new Category(categoryId, name);
      }
      return c;
    }
    public Category get_Item(string name) => _categories.Values.FirstOrDefault(c => c.Name == name);

    public IEnumerator<Category> GetEnumerator() => _categories.Values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Settings
  {
    public Categories Categories { get; } = new Categories();
  }

  public class Document
  {
    private readonly SortedDictionary<long, Element> _elements = new SortedDictionary<long, Element>();
    private long _nextId = 1;
    private Creation.Document _create;

    internal Document(Application application, string pathName)
    {
      Application = application; PathName = pathName ?? string.Empty;
    }

    internal Guid Guid { get; } = Guid.NewGuid();
    public Application Application { get; }
    public string PathName { get; internal set; }
    public string Title => string.IsNullOrEmpty(PathName) ? "Project1" : System.IO.Path.GetFileNameWithoutExtension(PathName);
    public Settings Settings { get; } = new Settings();
    public bool IsModifiable => OpenTransactions.Count > 0;
    public Creation.Document Create => _create ?? (_create = new Creation.Document(this));

    internal List<Transaction> OpenTransactions { get; } = new List<Transaction>();
    internal IEnumerable<Element> Elements => _elements.Values;

    /// <summary>Gives the element an id in this document and holds it.</summary>
    internal T AddElement<T>(T element) where T : Element
    {
      element.Document = this;
      element.Id = new ElementId(_nextId++);
      _elements[element.Id.Value] = element;
      foreach (var t in OpenTransactions) t.Added.Add(element);
      return element;
    }

    public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;
    public Element GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

    public ICollection<ElementId> Delete(ElementId elementId)
    {
      var deleted = new List<ElementId>();
      var element = GetElement(elementId);
      if (element == null) return deleted;
      _elements.Remove(elementId.Value);
      deleted.Add(elementId);
      foreach (var t in OpenTransactions) t.Deleted.Add(element);
      // elements that depend on the deleted one go with it
      foreach (var dependent in _elements.Values.Where(e => e.DependsOn(element)).ToList())
        deleted.AddRange(Delete(dependent.Id));
      return deleted;
    }

    public bool LoadFamily(string filename, out Family family) => FamilyFile.Load(this, filename, null, out family, out _);
    public bool LoadFamilySymbol(string filename, string symbolName, out FamilySymbol symbol) => FamilyFile.Load(this, filename, symbolName, out _, out symbol);

    internal void Restore(Element element) => _elements[element.Id.Value] = element;
    internal void Remove(Element element) => _elements.Remove(element.Id.Value);
  }

  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

  public class Transaction : IDisposable
  {
    private readonly Document _document;

    public Transaction(Document document) : this(document, string.Empty) { }
    public Transaction(Document document, string name) { _document = document; Name = name; }

    public string Name { get; private set; }
    internal List<Element> Added { get; } = new List<Element>();
    internal List<Element> Deleted { get; } = new List<Element>();
    public bool IsValidObject => true;

    private TransactionStatus _status = TransactionStatus.Uninitialized;
    public TransactionStatus GetStatus() => _status;
    public bool HasStarted() => _status != TransactionStatus.Uninitialized;
    public bool HasEnded() => _status == TransactionStatus.Committed || _status == TransactionStatus.RolledBack;

    public TransactionStatus Start()
    {
      if (_status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
      Added.Clear(); Deleted.Clear();
      _document.OpenTransactions.Add(this);
      return _status = TransactionStatus.Started;
    }
    public TransactionStatus Start(string name) { Name = name; return Start(); }

    public TransactionStatus Commit()
    {
      if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
      _document.OpenTransactions.Remove(this);
      return _status = TransactionStatus.Committed;
    }

    /// <summary>Takes the elements added since the start out of the document and puts back the deleted ones.</summary>
    public TransactionStatus RollBack()
    {
      if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
      _document.OpenTransactions.Remove(this);
      foreach (var e in Added) _document.Remove(e);
      foreach (var e in Deleted.Where(d => !Added.Contains(d))) _document.Restore(e);
      return _status = TransactionStatus.RolledBack;
    }

    public void Dispose()
    {
      if (_status == TransactionStatus.Started) RollBack();
    }
  }

  public abstract class ElementFilter
  {
    public abstract bool PassesFilter(Element element);
  }

  public class ElementClassFilter : ElementFilter
  {
    private readonly Type _type;
    public ElementClassFilter(Type type) { _type = type; }
    public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
  }

  public class ElementCategoryFilter : ElementFilter
  {
    private readonly ElementId _categoryId;
    public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
    public ElementCategoryFilter(ElementId categoryId) { _categoryId = categoryId; }
    public override bool PassesFilter(Element element) => element.Category != null && element.Category.Id == _categoryId;
  }

  /// <summary>Filters the elements the document holds when it is built; each call narrows the set.</summary>
  public class FilteredElementCollector : IEnumerable<Element>
  {
    private IEnumerable<Element> _elements;

    public FilteredElementCollector(Document document) { _elements = document.Elements.ToList(); }
    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
    {
      _elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
    }

    public FilteredElementCollector WherePasses(ElementFilter filter) { _elements = _elements.Where(filter.PassesFilter).ToList(); return this; }
    public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
    public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
    public FilteredElementCollector WhereElementIsElementType() { _elements = _elements.Where(e => e is ElementType).ToList(); return this; }
    public FilteredElementCollector WhereElementIsNotElementType() { _elements = _elements.Where(e => !(e is ElementType)).ToList(); return this; }

    public IList<Element> ToElements() => _elements.ToList();
    public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
    public Element FirstElement() => _elements.FirstOrDefault();
    public ElementId FirstElementId() => _elements.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
    public int GetElementCount() => _elements.Count();

    public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Family : Element
  {
    public StructuralMaterialType StructuralMaterialType { get; set; }
    public Category FamilyCategory { get; set; }

    public ISet<ElementId> GetFamilySymbolIds() =>
      new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
  }

  public class FamilySymbol : ElementType
  {
    public Family Family { get; internal set; }
    public string FamilyName => Family?.Name ?? string.Empty;
    public bool IsActive { get; private set; }
    public void Activate() { IsActive = true; }
  }

  public class Instance : Element
  {
    public virtual Transform GetTransform() => Transform.Identity;
  }

  public class FamilyInstance : Instance
  {
    public FamilySymbol Symbol { get; set; }
    public override ElementId GetTypeId() => Symbol?.Id ?? ElementId.InvalidElementId;
    public Element Host { get; internal set; }
    public StructuralType StructuralType { get; internal set; }
    public StructuralMaterialType StructuralMaterialType => Symbol?.Family?.StructuralMaterialType ?? StructuralMaterialType.Undefined;
    public bool Mirrored { get; internal set; }
    internal Steel.SteelElementProperties SteelProperties { get; set; }
    public bool FacingFlipped { get; private set; }
    public bool HandFlipped { get; private set; }
    public bool flipFacing() { FacingFlipped = !FacingFlipped; return true; }
    public bool flipHand() { HandFlipped = !HandFlipped; return true; }
    /// <summary>A column is slanted when it is driven by a curve rather than by a point.</summary>
    public bool IsSlantedColumn => StructuralType == StructuralType.Column && Location is LocationCurve;
    public XYZ FacingOrientation => FacingFlipped ? GetTransform().BasisY.Negate() : GetTransform().BasisY;
    public XYZ HandOrientation => HandFlipped ? GetTransform().BasisX.Negate() : GetTransform().BasisX;

    /// <summary>
    /// Along a curve: X follows the curve from its start, Y is horizontal and Z points up as far as
    /// it can. At a point: X and Y turn about the vertical by the location's rotation.
    /// </summary>
    public override Transform GetTransform()
    {
      var t = Transform.Identity;
      if (Location is LocationCurve lc && lc.Curve != null)
      {
        XYZ start = lc.Curve.GetEndPoint(0);
        XYZ x = (lc.Curve.GetEndPoint(1) - start).Normalize();
        XYZ y = XYZ.BasisZ.CrossProduct(x);
        y = y.IsZeroLength() ? XYZ.BasisY : y.Normalize();
        t.Origin = start; t.BasisX = x; t.BasisY = y; t.BasisZ = x.CrossProduct(y);
      }
      else if (Location is LocationPoint lp)
      {
        t = Transform.CreateRotation(XYZ.BasisZ, lp.Rotation);
        t.Origin = lp.Point;
      }
      return t;
    }

    internal override bool DependsOn(Element element) => Host == element;
    internal void OnCurveChanged() => AnalyticalToPhysicalAssociationManager.UpdateAnalyticalCurve(this);

    /// <summary>
    /// A column driven by a point stands on its base level: its point keeps X and Y, and its
    /// base and top come from the level parameters and their offsets.
    /// </summary>
    internal Curve GetPhysicalCurve()
    {
      if (Location is LocationCurve lc) return lc.Curve;
      if (!(Location is LocationPoint lp) || StructuralType != StructuralType.Column) return null;
      double bottom = (Document.GetElement(get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM).AsElementId()) as Level)?.ProjectElevation ?? 0;
      double top = (Document.GetElement(get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).AsElementId()) as Level)?.ProjectElevation ?? 0;
      XYZ start = new XYZ(lp.Point.X, lp.Point.Y, lp.Point.Z + bottom + get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM).AsDouble());
      XYZ end = new XYZ(lp.Point.X, lp.Point.Y, lp.Point.Z + top + get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).AsDouble());
      return start.IsAlmostEqualTo(end, 1e-6) ? null : Line.CreateBound(start, end);
    }

    /// <summary>Setting the slanted column type to a driven one turns a point column into a curve column.</summary>
    internal override void OnParameterChanged(Parameter parameter)
    {
      if (StructuralType != StructuralType.Column || Document == null) return;
      if (parameter.Id == new ElementId(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM) && parameter.AsInteger() != 0 && Location is LocationPoint)
      {
        Curve curve = GetPhysicalCurve();
        if (curve != null) Location = new LocationCurve(this, curve);
      }
      OnCurveChanged();
    }
  }

  public class Level : Element
  {
    public double Elevation { get; set; }
    public double ProjectElevation => Elevation;

    public static Level Create(Document document, double elevation)
    {
      var level = document.AddElement(new Level { Elevation = elevation });
      level.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Levels);
      level.Name = "Level " + level.Id.Value;
      return level;
    }
  }

  public class SketchPlane : Element
  {
    private Plane _plane;
    public Plane GetPlane() => _plane;

    public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane { _plane = plane });
  }

  public class BeamSystem : Element
  {
  }

  public class Reference
  {
    public Reference(Element element) { ElementId = element.Id; }
    public ElementId ElementId { get; }
  }

  public class Connector
  {
    internal Connector(Element owner) { Owner = owner; }
    public Element Owner { get; }
    public ConnectorSet AllRefs { get; } = new ConnectorSet();
  }

  public class ConnectorSet : IEnumerable
  {
    private readonly List<Connector> _connectors = new List<Connector>();
    public int Size => _connectors.Count;
    public bool IsEmpty => _connectors.Count == 0;
    public void Insert(Connector connector) => _connectors.Add(connector);
    public void Remove(Connector connector) => _connectors.Remove(connector);
    public IEnumerator GetEnumerator() => _connectors.GetEnumerator();
  }

  public class ConnectorManager
  {
    internal ConnectorManager(Element owner) { Owner = owner; }
    public Element Owner { get; }
    public ConnectorSet Connectors { get; } = new ConnectorSet();
  }
}
