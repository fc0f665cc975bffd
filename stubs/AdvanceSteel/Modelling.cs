// Plain stand-in for the steel-detailing application's API: its model objects (beams, plates, bolt and
// anchor patterns, welds, features, connections). They hold the values set on them; what follows from
// their geometry (points, coordinate systems, pattern points, contours) is computed.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Contours;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modeler.BodyContext;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Profiles;
using Autodesk.AdvanceSteelLink.Mapping;

namespace Autodesk.AdvanceSteel.Modeler.BodyContext
{
    public enum eBodyContext { kNormal, kPartDefinition }
}

namespace Autodesk.AdvanceSteel.ConstructionTypes
{
    public class ConstructionElement : FilerObject
    {
        public string Role { get; set; } = "";
        public string Coating { get; set; } = "";
        public string Assembly { get; set; } = "";
        public string Note { get; set; } = "";
    }

    /// <summary>An element that carries features (cuts, notches, holes).</summary>
    public class AtomicElement : ConstructionElement
    {
        public enum eAssemblyLocation { kInShop, kOnSite, kWorkshop, kSite, kAssemblyInWorkshop, kAssemblyAtSite }
        readonly List<FeatureObject> _features = new List<FeatureObject>();

        public void AddFeature(FeatureObject f)
        {
            f.Owner = this;
            f.WriteToDb();
            f.Drivers.Add(Id);
            _features.Add(f);
        }

        public ObjectId[] GetFeatures(bool all) => _features.Where(f => f.IsInDb).Select(f => f.Id).ToArray();
    }

    public class FeatureObject : ConstructionElement
    {
        internal AtomicElement Owner;
        public Matrix3d CS { get; set; } = new Matrix3d();
        public AtomicElement GetOwner() => Owner;
        /// <summary>The objects the feature hangs on: its owner, and the other element of a connection.</summary>
        public List<ObjectId> Drivers { get; } = new List<ObjectId>();
    }

    public enum eObjectsAttribute { kNone, kFixed, kDeleted }

    public class CreatedObjectInformation
    {
        public FilerObject CreatedObject { get; set; }
        public List<eObjectsAttribute> Attributes { get; set; }
        public string JointTransferId { get; set; }
    }

    /// <summary>A connection run on its driver objects, with its parameters and the objects it created.</summary>
    public class UserAutoConstructionObject : ConstructionElement
    {
        IFiler _filer;
        List<CreatedObjectInformation> _created = new List<CreatedObjectInformation>();

        public UserAutoConstructionObject(string name, IEnumerable<Tuple<FilerObject, Point3d>> drivers, IFiler filer, List<Point3d> points)
        {
            NewRuleTypeRunName = name;
            DriverObjects = drivers.Select(d => d.Item1).ToList();
            _filer = filer;
        }

        public string NewRuleTypeRunName { get; set; }
        internal List<FilerObject> DriverObjects;
        public IEnumerable<ObjectId> Drivers => DriverObjects.Select(d => d.Id);
        public IEnumerable<FilerObject> CreatedObjects => _created.Select(c => c.CreatedObject);
        public void SetCreatedObjects(List<CreatedObjectInformation> info, bool append) => _created = append ? _created.Concat(info).ToList() : info.ToList();

        /// <summary>The parameters, as written.</summary>
        public IFiler Save()
        {
            var f = new Filer();
            f.WriteVersion(_filer?.ReadVersion() ?? 0);
            foreach (var i in _filer?.GetItems() ?? new Dictionary<string, object>()) f.WriteItem(i.Value, i.Key);
            return f;
        }

        public void Load(IFiler filer) => _filer = filer;
        /// <summary>Re-runs the connection: its drivers must still be in the database.</summary>
        public void Update()
        {
            // Update here only checks that every driver object is still in the database and throws
            // InvalidOperationException if one is gone. It does not run the connection's rule, and
            // it leaves the created objects as they are. In Advance Steel, updating a joint runs
            // its rule again on the drivers and rebuilds the objects it creates.
            if (DriverObjects.Any(d => !d.IsInDb)) throw new InvalidOperationException("A driver of the connection is gone");
        }
    }
}

