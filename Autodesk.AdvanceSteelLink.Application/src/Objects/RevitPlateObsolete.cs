/*
 * Converts a steel plate between a Revit element and the GARRONO/ALDENOR exchange object model, in
 * both directions. On import, SetFromALDENOR turns exchange meters into millimetres and builds the
 * plate frame (_CS), the outer contour, the cut-out contours and the holes. It decides whether the
 * outline can be an adaptive component and keeps the raw exchange data in _plateData;
 * CreateToRevit then either places adaptive families with void cuts or builds an extrusion family
 * on the fly. On export, SetFromRevit reads placement points or stored data plus cutting voids,
 * and GetALDENORObject writes them back in meters. The fields are shared state, and _normal and
 * _offset must be set before _CS, which the contour and hole builders read.
 * ConvertOldPlateToASPlate replaces an existing element by deleting it and importing it again.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using ADVANCEEXCHANGEMODELLib21;
using ExtensionMethods = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    /// <summary>
    /// .NET class to describe a Plate from Revit, so it can be converted to be transfered via ALDENOR
    /// </summary>
    public class RevitPlateObsolete : RevitObject
    {
        /// <summary>
        /// plate Revit Family imperial template name
        /// </summary>
        public const string ImperialFamilyTemplate = "Structural Framing - Complex and Trusses.rft";

        /// <summary>
        /// plate Revit Family name, starting first part
        /// </summary>
        public const string FamilyPlate = "plate_";

        /// <summary>
        /// holes Revit Family name, starting first part
        /// </summary>
        public const string FamilyFeature = "void_";

        /// <summary>
        /// plate Revit Family thickness parameter
        /// </summary>
        public const string ParamThickness = "thickness";

        /// <summary>
        /// plate Revit Family material parameter
        /// </summary>
        public const string ParamMaterial = "Structural Material";

        /// <summary>
        /// hole Revit Family name
        /// </summary>
        public const string HoleFamilyName = "hole";

        /// <summary>
        /// hole Revit Family radius parameter
        /// </summary>
        public const string ParamHoleRadius = "radius";

        /// <summary>
        /// plate extensible storage schema name
        /// </summary>
        public const string PlateSchemaName = "ASPlate";

        #region Fields
        /// <summary>
        /// plate thickness
        /// </summary>
        private double _thickness = 10.0;

        /// <summary>
        /// plate offset
        /// </summary>
        private double _offset = 0.0;

        /// <summary>
        /// plate id
        /// </summary>
        private long _id;

        /// <summary>
        /// flags that it is an AdaptiveComponent
        /// </summary>
        private bool _isAdaptive;

        /// <summary>
        /// plate normal
        /// </summary>
        private Vector3d _normal = new Vector3d();

        /// <summary>
        /// plate coordinate system
        /// </summary>
        private Matrix3d _CS = new Matrix3d();

        /// <summary>
        /// plate outerContour
        /// </summary>
        private Polyline3d _outerContour = new Polyline3d();

        /// <summary>
        /// plate innerContours
        /// </summary>
        private List<Polyline3d> _innerContours  = new List<Polyline3d>();

        /// <summary>
        /// plate features
        /// </summary>
        private List<RevitCutOut> _features = new List<RevitCutOut>();

        /// <summary>
        /// plate holes
        /// </summary>
        private List<RevitHole> _holes = new List<RevitHole>();

        /// <summary>
        /// plate extensible storage data
        /// </summary>
        private ExensibleStoragePlateData _plateData = null;
        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public RevitPlateObsolete() : base()
        {
            // A plate built here and never filled counts as adaptive, so GetALDENORObject writes
            // its own contour fields instead of reading _plateData, which stays null until
            // SetFromALDENOR or SetFromRevit fills it.
            _id = 0;
            _plateData = null;
            _isAdaptive = true;
        }

        /// <summary>
        /// Retrives the ALDENOR Plate element
        /// </summary>
        /// <param name="model">the model where to include the plate</param>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            // The plate object is created before the null check, so a caller with no model gets an
            // empty plate that has not been added to any model.
            GARRONOPlate aldenorPlate = new GARRONOPlateClass();

            if (model == null)
            {
                return aldenorPlate;
            }

            // The adaptive branch writes the plate from the fields. The offset is divided from
            // millimetres into meters, and the contour vertices go through MMToMeter, because the
            // exchange model works in meters.
            if (_isAdaptive)
            {
                aldenorPlate.Thickness = _thickness;
                aldenorPlate.Normal = _normal.ToGeometryVector();
                aldenorPlate.Offset = _offset / ExtensionMethods.METER_2_MILLIMETER;
                // Vertex i is paired with vertex (i + 1) modulo the count, so the last edge closes
                // the loop; with 4 vertices, edge 3 runs from vertex 3 back to vertex 0. Each
                // point is followed by the bulge of the segment it starts, which keeps the point
                // and bulge lists index-aligned.
                for (int i = 0; i < _outerContour.VertexCount; ++i)
                {
                    Point3d pt1 = _outerContour.Vertices[i];
                    Point3d pt2 = _outerContour.Vertices[(i + 1) % _outerContour.VertexCount];

                    double bulge = ExtensionMethods.GetBulge(_outerContour.VertexInformation[i], pt1, pt2, _normal);
                    aldenorPlate.AddPoint(pt1.MMToMeter().ToGeometryPoint());
                    aldenorPlate.AddBulge(bulge);
                }
            }
            else
            {
                // Non-adaptive plates are rebuilt from extensible storage. This needs _plateData,
                // and SetFromRevit returns false before reaching this point when that data is
                // missing.
                FillALDENORPlateFromExtensibleStorage(ref aldenorPlate, ref model);
            }

            MaterialStructure mat = RevitMaterials.GetByKey(MaterialId);
            if (mat != null)
            {
                aldenorPlate.Material = mat.ALDENORMaterial;
            }

            // The frame is taken from the plate's first two points, so it must be computed after
            // those points are added. Its inverse maps global coordinates into plate-local ones,
            // which is how cut-out frames and hole origins are stored relative to the plate.
            _CS = GetPlateCS(aldenorPlate, false);
            Matrix3d invertCS = _CS.GetInverse();

            foreach (RevitCutOut revitFeature in _features)
            {
                GARRONOContour aldenorCutOut = GetGARRONOContourFromFeature(revitFeature);
                if (aldenorCutOut != null)
                {
                    // The contour points are already local to the cut-out's own frame (see
                    // GetGARRONOContourFromFeature), so only that frame is moved into the plate
                    // frame.
                    aldenorCutOut.CoordinateSystem = aldenorCutOut.CoordinateSystem.TransformBy(invertCS);
                    aldenorCutOut.SetALDENORId(model);
                    model.AddObject(aldenorCutOut);
                    aldenorPlate.AddCutOut(aldenorCutOut);
                }
            }

            foreach (RevitHole revitHole in _holes)
            {
                GARRONOHole aldenorHole = GetGARRONOHoleFromRvtHole(revitHole);
                if (aldenorHole != null)
                {
                    // The hole origin is converted from feet to meters and then moved into the
                    // plate frame. The id is assigned from the model before the hole is added to
                    // it.
                    var origPt = aldenorHole.CoordinateSystem.Origin.ToPoint3d().FeetToMeter();
                    origPt.TransformBy(invertCS);
                    aldenorHole.CoordinateSystem.Origin = origPt.ToGeometryPoint();
                    aldenorHole.SetALDENORId(model);
                    model.AddObject(aldenorHole);
                    aldenorPlate.AddHole(aldenorHole);
                }
            }

            // The plate goes into the model last, after every cut-out and hole it references has
            // been added.
            model.AddObject(aldenorPlate);

            return aldenorPlate;
        }

        /// <summary>
        /// converts a Revit plate to a ALDENOR plate
        /// </summary>
        /// <param name="garronoObject">the ALDENOR member to be converted</param>
        /// <returns></returns>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            // The order matters here. _normal and _offset must exist before GetPlateCS, which
            // builds its axes from _normal, and before GetAugPolygonFromALDENORElement, which
            // projects onto a plane through the _CS origin.
            base.SetFromALDENOR(garronoObject);
            IGREXPlate plate = (IGREXPlate)garronoObject;
            _id = plate.ID;
            _thickness = plate.Thickness.MeterToMM();
            _offset = plate.Offset.MeterToMM();
            _normal = plate.Normal.ToVector3d();

            // The frame is shifted along the normal by the offset in millimetres; with normal
            // (0,0,1) and offset 20, the origin moves +20 mm in Z. SetFromRevit applies the
            // opposite shift when it reads the plate back.
            Matrix3d trsMatrixMM = Matrix3d.GetTranslation(_normal * _offset);

            _CS = GetPlateCS(garronoObject as IGREXPlate, true);
            _CS = _CS.TransformBy(trsMatrixMM);
            _outerContour = GetAugPolygonFromALDENORElement(garronoObject);

            long numCutouts = plate.NbOfCutOuts;
            // Only cut-outs that are GARRONOContour become features; any other cut-out kind is
            // passed over.
            for (int j = 0; j < numCutouts; j++)
            {
                IGREXCutOut cutOut = plate.get_CutOut(j);
                if (cutOut is GARRONOContour contour)
                {
                    Polyline3d feature = GetAugPolygonFromALDENORElement(contour);
                    RevitCutOut revitCutOut = new RevitCutOut();
                    revitCutOut.Contour = feature;
                    _features.Add(revitCutOut);
                }
            }

            // GetHoles fills _holes and also adds one circular contour per hole location to
            // _features, so the extrusion path can cut the holes as profile openings.
            GetHoles(plate);

            // Adaptivity is judged from the outer contour alone: at most 10 vertices and no arcs.
            // The raw exchange data is then kept so that CreateToRevit can attach it to the
            // element.
            _isAdaptive = CanCreateContour(_outerContour);
            FillExtensibleStorageData(plate);

            return true;
        }

        /// <summary>
        /// reads all the plate data based on the Revit Reference of the plate
        /// </summary>
        /// <param name="doc">the Revit document where the plate is</param>
        /// <param name="reference">the Revit plate reference</param>
        /// <returns></returns>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var refElement = doc.GetElement(reference);
            if (refElement == null) { return false; }

            // Adaptivity is checked before reading storage because a non-adaptive plate is an
            // extrusion with no readable placement points, so without stored data it cannot be
            // exported.
            _isAdaptive = IsAdaptiveComponent(refElement);

            ReadDataFromExtensibleStorage(refElement);
            if (!_isAdaptive && _plateData == null) { return false; }

            if (_isAdaptive)
            {
                // The contour comes from the adaptive placement points in millimetres, and its
                // normal becomes the plate normal.
                if (!GetGeometryFromAdaptiveComponent(refElement, ref _outerContour)) { return false; }
                _normal = _outerContour.Normal;
                var thicknessParam = refElement.LookupParameter(RevitPlateObsolete.ParamThickness);
                _thickness = thicknessParam.GetParameterValue<double>().FeetToMeter();

                _offset = 0.0;
                if (_plateData != null)
                {
                    _offset = _plateData.Offset.MeterToMM();
                }

                // The stored offset is removed by moving the contour backwards along the normal;
                // with offset 20 mm and normal (0,0,1), every vertex drops 20 mm. This reverses
                // the shift applied in SetFromALDENOR.
                Matrix3d trsMatrixMM = Matrix3d.GetTranslation(_normal * -_offset);
                _outerContour.TransformBy(trsMatrixMM);
            }

            // Each void cutting the plate is first read as an adaptive contour.
            // GetGeometryFromAdaptiveComponent rejects the family named "hole", so round holes
            // fall through to GetHolesInformation.
            var unusedCutOuts = InstanceVoidCutUtils.GetCuttingVoidInstances(refElement);

            foreach (Autodesk.Revit.DB.ElementId cutOutId in unusedCutOuts)
            {
                Autodesk.Revit.DB.Element cutOutElem = RevitLinkUtils.GetElement(cutOutId, doc);
                if (cutOutElem != null)
                {
                    Polyline3d cutOutPoly = null;
                    // cutOutPoly starts as null and is replaced with a new Polyline3d inside the
                    // call.
                    if (GetGeometryFromAdaptiveComponent(cutOutElem, ref cutOutPoly))
                    {
                        RevitCutOut revitCutOut = new RevitCutOut();
                        revitCutOut.Contour = cutOutPoly;
                        _features.Add(revitCutOut);
                    }
                    else
                    {
                        RevitRoundHole revitHole = null;
                        if (GetHolesInformation(cutOutElem, ref revitHole))
                        {
                            _holes.Add(revitHole);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// writes the plate data to Revit document
        /// </summary>
        /// <param name="app">the Revit application</param>
        /// <param name="element">the Advance Steel Revit existing element</param>
        /// <returns></returns>
        public override Autodesk.Revit.DB.Element CreateToRevit(UIApplication app, Autodesk.Revit.DB.Element element)
        {
            // Any exception inside the try is swallowed, and whatever element was created before
            // it is returned, possibly null.
            Autodesk.Revit.DB.FamilyInstance rvtElementSlab = null;

            try
            {
                Document rvtDoc = app.getActiveDocument();
                // The path depends on _isAdaptive. It is a prebuilt adaptive family chosen by
                // vertex count, or the imperial framing template used to build an extrusion
                // family.
                string strFamilyTemplate = GetFamilyPath(app, _outerContour.VertexCount);

                if (_isAdaptive)
                {
                    // create family on the fly, get family symbol and create adaptive components
                    string familyName = FamilyPlate + _outerContour.VertexCount.ToString();
                    // The family name carries the vertex count, so a four-vertex outline loads
                    // "plate_4" and needs a family with four placement points.
                    Autodesk.Revit.DB.FamilySymbol symbol = RevitFamily.LoadFamily(rvtDoc, strFamilyTemplate, familyName);
                    if (symbol != null)
                    {
                        rvtElementSlab = CreateAdaptiveComponent(symbol, rvtDoc, _outerContour.Vertices);
                    }
                    if (rvtElementSlab != null)
                    {
                        var thicknessParam = rvtElementSlab.LookupParameter(RevitPlateObsolete.ParamThickness);
                        if (thicknessParam != null)
                        {
                            thicknessParam.Set(_thickness.MMToFeet());
                        }

                        DirectoryInfo dirInfo = Directory.GetParent(strFamilyTemplate);
                        // Cut-out voids are added only on the adaptive path; on the extrusion path
                        // the cut-outs are already openings in the extrusion profile.
                        AddFeatures(rvtDoc, dirInfo, symbol, ref rvtElementSlab);
                    }
                }
                else
                {
                    rvtElementSlab = CreatePlateOnTheFly(app, rvtDoc, strFamilyTemplate);
                }

                // Material, holes and storage are applied on both paths once an element exists.
                if (rvtElementSlab != null)
                {
                    MaterialStructure mat = RevitMaterials.GetByKey(MaterialId);
                    if (mat != null && mat.RevitMaterial != null)
                    {
                        var revitMat = rvtElementSlab.LookupParameter(RevitPlateObsolete.ParamMaterial);
                        if (revitMat != null)
                        {
                            ParameterUtils.SetParameterValue<ElementId>(ref revitMat, mat.RevitMaterial.Id);
                        }
                    }

                    // Round holes become separate hole void instances; this is the same for both
                    // paths.
                    AddAdaptiveHoles(rvtDoc, ref rvtElementSlab);

                    // add extensible storage
                    if (_plateData != null)
                    {
                        ExtensibleStoragePlateUtils structUtils = new ExtensibleStoragePlateUtils();
                        Schema plateSchema = structUtils.CreatePlateSchema(PlateSchemaName, _plateData);
                        if (plateSchema != null)
                        {
                            Entity plateEntity = structUtils.SavePlateData(plateSchema, _plateData);
                            if (rvtElementSlab != null && plateEntity != null)
                            {
                                rvtElementSlab.SetEntity(plateEntity);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return rvtElementSlab;
        }

        /// <summary>
        /// gets the sync type
        /// </summary>
        /// <returns></returns>
        public override SyncObjectType SyncType { get => SyncObjectType.Plate; }

        /// <summary>
        /// creates the plate extrusion in the family document
        /// </summary>
        /// <returns></returns>
        private Autodesk.Revit.DB.Element CreateExtrusion(UIApplication app, Autodesk.Revit.DB.Document doc)
        {
            // The lambda runs inside a transaction on the family document. The sketch plane goes
            // through the _CS origin, converted from millimetres to feet, and is perpendicular to
            // the plate normal.
            return TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R181"),
             new Func<Autodesk.Revit.DB.Extrusion>(() =>
             {
                 Autodesk.Revit.Creation.FamilyItemFactory factory = doc.FamilyCreate;
                 if (factory == null) { return null; }

                 Autodesk.Revit.DB.Extrusion extrusion = null;

                 _CS.GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z);

                 XYZ normal = _normal.ToXYZ();
                 XYZ revitOrigin = origin.MMToFeet().ToXYZ();
                 Autodesk.Revit.DB.Plane plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normal, revitOrigin);

                 SketchPlane skPlane = SketchPlane.Create(doc, plane);

                 if (skPlane != null)
                 {
                     // The outer profile is appended first and each feature profile after it, so
                     // the extra loops act as openings; feature profiles for which CreateProfile
                     // returned null are left out.
                     CurveArray profile = CreateProfile(doc, _outerContour);

                     CurveArrArray curves = new CurveArrArray();
                     curves.Append(profile);
                     for (int i = 0; i < _features.Count; i++)
                     {
                         CurveArray cutArray = CreateProfile(doc, _features[i].Contour);
                         if (cutArray != null)
                         {
                             curves.Append(cutArray);
                         }
                     }
                     try
                     {
                         // If the extrusion with openings fails, a second attempt uses the outer
                         // profile alone. The plate is then still created, but without its
                         // cut-outs.
                         extrusion = factory.NewExtrusion(true, curves, skPlane, _thickness.MMToFeet());
                     }
                     catch (Exception)
                     {
                     }

                     if (extrusion == null)
                     {
                         CurveArrArray curvesNews = new CurveArrArray();
                         curvesNews.Append(profile);

                         extrusion = factory.NewExtrusion(true, curvesNews, skPlane, _thickness.MMToFeet());
                     }
                 }

                 return extrusion;
             }), null);
        }

        /// <summary>
        /// Creates a CurveArray to constitute the profile for the plate
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="polygon"></param>
        /// <returns></returns>
        private CurveArray CreateProfile(Autodesk.Revit.DB.Document doc, Polyline3d polygon)
        {
            // Each vertex i gives one segment to vertex i + 1, wrapping at the end. Straight
            // segments pass only their two ends, and arcs also pass a midpoint, with every point
            // converted from millimetres to feet. Any exception returns null, which
            // CreateExtrusion treats as a profile to skip.
            CurveArray rvtArray = new CurveArray();
            try
            {
                for (int i = 0; i < polygon.VertexCount; i++)
                {
                    VertexInfo vtxInfo = polygon.VertexInformation[i];
                    Point3d pt1 = polygon.Vertices[i];
                    Point3d pt2 = polygon.Vertices[(i + 1) % polygon.VertexCount];

                    XYZ initialPt = pt1.ToXYZ();
                    XYZ finalPt = pt2.ToXYZ();

                    if (vtxInfo.Type == VertexInfo.VertexInfoType.line)
                    {
                        rvtArray.Append(RevitLinkUtils.CreateCurve(initialPt.MMToFeet(), finalPt.MMToFeet(), null));
                    }
                    else
                    {
                        // circle
                        Vector3d v = polygon.Vertices[i].Subtract(vtxInfo.Center);
                        Vector3d v1 = polygon.Vertices[(i + 1) % polygon.VertexCount].Subtract(vtxInfo.Center);

                        // The midpoint is found by rotating the start radius vector by half the
                        // swept angle about the arc normal. For a 90 degree arc, the start vector
                        // turns 45 degrees, and the centre plus that vector lies on the arc
                        // halfway along.
                        double ang = v.GetAngleTo(v1, vtxInfo.Normal) / 2.0;
                        v = v.RotateBy(ang, vtxInfo.Normal);
                        Point3d middlePoint = new Point3d(vtxInfo.Center);
                        middlePoint.Add(v);
                        var middle = middlePoint.ToXYZ();


                        rvtArray.Append(RevitLinkUtils.CreateCurve(initialPt.MMToFeet(), finalPt.MMToFeet(), middle.MMToFeet()));
                    }

                }
            }
            catch (System.Exception)
            {
                return null;
            }
            return rvtArray;
        }

        /// <summary>
        /// Retrives the polygon from the ALDENOR plate or contour
        /// </summary>
        /// <param name="garronoObject">the ALDENOR plate</param>
        /// <returns></returns>
        private Polyline3d GetAugPolygonFromALDENORElement(IGREXObject garronoObject)
        {
            Polyline3d poly = new Polyline3d();
            List<Point3d> ptLst = new List<Point3d>();
            List<VertexInfo> vtxInfo = new List<VertexInfo>();
            List<double> bulges = new List<double>();

            // The projection plane runs through the current _CS origin along _normal, so both must
            // already be set for the given plate.
            _CS.GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z);
            Autodesk.AdvanceSteel.Geometry.Plane plane = new Autodesk.AdvanceSteel.Geometry.Plane(origin, this._normal);

            if (garronoObject is GARRONOPlate aldenorPlate)
            {
                for (int i = 0; i < aldenorPlate.NbOfPoints; ++i)
                {
                    // Points are converted from meters to millimetres and projected along the
                    // normal onto the plate plane, so every vertex is coplanar even if the input
                    // drifts.
                    var pt = aldenorPlate.get_Point(i).ToPoint3d().MeterToMM();
                    pt = pt.Project(plane, this._normal);
                    ptLst.Add(pt);
                    bulges.Add(aldenorPlate.get_Bulge(i));
                }
            }
            else if (garronoObject is GARRONOContour contour)
            {
                // Contour points are local to the contour frame, which is relative to the plate.
                // Scaling that frame to millimetres and combining it with _CS maps local points to
                // global millimetres.
                Matrix3d contourCS = contour.CoordinateSystem.ToMatrix3d().MeterToMM();
                Matrix3d cs = _CS * contourCS;

                for (int i = 0; i < contour.NbOfPoints; ++i)
                {
                    Point3d pt = contour.get_Point(i).ToPoint3d().MeterToMM();
                    pt.TransformBy(cs);
                    pt = pt.Project(plane, _normal);
                    ptLst.Add(pt);
                    bulges.Add(contour.get_Bulge(i));
                }
            }

            for (int i = 0; i < bulges.Count; ++i)
            {
                double bulge = bulges[i];
                // A bulge within 1e-09 of zero gives a straight vertex. Any other bulge builds an
                // arc VertexInfo from point i to point i + 1 on the plate normal.
                if (bulge.ISEQUAL(0, 1e-09))
                {
                    vtxInfo.Add(new VertexInfo());
                    continue;
                }

                VertexInfo circle = new VertexInfo(ptLst[i], ptLst[(i + 1) % ptLst.Count], _normal, bulge, 0.2);
                vtxInfo.Add(circle);
            }

            poly.CreateFrom(ptLst.ToArray(), vtxInfo.ToArray(), true, true);
            return poly;
        }

        /// <summary>
        /// Store the holes as cutouts
        /// </summary>
        /// <param name="garronoPlate">the ALDENOR plate element</param>
        private void GetHoles(IGREXPlate garronoPlate)
        {
            // The plane is moved up by the thickness along the normal, so hole locations land on
            // the far face of the plate. With an origin at z = 0, thickness 10 and normal (0,0,1),
            // the plane sits at z = 10.
            _CS.GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z);
            var newOrigin = new Point3d(origin);
            newOrigin.Add(_normal * _thickness);
            Autodesk.AdvanceSteel.Geometry.Plane plane = new Autodesk.AdvanceSteel.Geometry.Plane(newOrigin, _normal);

            long numHoles = garronoPlate.NbOfHoles;
            for (int j = 0; j < numHoles; j++)
            {
                IGREXHole hole = garronoPlate.get_Hole(j);
                Matrix3d holeCS = hole.CoordinateSystem.ToMatrix3d();
                // Only the hole origin is scaled from meters to millimetres; the axes are
                // directions and stay as they are. The hole frame is then composed with the plate
                // frame.
                holeCS.GetCoordSystem(out origin, out x, out y, out z);
                holeCS.SetCoordSystem(origin.MeterToMM(), x, y, z);
                Matrix3d holeCSMM = _CS * holeCS;

                long nbLocations = hole.NbOfLocations;

                RevitRoundHole rvtHole = new RevitRoundHole();
                double diameter = hole.Diameter.MeterToMM();
                rvtHole.Diameter = diameter;
                rvtHole.CS = holeCSMM;

                for (int k = 0; k < nbLocations; k++)
                {
                    // Each location is mapped into global millimetres by the composed frame and
                    // then projected onto the plane.
                    Point3d pt = hole.get_Location(k).ToPoint3d().MeterToMM();
                    pt.TransformBy(holeCSMM);
                    pt = pt.Project(plane, _normal);

                    rvtHole.Locations.Add(pt);

                    // for new Element Instance Void Cut
                    var vec = _normal.GetPerpVector().Normalize();
                    vec *= diameter / 2.0;

                    Point3d pt1 = new Point3d(pt);
                    pt1.Add(vec);
                    pt1 = pt1.Project(plane, _normal);

                    Point3d pt2 = new Point3d(pt);
                    vec.Negate();
                    pt2.Add(vec);
                    pt2 = pt2.Project(plane, _normal);

                    VertexInfo mid = new VertexInfo(diameter / 2, pt, _normal);
                    var contour = new Polyline3d();
                    contour.Append(pt1, mid, false);
                    contour.Append(pt2, mid, false);

                    RevitCutOut cut = new RevitCutOut();
                    cut.Contour = contour;
                    _features.Add(cut);
                }
                // One RevitRoundHole is stored per exchange hole and holds every location, while a
                // separate circular feature was added for each location.
                _holes.Add(rvtHole);
            }
        }

        /// <summary>
        /// Retrives the plate Coordinate System
        /// the Z axis is oriented to plate normal
        /// Y axis points to the height of the plate
        /// X axis is already set based on the other two axes
        /// </summary>
        /// <param name="garronoPlate">the ALDENOR plate element</param>
        /// <param name="bScaleToMM"> if it is to scale to MM</param>
        /// <returns></returns>
        private Matrix3d GetPlateCS(IGREXPlate garronoPlate, bool bScaleToMM)
        {
            Matrix3d cs = new Matrix3d();
            // With fewer than two points, the frame stays the default-constructed matrix.
            if (garronoPlate.NbOfPoints > 1)
            {
                Point3d startPt = garronoPlate.get_Point(0).ToPoint3d();
                if (bScaleToMM)
                {
                    startPt = startPt.MeterToMM();
                }

                Point3d endPt = garronoPlate.get_Point(1).ToPoint3d();
                if (bScaleToMM)
                {
                    endPt = endPt.MeterToMM();
                }

                // The first edge gives the direction from point 0 to point 1, and the second axis
                // is normal × edge. With points (0,0,0) and (1,0,0) and normal (0,0,1), the edge
                // is (1,0,0) and the cross product is (0,1,0); they are passed in that order
                // together with the normal.
                Vector3d y = endPt.Subtract(startPt);
                y.Normalize();

                Vector3d x = _normal.CrossProduct(y);

                cs.SetCoordSystem(startPt, y, x, _normal);
            }
            return cs;
        }

        /// <summary>
        /// Retrives the Revit Plate element geometry from the advance steel generated data
        /// </summary>
        /// <param name="elem">the Revit plate element</param>
        /// <param name="contour">the return contour</param>
        /// <returns></returns>
        private bool GetGeometryFromAdaptiveComponent(Autodesk.Revit.DB.Element elem, ref Polyline3d contour)
        {
            bool bGeometry = false;
            try
            {
                // The output contour is replaced before any check, so the caller gets an empty
                // polyline even when false is returned.
                contour = new Polyline3d();
                Document doc = elem.Document;
                if (doc == null) { return false; }

                Autodesk.Revit.DB.FamilyInstance familyInstance = elem as Autodesk.Revit.DB.FamilyInstance;
                if (familyInstance == null) { return false; };

                Autodesk.Revit.DB.FamilySymbol familySymbol = familyInstance.Symbol;
                if (familySymbol != null)
                {
                    // The "hole" family is left to GetHolesInformation, so a void is never read
                    // both as a contour and as a hole.
                    if (familySymbol.Name == HoleFamilyName) { return false; }

                    List<Point3d> ptLst = new List<Point3d>();
                    List<VertexInfo> vtxInfo = new List<VertexInfo>();
                    // Each reference point gives one straight vertex in millimetres, in
                    // placement-point order. Arcs cannot be recovered this way, which matches
                    // CanCreateContour's rejection of arcs.
                    foreach (ElementId pointId in AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(familyInstance))
                    {
                        if (RevitLinkUtils.GetElement(pointId, doc) is ReferencePoint refPoint)
                        {
                            ptLst.Add(refPoint.Position.ToPoint3d().FeetToMM());
                            vtxInfo.Add(new VertexInfo());
                        }
                    }
                    contour.CreateFrom(ptLst.ToArray(), vtxInfo.ToArray(), true, true);
                    bGeometry = true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return bGeometry;
        }

        /// <summary>
        /// Retrives the Revit Hole information from the advance steel generated data
        /// </summary>
        /// <param name="elem">the Revit hole element</param>
        /// <param name="hole">the hole container</param>
        /// <returns></returns>
        private bool GetHolesInformation(Autodesk.Revit.DB.Element elem, ref RevitRoundHole hole)
        {
            hole = null;
            try
            {
                Document doc = elem.Document;
                if (doc == null) { return false; }

                Autodesk.Revit.DB.FamilyInstance familyInstance = elem as Autodesk.Revit.DB.FamilyInstance;
                if (familyInstance == null) { return false; };

                Autodesk.Revit.DB.FamilySymbol familySymbol = familyInstance.Symbol;
                if (familySymbol != null)
                {
                    // Only the adaptive "hole" family with exactly three placement points is read.
                    // The points are the origin, a point on the first axis and a point on the
                    // second axis, and the third axis is their cross product.
                    if (familySymbol.Name != HoleFamilyName) { return false; }

                    if (AdaptiveComponentInstanceUtils.IsAdaptiveFamilySymbol(familySymbol))
                    {
                        IList<ElementId> pointIds = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(familyInstance);
                        if (pointIds.Count == 3)
                        {
                            hole = new RevitRoundHole();
                            ReferencePoint refPoint1 = RevitLinkUtils.GetElement(pointIds[0], doc) as ReferencePoint;
                            ReferencePoint refPoint2 = RevitLinkUtils.GetElement(pointIds[1], doc) as ReferencePoint;
                            ReferencePoint refPoint3 = RevitLinkUtils.GetElement(pointIds[2], doc) as ReferencePoint;
                            if (refPoint1 != null && refPoint2 != null && refPoint3 != null)
                            {
                                Point3d origin = refPoint1.Position.ToPoint3d();
                                Point3d xPt = refPoint2.Position.ToPoint3d();
                                Point3d yPt = refPoint3.Position.ToPoint3d();
                                Vector3d x = xPt.Subtract(origin);
                                Vector3d y = yPt.Subtract(origin);
                                Vector3d z = x.CrossProduct(y);
                                Matrix3d cs = new Matrix3d();
                                cs.SetCoordSystem(origin, x, y, z);

                                hole.CS = cs;
                                // Moving the origin by the inverse of its own frame gives the
                                // local origin, which is what is stored as the location.
                                origin.TransformBy(cs.GetInverse());
                                hole.Locations.Add(origin);
                            }

                            var paramRadius = familyInstance.LookupParameter(RevitPlateObsolete.ParamHoleRadius);
                            if (paramRadius != null)
                            {
                                // The radius parameter is doubled to give the diameter. True is
                                // returned once three placement points exist, even if one of them
                                // is not a ReferencePoint, in which case the hole has no location.
                                hole.Diameter = 2 * paramRadius.AsDouble();
                            }
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Creates the plate adaptive component based on the FamilySymbol and given points
        /// </summary>
        /// <param name="symbol">the family symbol</param>
        /// <param name="revitDoc">the Revit document</param>
        /// <param name="pts">the points</param>
        /// <returns></returns>
        private Autodesk.Revit.DB.FamilyInstance CreateAdaptiveComponent(Autodesk.Revit.DB.FamilySymbol symbol, Document revitDoc, Point3d[] pts)
        {
            Autodesk.Revit.DB.FamilyInstance familyInstance = null;
            try
            {
                if (symbol != null)
                {
                    familyInstance = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(revitDoc, symbol);
                    if (familyInstance != null)
                    {
                        IList<ElementId> points = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(familyInstance);

                        // Placement point i takes pts[i], converted from millimetres to feet. pts
                        // must have at least as many entries as the family has placement points;
                        // otherwise the exception path returns null after the instance was already
                        // created.
                        for (int i = 0; i < points.Count; i++)
                        {
                            ReferencePoint refPoint = RevitLinkUtils.GetElement(points[i], revitDoc) as ReferencePoint;
                            refPoint.Position = pts[i].MMToFeet().ToXYZ();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return null;
            }
            return familyInstance;
        }

        /// <summary>
        /// Checks if the contour can be drawn in Revit (adaptive component)
        /// any combination of lines and circles is accepted but with max 10 vertices
        /// </summary>
        /// <param name="poly">the contour</param>
        /// <returns></returns>
        private bool CanCreateContour(Polyline3d poly)
        {
            bool bCanDraw = true;
            var cnt = poly.VertexInformation.Length;
            // More than 10 vertices, or any arc vertex, rules out the adaptive form. Eight
            // straight vertices pass; four vertices with one arc fail.
            if (cnt > 10)
            {
                bCanDraw = false;
            }
            if (bCanDraw)
            {
                for (int i = 0; i < cnt; i++)
                {
                    if (poly.VertexInformation[i].Type == VertexInfo.VertexInfoType.arc)
                    {
                        bCanDraw = false;
                        break;
                    }
                }
            }
            return bCanDraw;
        }

        /// <summary>
        /// Creates adaptive cutout components and adds them as voids in the Revit element
        /// </summary>
        /// <param name="revitDoc">the Revit document</param>
        /// <param name="dirInfo">template directory</param>
        /// <param name="symbol">the cutOut FamilySymbol</param>
        /// <param name="revitElement">the plate elememnt</param>
        /// <returns></returns>
        private bool AddFeatures(Document revitDoc, DirectoryInfo dirInfo, Autodesk.Revit.DB.FamilySymbol symbol, ref Autodesk.Revit.DB.FamilyInstance revitElement)
        {
            // Build Revit cutouts
            int featCnt = _features.Count;
            // Only contours that pass CanCreateContour become "void_N" instances. The circular
            // hole contours from GetHoles contain arcs and are skipped here, because
            // AddAdaptiveHoles covers them.
            for (int i = 0; i < featCnt; i++)
            {
                Polyline3d contour = _features[i].Contour;
                if (CanCreateContour(contour))
                {
                    // create family on the fly, get family symbol and create adaptive components
                    string strFamilyTemplate = RevitPlateObsolete.FamilyFeature + contour.VertexCount.ToString();
                    string path = FamilyTemplates.GetDirectory(new UIApplication(revitDoc.Application)) + strFamilyTemplate + ".rfa";

                    Autodesk.Revit.DB.FamilyInstance cutOut = null;
                    {
                        Autodesk.Revit.DB.FamilySymbol newSymbol = RevitFamily.LoadFamily(revitDoc, path, strFamilyTemplate);
                        if (symbol != null)
                        {
                            cutOut = CreateAdaptiveComponent(newSymbol, revitDoc, contour.Vertices);
                        }
                    }

                    if (cutOut != null)
                    {
                        // set thickness
                        var thicknessParam = cutOut.LookupParameter(RevitPlateObsolete.ParamThickness);
                        if (thicknessParam != null)
                        {
                            // The void takes the plate thickness, converted from millimetres to
                            // feet.
                            thicknessParam.Set(_thickness.MMToFeet());
                        }
                    }

                    // add the void only if the two correspondents mets requirements

                    try
                    {
                        // A failure to attach one void is swallowed, so the remaining features are
                        // still processed, and the method reports true regardless.
                        if (cutOut != null && InstanceVoidCutUtils.CanBeCutWithVoid(revitElement))
                        {
                            InstanceVoidCutUtils.AddInstanceVoidCut(revitDoc, revitElement, cutOut);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the hole adaptive components and adds them as voids in the Revit element
        /// </summary>
        /// <param name="revitDoc">the Revit document</param>
        /// <param name="revitElement">the plate elememnt</param>
        /// <returns></returns>
        private bool AddAdaptiveHoles(Document revitDoc, ref Autodesk.Revit.DB.FamilyInstance revitElement)
        {
            string strFamilyTemplate = RevitPlateObsolete.HoleFamilyName;
            string path = FamilyTemplates.GetDirectory(new UIApplication(revitDoc.Application));
            path += "hole.rfa";

            // Build Revit cutouts
            for (int i = 0; i < _holes.Count; i++)
            {
                RevitRoundHole hole = (RevitRoundHole)_holes[i];
                // One "hole" instance is created for every location of every hole, and the family
                // is looked up again on each pass.
                for (int j = 0; j < hole.Locations.Count; j++)
                {
                    Autodesk.Revit.DB.FamilyInstance cutOut = null;

                    Autodesk.Revit.DB.FamilySymbol symbol = RevitFamily.LoadFamily(revitDoc, path, strFamilyTemplate);
                    if (symbol != null)
                    {
                        cutOut = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(revitDoc, symbol);
                        if (cutOut != null)
                        {
                            // set positions
                            IList<ElementId> points = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(cutOut);
                            if (points.Count > 2)
                            {
                                // The three placement points are the location, the location plus
                                // the hole's first axis times the radius, and the location plus
                                // its second axis times the radius. GetHolesInformation reads back
                                // exactly this layout to rebuild the frame.
                                var refPoint = RevitLinkUtils.GetElement(points[0], revitDoc) as ReferencePoint;
                                Point3d loc = new Point3d(hole.Locations[j]);
                                refPoint.Position = loc.MMToFeet().ToXYZ();

                                var refPoint2 = RevitLinkUtils.GetElement(points[1], revitDoc) as ReferencePoint;
                                Point3d pt2 = new Point3d(hole.Locations[j]);
                                hole.CS.GetCoordSystem(out Point3d orig, out Vector3d x, out Vector3d y, out Vector3d z);
                                Vector3d vec = new Vector3d(x);
                                vec *= hole.Diameter / 2;
                                pt2.Add(vec);
                                refPoint2.Position = pt2.MMToFeet().ToXYZ(); ;

                                var refPoint3 = RevitLinkUtils.GetElement(points[2], revitDoc) as ReferencePoint;
                                Point3d pt3 = new Point3d(hole.Locations[j]);
                                Vector3d vec2 = new Vector3d(y);
                                vec2 *= hole.Diameter / 2;
                                pt3.Add(vec2);
                                refPoint3.Position = pt3.MMToFeet().ToXYZ(); ;
                            }

                            // set thickness
                            var thicknessParam = cutOut.LookupParameter(RevitPlateObsolete.ParamThickness);
                            if (thicknessParam != null)
                            {
                                // The void is made 0.5 mm thicker than the plate; a 10 mm plate
                                // gets a 10.5 mm void.
                                thicknessParam.Set((_thickness + 0.5).MMToFeet());
                            }

                            var radiusParam = cutOut.LookupParameter(RevitPlateObsolete.ParamHoleRadius);
                            if (radiusParam != null)
                            {
                                // The radius is half the stored diameter, converted from
                                // millimetres to feet.
                                radiusParam.Set((hole.Diameter / 2).MMToFeet());
                            }
                        }
                    }

                    try
                    {
                        if (cutOut != null && InstanceVoidCutUtils.CanBeCutWithVoid(revitElement))
                        {
                            InstanceVoidCutUtils.AddInstanceVoidCut(revitDoc, revitElement, cutOut);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Retrives the family path template 
        /// </summary>
        /// <param name="app">the revit application</param>
        /// <param name="nrPoint">number of points (create a specific named family based on no of points)</param>
        /// <returns></returns>
        private string GetFamilyPath(UIApplication app, int nrPoint)
        {
            string path = "";
            // Adaptive plates use a prebuilt "plate_N.rfa" from the family directory. Otherwise
            // the template folder is cut at its last backslash, and "English_I" plus the imperial
            // template name is appended.
            if (_isAdaptive)
            {
                string strFamilyTemplate = RevitPlateObsolete.FamilyPlate + nrPoint.ToString();
                path = FamilyTemplates.GetDirectory(app) + strFamilyTemplate + ".rfa";
            }
            else
            {
                string directory = app.Application.FamilyTemplatePath;
                int index = directory.LastIndexOf('\\');
                // If the template path has no backslash after its first character, the path stays
                // empty and NewFamilyDocument will fail inside CreatePlateOnTheFly's try.
                if (index > 0)
                {
                    directory = directory.Substring(0, index);
                    path = directory + "\\English_I\\";
                    path += RevitPlateObsolete.ImperialFamilyTemplate;
                }
            }
            return path;
        }

        /// <summary>
        /// Tryes to create a Revit Plate using our advance steel generated information
        /// </summary>
        /// <param name="app">the Revit application</param>
        /// <param name="revitDoc">the Revit document</param>
        /// <param name="strFamilyTemplate">the Family template</param>
        /// <returns></returns>
        private Autodesk.Revit.DB.FamilyInstance CreatePlateOnTheFly(UIApplication app, Document revitDoc, string strFamilyTemplate)
        {
            Autodesk.Revit.DB.FamilyInstance rvtElementSlab = null;
            Document rvtFamilyDoc = null;
            try
            {
                rvtFamilyDoc = app.Application.NewFamilyDocument(strFamilyTemplate);

                if (rvtFamilyDoc == null) { return rvtElementSlab; }

                var extrusion = CreateExtrusion(app, rvtFamilyDoc);
                if (extrusion != null)
                {
                    // Each extruded plate gets its own family named from the exchange id, so
                    // ConvertOldPlateToASPlate can delete that family along with the instance.
                    string familyName = RevitPlateObsolete.FamilyPlate + _id.ToString();
                    string path = RevitFamily.SaveAsAndCloseFamily(rvtFamilyDoc, familyName);
                    // The family document is closed by the save, so the reference is cleared to
                    // stop the catch block from closing it a second time.
                    rvtFamilyDoc = null;

                    // and insert the new family into the current document
                    Autodesk.Revit.DB.FamilySymbol symbol = RevitFamily.LoadFamily(revitDoc, path, familyName);
                    if (symbol != null)
                    {
                        if (!symbol.IsActive) { symbol.Activate(); }
                        StructuralType structuralType = Autodesk.Revit.DB.Structure.StructuralType.UnknownFraming;
                        var oLocation = new XYZ(0.0, 0.0, 0.0);
                        // The instance goes at the project origin because the extrusion was drawn
                        // in global coordinates.
                        rvtElementSlab = revitDoc.Create.NewFamilyInstance(oLocation, symbol, structuralType);
                    }

                    // The saved family file is removed once it has been loaded, whether or not the
                    // load produced a symbol.
                    RevitFamily.DeleteFamilyFile(path);
                }
                else
                {
                    // When no extrusion was made, the family document is closed without saving.
                    rvtFamilyDoc.Close(false);
                }
            }
            catch (System.Exception)
            {
                if (rvtFamilyDoc != null && rvtFamilyDoc.IsValidObject)
                {
                    rvtFamilyDoc.Close(false);
                }
            }

            return rvtElementSlab;
        }

        /// <summary>
        /// Fills Advance Steel Plate extensible storage data with ALDENOR data
        /// </summary>
        /// <param name="plate">the ALDENOR plate</param>
        private void FillExtensibleStorageData(IGREXPlate plate)
        {
            try
            {
                // The stored values stay in exchange meters, exactly as read, so
                // FillALDENORPlateFromExtensibleStorage can write them back unchanged.
                _plateData = new ExensibleStoragePlateData();

                long noPoints = plate.NbOfPoints;
                for (int i = 0; i < noPoints; i++)
                {
                    _plateData.Points.Add(plate.get_Point(i).ToXYZ());
                    _plateData.Bulges.Add(plate.get_Bulge(i));
                }
                _plateData.Normal = plate.Normal.ToXYZ();
                _plateData.Thickness = plate.Thickness;
                _plateData.Offset = plate.Offset;

                var numCutouts = plate.NbOfCutOuts;

                _CS.GetCoordSystem(out Point3d orig, out Vector3d x, out Vector3d y, out Vector3d z);
                Matrix3d matInverse = new Matrix3d();
                // The matrix has the plate axes with its origin converted back to meters, matching
                // the units of the cut-out frames it transforms.
                matInverse.SetCoordSystem(orig.MMToMeter(), x, y, z);

                for (int j = 0; j < numCutouts; j++)
                {
                    var co = plate.get_CutOut(j);
                    if (co != null && co is GARRONOContour)
                    {
                        var contour = (GARRONOContour)co;
                        var ptList = new List<Autodesk.Revit.DB.XYZ>();
                        var bulgeList = new List<double>();
                        var ptCount = contour.NbOfPoints;
                        for (int k = 0; k < ptCount; k++)
                        {
                            ptList.Add(contour.get_Point(k).ToXYZ());
                            bulgeList.Add(contour.get_Bulge(k));
                        }
                        _plateData.FeaturesPoints.Add(ptList);
                        _plateData.FeaturesBulges.Add(bulgeList);

                        var cs = contour.CoordinateSystem;
                        if (cs != null)
                        {
                            cs = cs.TransformBy(matInverse);
                            _plateData.featCSOrig.Add(cs.Origin.ToXYZ());
                            _plateData.featCSxAxis.Add(cs.Xaxis.ToXYZ());
                            _plateData.featCSyAxis.Add(cs.Yaxis.ToXYZ());
                        }
                        // The counter is the number of stored contour features, which
                        // FillALDENORPlateFromExtensibleStorage uses to index the parallel lists.
                        _plateData.NoOfFeatures++;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure discards all stored data, so no partial record is saved on the
                // element.
                _plateData = null;
            }
        }

        /// <summary>
        /// Fills the data for a ALDENOR plate based on extensible storage
        /// </summary>
        /// <param name="plate">the plate</param>
        /// <param name="model">the model</param>
        private void FillALDENORPlateFromExtensibleStorage(ref GARRONOPlate plate, ref GARRONOModel model)
        {
            plate.Thickness = _plateData.Thickness;
            plate.Offset = _plateData.Offset;
            plate.Normal = _plateData.Normal.ToGeometryVector();
            // _normal is refreshed from storage before GetPlateCS, because GetPlateCS builds the
            // frame from it.
            _normal = _plateData.Normal.ToVector3d();
            int count = _plateData.Points.Count;
            for (int i = 0; i < count; i++)
            {
                plate.AddPoint(_plateData.Points[i].ToGeometryPoint());
                plate.AddBulge(_plateData.Bulges[i]);
            }

            Matrix3d mat = new Matrix3d(GetPlateCS(plate, false));
            for (int i = 0; i < _plateData.NoOfFeatures; i++)
            {
                var ptList = _plateData.FeaturesPoints[i];
                var bulgeList = _plateData.FeaturesBulges[i];
                // A feature whose point and bulge counts differ is skipped.
                if (ptList.Count == bulgeList.Count)
                {
                    GARRONOContour aldenorCutOut = new GARRONOContourClass();
                    for (int k = 0; k < ptList.Count; k++)
                    {
                        aldenorCutOut.AddPoint(ptList[k].ToGeometryPoint());
                        aldenorCutOut.AddBulge(bulgeList[k]);
                    }

                    GARRONOCoordinateSystem aldenorCS = new GARRONOCoordinateSystemClass();
                    aldenorCS.Origin = _plateData.featCSOrig[i].ToGeometryPoint();
                    aldenorCS.Xaxis = _plateData.featCSxAxis[i].ToGeometryVector();
                    aldenorCS.Yaxis = _plateData.featCSyAxis[i].ToGeometryVector();
                    // The stored feature frame is mapped back with the inverse of the plate frame,
                    // undoing the transform applied when it was stored.
                    aldenorCS = aldenorCS.TransformBy(mat.GetInverse());

                    aldenorCutOut.CoordinateSystem = aldenorCS;

                    aldenorCutOut.SetALDENORId(model);
                    plate.AddCutOut(aldenorCutOut);
                    model.AddObject(aldenorCutOut);
                }
            }
        }

        /// <summary>
        /// reads the plate exensible storage data
        /// </summary>
        /// <param name="elem">the Revit element</param>
        /// <returns></returns>
        private bool ReadDataFromExtensibleStorage(Autodesk.Revit.DB.Element elem)
        {
            bool found = false;
            try
            {
                ExtensibleStoragePlateUtils utils = new ExtensibleStoragePlateUtils();
                Schema plateSchema = utils.GetSchema(elem);
                if (plateSchema != null)
                {
                    // Get the element with the plateSchema object attached
                    Entity plateEntity = elem.GetEntity(plateSchema);
                    if (plateEntity != null)
                    {
                        // _plateData is the out target and may be overwritten even when reading
                        // fails. SetFromRevit tests _plateData rather than this return value.
                        if (utils.ReadPlateData(plateSchema, plateEntity, out _plateData))
                        {
                            found = true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return found;
        }

        /// <summary>
        /// Converts a Revit feature to a ALDENOR contour
        /// </summary>
        /// <param name="cutOut"></param>
        /// <returns></returns>
        private GARRONOContour GetGARRONOContourFromFeature(RevitCutOut cutOut)
        {
            GARRONOContour garronoCutOut = new GARRONOContourClass();
            // A null cut-out or contour yields an empty contour object rather than null.
            if (cutOut == null) { return garronoCutOut; }
            Polyline3d contour = cutOut.Contour;
            if (contour == null) { return garronoCutOut; }

            // The local frame starts at the first vertex in meters, and its first axis points from
            // the second vertex toward it. For a circle, the arc centre replaces the second
            // vertex, so the axis points from the centre out to the first vertex.
            Point3d orig = contour.Vertices[0].MMToMeter();
            Point3d secondPt = contour.Vertices[1].MMToMeter();
            if (contour.IsCircle)
            {
                secondPt = contour.VertexInformation[0].Center.MMToMeter();
            }

            Vector3d x = orig.Subtract(secondPt).Normalize();
            Vector3d y = contour.Normal.CrossProduct(x).Normalize();

            GARRONOCoordinateSystem garronoContourCS = new GARRONOCoordinateSystemClass();
            garronoContourCS.Origin = orig.ToGeometryPoint();
            garronoContourCS.Xaxis = x.ToGeometryVector();
            garronoContourCS.Yaxis = y.ToGeometryVector();
            garronoCutOut.CoordinateSystem = garronoContourCS;

            Matrix3d matInverse = new Matrix3d();
            // This matrix is inverted so it maps global meter points into the contour's local
            // frame.
            matInverse.SetCoordSystem(orig, x, y, x.CrossProduct(y));
            matInverse.Invert();

            if (contour.IsCircle)
            {
                // A circle is stored as one point, its local centre. The distance from the first
                // vertex to the centre is written as that point's bulge value.
                var origin = contour.VertexInformation[0].Center.MMToMeter();
                origin.TransformBy(matInverse);
                var diameter = orig.DistanceTo(secondPt);
                garronoCutOut.AddPoint(origin.ToGeometryPoint());
                garronoCutOut.AddBulge(diameter);
            }
            else
            {
                for (int i = 0; i < contour.VertexCount; i++)
                {
                    Point3d pt1 = contour.Vertices[i];
                    Point3d pt2 = contour.Vertices[(i + 1) % contour.VertexCount];
                    // The bulge is taken from the millimetre vertices; only the point is converted
                    // to meters and moved into the local frame.
                    double bulge = ExtensionMethods.GetBulge(contour.VertexInformation[i], pt1, pt2, contour.Normal);

                    garronoCutOut.AddPoint(pt1.MMToMeter().TransformBy(matInverse).ToGeometryPoint());
                    garronoCutOut.AddBulge(bulge);
                }
            }
            // Z clipping is switched off, so the cut-out goes through the whole plate.
            garronoCutOut.Zclip1Distance = 0;
            garronoCutOut.Zclip2Distance = 0;
            garronoCutOut.HasZclip1 = 0;
            garronoCutOut.HasZclip2 = 0;
            return garronoCutOut;
        }

        /// <summary>
        /// checks if the Revit element is adaptive component
        /// </summary>
        /// <param name="refElement">the Revit element</param>
        /// <returns></returns>
        private static bool IsAdaptiveComponent(Autodesk.Revit.DB.Element refElement)
        {
            bool isAdaptive = false;
            // False is returned without a document, for anything other than a family instance, or
            // when the symbol is missing.
            if (refElement.Document == null) { return false; }

            Autodesk.Revit.DB.FamilyInstance familyInstance = refElement as Autodesk.Revit.DB.FamilyInstance;
            if (familyInstance == null) { return false; };

            Autodesk.Revit.DB.FamilySymbol familySymbol = familyInstance.Symbol;
            if (familySymbol != null)
            {
                if (AdaptiveComponentInstanceUtils.IsAdaptiveFamilySymbol(familySymbol))
                {
                    isAdaptive = true;
                }
            }
            return isAdaptive;
        }

        /// <summary>
        /// Converts a Revit Plate to GARRONOHole
        /// </summary>
        /// <param name="hole"></param>
        /// <returns></returns>
        private GARRONOHole GetGARRONOHoleFromRvtHole(RevitHole hole)
        {
            if (hole == null) { return null; }
            var garronoHole = new GARRONOHoleClass();
            // Only round holes carry data; any other hole type yields a hole object with nothing
            // set.
            if (hole is RevitRoundHole)
            {
                RevitRoundHole roundHole = (RevitRoundHole)hole;
                garronoHole.CoordinateSystem = roundHole.CS.ToCoordinateSystem();
                garronoHole.Diameter = roundHole.Diameter.FeetToMeter();
                foreach (var loc in roundHole.Locations)
                {
                    garronoHole.AddLocation(loc.FeetToMeter().ToGeometryPoint());
                }
            }
            return garronoHole;
        }

        #region Public
        /// <summary>
        /// plate thickness
        /// </summary>
        public double Thickness
        {
            // The value is in millimetres after SetFromALDENOR, and CreateToRevit converts it with
            // MMToFeet, so a caller should set it in millimetres.
            set { _thickness = value; }
            get { return _thickness; }
        }

        /// <summary>
        /// plate offset
        /// </summary>
        public double Offset
        {
            // The value is in millimetres; GetALDENORObject divides it into meters.
            set { _offset = value; }
            get { return _offset; }
        }

        /// <summary>
        /// plate normal
        /// </summary>
        public Vector3d Normal
        {
            set { _normal = value; }
            get { return _normal; }
        }

        /// <summary>
        /// plate outerContour
        /// </summary>
        public Polyline3d OuterContour
        {
            set { _outerContour = value; }
            get { return _outerContour; }
        }

        /// <summary>
        /// plate coordinate system
        /// </summary>
        public Matrix3d CS
        {
            set { _CS = value; }
            get { return _CS; }
        }
        #endregion


        #region Convert Tools


        public static bool ConvertOldPlateToASPlate(Document doc, IGREXPlate fileObject, Autodesk.Revit.DB.Element element, UIApplication app)
        {
            // convert old plates to ASPlate

            IGREXMember aldenorElement = fileObject as IGREXMember;
            // A missing material ends the conversion with false before anything in the document is
            // changed.
            GARRONOMaterial aldenorMaterial = RevitLinkUtils.TryCatch(() => aldenorElement.Material);
            if (aldenorMaterial == null) { return false; }

            MaterialStructure revitMaterial = RevitMaterials.GetByKey(((IGREXMaterial)aldenorMaterial).Name);
            // An unknown material is imported and saved first, so the reimported plate can find it
            // by name.
            if (revitMaterial == null)
            {
                RevitMaterials.SetFromALDENOR(new List<IGREXObject> { aldenorMaterial });
                RevitMaterials.SaveToRevit(app);
            }

            // delete revit element and create a new one
            ElementId id = element.Id;
            // The family id and the adaptive flag are read before deletion, because the element
            // cannot be queried once it is deleted.
            ElementId typeId = ((Autodesk.Revit.DB.Element)((Autodesk.Revit.DB.FamilyInstance)element).Symbol.Family).Id;
            bool adaptive = IsAdaptiveComponent(element);

            // delete any void
            var unusedCutOuts = InstanceVoidCutUtils.GetCuttingVoidInstances(element);

            foreach (ElementId opId in unusedCutOuts)
            {
                Autodesk.Revit.DB.Element elem = RevitLinkUtils.GetElement(opId, doc);
                if (elem != null)
                {
                    // Each void is detached from the plate before being deleted.
                    InstanceVoidCutUtils.RemoveInstanceVoidCut(doc, element, elem);
                    doc.Delete(opId);
                }
            }

            doc.Delete(id);
            // Only non-adaptive plates own a per-plate family, so only theirs is deleted; adaptive
            // families are shared by every plate with the same vertex count.
            if (!adaptive) { doc.Delete(typeId); }

            Importer importer = new Importer(false);
            // The plate is rebuilt from the exchange object by the importer.
            importer.ImportElement(fileObject, app, true);

            return true;
        }
        #endregion
    }
}
