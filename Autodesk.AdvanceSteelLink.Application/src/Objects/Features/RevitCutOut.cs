/*
 * Represents a steel cut-out as a Revit feature and converts it between three forms: the steel
 * model's beam and plate contour notches, the exchange GARRONOContour object, and Revit geometry.
 * The contour is kept as a Polyline3d in feet. SetFromAS and SetFromALDENOR fill it and the Z-clip
 * properties, GetALDENORObject writes them back out in meters, and BuildContourType sorts the
 * contour into rectangular, circular or polygonal. CalculateAdditionalParameters derives a lower
 * and upper range from the host surface, which CalculateClips later turns into extrusion limits.
 * CreateToRevit first tries a native wall or floor opening, and otherwise builds a void extrusion
 * family, loads it and cuts the host with it.
 */
using System;
using System.Linq;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping;
using PlaneASTD = Autodesk.AdvanceSteel.Geometry.Plane;
using PlaneRTD = Autodesk.Revit.DB.Plane;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    /// <summary>
    /// Holds the contour, its cached shape and the Z-clip settings. The constructors and the
    /// Contour setter rerun BuildContourType so the cached shape follows the contour.
    /// </summary>
    public class RevitCutOut : RevitFeatureBase
    {
        #region Enums

        /// <summary>
        /// Set by BuildContourType. CreateOpening reads it to decide whether a wall opening may be
        /// tried.
        /// </summary>
        public enum CutOutShape
        {
            /// <summary>
            /// Means the shape has not been worked out yet. The Shape getter recomputes while this
            /// value is held, and the value stays if the contour is missing or invalid.
            /// </summary>
            NotSet = -1,
            Rectangular = 0,
            Polygonal,
            Circular
        }

        #endregion

        #region Members

        /// <summary>
        /// The shape of the CutOut
        /// </summary>
        private CutOutShape _shape;

        /// <summary>
        /// The contour of the CutOut
        /// </summary>
        private Polyline3d _contour;

        /// <summary>
        /// The upper Z clip of the surface
        /// </summary>
        private double _upperRange;

        /// <summary>
        /// The lower Z clip of the surface
        /// </summary>
        private double _lowerRange;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty contour, no clips and zero ranges. The shape is left unset because
        /// there is nothing to classify yet.
        /// </summary>
        public RevitCutOut()
        {
            _contour = new Polyline3d();
            BuildClips(eZClip.eNoClip, 0, 0,null);
            _shape = CutOutShape.NotSet;
            _upperRange = 0.0;
            _lowerRange = 0.0;
        }

        /// <summary>
        /// Builds its own Polyline3d from the given one and classifies it at once, so Shape is
        /// already set.
        /// </summary>
        public RevitCutOut(Polyline3d contour)
        {
            _contour = new Polyline3d(contour);
            BuildClips(eZClip.eNoClip, 0, 0,null);
            _shape = CutOutShape.NotSet;
            _upperRange = 0.0;
            _lowerRange = 0.0;
            BuildContourType();
        }

        #endregion

        #region Properties


        /// <summary>
        /// The type of the Revit Feature
        /// </summary>
        public override FeatureType FeatType
        {
            get { return FeatureType.CutOut; }
        }

        /// <summary>
        /// Gets the sync type of the object
        /// </summary>
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Feature; }
        }

        /// <summary>
        /// Represents the utility function to create Advance Exchange object.
        /// </summary>
        /// <param name="model">Advance Exchange Model</param>
        /// <returns>Advance Exchange object</returns>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            // An empty or invalid contour yields null, so callers must handle a missing exchange
            // object.
            if (_contour == null || !_contour.IsValid)
            {
                return null;
            }
            GARRONOContour garronoContour = new GARRONOContour();
            SetInfo(garronoContour);
            // Exchange values are in meters while the feature keeps feet, so the contour and both
            // clip distances are converted here.
            Polyline3d contourMeter = new Polyline3d(_contour).FeetToMeter();
            garronoContour.Zclip1Distance = ZClip1Distance.FeetToMeter();
            garronoContour.Zclip2Distance = ZClip2Distance.FeetToMeter();
            // The contour is moved into its own local frame so its vertices go out as planar local
            // points. That frame, combined with the owner's frame in meters, is sent as the
            // coordinate system. SetFromALDENOR reverses this by applying the contour frame and
            // then OwnerCS.
            Matrix3d ocs = RevitGeometryUtils.GetCS(contourMeter);
            contourMeter.TransformBy(ocs.GetInverse());
            garronoContour.CoordinateSystem = (OwnerCS.FeetToMeter() * ocs).ToCoordinateSystem();
            // A circle is stored as a single point holding the centre, with the bulge slot holding
            // the radius. SetFromALDENOR recognises this form by a point count of one.
            if (contourMeter.IsCircle)
            {
                Point3d center = contourMeter.VertexInformation[0].Center;
                double radius = contourMeter.VertexInformation[0].Radius;
                garronoContour.AddPoint(center.ToGeometryPoint());
                garronoContour.AddBulge(radius);
            }
            else
            {
                // Each vertex is written with the bulge of the segment that leads to the next
                // vertex. The modulo wraps the last vertex back to the first, so a 4-vertex
                // contour gives 4 segments, with segment 3 ending at vertex 0.
                for (int i = 0; i < contourMeter.VertexCount; ++i)
                {
                    Point3d start = contourMeter.Vertices[i];
                    Point3d end = contourMeter.Vertices[(i + 1) % contourMeter.VertexCount];
                    // Straight segments keep bulge 0, which the reader treats as a plain vertex.
                    double bulge = 0;
                    VertexInfo vertexInfo = contourMeter.VertexInformation[i];
                    if (vertexInfo.Type == VertexInfo.VertexInfoType.eBulgeVertex)
                    {
                        bulge = vertexInfo.GetBulge(start, end, contourMeter.Normal);
                    }

                    garronoContour.AddPoint(start.ToGeometryPoint());
                    garronoContour.AddBulge(bulge);
                }
            }
            // The flags are written as the integers 0 or 1.
            garronoContour.HasZclip1 = Convert.ToInt32(HasZClip1);
            garronoContour.HasZclip2 = Convert.ToInt32(HasZClip2);
            return garronoContour;
        }

        /// <summary>
        /// The function sets all the feature properties according to the AE object.
        /// </summary>
        /// <param name="garronoObject">AE feature object</param>
        /// <returns></returns>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            // Base properties are read first. The contour is then rebuilt from the exchange points
            // in local meter coordinates, and only afterwards scaled and placed.
            base.SetFromALDENOR(garronoObject);
            GARRONOContour contour = garronoObject as GARRONOContour;

            Vector3d xDir = new Vector3d(0, 1, 0); // any direction is good as it's circle
            // Points arrive in the contour's local frame, so the local Z axis serves as the arc
            // normal.
            Vector3d zDir = new Vector3d(0, 0, 1);
            int numberOfPoints = contour.NbOfPoints;
            // One point means a circle: the centre comes from point 0 and the radius from bulge 0,
            // and the single vertex is placed one radius from the centre. For example, centre
            // (0,0,0) with radius 0.05 gives the vertex (0,0.05,0).
            if (numberOfPoints == 1)
            {
                Point3d center = contour.get_Point(0).ToPoint3d();
                double radius = contour.get_Bulge(0);
                VertexInfo vertexInfo = new VertexInfo(radius, center, zDir);
                Point3d firstPoint = center + xDir * radius;
                _contour.Append(firstPoint, vertexInfo);
                _contour.IsClosed = true;
            }
            else
            {
                // Non-zero bulges become arc vertices spanning to the next point, wrapping to
                // point 0 after the last one. Bulges within tolerance of zero give straight
                // vertices.
                for (int polyIndex = 0; polyIndex < numberOfPoints; polyIndex++)
                {
                    Point3d start = contour.get_Point(polyIndex).ToPoint3d();
                    Point3d end = contour.get_Point((polyIndex + 1) % numberOfPoints).ToPoint3d();
                    double bulge = contour.get_Bulge(polyIndex);
                    if (!RevitLinkUtils.ISEQUAL(bulge, 0.0))
                    {
                        VertexInfo vertexInfo = new VertexInfo(start, end, zDir, bulge);
                        _contour.Append(start, vertexInfo);
                    }
                    else
                    {
                        _contour.Append(start);
                    }
                }
            }

            // Order matters here. Scaling to feet happens while the points are still local, then
            // the contour frame (also scaled) places them, and OwnerCS moves them into model space
            // last.
            Matrix3d ocs = contour.CoordinateSystem.ToMatrix3d().MeterToFeet();
            _contour = _contour.MeterToFeet();
            _contour.TransformBy(ocs);
            _contour.TransformBy(OwnerCS);
            // The integer flags become booleans, with any nonzero value read as true.
            HasZClip1 = (bool)Convert.ChangeType(contour.HasZclip1, typeof(bool));
            HasZClip2 = (bool)Convert.ChangeType(contour.HasZclip2, typeof(bool));
            // Distances and normals are read only for clips that are present; for absent clips the
            // current values are kept.
            if (HasZClip1)
            {
                ZClip1Distance = contour.Zclip1Distance.MeterToFeet();
                ZClip1Normal = contour.Zclip1Normal.ToVector3d();
            }
            if (HasZClip2)
            {
                ZClip2Distance = contour.Zclip2Distance.MeterToFeet();
                ZClip2Normal = contour.Zclip2Normal.ToVector3d();
            }
            
            Id = contour.ID;

            return true;

        }

        /// <summary>
        /// The function sets all the feature properties according to the AS object.
        /// </summary>
        /// <param name="doc">Active Revit Document</param>
        /// <param name="fo">AS object</param>
        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            // Only beam and plate contour notches are read here. Any other feature object leaves
            // the contour and clips unchanged by this method.
            base.SetFromAS(doc, fo);
            if (fo is BeamMultiContourNotch)
            {
                BeamMultiContourNotch cutOut = fo as BeamMultiContourNotch;
                Polyline3d polyline = cutOut.GetPolygon();
                // The gap is applied before the conversion to feet, so it acts in the polygon's
                // own units. A gap within tolerance of zero is skipped.
                if (cutOut.UseGap && !RevitLinkUtils.ISEQUAL(cutOut.Gap, 0.0))
                {
                    polyline.Expand(cutOut.Gap);
                }
                _contour = polyline.MMToFeet();
                // Clip distances are converted to feet the same way, and both clips share the
                // notch normal.
                BuildClips(cutOut.ClipType, cutOut.GetUpperClip().MMToFeet(), cutOut.GetLowerClip().MMToFeet(), cutOut.Normal);
                BuildContourType();
            }
            else if (fo is PlateContourNotch)
            {
                PlateContourNotch cutOut = fo as PlateContourNotch;
                Polyline3d polyline = cutOut.GetPolygon();
                // Same steps as the beam notch above, applied to a plate notch.
                if (cutOut.UseGap && !RevitLinkUtils.ISEQUAL(cutOut.Gap, 0.0))
                {
                    polyline.Expand(cutOut.Gap);
                }
                _contour = polyline.MMToFeet();
                BuildClips(cutOut.ClipType, cutOut.GetUpperClip().MMToFeet(), cutOut.GetLowerClip().MMToFeet(), cutOut.Normal);
                BuildContourType();
            }
        }

        #endregion

        /// <summary>
        /// The contour of the CutOut
        /// </summary>
        public Polyline3d Contour
        {
            get { return _contour; }
            set
            {
                // Each assignment reclassifies the new contour. An invalid contour leaves the
                // previous shape in place.
                _contour = new Polyline3d(value);
                BuildContourType();
            }
        }

        /// <summary>
        /// The type of the Contour
        /// </summary>
        public CutOutShape Shape
        {
            get
            {
                // Computed lazily, because the default constructor and SetFromALDENOR fill the
                // contour without classifying it.
                if (_shape == CutOutShape.NotSet)
                {
                    BuildContourType();
                }
                return _shape;
            }
        }

        /// <summary>
        /// Clip 1 is the upper clip and clip 2 the lower one, as set by BuildClips and read by
        /// CalculateClips.
        /// </summary>
        public bool HasZClip1 { get; set; }

        public bool HasZClip2 { get; set; }

        public double ZClip1Distance { get; set; }

        public double ZClip2Distance { get; set; }

        /// <summary>
        /// Normals stay zero vectors for clips that are absent.
        /// </summary>
        public Vector3d ZClip1Normal { get; set; }

        public Vector3d ZClip2Normal { get; set; }
        /// <summary>
        /// Determine the shape of the contour
        /// </summary>
        private void BuildContourType()
        {
            // An absent or invalid contour leaves _shape untouched.
            if (_contour != null && _contour.IsValid)
            {
                int numOfVertices = _contour.VertexCount;

                bool hasBulge = _contour.VertexInformation.Any(x => x.Type == VertexInfo.VertexInfoType.eBulgeVertex);
                //rectangle or polygon shape
                if (numOfVertices == 4 && !hasBulge)
                {

                    // Sides 1-2 and 4-3 must be parallel, sides 2-3 and 1-4 must be parallel, and
                    // side 1-2 must be perpendicular to 2-3, all within 1E-05. A trapezoid fails
                    // the parallel test for its second pair of sides and falls through to
                    // Polygonal.
                    Point3d pnt1 = _contour.Vertices[0];
                    Point3d pnt2 = _contour.Vertices[1];
                    Point3d pnt3 = _contour.Vertices[2];
                    Point3d pnt4 = _contour.Vertices[3];

                    Vector3d v1 = pnt1.Subtract(pnt2);
                    Vector3d v2 = pnt4.Subtract(pnt3);
                    Vector3d v3 = pnt2.Subtract(pnt3);
                    Vector3d v4 = pnt1.Subtract(pnt4);
                    Tol tolerance = new Tol(1E-05, 1E-05);

                    if (v1.IsParallelTo(v2, tolerance) && v3.IsParallelTo(v4, tolerance) && v1.IsPerpendicularTo(v3, tolerance))
                    {
                        _shape = CutOutShape.Rectangular;
                        return;
                    }
                }
                //circle shape
                else if (numOfVertices == 1 && hasBulge)
                {
                    // A single bulged vertex is the form SetFromALDENOR builds for a full circle,
                    // so it counts as Circular.
                    _shape = CutOutShape.Circular;
                    return;
                }
                // Anything else is Polygonal, including bulged multi-vertex contours and
                // quadrilaterals that are not rectangles.
                _shape = CutOutShape.Polygonal;
            }
        }

        /// <summary>
        /// Maps the steel clip type onto the two clip slots, and both slots take the same notch
        /// normal. A clip type not listed leaves the properties as they were. The constructors pass
        /// a null normal with eNoClip, and that branch does not read the normal.
        /// </summary>
        private void BuildClips(eZClip clip, double upperClip, double lowerClip, Vector3d notchNormal)
        {
            switch (clip)
            {
                case eZClip.eNoClip:
                    HasZClip1 = false;
                    HasZClip2 = false;
                    ZClip1Distance = 0;
                    ZClip2Distance = 0;
                    ZClip1Normal = new Vector3d();
                    ZClip2Normal = new Vector3d();
                    break;
                case eZClip.eBothClips:
                    HasZClip1 = true;
                    HasZClip2 = true;
                    ZClip1Distance = upperClip;
                    ZClip2Distance = lowerClip;
                    ZClip1Normal = notchNormal;
                    ZClip2Normal = notchNormal;
                    break;
                case eZClip.eUpperClip:
                    HasZClip1 = true;
                    HasZClip2 = false;
                    ZClip1Distance = upperClip;
                    ZClip2Distance = 0.0;
                    ZClip1Normal = notchNormal;
                    ZClip2Normal = new Vector3d();
                    break;
                case eZClip.eLowerClip:
                    HasZClip1 = false;
                    HasZClip2 = true;
                    ZClip1Distance = 0.0;
                    ZClip2Distance = lowerClip;
                    ZClip1Normal = new Vector3d();
                    ZClip2Normal = notchNormal;
                    break;
            }
        }

        /// <summary>
        /// Tries a native Revit opening and returns null when the host or feature doesn't qualify
        /// or creation fails, so CreateToRevit can fall back to a void extrusion. Any Z clip rules
        /// out both kinds of opening.
        /// </summary>
        private Opening CreateOpening(Document doc, Element element)
        {
            //Add an opening in case the host is a wall or a floor
            Opening ret = null;
            // A wall opening takes two opposite corners, so it is tried only for rectangles.
            // Vertices 0 and 2 are diagonal corners of the rectangle checked in BuildContourType.
            if (element is Wall && !HasZClip1 && !HasZClip2 && Shape == CutOutShape.Rectangular)
            {
                XYZ startPnt = _contour.Vertices[0].ToXYZ();
                XYZ endPnt = _contour.Vertices[2].ToXYZ();
                try
                {
                    ret = doc.Create.NewOpening(element as Wall, startPnt, endPnt);
                    // The opening is tied to the wall's top and base levels, and its offsets are
                    // the rectangle's lowest and highest Z measured from those levels. For
                    // example, corners at Z 3 and 7 with the base level at 0 and the top level at
                    // 10 give a base offset of 3 and a top offset of -3.
                    ElementId hostTopLevelId = element.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId();
                    ElementId hostbaseLevelId = element.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId();
                    var topLevel = doc.GetElement(hostTopLevelId) as Level;
                    var baseLevel = doc.GetElement(hostbaseLevelId) as Level;
                    // set constrains of the opening
                    ret.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(topLevel.Id);
                    ret.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(baseLevel.Id);
                    ret.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(Math.Min(startPnt.Z, endPnt.Z) - baseLevel.ProjectElevation);
                    ret.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(Math.Max(startPnt.Z, endPnt.Z) - topLevel.ProjectElevation);
                }
                catch (Exception)
                {
                    // A failure after creation would leave a partly set opening, so it is deleted
                    // before null is returned.
                    if (ret != null)
                    {
                        doc.Delete(ret.Id);
                    }
                    ret = null;
                }
            }
            else if (element is Floor && !HasZClip1 && !HasZClip2)
            {
                // A floor opening takes the whole contour as curves, so any shape works. The final
                // true argument is NewOpening's flag for an opening perpendicular to the face.
                CurveArray curveArray = _contour.ToCurveLoop().ToCurveArray();
                if (!curveArray.IsEmpty)
                {
                    try
                    {
                        ret = doc.Create.NewOpening(element, curveArray, true);
                    }
                    catch (Exception)
                    {
                        //Failed to create Opening
                        ret = null;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the void form inside a family document: the contour is shifted along its normal
        /// to the lower limit and extruded by the height between the limits. Returns false when no
        /// sketch plane or no curves result, and CreateToRevit then discards the family.
        /// </summary>
        private bool CreateExtrusionOpening(Document doc)
        {
            Polyline3d contour = new Polyline3d(_contour);
            Vector3d dir = contour.Normal.Normalize();
            CalculateClips(out var upper, out var lower);

            // Translate
            Matrix3d translation = Matrix3d.GetTranslation(dir * lower);
            // For example, a lower limit of -0.1 and an upper limit of 0.6 shift the contour 0.1
            // against its normal and extrude it 0.7 along the normal.
            contour.TransformBy(translation);
            Vector3d extrusionDir = (upper - lower) * dir;

            XYZ normal = contour.Normal.ToXYZ();
            XYZ origin = contour.Vertices[0].ToXYZ();
            // The sketch plane passes through the first shifted vertex with the contour's normal,
            // so every model curve lies in it.
            PlaneRTD plane = PlaneRTD.CreateByNormalAndOrigin(normal, origin);
            SketchPlane sketchPlane = SketchPlane.Create(doc, plane);

            if (sketchPlane != null)
            {
                // Make a CurveArray out of the Polyline3d
                CurveArray curveArray = contour.ToCurveLoop().ToCurveArray();
                if (!curveArray.IsEmpty)
                {
                    // Each curve becomes a model curve so its geometry reference can feed the
                    // extrusion. False as the first argument of NewExtrusionForm makes the form a
                    // void rather than a solid.
                    ReferenceArray referenceArray = new ReferenceArray();
                    foreach (Curve curve in curveArray)
                    {
                        ModelCurve modelCurve = doc.FamilyCreate.NewModelCurve(curve, sketchPlane);
                        referenceArray.Append(modelCurve.GeometryCurve.Reference);
                    }
                    return doc.FamilyCreate.NewExtrusionForm(false, referenceArray, extrusionDir.ToXYZ()) != null;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns the surface range and the Z clips into the lower and upper extrusion limits along
        /// the contour normal. Ranges closer than 0.01 are first pushed 0.05 apart each way. Limits
        /// taken from the range are then widened by 0.1 past the surface, while clip distances are
        /// used as given.
        /// </summary>
        private void CalculateClips(out double upper, out double lower)
        {
            double levelUpper = _upperRange;

            double levelLower = _lowerRange;

            // For example, a range of 0.2 to 0.205 is under 0.01 apart and becomes 0.15 to 0.255.
            if (Math.Abs(levelUpper - levelLower) < 0.01)
                if (levelUpper > levelLower)
                {
                    levelUpper += 0.05; levelLower -= 0.05;
                }
                else
                {
                    levelUpper -= 0.05;
                    levelLower += 0.05;
                }

            double approx = 0.1;

            // With both clips the range is ignored. With one clip, only the opposite side comes
            // from the range, and that side is widened.
            if (HasZClip1 && HasZClip2)
            {
                upper = ZClip1Distance;
                lower = ZClip2Distance;
                return;
            }
            if (HasZClip1)
            {
                upper = ZClip1Distance;
                lower = levelLower;
                if (levelLower < levelUpper)
                    lower -= approx;
                else lower += approx;
                return;
            }
            if (HasZClip2)
            {
                lower = ZClip2Distance;
                upper = levelUpper;
                if (levelUpper > levelLower)
                    upper += approx;
                else upper -= approx;
                return;
            }
            // With no clips, a range of 0 to 0.5 becomes -0.1 to 0.6, widened outward whichever
            // limit is the larger.
            lower = levelLower;
            upper = levelUpper;
            if (lower < upper)
            {
                lower -= approx;
                upper += approx;
            }
            else
            {
                lower += approx;
                upper -= approx;
            }
        }

        /// <summary>
        /// Gets the Z pos of the surface's lower end point
        /// </summary>
        private double GetLowerZPos(IGREXSurface surface)
        {
            // Divides the offset by the thickness, adds 1, then subtracts 1 and multiplies back,
            // so the result equals the surface offset in feet. For example, thickness 0.5 and
            // offset 0.25 give a factor of 1.5 and return 0.25.
            double thickness = surface.Thickness.MeterToFeet();
            double offset = surface.Offset.MeterToFeet() / thickness + 1;
            return (offset - 1) * thickness;
        }

        /// <summary>
        /// Gets the Z pos of the surface's upper end point
        /// </summary>
        private double GetUpperZPos(IGREXSurface surface)
        {
            // Uses the same factor as GetLowerZPos but multiplies by it in full, giving offset
            // plus thickness; thickness 0.5 and offset 0.25 return 0.75.
            double thickness = surface.Thickness.MeterToFeet();
            double offset = surface.Offset.MeterToFeet() / thickness + 1;
            return thickness * offset;
        }

        #region Conversion Functions

        /// <summary>
        /// The utility function to create Revit element from AE feature
        /// </summary>
        /// <param name="element">Host Revit element</param>
        /// <returns>The Revit element corresponding to the feature</returns>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            // Without a host there is nothing to cut, so nothing is created.
            if (element == null)
            {
                return null;
            }
            Document doc = RevitLinkUtils.getActiveDocument(app);
            // A native wall or floor opening is preferred, and the family route below runs only
            // when CreateOpening returns null.
            Element ret = CreateOpening(doc, element);
            if (ret != null)
            {
                return ret;
            }
            //Add an Void Extrusion in case the host is family element
            string strTemplate = string.Empty;
            // The mass template is chosen by the document's display unit system.
            if (doc.DisplayUnitSystem == DisplayUnit.IMPERIAL)
            {
                strTemplate = @"Mass.rft";
            }
            else
            {
                strTemplate = @"Metric Mass.rft";
            }
            string template = FamilyTemplates.GetDirectory(app) + strTemplate;
            try
            {
                Document familyDoc = app.Application.NewFamilyDocument(template);
                RevitFamily.SetFamilyOptions(familyDoc);
                // The void extrusion is built inside a transaction on the family document. If it
                // fails, the family is closed unsaved and null is returned.
                bool featCutOutCreated = TransactionManager.StartAndCommit(familyDoc, ResourceManager.GetString("R179"), () => CreateExtrusionOpening(familyDoc));

                if (!featCutOutCreated)
                {
                    try
                    {
                        // Errors while closing are ignored, since the result is null either way.
                        familyDoc.Close(saveModified: false);
                    }
                    catch (Exception)
                    {
                    }
                    return ret;
                }

                // The family is named after the host's element id, then saved, loaded into the
                // project, and its file deleted.
                string familyName = "Opening_" + element.Id;
                string familyLocation = RevitFamily.SaveAsAndCloseFamily(familyDoc, familyName);
                FamilySymbol symbol = RevitFamily.LoadFamily(doc, familyLocation, familyName);
                RevitFamily.DeleteFamilyFile(familyLocation);
                if (symbol != null)
                {
                    if (!symbol.IsActive)
                    {
                        symbol.Activate();
                    }
                    // The instance goes at the origin because the extrusion was built from the
                    // contour's model coordinates. The void cut is added only when the host allows
                    // one, and the instance is returned either way.
                    FamilyInstance familyInstance = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
                    if (familyInstance != null)
                    {
                        doc.Regenerate();
                        if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                        {
                            InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, familyInstance);
                        }

                        ret = familyInstance;
                    }
                }
            }
            catch (Exception)
            {
                //Failed to loaded the family
            }

            // Any exception in the family route leaves ret null.
            return ret;
        }
        #endregion

        /// <summary>
        /// Fills _lowerRange and _upperRange from the host surface; outside the constructors, this
        /// is the only place they are set. Returns false, leaving them unchanged, if the base step
        /// fails, the item is not a surface, or its outline is invalid.
        /// </summary>
        public override bool CalculateAdditionalParameters<T>(FeatureAdapter<T> adapter)
        {
            bool result = base.CalculateAdditionalParameters(adapter);
            if (!result)
            {
                return result;
            }
            var garronoObject = adapter.GetItem();

            var surface = garronoObject as IGREXSurface;
            if (surface == null)
            {
                return false;
            }
            Polyline3d polyline = surface.ToPolyline().MeterToFeet();
            if (!polyline.IsValid)
            {
                return false;
            }
            Vector3d normal = surface.Normal.ToVector3d();

            // Both range ends start at the first vertex of the surface outline and are pushed
            // along the surface normal, one by the offset and one by offset plus thickness. When
            // the contour normal opposes the surface normal the two are swapped, so startPnt is
            // the end lying lower along the contour normal.
            Point3d startPnt = polyline.Vertices.FirstOrDefault();
            Point3d endPnt = new Point3d();
            if (_contour.Normal.DotProduct(normal) > 0)
            {
                endPnt = startPnt + normal * GetUpperZPos(surface);
                startPnt = startPnt + normal * GetLowerZPos(surface);
            }
            else
            {
                endPnt = startPnt + normal * GetLowerZPos(surface);
                startPnt = startPnt + normal * GetUpperZPos(surface);
            }
            // Both points are mapped by a matrix built from the inverse surface frame and the
            // notch frame. Only their z values are kept, as the range that CalculateClips measures
            // along the contour normal.
            Matrix3d surfaceCS = RevitGeometryUtils.GetCS(polyline).GetInverse();
            Matrix3d notchCS = RevitGeometryUtils.GetCS(_contour);
            notchCS = notchCS.TransformBy(surfaceCS);
            Matrix3d change = surfaceCS.PreMultBy(notchCS.WCS2This());
            startPnt.TransformBy(change);
            endPnt.TransformBy(change);

            _lowerRange = startPnt.z;
            _upperRange = endPnt.z;

            return true;
        }
    }
}