namespace Autodesk.AdvanceSteel.Profiles
{
    public class ProfileType
    {
        /// <summary>The add-in tells only unfolded profiles apart; any other profile is an I section here.</summary>
        public enum eProfType { kUnfoldedProfile, eProfTypeI }
        public eProfType Type { get; set; } = eProfType.eProfTypeI;
        /// <summary>"standard#@§@#name".</summary>
        public string InternalName { get; set; } = "";
        public bool IsDynamic { get; set; }
        public string RunName { get; set; } = "";
        public string SectionClass { get; set; } = "";

        public void GetSectionClass(out string sectionClass, out string standard)
        {
            sectionClass = SectionClass;
            standard = InternalName.Split(new[] { "#@§@#" }, StringSplitOptions.None)[0];
        }

        /// <summary>The coordinate system of the section face met at a local point along a local direction:
        /// origin at the point, z along the direction.</summary>
        public Matrix3d GetFaceCSAtPoint(Point3d point, Vector3d direction, bool hullSection, bool onMinAngleSide)
        {
            var z = new Vector3d(direction).Normalize();
            var x = z.GetPerpVector();
            return new Matrix3d().SetCoordSystem(point, x, z.CrossProduct(x), z);
        }
    }
}

namespace Autodesk.AdvanceSteel.Arrangement
{
    public class Arranger
    {
        public enum eArrangerType { RectArranger, PointArranger }
        /// <summary>The positions in the arranger's plane.</summary>
        public virtual List<Point3d> Positions() => new List<Point3d> { new Point3d() };
    }

    public class RectangularArranger : Arranger
    {
        public RectangularArranger(Matrix2d m, double dx, double dy, int nx, int ny) { Dx = dx; Dy = dy; Nx = nx; Ny = ny; }
        public double Dx { get; set; }
        public double Dy { get; set; }
        public int Nx { get; set; }
        public int Ny { get; set; }

        public override List<Point3d> Positions() =>
            (from j in Enumerable.Range(0, Ny) from i in Enumerable.Range(0, Nx) select new Point3d((i - (Nx - 1) / 2.0) * Dx, (j - (Ny - 1) / 2.0) * Dy, 0)).ToList();
    }
}

namespace Autodesk.AdvanceSteel.Contours
{
    public class Hole
    {
        public enum eHoleType { kRound, kSlotted, kExtOneBoltSlip, kExtTwoBoltSlip, kExtOneBoltCenter, kExtOneBoltSide, kExtTwoBoltFix,
            extRoundHole, extRoundRefHole, extAngularRefHole, extCountersunkHole, extSlottedHole, extSquareHole, extSquareRefHole }
        public Hole(double diameter) { Diameter = diameter; }
        protected Hole(eHoleType type) { Type = type; }
        public eHoleType Type { get; protected set; } = eHoleType.kRound;
        public double Diameter { get; set; }
    }

    public class ExtendedHole : Hole
    {
        public ExtendedHole(eHoleType type) : base(type) { }
        public double Alpha_e { get; set; }
        public double SunkDepth { get; set; }
        public double HeadDiameter { get; set; }
        public bool IsTappingRight { get; set; }
    }

    public class SlottedHole : Hole
    {
        public enum eDirection { SLOT, SLOT2D }
        public SlottedHole(double diameter, double slotLength, eDirection direction = eDirection.SLOT) : base(eHoleType.kSlotted)
        {
            Diameter = diameter; SlotLength = slotLength; SlotDirection = direction;
        }

        public double SlotLength { get; set; }
        public eDirection SlotDirection { get; set; }
    }
}

namespace Autodesk.AdvanceSteel.Connection
{
    using Autodesk.AdvanceSteel.ConstructionTypes;

    /// <summary>Holes arranged on an element.</summary>
    public class ConnectionHoleFeature : FeatureObject
    {
        public Arranger Arranger { get; set; } = new Arranger();
        public Hole Hole { get; set; } = new Hole(0);
        public double Depth => Owner is Plate p ? p.Thickness : 0;
        public override eObjectType Type() => eObjectType.kBoltHoleFeature;

        /// <summary>The hole centres in world coordinates.</summary>
        public void GetElementOrigins(out Point3d[] points) => points = Arranger.Positions().Select(p => p.TransformBy(CS)).ToArray();
    }

