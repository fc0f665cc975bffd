// Stand-in for the host CAD application's API: a document that holds its elements by id,
// elements whose parameters hold the values set on them, collectors that filter the held
// elements, transactions that keep their state (a roll-back takes out what was added), and the
// warnings posted to a document, which a transaction's preprocessor sees when it commits.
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
    /// <summary>The element is valid while its document holds it.</summary>
    public bool IsValidObject => Document?.GetElement(Id) == this;

    /// <summary>A built-in parameter comes into being on first use, holding no value; one that the
    /// element takes from its type or its host holds that value, read-only.</summary>
    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
      // Any built-in parameter is handed out, created holding no value if needed, unlike Revit,
      // which gives null for a parameter the element does not have.
      if (parameterId == BuiltInParameter.INVALID) return null;
      object shown = ShownValue(parameterId);
      if (shown != null) return new Parameter(this, new ElementId(parameterId), parameterId.ToString(), shown);
      if (!_builtInParameters.TryGetValue(parameterId, out var p))
        _builtInParameters[parameterId] = p = new Parameter(this, new ElementId(parameterId), parameterId.ToString());
      return p;
    }

    /// <summary>A named parameter comes into being on first use, holding no value; an element
    /// finds none under a name that its type holds, as a name is the type's or the instance's.</summary>
    public Parameter LookupParameter(string name)
    {
      if (string.IsNullOrEmpty(name)) return null;
      // Any name that the type does not hold gets a new, empty parameter, unlike Revit, which
      // gives null when the element has no parameter of that name.
      if (!_namedParameters.TryGetValue(name, out var p))
      {
        if (Document?.GetElement(TypeId) is Element type && type._namedParameters.ContainsKey(name)) return null;
        _namedParameters[name] = p = new Parameter(this, new ElementId(-100 - _namedParameters.Count), name);
      }
      return p;
    }

    internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    public ElementId GetTypeId() => TypeId;
    public ElementId ChangeTypeId(ElementId typeId)
    {
      TypeId = typeId;
      return Id;
    }

    /// <summary>The parameters the element holds so far.</summary>
    public ParameterSet Parameters => new ParameterSet(_builtInParameters.Values.Concat(_namedParameters.Values));
    internal bool HasParameter(ElementId parameterId, out Parameter parameter)
    {
      parameter = _builtInParameters.Values.Concat(_namedParameters.Values).FirstOrDefault(p => p.Id == parameterId);
      return parameter != null;
    }

    internal Steel.SteelElementProperties SteelProperties { get; set; }

    public bool IsHidden(View view) => view != null && view.Hides(this);
    public bool CanBeHidden(View view) => view != null && Category != null && !(this is View);

    /// <summary>The curves the element is drawn with: its location curve; no solids are computed.</summary>
    public GeometryElement get_Geometry(Options options) =>
      new GeometryElement(Location is LocationCurve lc && lc.Curve != null ? new GeometryObject[] { lc.Curve } : new GeometryObject[0]);

    /// <summary>The box around the element's location.</summary>
    public BoundingBoxXYZ get_BoundingBox(View view)
    {
      IList<XYZ> points = Location is LocationCurve lc && lc.Curve != null ? lc.Curve.Tessellate()
        : Location is LocationPoint lp ? new List<XYZ> { lp.Point } : null;
      if (points == null) return null;
      return new BoundingBoxXYZ
      {
        Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
        Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
      };
    }

    private Dictionary<Guid, ExtensibleStorage.Entity> _entities = new Dictionary<Guid, ExtensibleStorage.Entity>();
    /// <summary>The entity kept for the schema; an invalid one when there is none.</summary>
    public ExtensibleStorage.Entity GetEntity(ExtensibleStorage.Schema schema) =>
      schema != null && _entities.TryGetValue(schema.GUID, out var e) ? e : new ExtensibleStorage.Entity();
    public void SetEntity(ExtensibleStorage.Entity entity)
    {
      if (entity?.Schema == null) throw new Exceptions.ArgumentException("The entity is not valid.");
      _entities[entity.Schema.GUID] = entity;
    }
    public bool DeleteEntity(ExtensibleStorage.Schema schema) => schema != null && _entities.Remove(schema.GUID);
    public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

    internal virtual void OnParameterChanged(Parameter parameter) { }
    /// <summary>The value of a parameter that the element takes from another element; none here.</summary>
    internal virtual object ShownValue(BuiltInParameter parameterId) => null;
    /// <summary>An element goes when its type goes.</summary>
    internal virtual bool DependsOn(Element element) => element.Id == TypeId;
    /// <summary>The elements that go when this one goes, that pass the filter when one is given.</summary>
    public IList<ElementId> GetDependentElements(ElementFilter filter) =>
      Document.Elements.Where(e => e.DependsOn(this) && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();

    /// <summary>A copy of this element, not yet in a document, with copies of its parameters.</summary>
    internal Element CloneElement()
    {
      var copy = (Element)MemberwiseClone();
      copy.Document = null;
      copy.Id = ElementId.InvalidElementId;
      copy._builtInParameters = _builtInParameters.ToDictionary(kv => kv.Key, kv => kv.Value.CopyTo(copy));
      copy._namedParameters = _namedParameters.ToDictionary(kv => kv.Key, kv => kv.Value.CopyTo(copy));
      copy._entities = new Dictionary<Guid, ExtensibleStorage.Entity>();
      return copy;
    }

    public override string ToString() => $"{GetType().Name} {Id} {Name}";
  }

  public class ElementType : Element
  {
    /// <summary>A copy of the type under a new name, which no type of the same kind may have yet.</summary>
    public virtual ElementType Duplicate(string name)
    {
      if (string.IsNullOrEmpty(name) || Document.Elements.OfType<ElementType>().Any(t =>
          t.GetType() == GetType() && t.Name == name && (t as FamilySymbol)?.Family == (this as FamilySymbol)?.Family))
        throw new Exceptions.ArgumentException("The name is already in use.");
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

    /// <summary>Turns the point about the axis; a vertical axis also turns the instance's rotation.</summary>
    public bool Rotate(Line axis, double angle)
    {
      XYZ direction = axis.Direction;
      Point = Transform.CreateRotationAtPoint(direction, angle, axis.Origin).OfPoint(Point);
      if (direction.CrossProduct(XYZ.BasisZ).IsZeroLength())
        Rotation = (Rotation + (direction.Z > 0 ? angle : -angle)) % (2 * Math.PI);
      return true;
    }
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

  public class ParameterSet : IEnumerable
  {
    private readonly List<Parameter> _parameters;
    internal ParameterSet(IEnumerable<Parameter> parameters) { _parameters = parameters.ToList(); }
    public ParameterSetIterator ForwardIterator() => new ParameterSetIterator(_parameters);
    public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
  }

  public class ParameterSetIterator
  {
    private readonly List<Parameter> _parameters;
    private int _index = -1;
    internal ParameterSetIterator(List<Parameter> parameters) { _parameters = parameters; }
    public bool MoveNext() => ++_index < _parameters.Count;
    public object Current => _parameters[_index];
  }

  public class Parameter
  {
    private object _value;

    internal Parameter(Element element, ElementId id, string name)
    {
      Element = element; Id = id; Definition = new Definition(name);
    }
    internal Parameter(Element element, ElementId id, string name, object value) : this(element, id, name)
    {
      _value = value; IsReadOnly = true;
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
    public Material Material { get; set; }
    /// <summary>Subcategories are not made here, so there are none.</summary>
    public IEnumerable<Category> SubCategories => new List<Category>();

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document?.Settings.Categories.get_Item(categoryId);
  }

  public class Categories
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

    private readonly Units _units = new Units();
    private readonly BindingMap _bindings = new BindingMap();
    private Creation.FamilyItemFactory _familyCreate;
    private FamilyManager _familyManager;

    internal Document(Application application, string pathName, bool isFamilyDocument)
    {
      Application = application; PathName = pathName ?? string.Empty; IsFamilyDocument = isFamilyDocument;
    }

    internal Guid Guid { get; } = Guid.NewGuid();
    public Application Application { get; }
    public string PathName { get; internal set; }
    public string Title => string.IsNullOrEmpty(PathName) ? "Project1" : System.IO.Path.GetFileNameWithoutExtension(PathName);
    public Settings Settings { get; } = new Settings();
    public bool IsModifiable => OpenTransactions.OfType<Transaction>().Any();
    /// <summary>
    /// Always false here, whereas Revit reports true for a document opened read-only.
    /// </summary>
    public bool IsReadOnly => false;
    public bool IsFamilyDocument { get; }
    /// <summary>The document is valid while it is open.</summary>
    public bool IsValidObject => Application.OpenDocuments.Contains(this);
    /// <summary>
    /// Fixed to metric here; Revit reports the unit system the document is set to.
    /// </summary>
    public DisplayUnit DisplayUnitSystem => DisplayUnit.METRIC;
    public Units GetUnits() => _units;
    public BindingMap ParameterBindings => _bindings;
    public View ActiveView { get; internal set; }
    public ProjectInfo ProjectInformation => _elements.Values.OfType<ProjectInfo>().FirstOrDefault();
    public Creation.Document Create => _create ?? (_create = new Creation.Document(this));

    /// <summary>The family that a family document defines.</summary>
    public Family OwnerFamily { get; internal set; }
    public FamilyManager FamilyManager => IsFamilyDocument ? _familyManager ?? (_familyManager = new FamilyManager()) : null;
    public Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument ? _familyCreate ?? (_familyCreate = new Creation.FamilyItemFactory(this))
      : throw new Exceptions.InvalidOperationException("The document is not a family document.");

    internal List<ITracker> OpenTransactions { get; } = new List<ITracker>();
    internal List<FailureMessage> Failures { get; } = new List<FailureMessage>();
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
    public Element GetElement(Reference reference) => GetElement(reference?.ElementId);
    /// <summary>Elements have no subelements here.</summary>
    public Subelement GetSubelement(Reference reference) => null;
    public Subelement GetSubelement(string uniqueId) => null;

    /// <summary>Regeneration is plain: the document is always up to date.</summary>
    public void Regenerate() { }

    public void PostFailure(FailureMessage message) => Failures.Add(message);

    /// <summary>Solids are not computed here, so there is nothing to write.</summary>
    public bool Export(string folder, string name, ICollection<ElementId> views, SATExportOptions options) => false;

    /// <summary>Saves a family document as a family file that <see cref="LoadFamily(string, out Family)"/> reads back.</summary>
    public void SaveAs(string filepath)
    {
      // Only family documents are saved in this stub, whereas Revit's SaveAs also saves project
      // documents.
      if (!IsFamilyDocument) throw new Exceptions.InvalidOperationException("Only family documents are saved here.");
      if (System.IO.File.Exists(filepath)) throw new Exceptions.InvalidOperationException("The file already exists.");
      FamilyFile.Save(this, filepath);
      PathName = filepath;
    }

    /// <summary>
    /// The saveModified flag is ignored and nothing is written; the document is only dropped from
    /// the open documents. Revit saves a modified document first when the flag is true.
    /// </summary>
    public bool Close(bool saveModified)
    {
      Application.OpenDocuments.Remove(this);
      return true;
    }

    /// <summary>A family document of the loaded family, holding its types.</summary>
    public Document EditFamily(Family loadedFamily)
    {
      if (IsFamilyDocument || loadedFamily?.Document != this) throw new Exceptions.ArgumentException("The family is not loaded in this project.");
      var familyDoc = Application.NewFamilyDocumentOf(loadedFamily.Name, loadedFamily.FamilyCategory, loadedFamily.StructuralMaterialType);
      foreach (var symbol in _elements.Values.OfType<FamilySymbol>().Where(s => s.Family == loadedFamily))
        familyDoc.FamilyManager.NewType(symbol.Name);
      return familyDoc;
    }
    public Element GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

    /// <summary>
    /// Deletes without checking for an open transaction, and gives an empty list for an id it does
    /// not hold. Revit throws in both cases: when the document is not modifiable, and when the
    /// element does not exist.
    /// </summary>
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

    /// <summary>Drops the schema from the session and its entities from every element of the document.</summary>
    public void EraseSchemaAndAllEntities(ExtensibleStorage.Schema schema)
    {
      foreach (var e in _elements.Values) e.DeleteEntity(schema);
      ExtensibleStorage.Schema.All.Remove(schema);
    }

    /// <summary>Takes the elements the tracker added out of the document and puts back the ones it deleted.</summary>
    internal void Undo(ITracker tracker)
    {
      foreach (var e in tracker.Added) _elements.Remove(e.Id.Value);
      foreach (var e in tracker.Deleted.Where(d => !tracker.Added.Contains(d))) _elements[e.Id.Value] = e;
    }
  }

  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

  /// <summary>What a transaction or a group keeps while it is open: the elements added and deleted.</summary>
  internal interface ITracker
  {
    List<Element> Added { get; }
    List<Element> Deleted { get; }
  }

  public class Transaction : IDisposable, ITracker
  {
    private FailureHandlingOptions _failureOptions = new FailureHandlingOptions();
    private int _firstFailure;
    public FailureHandlingOptions GetFailureHandlingOptions() => _failureOptions;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureOptions = options;

    private readonly Document _document;

    /// <summary>
    /// The name is ignored here. Revit's Start throws when the transaction has no name.
    /// </summary>
    public Transaction(Document document, string name) { _document = document; }

    private List<Element> Added { get; } = new List<Element>();
    private List<Element> Deleted { get; } = new List<Element>();
    List<Element> ITracker.Added => Added;
    List<Element> ITracker.Deleted => Deleted;

    private TransactionStatus _status = TransactionStatus.Uninitialized;
    public bool HasStarted() => _status != TransactionStatus.Uninitialized;

    /// <summary>
    /// Another open transaction on the same document does not stop this one from starting, unlike
    /// Revit, which throws when a transaction is already open (nesting needs a SubTransaction).
    /// </summary>
    public TransactionStatus Start()
    {
      if (_status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
      Added.Clear(); Deleted.Clear();
      _document.OpenTransactions.Add(this);
      _firstFailure = _document.Failures.Count;
      return _status = TransactionStatus.Started;
    }

    public TransactionStatus Commit()
    {
      if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
      // the preprocessor sees the warnings posted during the transaction
      var preprocessor = _failureOptions.GetFailuresPreprocessor();
      if (preprocessor != null && _document.Failures.Count > _firstFailure)
        preprocessor.PreprocessFailures(new FailuresAccessor(_document, _firstFailure));
      _document.OpenTransactions.Remove(this);
      foreach (var group in _document.OpenTransactions) { group.Added.AddRange(Added); group.Deleted.AddRange(Deleted); }
      return _status = TransactionStatus.Committed;
    }

    /// <summary>Takes the elements added since the start out of the document and puts back the deleted ones.</summary>
    public TransactionStatus RollBack()
    {
      if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
      _document.OpenTransactions.Remove(this);
      _document.Undo(this);
      if (_document.Failures.Count > _firstFailure) _document.Failures.RemoveRange(_firstFailure, _document.Failures.Count - _firstFailure);
      return _status = TransactionStatus.RolledBack;
    }

    public void Dispose()
    {
      if (_status == TransactionStatus.Started) RollBack();
    }
  }

  /// <summary>Groups transactions: rolling the group back takes out what its transactions added.</summary>
  public class TransactionGroup : IDisposable, ITracker
  {
    private readonly Document _document;
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public TransactionGroup(Document document, string name) { _document = document; }
    List<Element> ITracker.Added { get; } = new List<Element>();
    List<Element> ITracker.Deleted { get; } = new List<Element>();

    /// <summary>
    /// Starting again while already started just adds the group a second time; Revit throws when
    /// the group has already been started.
    /// </summary>
    public TransactionStatus Start()
    {
      _document.OpenTransactions.Add(this);
      return _status = TransactionStatus.Started;
    }
    public TransactionStatus Assimilate() => End(TransactionStatus.Committed);
    public TransactionStatus RollBack()
    {
      _document.Undo(this);
      return End(TransactionStatus.RolledBack);
    }
    private TransactionStatus End(TransactionStatus status)
    {
      if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The group has not been started.");
      _document.OpenTransactions.Remove(this);
      return _status = status;
    }
    public void Dispose()
    {
      if (_status == TransactionStatus.Started) RollBack();
    }
  }

  public class FailureDefinitionId
  {
    public FailureDefinitionId(Guid guid) { Guid = guid; }
    public Guid Guid { get; }
  }

  public enum FailureSeverity { None, Warning }

  public enum FailureProcessingResult { Continue }

  public class FailureDefinition
  {
    private static readonly Dictionary<Guid, FailureDefinition> Registry = new Dictionary<Guid, FailureDefinition>();
    private FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString) { Id = id; Severity = severity; Description = messageString; }
    public FailureDefinitionId Id { get; }
    public FailureSeverity Severity { get; }
    public string Description { get; }

    /// <summary>Registers the definition for the session; an id can be registered once.</summary>
    public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
    {
      if (Registry.ContainsKey(id.Guid)) throw new Exceptions.ArgumentException("The failure definition is already registered.");
      return Registry[id.Guid] = new FailureDefinition(id, severity, messageString);
    }
    internal static FailureDefinition Find(FailureDefinitionId id) => id != null && Registry.TryGetValue(id.Guid, out var d) ? d : null;
  }

  public class FailureMessage
  {
    public FailureMessage(FailureDefinitionId id) { FailureDefinitionId = id; }
    public FailureDefinitionId FailureDefinitionId { get; }
    public FailureSeverity GetSeverity() => FailureDefinition.Find(FailureDefinitionId)?.Severity ?? FailureSeverity.None;
    /// <summary>The elements the warning also names; nothing shows them here.</summary>
    public FailureMessage SetAdditionalElements(ICollection<ElementId> additionalElements) => this;
  }

  public interface IFailuresPreprocessor
  {
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
  }

  public class FailureHandlingOptions
  {
    private IFailuresPreprocessor _preprocessor;
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { _preprocessor = preprocessor; return this; }
    public IFailuresPreprocessor GetFailuresPreprocessor() => _preprocessor;
  }

  /// <summary>The warnings posted during the transaction being committed.</summary>
  public class FailuresAccessor
  {
    private readonly Document _document;
    private readonly int _first;
    internal FailuresAccessor(Document document, int first) { _document = document; _first = first; }
    public bool IsActive() => true;
    public void DeleteAllWarnings() =>
      _document.Failures.RemoveAll(f => _document.Failures.IndexOf(f) >= _first && f.GetSeverity() == FailureSeverity.Warning);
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
    /// <summary>The elements that the view does not hide.</summary>
    public FilteredElementCollector(Document document, ElementId viewId) { var view = (View)document.GetElement(viewId); _elements = document.Elements.Where(e => !e.IsHidden(view)).ToList(); }

    public FilteredElementCollector WherePasses(ElementFilter filter) { _elements = _elements.Where(filter.PassesFilter).ToList(); return this; }
    public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
    public FilteredElementCollector WhereElementIsNotElementType() { _elements = _elements.Where(e => !(e is ElementType)).ToList(); return this; }

    public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
    public int GetElementCount() => _elements.Count();

    public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Family : Element
  {
    public StructuralMaterialType StructuralMaterialType { get; set; }
    public Structure.StructuralSections.StructuralSectionShape StructuralSectionShape { get; set; }
    public Category FamilyCategory { get; set; }

    public ISet<ElementId> GetFamilySymbolIds() =>
      new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
  }

  public class FamilySymbol : ElementType
  {
    public Family Family { get; internal set; }
    public string FamilyName => Family?.Name ?? string.Empty;
    internal override bool DependsOn(Element element) => Family == element;
    public bool IsActive { get; private set; }
    public void Activate() { IsActive = true; }
    public bool CanHaveStructuralSection() => Family != null && Family.StructuralSectionShape != Structure.StructuralSections.StructuralSectionShape.NotDefined;
  }

  public class FamilyInstance : Element
  {
    public FamilySymbol Symbol
    {
      get => Document?.GetElement(TypeId) as FamilySymbol;
      set => TypeId = value?.Id ?? ElementId.InvalidElementId;
    }
    public Element Host { get; internal set; }
    public ElementId StructuralMaterialId => get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).AsElementId();
    /// <summary>
    /// Always true here; in Revit this depends on whether the family allows its facing to be
    /// flipped.
    /// </summary>
    public bool CanFlipFacing => true;
    public IExtension ExtensionUtility => (Location is LocationCurve) ? _extension : null;
    private readonly Extension _extension = new Extension();
    internal List<ElementId> PlacementPoints { get; } = new List<ElementId>();
    public Transform GetTotalTransform() => GetTransform();
    /// <summary>The geometry of the family type; solids are not computed here.</summary>
    public GeometryElement GetOriginalGeometry(Options options) => new GeometryElement(new GeometryObject[0]);
    public StructuralType StructuralType { get; internal set; }
    public StructuralMaterialType StructuralMaterialType => Symbol?.Family?.StructuralMaterialType ?? StructuralMaterialType.Undefined;
    public bool Mirrored { get; internal set; }
    public bool FacingFlipped { get; private set; }
    public bool flipFacing() { FacingFlipped = !FacingFlipped; return true; }
    /// <summary>A column is slanted when it is driven by a curve rather than by a point.</summary>
    public bool IsSlantedColumn => StructuralType == StructuralType.Column && Location is LocationCurve;
    public XYZ FacingOrientation => FacingFlipped ? GetTransform().BasisY.Negate() : GetTransform().BasisY;

    /// <summary>
    /// Along a curve: the curve's frame (a column's Z runs along the curve, its X is level across it, world X
    /// on a vertical one), turned by the cross-section rotation about the curve from its end towards its
    /// start. At a point: X and Y turn about the vertical by the location's rotation.
    /// </summary>
    public Transform GetTransform()
    {
      if (Location is LocationCurve lc && lc.Curve != null)
      {
        Transform frame = Transform.CreateAlong(lc.Curve);
        XYZ axis = frame.BasisX;
        if (StructuralType == StructuralType.Column)
        {
          frame.BasisX = axis.CrossProduct(XYZ.BasisZ).IsZeroLength() ? XYZ.BasisX : frame.BasisY;
          frame.BasisY = axis.CrossProduct(frame.BasisX);
          frame.BasisZ = axis;
        }
        Transform turn = Transform.CreateRotation(axis.Negate(), get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE).AsDouble());
        frame.BasisX = turn.OfVector(frame.BasisX);
        frame.BasisY = turn.OfVector(frame.BasisY);
        frame.BasisZ = turn.OfVector(frame.BasisZ);
        return frame;
      }
      var t = Transform.Identity;
      if (Location is LocationPoint lp)
      {
        t = Transform.CreateRotation(XYZ.BasisZ, lp.Rotation);
        t.Origin = lp.Point;
      }
      return t;
    }

    internal override bool DependsOn(Element element) => Host == element || base.DependsOn(element);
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

  public interface IExtension
  {
    void set_Extended(int end, bool extended);
  }

  internal class Extension : IExtension
  {
    private readonly bool[] _extended = new bool[2];
    public void set_Extended(int end, bool extended) => _extended[end] = extended;
  }

  public class Level : Element
  {
    public double Elevation { get; set; }
    /// <summary>
    /// Equal to Elevation in this stub, whereas Revit measures ProjectElevation from the project
    /// origin and Elevation from the level's elevation base, so the two can differ.
    /// </summary>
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
    /// <summary>
    /// Always REFERENCE_TYPE_NONE here; Revit reports the kind of reference (surface, linear, cut
    /// edge and so on).
    /// </summary>
    public ElementReferenceType ElementReferenceType => ElementReferenceType.REFERENCE_TYPE_NONE;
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
    public bool IsEmpty => _connectors.Count == 0;
    public void Insert(Connector connector) => _connectors.Add(connector);
    public void Remove(Connector connector) => _connectors.Remove(connector);
    public IEnumerator GetEnumerator() => _connectors.GetEnumerator();
  }

  public class ConnectorManager
  {
    public ConnectorSet Connectors { get; } = new ConnectorSet();
  }
}
