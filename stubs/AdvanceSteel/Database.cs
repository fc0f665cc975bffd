// Plain stand-in for the steel-detailing application's API: its object database. Objects written to it
// are held in memory by handle and by unique id; a fabrication transaction takes back what was added or
// erased when it is not committed. The link to host elements goes through the unique ids that the host
// stand-in keeps on its elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.CADLink.Database
{
    public class ObjectId
    {
        public ObjectId(long handle) { Handle = handle; }
        public long Handle { get; }
        public static ObjectId kNull => new ObjectId(0);
        public bool IsNull => Handle == 0;
        public override bool Equals(object o) => o is ObjectId id && id.Handle == Handle;
        public override int GetHashCode() => Handle.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a?.Handle == b?.Handle;
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override string ToString() => Handle.ToString("X");
    }
}

namespace Autodesk.AdvanceSteel.CADAccess
{
    public class FilerObject
    {
        /// <summary>The kinds the add-in tells features apart by; any other object is kUnknown.</summary>
        public enum eObjectType { kUnknown, kCut, kBoltNotch, kBeamShortening, kBeamNotch, kEndCope, kBeamNotchEx, kBoltHoleFeature, kNewFeature }

        internal Guid _uid = Guid.NewGuid();
        public ObjectId Id { get; internal set; } = ObjectId.kNull;
        public string Handle => Id.ToString();
        public bool IsInDb => !Id.IsNull && DatabaseManager.Open(Id) == this;
        public Guid GetUniqueId() => _uid;
        public virtual eObjectType Type() => eObjectType.kUnknown;

        /// <summary>Adds the object to the database (once).</summary>
        public virtual void WriteToDb() { if (!IsInDb) DatabaseManager.Add(this); }
        public virtual void DelFromDb() => DatabaseManager.Remove(this);
        public static FilerObject GetFilerObjectByHandle(ObjectId id) => DatabaseManager.Open(id);
    }

    public static class DatabaseManager
    {
        internal static Dictionary<long, FilerObject> Objects = new Dictionary<long, FilerObject>();
        static long _next = 1;

        public static FilerObject Open(ObjectId id) => id != null && Objects.TryGetValue(id.Handle, out var o) ? o : null;

        internal static void Add(FilerObject o)
        {
            if (o.Id.IsNull) o.Id = new ObjectId(_next++);
            Objects[o.Id.Handle] = o;
        }

        internal static void Remove(FilerObject o) => Objects.Remove(o.Id.Handle);
        internal static FilerObject ByUid(Guid uid) => Objects.Values.FirstOrDefault(o => o.GetUniqueId() == uid);
    }

    /// <summary>Versioned list of named values, as written by a connection's parameters.</summary>
    public interface IFiler
    {
        void WriteVersion(int version);
        void WriteItem(object value, string name);
        int ReadVersion();
        Dictionary<string, object> GetItems();
    }

    public class Filer : IFiler
    {
        int _version;
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        public void WriteVersion(int version) => _version = version;
        public void WriteItem(object value, string name) => _items[name] = value;
        public int ReadVersion() => _version;
        public Dictionary<string, object> GetItems() => new Dictionary<string, object>(_items);
    }
}

namespace Autodesk.AdvanceSteel.DocumentManagement
{
    using Autodesk.AdvanceSteel.Geometry;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Steel;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.DB.Structure.StructuralSections;

    public static class DocumentManager
    {
        static readonly Document _current = new Document();
        public static Document GetCurrentDocument() => _current;
    }

    public class Document
    {
        public OpenDatabase CurrentDatabase { get; } = new OpenDatabase();
    }

    public class OpenDatabase
    {
        public UidDictionary getUidDictionary() => new UidDictionary();
    }

    public class UidDictionary
    {
        /// <summary>The handle of the object with the unique id. The application keeps an object for each host
        /// element with fabrication data: one that nothing holds yet gets one here, a beam for a structural
        /// framing or column instance, a plain element for any other.</summary>
        public ObjectId GetHandle(Guid uid)
        {
            if (uid == Guid.Empty) return ObjectId.kNull;
            var o = DatabaseManager.ByUid(uid);
            SteelElementProperties.Fabricated.TryGetValue(uid, out var element);
            var instance = element as FamilyInstance;
            bool member = instance?.StructuralType is StructuralType.Beam or StructuralType.Brace or StructuralType.Column;
            if (o == null)
            {
                o = member ? new Modelling.Beam { _uid = uid } : new ConstructionTypes.AtomicElement { _uid = uid };
                o.WriteToDb();
            }
            if (member && o is Modelling.Beam beam) Follow(beam, instance);
            return o.Id;
        }

        /// <summary>A member's beam follows its instance: the ends of its curve, its type as the section, the
        /// turn and the mirroring of its cross section.</summary>
        static void Follow(Modelling.Beam beam, FamilyInstance instance)
        {
            if (StructuralSectionUtils.GetStructuralElementDefinitionData(instance.Document, instance.Id, out var data) != StructuralSectionErrorCode.Success) return;
            Func<XYZ, Point3d> mm = p => new Point3d(p.X, p.Y, p.Z) * 304.8;
            beam.SetAxis(mm(data.Curve.GetEndPoint(0)), mm(data.Curve.GetEndPoint(1)), new Vector3d(data.Normal.X, data.Normal.Y, data.Normal.Z));
            beam.Profile.InternalName = instance.Symbol.FamilyName + "#@§@#" + instance.Symbol.Name;
            beam.IsCrossSectionMirrored = data.IsMirrored;
        }
    }
}

namespace Autodesk.SteelConnectionsDB
{
    using Autodesk.AdvanceSteel.Modelling;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Steel;

    /// <summary>A change of the object database: what was added or erased is taken back unless committed.
    /// On commit the host document gets an element for each plate, bolt, anchor or weld pattern added.</summary>
    public class FabricationTransaction : IDisposable
    {
        Dictionary<long, FilerObject> _before;
        readonly object _hostDocument;
        readonly bool _readOnly;

        public FabricationTransaction(object hostDocument, bool readOnly, string name, bool notify = false)
        {
            _readOnly = readOnly;
            _hostDocument = hostDocument;
            _before = new Dictionary<long, FilerObject>(DatabaseManager.Objects);
        }

        public void Commit()
        {
            if (_before != null && _hostDocument is Autodesk.Revit.DB.Document doc)
                foreach (var o in DatabaseManager.Objects.Values.Where(o => !_before.ContainsKey(o.Id.Handle)).ToList())
                {
                    var category = o is PlateFold ? BuiltInCategory.INVALID : o is Plate ? BuiltInCategory.OST_StructConnectionPlates
                        : o is AnchorPattern ? BuiltInCategory.OST_StructConnectionAnchors : o is ScrewBoltPattern ? BuiltInCategory.OST_StructConnectionBolts
                        : o is WeldPattern ? BuiltInCategory.OST_StructConnectionWelds : BuiltInCategory.INVALID;
                    if (category != BuiltInCategory.INVALID)
                        SteelElementProperties.AddSteelElement(doc, category, o.GetType().Name, o.GetUniqueId());
                }
            _before = null;
        }

        public void CancelTransaction()
        {
            if (_before != null && !_readOnly) DatabaseManager.Objects = _before;
            _before = null;
        }

        public void Dispose() => CancelTransaction();
    }
}