    public class ConnectionHolePlate : ConnectionHoleFeature
    {
        public ConnectionHolePlate(Plate plate, Matrix3d cs) { CS = cs; }
    }

    public class ConnectionHoleBeam : ConnectionHoleFeature
    {
        public ConnectionHoleBeam(Beam beam, Matrix3d cs, Beam.eEnd end) { CS = cs; }
    }
}

namespace Autodesk.AdvanceSteel.Modelling
{
    using Autodesk.AdvanceSteel.ConstructionTypes;

    /// <summary>A straight beam from the origin of its start system to the origin of its end system.</summary>
    public class Beam : AtomicElement
    {
        public enum eEnd { kStart, kEnd, kEndStart }

        public Beam() { }
        public Beam(Point3d start, Point3d end, Vector3d normal) => SetAxis(start, end, normal);

        /// <summary>Lays the beam from start to end, the z of its systems along the normal's part across it.</summary>
        internal void SetAxis(Point3d start, Point3d end, Vector3d normal)
        {
            var x = (end - start).Normalize();
            var z = (normal - x * normal.DotProduct(x)).Normalize();
            PhysCSStart = new Matrix3d().SetCoordSystem(start, x, z.CrossProduct(x), z);
            PhysCSEnd = new Matrix3d().SetCoordSystem(end, x, z.CrossProduct(x), z);
        }

        public Matrix3d PhysCSStart { get; set; } = new Matrix3d();
        public Matrix3d PhysCSEnd { get; set; } = new Matrix3d();
        /// <summary>The system line's start: the physical one, as nothing sets it apart here.</summary>
        public Matrix3d SysCSStart => new Matrix3d(PhysCSStart);
        public GeomRefAxis RefAxis { get; set; }
        public Vector2d Offsets { get; set; } = new Vector2d();
        public bool IsCrossSectionMirrored { get; set; }
        public double StartOffset { get; set; }
        public double EndOffset { get; set; }
        public string Material { get; set; }
        public ProfileType Profile { get; set; } = new ProfileType();

        public Point3d GetPointAtStart() => PhysCSStart.Origin;
        public Point3d GetPointAtEnd() => PhysCSEnd.Origin;
        public ProfileType GetProfType() => Profile;
        public void GetLengthOffset(out double start, out double end) { start = StartOffset; end = EndOffset; }

        /// <summary>The beam's coordinate system moved along the axis to the point nearest to the given one.</summary>
        public Matrix3d GetCSAtPoint(Point3d p)
        {
            var axis = new LineSeg3d(GetPointAtStart(), GetPointAtEnd());
            var m = new Matrix3d(PhysCSStart);
            m.GetCoordSystem(out _, out var x, out var y, out var z);
            return m.SetCoordSystem(axis.GetClosestPointTo(p), x, y, z);
        }

        public void GetSystemlineCurve(ref Curve3d curve, bool withOffsets, bool extended) => curve = new LineSeg3d(GetPointAtStart(), GetPointAtEnd());
    }

    /// <summary>A beam made of a folded cross section.</summary>
    public class UnfoldedStraightBeam : Beam
    {
        Polyline3d _section;

        public UnfoldedStraightBeam(Polyline3d section, Point3d start, Point3d end, Vector3d normal, double thickness, double portioning)
            : base(start, end, normal)
        {
            _section = new Polyline3d(section);
            Thickness = thickness;
            Portioning = portioning;
            Profile = new ProfileType { Type = ProfileType.eProfType.kUnfoldedProfile };
        }

        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public void GetCrossSection(out Polyline3d section) => section = new Polyline3d(_section);
        public void SetCrossSectionMirrored(bool mirrored, bool update) => IsCrossSectionMirrored = mirrored;
    }

    public class Plate : AtomicElement
    {
        Polyline3d _contour = new Polyline3d();

        public static Plate Create(Polyline3d contour)
        {
            var p = new Plate();
            p.SetOuterContour(contour, out _, out _);
            p.WriteToDb();
            return p;
        }

        public double Thickness { get; set; } = 10;
        /// <summary>Where the body lies from the contour along the normal; 1 for a new plate, whose contour is its reference.</summary>
        public double Portioning { get; set; } = 1;
        public Vector3d PlateNormal => _contour.Normal;

