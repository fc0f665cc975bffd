/*
 * Converts a Revit wall foundation to and from a GARRONOFootingC exchange object. SetFromRevit
 * reads thickness, width, material, level and the host-wall link from a WallFoundation. It then
 * derives the start and end points and the bulge from the footing's geometry through
 * ComputePoints, and registers a rectangular section when no matching one exists. GetALDENORObject
 * writes these values into a new exchange object, converting feet to meters, and SetFromALDENOR
 * reads them back into feet. CreateToRevit rebuilds a WallFoundation on the Revit wall linked
 * through the stored wall id.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitFootingC : RevitObject
    {
#region Properties

        public string Role { get; set; }

        public string Name { get; set; }

        public string Standard { get; set; }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public double Thickness { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// Set only by CreateToRevit, as the footing width minus the host wall type's width: a 0.5
        /// footing on a 0.3 wall gives 0.2, in the same units as Width.
        /// </summary>
        public double BaseWidth { get; private set; }

        /// <summary>
        /// Exchange-model id of the host wall. SetFromRevit reads it from the storage table by the
        /// wall's UniqueId, and CreateToRevit uses it to find the Revit wall again.
        /// </summary>
        private int _aldenorWallId;

        /// <summary>
        /// Offset from the chord midpoint to the arc midpoint, already in meters, unlike StartPoint
        /// and EndPoint, which are kept in feet. It stays a zero vector for straight footings.
        /// </summary>
        private Vector3d _bulge;

#endregion

#region Constructor

        /// <summary>
        /// These defaults remain when Revit gives no thickness or width parameter. They are
        /// assigned as they are, without unit conversion.
        /// </summary>
        public RevitFootingC()
        {
            Name = string.Empty;
            Role = "Standard";
            Standard = string.Empty;
            StartPoint = new Point3d();
            EndPoint = new Point3d();
            Thickness = 0.2;
            Width = 0.5;
            _aldenorWallId = 0;
            _bulge = new Vector3d();
        }

#endregion

#region Public functions

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOFootingC garronoFootingC = new GARRONOFootingCClass();
            SetInfo(garronoFootingC);

            // When the level or its exchange level is missing, the folder uses a resource-string
            // fallback instead of a level name.
            LevelStructure levelStructure = RevitLevels.GetLevelByName(LevelId);
            string levelName = (levelStructure != null && levelStructure.ALDENORLevel != null) ? levelStructure.ALDENORLevel.Name : ResourceManager.GetString("R210");
            // The folder path is built as resource string, then level name, then project name,
            // separated by slashes.
            garronoFootingC.Folder = ResourceManager.GetString("R138") + "/" + levelName + "/" + model.ProjectName;

            // The section is looked up by Standard, Name and SyncType, the same keys SetFromRevit
            // exports under. If nothing is found, the exchange object is left without a Section.
            SectionStructure section = RevitSections.GetSectionFromRevitNames(Standard, Name, SyncType);
            if (section != null)
                garronoFootingC.Section = section.Section;

            garronoFootingC.WallID = _aldenorWallId;
            // Points are stored in feet and converted here, whereas _bulge is passed as-is because
            // ComputePoints already produced it in meters.
            garronoFootingC.CADStartPoint = StartPoint.FeetToMeter().ToGeometryPoint();
            garronoFootingC.CADEndPoint = EndPoint.FeetToMeter().ToGeometryPoint();
            garronoFootingC.CADBulge = _bulge.ToGeometryVector(); //m
            garronoFootingC.Role = Role;
            garronoFootingC.Name = Name;

            // The object is registered in the model before it is returned, so the caller holds the
            // same instance the model contains.
            model.AddObject(garronoFootingC);

            return garronoFootingC;
        }

        /// <summary>
        /// Returns false when the exchange object has no section, after the base fields have
        /// already been copied. Width and Thickness come from the section's WebWidth and WebHeight
        /// in meters, the keys CreateRectangularSection writes.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            GARRONOFootingC garronoFootingC = (GARRONOFootingC)garronoObject;
            if (garronoFootingC.Section == null)
                return false;

            Width = garronoFootingC.Section.get_DoubleParameter("WebWidth").MeterToFeet();
            Thickness = garronoFootingC.Section.get_DoubleParameter("WebHeight").MeterToFeet();
            _aldenorWallId = garronoFootingC.WallID;
            StartPoint = garronoFootingC.CADStartPoint.ToPoint3d().MeterToFeet();
            EndPoint = garronoFootingC.CADEndPoint.ToPoint3d().MeterToFeet();
            _bulge = garronoFootingC.CADBulge.ToVector3d(); //m
            Name = garronoFootingC.Name;

            return true;
        }

        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Reference reference)
        {
            base.SetFromRevit(doc, reference);

            Element element = doc.GetElement(reference);

            // Any element other than a WallFoundation is rejected, so the rest of the method can
            // cast without checks.
            if (!(element is WallFoundation))
                return false;

            WallFoundation footing = (WallFoundation)element;
            WallFoundationType footingType = (WallFoundationType)doc.GetElement(footing.GetTypeId());
            Parameter param = null;

            // Thickness comes from the foundation type, while width comes from the instance.
            // Either one keeps its previous value when its parameter is missing.
            if (footingType != null)
            {
                param = footingType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS);
                if (param != null)
                    Thickness = param.GetParameterValue<double>();
            }

            param = footing.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
            if (param != null)
                Width = param.GetParameterValue<double>();

            MaterialId = RevitMaterials.ExportMaterial(getMaterial(footing), element);

            Element wall = doc.GetElement(footing.WallId);

            // The level is taken from the host wall's first level, not from the footing itself.
            LevelId = RevitLevels.ExportLevel(RevitLevels.GetLevels(wall).FirstOrDefault());

            // Must run after Width is read, because ComputeSectionPoints compares outline edge
            // lengths against Width.
            ComputePoints(footing);

            // Without a type, the standard name encodes the size in meters. A width of 0.5 m and a
            // thickness of 0.2 m give "R0.5x0.2", formatted by ToString.
            if (footingType != null)
                Standard = footingType.Name;
            else
                Standard = "R" + Width.FeetToMeter().ToString() + "x" + Thickness.FeetToMeter().ToString();

            Name = footing.Name;

            // The stored exchange id is resolved from the wall's UniqueId so that CreateToRevit
            // can later find the wall through RevitWallFoundationLink.
            _aldenorWallId = StorageTableUtils.GetValue(wall.UniqueId);

            SectionStructure newSection = RevitSections.GetSectionFromRevitNames(Standard, Name, SyncType);

            // When no section matches Standard, Name and SyncType, a rectangular one is built from
            // the current Width and Thickness and exported under those same names. A later
            // GetALDENORObject lookup can then find it.
            if (newSection == null || newSection.Section == null)
            {
                newSection = new SectionStructure()
                {
                    Section = CreateRectangularSection(),
                    FamilyName = Standard,
                    SymbolName = Name,
                    ProfileInfo = null,
                    SectionType = SyncType
                };

                RevitSections.ExportSection(newSection);
            }

            return true;
        }

        /// <summary>
        /// Returns null when the linked wall is not found, when no type is obtained, or when any
        /// step throws.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            WallFoundation foundation = null;

            try
            {
                Document doc = RevitLinkUtils.getActiveDocument(app);
                Wall wall = RevitWallFoundationLink.GetLink(_aldenorWallId);

                if (wall != null )
                {
                    Parameter param = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                    // BaseWidth is set before the symbol lookup, which receives this object.
                    BaseWidth = Width - param.GetParameterValue<double>();

                    WallFoundationType footingType = RevitSymbols.GetOrCreateSymbol<WallFoundationType>(app, this);
                    if (footingType != null)
                        foundation = WallFoundation.Create(doc, footingType.Id, wall.Id);
                }
            }
            catch (Exception ex)
            { }

            return foundation;
        }

        /// <summary>
        /// Used as the section type both when looking up sections and when exporting a new one.
        /// </summary>
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.FootingC; }
        }

        /// <summary>
        /// Reads the material from the footing's type element and returns null when that type
        /// cannot be found.
        /// </summary>
        private Material getMaterial(WallFoundation footing)
        {
            Document doc = footing.Document;
            Element element = doc.GetElement(footing.GetTypeId());

            if (element == null)
                return null;

            return RevitMaterials.GetMaterial(doc, new Reference(element));
        }

        /// <summary>
        /// Compute start and end points for some specific cases.
        /// Also compute bulge.
        /// </summary>
        private void ComputePoints(WallFoundation footing)
        {
            //Start the calculation of footing points.
            try
            {
                Autodesk.Revit.DB.Options options = new Options();
                options.ComputeReferences = true;
                // Only the first solid of the footing geometry is examined. With no solid, the
                // points and bulge are left unchanged.
                Solid foundationSolid = ((Autodesk.Revit.DB.Element)footing).get_Geometry(options).OfType<Solid>().FirstOrDefault();
                if (foundationSolid != null)
                {
                    //Get top face (always created by Revit). If not then foundation is not created.
                    PlanarFace topFace = foundationSolid.GetPlanarFace(XYZ.BasisZ, 0.01);

                    bool isDefaultFooting = false;

                    if (topFace != null)
                    {
                        //Get the wall from which the foundation is created.
                        Wall wall = (Wall)footing.Document.GetElement(footing.WallId);
                        if (wall != null)
                        {
                            // Default path: the footing axis is the host wall's location curve,
                            // projected onto the wall's bottom face, which is where the footing
                            // top lies.
                            isDefaultFooting = true;

                            //Center wall axis is the start and end points of the analytical wall.
                            Autodesk.Revit.DB.LocationCurve curveLocation = wall.Location as Autodesk.Revit.DB.LocationCurve;
                            StartPoint = curveLocation.Curve.GetCurveEndPoint(0).ToPoint3d();
                            EndPoint = curveLocation.Curve.GetCurveEndPoint(1).ToPoint3d();

                            Autodesk.AdvanceSteel.Geometry.Plane computeInPlane = new Autodesk.AdvanceSteel.Geometry.Plane();

                            //Foundations bottom face should be the looked for plane.
                            Solid wallSolid = wall.get_Geometry(options).OfType<Solid>().FirstOrDefault();
                            bool wallGeometryAccessed = false;
                            if (wallSolid != null)
                            {
                                PlanarFace bottomFace = wallSolid.GetPlanarFace(-XYZ.BasisZ, 0.01);
                                if (bottomFace != null)
                                {
                                    BoundingBoxUV bounding = bottomFace.GetBoundingBox();
                                    // The normal is evaluated at the centre of the face's UV
                                    // bounding box, and the plane passes through the face origin.
                                    UV middle = bounding.Min + 0.5 * (bounding.Max - bounding.Min);
                                    XYZ normal = bottomFace.ComputeNormal(middle);
                                    computeInPlane = new Autodesk.AdvanceSteel.Geometry.Plane(bottomFace.Origin.ToPoint3d(), normal.ToVector3d());
                                    wallGeometryAccessed = true;
                                }
                            }

                            //If wall solid couldn't be found, try with top footing plane.
                            if (!wallGeometryAccessed)
                            {
                                BoundingBoxUV bounding = topFace.GetBoundingBox();
                                UV middle = bounding.Min + 0.5 * (bounding.Max - bounding.Min);
                                XYZ normal = topFace.ComputeNormal(middle);
                                computeInPlane = new Autodesk.AdvanceSteel.Geometry.Plane(topFace.Origin.ToPoint3d(), normal.ToVector3d());
                            }

                            // Projection drops the wall-axis endpoints onto the plane. For a
                            // horizontal plane at z=0, an axis at z=10 ft ends up at z=0.
                            StartPoint = computeInPlane.GetClosestPointTo(StartPoint);
                            EndPoint = computeInPlane.GetClosestPointTo(EndPoint);

                            //Find bulge.
                            if (curveLocation.Curve is Autodesk.Revit.DB.Arc)
                            {
                                Point3d middlePoint = new Point3d();
                                Point3d middlePointOnFoundation = new Point3d();

                                //Bulge point should be a middle point of curved wall.
                                middlePoint = new Point3d(curveLocation.Curve.Evaluate(0.5, true).ToPoint3d());
                                middlePoint = computeInPlane.GetClosestPointTo(middlePoint);
                                middlePoint = middlePoint.FeetToMeter();

                                middlePointOnFoundation = new Point3d(0.5 * (StartPoint.x + EndPoint.x), 0.5 * (StartPoint.y + EndPoint.y), 0.5 * (StartPoint.z + EndPoint.z));
                                middlePointOnFoundation = middlePointOnFoundation.FeetToMeter();

                                _bulge = middlePoint.Subtract(middlePointOnFoundation);
                            }
                        }

                        //If we got some other situation where we have loop.
                        if (!isDefaultFooting && topFace.EdgeLoops.Size > 0)
                        {
                            EdgeArray edgeArray = topFace.EdgeLoops[0];
                            CurveArray array = new CurveArray();

                            foreach (Edge edge in edgeArray)
                            {
                                array.Append(edge.AsCurveFollowingFace(topFace));
                            }

                            Polyline3d polyline = array.ToPolyline();
                            ComputeSectionPoints(polyline, footing);
                            _bulge = ComputeBulge(polyline);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Compute section points
        /// </summary>
        private void ComputeSectionPoints(Polyline3d poly, WallFoundation footing)
        {
            // Treats the first four vertices as outline corners and finds which pair of opposite
            // sides is the width side. The axis then joins the midpoints of those sides. For
            // p1(0,0), p2(0,0.5), p3(10,0.5), p4(10,0) with Width 0.5, p1p2 equals Width, so the
            // start is (0,0.25) and the end is (10,0.25).
            if (poly.VertexCount >= 4)
            {
                Point3d p1 = poly.Vertices[0];
                Point3d p2 = poly.Vertices[1];
                Point3d p3 = poly.Vertices[2];
                Point3d p4 = poly.Vertices[3];

                Vector3d v1 = new Vector3d();
                Vector3d v2 = new Vector3d();

                //Compute distances
                double p1p2 = p1.DistanceTo(p2);
                double p2p3 = p2.DistanceTo(p3);

                // invertDirection stays true when p1p2 equals Width, or when neither side equals
                // Width and p1p2 is not longer than p2p3. Otherwise the short sides are taken as
                // p2p3 and p1p4.
                bool invertDirection = true;
                //Compute alignment of sides.
                if (!RevitLinkUtils.ISEQUAL(p1p2, Width))
                {
                    if (!RevitLinkUtils.ISEQUAL(p2p3, Width))
                    {
                        if (p1p2 > p2p3)
                        {
                            invertDirection = false;
                        }
                    }
                    else
                        invertDirection = false;
                }

                if (invertDirection)
                {
                    v1 = p1.Subtract(p2);
                    v2 = p4.Subtract(p3);
                    StartPoint = new Point3d(p2);
                    EndPoint = new Point3d(p3);
                }
                else
                {
                    v1 = p3.Subtract(p2);
                    v2 = p4.Subtract(p1);
                    StartPoint = new Point3d(p2);
                    EndPoint = new Point3d(p1);
                }

                v1.Normalize();
                v2.Normalize();

                // The offset is half of Width, not half of the measured side, so the points sit at
                // side midpoints only when that side length equals Width.
                v1 *= (Width / 2.0);
                v2 *= (Width / 2.0);

                StartPoint.Add(v1);
                EndPoint.Add(v2);
            }

            // When the footing has an analytical curve, it overrides the outline-derived points
            // and only refines them.
            Curve analyticalCurve = footing.GetAnalyticalCurve();

            if (analyticalCurve != null)
            {
                //Calculate
                if (analyticalCurve is Autodesk.Revit.DB.Arc)
                {
                    // The arc runs through the analytical start, midpoint and end. If its radius
                    // differs from the distance between the analytical centre and StartPoint, the
                    // radius is replaced by that distance before the endpoints are read.
                    CircArc3d arc = new CircArc3d(analyticalCurve.GetCurveEndPoint(0).ToPoint3d(), analyticalCurve.Evaluate(0.5, true).ToPoint3d(), analyticalCurve.GetCurveEndPoint(1).ToPoint3d());

                    Autodesk.Revit.DB.Arc analyticalArc = (analyticalCurve as Autodesk.Revit.DB.Arc);
                    double distance = analyticalArc.Center.ToPoint3d().DistanceTo(StartPoint);
                    if (!RevitLinkUtils.ISEQUAL(distance, arc.Radius))
                        arc.Radius = distance;

                    StartPoint = arc.StartPoint;
                    EndPoint = arc.EndPoint;
                }
                else
                {
                    Vector3d analyticalDirection = StartPoint.Subtract(EndPoint);
                    // The plane contains the current axis and the outline normal. The analytical
                    // endpoints are projected onto it, then ordered to point the same way as the
                    // current axis.
                    Vector3d planeVector = analyticalDirection.CrossProduct(poly.Normal);

                    Autodesk.AdvanceSteel.Geometry.Plane computePlane = new Autodesk.AdvanceSteel.Geometry.Plane(StartPoint, planeVector);

                    Point3d foundationStart = analyticalCurve.GetCurveEndPoint(0).ToPoint3d();
                    Point3d foundationEnd = analyticalCurve.GetCurveEndPoint(1).ToPoint3d();

                    foundationStart = computePlane.GetClosestPointTo(foundationStart);
                    foundationEnd = computePlane.GetClosestPointTo(foundationEnd);

                    Vector3d foundationDirection = foundationStart.Subtract(foundationEnd);
                    if (analyticalDirection.IsCodirectionalTo(foundationDirection))
                    {
                        StartPoint = new Point3d(foundationStart);
                        EndPoint = new Point3d(foundationEnd);
                    }
                    else
                    {
                        StartPoint = new Point3d(foundationEnd);
                        EndPoint = new Point3d(foundationStart);
                    }
                }
            }
        }

        /// <summary>
        /// Compute bulge using polyline and section points.
        /// </summary>
        private Vector3d ComputeBulge(Polyline3d poly)
        {
            // Stays a zero vector unless the outline contains a LineStart vertex and the
            // intersection yields exactly two points. The loop stops after the first intersection
            // hit either way.
            Vector3d bulgeVector = new Vector3d();
            Tol tolerance = new Tol(1e-5, 1e-5);

            for (int i = 0; i < poly.VertexCount; i++)
            {
                if (poly.VertexInformation[i].Type == VertexInfo.VertexInfoType.LineStart)
                {
                    // The test line starts at the chord midpoint and runs perpendicular to the
                    // chord, within the outline's plane.
                    Vector3d startline = StartPoint.Subtract(EndPoint).Normalize();

                    Vector3d startDirection = startline.CrossProduct(poly.Normal);

                    Point3d startPoint = new Point3d(EndPoint);

                    startline *= (StartPoint.DistanceTo(EndPoint) / 2.0);
                    startPoint.Add(startline);

                    Autodesk.AdvanceSteel.Geometry.Line3d startBulgeLine = new Line3d(startPoint, startDirection);
                    Point3d[] intersectPoints;

                    if (poly.GetCompositeCurve3d().IntersectWith(startBulgeLine, out intersectPoints, tolerance))
                    {
                        if (intersectPoints.Length == 2)
                        {
                            // The midpoint of the two outline crossings marks the middle of the
                            // curved footing. The bulge is that point minus the chord midpoint,
                            // scaled to meters.
                            Vector3d endline = intersectPoints[0].Subtract(intersectPoints[1]).Normalize();
                            endline *= (intersectPoints[0].DistanceTo(intersectPoints[1]) / 2.0);

                            Point3d endPoint = new Point3d(intersectPoints[1]);
                            endPoint.Add(endline);

                            bulgeVector = endPoint.Subtract(startPoint);
                            bulgeVector = bulgeVector.Normalize();
                            bulgeVector *= endPoint.DistanceTo(startPoint).FeetToMeter();
                        }
                        break;
                    }
                }
            }
            return bulgeVector;
        }

        private ADVANCEEXCHANGEMODELLib21.GARRONOSection CreateRectangularSection()
        {
            // The profile is a rectangle centred on the origin in the YZ plane, with width along Y
            // and thickness along Z. A 0.5 m by 0.2 m footing gives corners at Y ±0.25 and Z ±0.1.
            ADVANCEEXCHANGEMODELLib21.GARRONOSection rectSection = new ADVANCEEXCHANGEMODELLib21.GARRONOSectionClass();
            rectSection.Name = Name;
            rectSection.Standard = Standard;
            rectSection.Class = "R";
            // WebWidth and WebHeight are stored in meters, and SetFromALDENOR reads them back by
            // the same keys.
            rectSection.put_DoubleParameter("WebWidth", Width.FeetToMeter());
            rectSection.put_DoubleParameter("WebHeight", Thickness.FeetToMeter());

            double halfWidth = 0.5 * Width.FeetToMeter();
            double halfHeight = 0.5 * Thickness.FeetToMeter();

            rectSection.AddPoint(new XYZ(0.0, -halfWidth, halfHeight).ToGeometryPoint());
            rectSection.AddPoint(new XYZ(0.0, -halfWidth, -halfHeight).ToGeometryPoint());
            rectSection.AddPoint(new XYZ(0.0, halfWidth, -halfHeight).ToGeometryPoint());
            rectSection.AddPoint(new XYZ(0.0, halfWidth, halfHeight).ToGeometryPoint());

            // One zero bulge per corner makes all four sides straight.
            rectSection.AddBulge(0.0);
            rectSection.AddBulge(0.0);
            rectSection.AddBulge(0.0);
            rectSection.AddBulge(0.0);

            rectSection.Family = ADVANCEEXCHANGEMODELLib21.eSectionFamily.GARRONO_Rectangle;
            rectSection.put_IntParameter("ApplicationPrefix", 4);

            return rectSection;
        }
#endregion
    }
}