        public Polyline3d GetOuterContour(Matrix3d transform, bool withFeatures, bool unused = false, eBodyContext context = eBodyContext.kNormal)
        {
            var c = new Polyline3d(_contour);
            c.TransformBy(transform);
            return c;
        }

        /// <summary>Replaces the contour; no separate contour objects are kept here, so none is new or old.</summary>
        public void SetOuterContour(Polyline3d contour, out IEnumerable<ObjectId> newIds, out IEnumerable<ObjectId> oldIds)
        {
            _contour = new Polyline3d(contour);
            newIds = new ObjectId[0];
            oldIds = new ObjectId[0];
        }

        public void UpdateDrivenConstruction() { }

        /// <summary>The centre of gravity of the contour and its length.</summary>
        public void GetBalancepoint(ref Point3d point, ref double length)
        {
            point = _contour.GravityCenter;
            length = _contour.GetLength();
        }
    }

    /// <summary>One plane part of a folded plate.</summary>
    public class PlateFold : Plate
    {
        /// <summary>A width x length rectangle about the point, in the plane.</summary>
        public PlateFold(Plane plane, Point3d center, double width, double length, double thickness)
        {
            var x = plane.Normal.GetPerpVector();
            var y = plane.Normal.CrossProduct(x);
            var c = center.OrthoProject(plane);
            var pts = new[] { c - x * (width / 2) - y * (length / 2), c + x * (width / 2) - y * (length / 2), c + x * (width / 2) + y * (length / 2), c - x * (width / 2) + y * (length / 2) };
            SetOuterContour(new Polyline3d(pts), out _, out _);
            Thickness = thickness;
        }

        public new int Id { get; internal set; }
        public FoldedPlate Parent { get; internal set; }
    }

    public class PlateFoldRelation : FilerObject
    {
        public PlateFold DriverPlate { get; internal set; }
        public PlateFold DrivenPlate { get; internal set; }
        public double Radius { get; set; }
        /// <summary>The bend: an arc about the fold line's middle.</summary>
        public CircArc3d GeomExtents { get; internal set; }
    }

    public class FoldedPlate : Plate
    {
        readonly List<PlateFold> _folds = new List<PlateFold>();
        readonly List<PlateFoldRelation> _relations = new List<PlateFoldRelation>();

        public FoldedPlate(Plane plane, Point3d center, double width, double length, double thickness)
        {
            Thickness = thickness;
            Add(new PlateFold(plane, center, width, length, thickness));
        }

        public PlateFold MainFold => _folds[0];
        public int MainFoldId => MainFold.Id;
        public PlateFold[] GetAllFolds() => _folds.ToArray();
        public PlateFoldRelation[] GetAllFoldRelations() => _relations.ToArray();
        void Add(PlateFold f) { f.Id = _folds.Count; f.Parent = this; _folds.Add(f); }

        /// <summary>Adds a fold, bent along the line from start to end off the fold nearest to that line.</summary>
        public void ExtendBy(PlateFold fold, int edgeIndex, Point3d start, Point3d end)
        {
            var mid = start + (end - start) * 0.5;
            var driver = _folds.OrderBy(f => f.GetOuterContour(new Matrix3d(), false).GetClosestPointTo(mid).DistanceTo(mid)).First();
            Add(fold);
            var axis = (end - start).Normalize();
            _relations.Add(new PlateFoldRelation
            {
                DriverPlate = driver, DrivenPlate = fold,
                GeomExtents = new CircArc3d(mid, axis, 0)
            });
        }
    }

    public class UserDefinedPoint : FilerObject { }

    /// <summary>What connects elements: bolts, anchors, welds.</summary>
    public class Connector : ConstructionElement
    {
        readonly List<FilerObject> _connected = new List<FilerObject>();
        public Matrix3d CS { get; private set; } = new Matrix3d();
        public AtomicElement.eAssemblyLocation AssemblyLocation { get; private set; }
        public Point3d CenterPoint => CS.Origin;
        public void SetCS(Matrix3d cs) => CS = new Matrix3d(cs);

        public void Connect(IEnumerable<FilerObject> objects, AtomicElement.eAssemblyLocation location)
        {
            AssemblyLocation = location;
            _connected.AddRange(objects.Where(o => o != null && !_connected.Contains(o)));
        }

        /// <summary>The connected objects still in the database, when they are connected at that location.</summary>
        public void GetConnectedObjects(out IEnumerable<ObjectId> ids, AtomicElement.eAssemblyLocation location) =>
            ids = location == AssemblyLocation ? _connected.Where(o => o.IsInDb).Select(o => o.Id).ToList() : new List<ObjectId>();
    }

    public class ScrewBoltPattern : Connector
    {
        public string Standard { get; set; }
        public string BoltAssembly { get; set; }
        public string Grade { get; set; }
        public double ScrewDiameter { get; set; }
        public double ScrewLength { get; set; }
        public Arranger.eArrangerType ArrangerType { get; set; } = Arranger.eArrangerType.RectArranger;
        public virtual void GetMidpoints(out Point3d[] points) => points = new[] { CenterPoint };
    }

    /// <summary>Nx x Ny bolts Dx and Dy apart about the centre, along the x and y axes of the system.</summary>
    public class CountableScrewBoltPattern : ScrewBoltPattern
    {
        public int Nx { get; set; } = 1;
        public int Ny { get; set; } = 1;
        public double Dx { get; set; }
        public double Dy { get; set; }
        public Vector3d XDirection => CS.AxisX;
        public Vector3d YDirection => CS.AxisY;
        public Point3d Center => CenterPoint;
        public double Length => (Nx - 1) * Dx;
        public double Height => (Ny - 1) * Dy;

        public override void GetMidpoints(out Point3d[] points) =>
            points = new RectangularArranger(new Matrix2d(), Dx, Dy, Nx, Ny).Positions().Select(p => p.TransformBy(CS)).ToArray();
    }

    public class FinitRectScrewBoltPattern : CountableScrewBoltPattern
    {
        /// <summary>The bolts in the rectangle of the two corners.</summary>
        public FinitRectScrewBoltPattern(Point3d corner1, Point3d corner2, Vector3d x, Vector3d y)
        {
            SetCS(new Matrix3d().SetCoordSystem(corner1 + (corner2 - corner1) * 0.5, x, y, x.CrossProduct(y)));
        }
    }

    public class CircleScrewBoltPattern : ScrewBoltPattern { }

    public class AnchorPattern : FinitRectScrewBoltPattern
    {
        public enum eOrientationType
        {
            kTypeA, kOrientTypeB, kOrientB, kOrientA1, kOrientA2, kOrientDC, kOrientUser,
            OT_StraightForward, OT_Outside_FromCenter, OT_Outside_ToCenter, OT_TowardsStraightForward, OT_TowardsLeft, OT_TowardsClockwise, OT_TowardsCounterClockwise
        }

        public AnchorPattern(Point3d corner1, Point3d corner2, Vector3d x, Vector3d y) : base(corner1, corner2, x, y) { }
        public eOrientationType OrientationType { get; set; }
    }

    public class WeldPattern : Connector
    {
        public enum eWeldType { kGroove, kFillet, kBevel, kSquare, kPlug, kSpot }
        public enum eWeldSurface { kFlat, kConvex, kConcave }
        public enum eSeamPosition { kFront }
        readonly Dictionary<eSeamPosition, eWeldType> _types = new Dictionary<eSeamPosition, eWeldType>();
        readonly Dictionary<eSeamPosition, eWeldSurface> _shapes = new Dictionary<eSeamPosition, eWeldSurface>();

        public string AdditionalData { get; set; }
        public double Thickness { get; set; }
        public eWeldType GetWeldType(eSeamPosition p) => _types.TryGetValue(p, out var t) ? t : eWeldType.kGroove;
        public void SetWeldType(eSeamPosition p, eWeldType t) => _types[p] = t;
        public eWeldSurface GetFaceShape(eSeamPosition p) => _shapes.TryGetValue(p, out var s) ? s : eWeldSurface.kFlat;
        public void SetFaceShape(eSeamPosition p, eWeldSurface s) => _shapes[p] = s;
    }

    public class WeldPoint : WeldPattern
    {
        public WeldPoint(Point3d origin, Vector3d x, Vector3d y) { SetCS(new Matrix3d().SetCoordSystem(origin, x, y, x.CrossProduct(y))); }
    }

    /// <summary>A cut of an element by a contour, with optional clips above and below.</summary>
    public class ContourNotch : FeatureObject
    {
        readonly Polyline3d _polygon;
        double? _upper, _lower;

        protected ContourNotch(Polyline3d polygon, Vector3d normal, Vector3d x)
        {
            _polygon = new Polyline3d(polygon);
            Normal = new Vector3d(normal).Normalize();
            CS = new Matrix3d().SetCoordSystem(polygon.VertexCount > 0 ? polygon.Vertices[0] : new Point3d(), x, Normal.CrossProduct(x), Normal);
        }

        public Vector3d Normal { get; }
        public double Gap { get; set; }
        public bool UseGap { get; set; }
        public Polyline3d GetPolygon() => new Polyline3d(_polygon);
        public void AddUpperClip(double d) => _upper = d;
        public void AddLowerClip(double d) => _lower = d;
        public double GetUpperClip() => _upper ?? 0;
        public double GetLowerClip() => _lower ?? 0;
        public eZClip ClipType => _upper.HasValue ? (_lower.HasValue ? eZClip.eBothClips : eZClip.eUpperClip) : (_lower.HasValue ? eZClip.eLowerClip : eZClip.eNoClip);
        public override eObjectType Type() => eObjectType.kCut;
    }

    public enum eZClip { eNoClip, eUpperClip, eLowerClip, eBothClips }

    public class BeamMultiContourNotch : ContourNotch
    {
        public BeamMultiContourNotch(Beam beam, Beam.eEnd end, Polyline3d polygon, Vector3d normal, Vector3d x) : base(polygon, normal, x) { }
    }

    public class PlateContourNotch : ContourNotch
    {
        public PlateContourNotch(Plate plate, int side, Polyline3d polygon, Vector3d normal, Vector3d x) : base(polygon, normal, x) { }
    }

    public class BeamNotch : FeatureObject
    {
        // kFilled / kScalloping are the older names of the rounded and reversed corners
        public enum eBeamNotchCornerType { kNothing, kRadius, kReverseRadius, kFilled = kRadius, kScalloping = kReverseRadius }
        public eBeamNotchCornerType CornerType { get; protected set; }
        public double CornerRadius { get; protected set; }
        public override eObjectType Type() => eObjectType.kBeamNotch;
    }

    public class BeamNotchEx : BeamNotch
    {
        public void SetCorner(eBeamNotchCornerType type, double radius) { CornerType = type; CornerRadius = radius; }
        public override eObjectType Type() => eObjectType.kBeamNotchEx;
    }

    /// <summary>A cut of a beam end by a plane.</summary>
    public class BeamShortening : FeatureObject
    {
        public Beam GetBeam() => Owner as Beam;
        public Beam.eEnd End { get; private set; }
        public double InsLength { get; private set; }
        public ShorteningRecipe Recipe { get; } = new ShorteningRecipe();
        public override eObjectType Type() => eObjectType.kBeamShortening;

        /// <summary>Sets the cutting plane; the cut end is the beam end nearer to it, the length is the part cut off.</summary>
        public void Set(Point3d origin, Vector3d normal)
        {
            var n = new Vector3d(normal).Normalize();
            var x = n.GetPerpVector();
            CS = new Matrix3d().SetCoordSystem(origin, x, n.CrossProduct(x), n);
            Recipe.Mat2WCS = new Matrix3d().SetCoordSystem(origin, n.CrossProduct(x), x, -n);
            var beam = GetBeam();
            if (beam == null) return;
            var plane = new Plane(origin, n);
            double ds = plane.DistanceTo(beam.GetPointAtStart()), de = plane.DistanceTo(beam.GetPointAtEnd());
            End = ds <= de ? Beam.eEnd.kStart : Beam.eEnd.kEnd;
            InsLength = Math.Min(ds, de);
        }

        public class ShorteningRecipe
        {
            public Matrix3d Mat2WCS { get; set; } = new Matrix3d();
        }
    }
}
