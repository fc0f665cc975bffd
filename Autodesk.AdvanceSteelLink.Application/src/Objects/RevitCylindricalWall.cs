/*
 * Converts a curved Revit wall to and from a GARRONOWall exchange object, carrying the cylinder
 * axis, axis origin and radius alongside the inherited contour, end points, thickness, name and
 * role. On export, GetALDENORObject converts lengths from feet to metres and SetFromALDENOR
 * converts them back; direction vectors are passed through unscaled. SetFromRevit reads the wall's
 * side faces through ComputeContour, which builds a four-corner contour on the mid-thickness
 * cylinder and orients its normal. CreateToRevit reverses this: GetCurve rebuilds a three-point
 * curve from the contour and axis, and the contour's height range chooses the top and base levels
 * and their offsets. Each direction also hands the wall to the shared feature manager through a
 * WallAdapter.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Auto = Autodesk.AdvanceSteel;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    class RevitCylindricalWall : RevitWall 
    {
        /// <summary>
        /// Starts the axis and radius at zero; they stay that way until one of the SetFrom methods
        /// fills them.
        /// </summary>
        public RevitCylindricalWall()
        {
            AxeDirection = new Vector3d();
            AxeOrigin = new Point3d();
            Radius = 0.0;
        }

        /// <summary>
        /// Builds a new exchange wall from this object's state, converting every length from feet
        /// to metres. It registers the wall's features in the model, then adds the wall to the
        /// model and returns it.
        /// </summary>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var obj = new GARRONOWallClass();
            SetInfo(obj);
            var level = RevitLevels.GetLevelByName(LevelId);
            // When no level matches LevelId, the R210 resource text takes the place of the level
            // name in the folder path.
            var name = level == null ? ResourceManager.GetString("R210") : level.ALDENORLevel.Name;
            obj.Folder = ResourceManager.GetString("R141") + "/" + name + "/" + model.ProjectName;
            obj.CADStartPoint = StartPoint.FeetToMeter().ToGeometryPoint();
            obj.CADEndPoint = EndPoint.FeetToMeter().ToGeometryPoint();
            obj.Normal = Normal.ToGeometryVector();
            obj.Thickness = Thickness.FeetToMeter();
            // A negative half-thickness offset puts the contour at the wall's mid-thickness,
            // matching the mid radius that ComputeContour stores. For example, a thickness of 0.3
            // m gives an offset of -0.15 m.
            obj.Offset = -(obj.Thickness/2.0);
            obj.AddPolyline(Contour.FeetToMeter());
            obj.CylinderRadius = Radius.FeetToMeter();
            obj.AxeOrigin = AxeOrigin.FeetToMeter().ToGeometryPoint();
            obj.AxeDirection = AxeDirection.ToGeometryVector();
            obj.Role = Role;
            obj.Name = Name;
            // The adapter must wrap this wall before SaveToALDENOR, so the features are saved
            // against this object and not a previous one.
            _featManager.SetAdapter(new WallAdapter(obj));
            _featManager.SaveToALDENOR(model);
            model.AddObject(obj);
            return obj;
        }

        /// <summary>
        /// Applies the base fields first, then overwrites the wall geometry with metre-to-feet
        /// conversions of the exchange values. It returns true in every case that does not throw.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);
            // The cast throws if the object passed in is not a GARRONOWall.
            var garronoWall = (GARRONOWall)garronoObject;
            Contour = garronoWall.ToPolyline().MeterToFeet();
            StartPoint = garronoWall.CADStartPoint.ToPoint3d().MeterToFeet();
            EndPoint = garronoWall.CADEndPoint.ToPoint3d().MeterToFeet();
            Thickness = garronoWall.Thickness.MeterToFeet();
            Name = garronoWall.Name;
            Role = garronoWall.Role;
            AxeDirection = garronoWall.AxeDirection.ToVector3d();
            AxeOrigin = garronoWall.AxeOrigin.ToPoint3d().MeterToFeet();
            Radius = garronoWall.CylinderRadius.MeterToFeet();
            // The features are read only after the wall's own fields are set, through an adapter
            // around the incoming wall.
            _featManager.SetAdapter(new WallAdapter(garronoWall));
            _featManager.SetFromALDENOR();
            return true;
        }

        /// <summary>
        /// Returns false for elements that are not walls or when face reading throws. If the side
        /// faces are missing or not cylindrical, the contour and axis are left untouched and the
        /// method still returns true.
        /// </summary>
        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Reference reference)
        {
            base.SetFromRevit(doc, reference);
            Autodesk.Revit.DB.Element elem = doc.GetElement(reference);
            if (elem as Autodesk.Revit.DB.Wall == null)
                return false;

            // Features are read with an identity transform before the contour is built, so they
            // are kept even if ComputeContour later fails.
            _featManager.SetFromRevit(doc, reference, Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity, true);

            Autodesk.Revit.DB.Wall wall = elem as Autodesk.Revit.DB.Wall;
            try
            {
                ComputeContour(wall);
            }
            catch (Exception)
            {
                return false;
            }
            // The end points stay unchanged when the wall has no location curve.
            if (wall.Location != null && wall.Location is LocationCurve)
            {
                Autodesk.Revit.DB.Curve curve = (wall.Location as LocationCurve).Curve;
                StartPoint = RevitLinkUtils.GetCurveEndPoint(curve, 0).ToPoint3d();
                EndPoint = RevitLinkUtils.GetCurveEndPoint(curve, 1).ToPoint3d();
            }
            Autodesk.Revit.DB.Parameter param = null;
            // Thickness comes from the wall type's width, not from the gap between the two side
            // faces.
            param = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
            Thickness = param.GetParameterValue<double>();
            Name = wall.Name;
            // This parameter value replaces the mid-thickness radius that ComputeContour stored.
            // The contour itself was built with the computed value.
            param = (elem as Autodesk.Revit.DB.Wall).get_Parameter(BuiltInParameter.WALL_ATTR_RADIUS_PARAM);
            Radius = param.GetParameterValue<double>();

            return true;
        }

        /// <summary>
        /// Creates the Revit wall on the level at the contour's top, assigns its type, and
        /// constrains the base and top to the levels found for the lowest and highest contour
        /// heights. It returns null if any lookup fails. An exception deletes the partly created
        /// wall.
        /// </summary>
        public override Autodesk.Revit.DB.Element CreateToRevit(Autodesk.Revit.UI.UIApplication app, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Wall rWall = null;
            try
            {
                Autodesk.Revit.DB.Document doc = app.getActiveDocument();
                Autodesk.Revit.DB.Curve curve = GetCurve();
                if (curve == null)
                    return null;

                Point3d minPt, maxPt;
                // Only the z values of the extents are used; they give the wall's vertical range
                // in feet.
                Contour.GetExtents(out minPt, out maxPt);
                double minZ = minPt.z;
                double maxZ = maxPt.z;

                Autodesk.Revit.DB.Level maxLevel = RevitLevels.GetRevitLevel(app, maxZ);
                if (maxLevel == null)
                    return null;

                // The wall is first created on the top level; its base and top constraints are set
                // further down.
                rWall = Autodesk.Revit.DB.Wall.Create(doc, curve, maxLevel.Id, true);
                if (rWall == null)
                    return null;

                // The new wall is regenerated before its type is changed and its parameters are
                // written.
                doc.Regenerate();

                Autodesk.Revit.DB.WallType wallType = RevitSymbols.GetOrCreateSymbol<Autodesk.Revit.DB.WallType>(app, this);
                if (wallType == null)
                    return null;
                rWall.WallType = wallType;

                Autodesk.Revit.DB.Level minLevel = RevitLevels.GetRevitLevel(app, minZ);
                if (minLevel == null)
                    return null;

                Autodesk.Revit.DB.Parameter param = null;
                // top level
                param = rWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                ParameterUtils.SetParameterValue<Autodesk.Revit.DB.ElementId>(ref param, maxLevel.Id);
                // base level
                param = rWall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                ParameterUtils.SetParameterValue<Autodesk.Revit.DB.ElementId>(ref param, minLevel.Id);
                // base offset
                param = rWall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                // Offsets are measured from each level's elevation. For example, minZ 12 on a
                // level at 10 gives a base offset of 2.
                ParameterUtils.SetParameterValue<double>(ref param, (minZ - minLevel.ProjectElevation));
                // top offset
                param = rWall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET);
                ParameterUtils.SetParameterValue<double>(ref param, (maxZ - maxLevel.ProjectElevation));

                _featManager.CreateToRevit(doc, new Autodesk.Revit.DB.Reference(rWall));
            }
            catch (Exception)
            {
                // Removes a wall that was created before the failure so that no partial element is
                // left in the document.
                if (rWall != null && rWall.IsValidObject)
                    rWall.Document.Delete(rWall.Id);
                rWall = null;
            }
            return rWall;
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Wall; }
        }

        public Vector3d Normal 
        {
            // Not stored: it follows the contour, so the orientation chosen in ComputeContour
            // decides the exported normal.
            get { return Contour.Normal; }  
        }

        /// <summary>
        /// A direction only, so it is not converted between feet and metres, unlike AxeOrigin and
        /// Radius.
        /// </summary>
        public Vector3d AxeDirection
        {
            get;
            set;
        }

        public Point3d AxeOrigin
        {
            get;
            set;
        }

        public double Radius
        {
            get;
            set;
        }

        #region HELPERS
        /// <summary>
        /// Uses only the first exterior and the first interior side face, and requires both to be
        /// cylindrical. It appends four corner points at the mid-thickness radius to Contour, then
        /// reverses the contour if needed to fix its normal's side.
        /// </summary>
        private void ComputeContour(Autodesk.Revit.DB.Wall wall)
        {
            try
            {
                IList<Reference> outerSideFaces = Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior);
                IList<Reference> innerSideFaces = Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(wall, ShellLayerType.Interior);
                if (outerSideFaces != null && outerSideFaces.Count > 0
                    && innerSideFaces != null && innerSideFaces.Count > 0)
                {
                    // these should be cylindrical faces
                    GeometryObject outerFace = wall.GetGeometryObjectFromReference(outerSideFaces[0]);
                    GeometryObject innerFace = wall.GetGeometryObjectFromReference(innerSideFaces[0]);
                    if (outerFace != null && innerFace != null 
                        && outerFace as CylindricalFace != null 
                        && innerFace as CylindricalFace != null)
                    {
                        CylindricalFace outerCylinder = outerFace as CylindricalFace;
                        CylindricalFace innerCylinder = innerFace as CylindricalFace;

                        // The face with the larger radius supplies the axis, origin and parameter
                        // box; when the radii are equal, the outer face is chosen.
                        CylindricalFace face = null;
                        double radiusOuter = outerCylinder.get_Radius(0).GetLength();
                        double radiusInner = innerCylinder.get_Radius(0).GetLength();
                        if (radiusOuter < radiusInner)
                        {
                            face = innerCylinder;
                        }
                        else
                        {
                            face = outerCylinder;   
                        }
                        AxeDirection = face.Axis.ToVector3d();
                        AxeOrigin = face.Origin.ToPoint3d();
                        // Takes the larger radius minus half the thickness, which gives the mid
                        // radius. For example, outer 10 and inner 9 give 10 - 0.5 = 9.5.
                        Radius = face.get_Radius(0).GetLength() - (Math.Abs(radiusOuter - radiusInner) / 2.0);
                        Autodesk.Revit.DB.BoundingBoxUV bbox = face.GetBoundingBox();
                        // The minimum and maximum UV corners map to two diagonally opposite
                        // corners of the face.
                        Point3d pt1 = face.Evaluate(bbox.Min).ToPoint3d();
                        Point3d pt2 = face.Evaluate(bbox.Max).ToPoint3d();
                        // Project those points in the correct direction
                        Auto.Geometry.Plane oPlane = new Auto.Geometry.Plane(pt1, AxeDirection);
                        // Each diagonal corner is projected along the axis to the other corner's
                        // height, which gives the two remaining corners of the wall face.
                        Point3d pt1Proj = new Point3d(pt2);
                        pt1Proj = pt1Proj.Project(oPlane, AxeDirection);
                        Auto.Geometry.Plane oPlane2 = new Auto.Geometry.Plane(pt2, AxeDirection);
                        Point3d pt2Proj = new Point3d(pt1);
                        pt2Proj = pt2Proj.Project(oPlane2, AxeDirection);
                        // And moved them by the given distance
                        ProjectPoint(ref pt1, this.Radius);
                        ProjectPoint(ref pt1Proj, this.Radius);
                        ProjectPoint(ref pt2, this.Radius);
                        ProjectPoint(ref pt2Proj, this.Radius);

                        Contour.Append(pt1);
                        Contour.Append(pt1Proj);
                        Contour.Append(pt2);
                        Contour.Append(pt2Proj);

                        // Computing normal at mid face
                        Autodesk.Revit.DB.UV midPoint = bbox.Min + 0.5 * (bbox.Max - bbox.Min);
                        Vector3d normal = face.ComputeNormal(midPoint).ToVector3d();
                        normal.Normalize();
                        normal *= Radius;
                        // Point on the curve
                        Point3d pt = new Point3d(AxeOrigin);
                        pt.Add(normal);

                        // pt lies along the face normal, at the mid radius from the axis origin.
                        // Its foot on the contour plane shows which side of the chord the arc lies
                        // on.
                        Point3d projPt = new Auto.Geometry.Plane(Contour.Vertices[0], Normal).GetClosestPointTo(pt);
                        // Making sure that the normal is pointing inward the wall: center of the curve of the contour
                        Vector3d vect = pt.Subtract(projPt);
                        // The contour is reversed when its normal points the same way as pt minus
                        // projPt, so that the normal points opposite that offset.
                        if (vect.DotProduct(Contour.Normal) > 0)
                            Contour.Reverse();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Convert the contour of the wall into a Curve that can be used to create a Revit wall
        /// </summary>
        /// <returns></returns>
        private Autodesk.Revit.DB.Curve GetCurve()
        {
            // The 3 first vertex must define a quater of the curved wall contour
            if (Contour.VertexCount < 3)
                return null;
            // The first three vertices are read directly, so the order in which ComputeContour
            // appended them matters.
            Point3d firstVertex = Contour.Vertices[0]; 
            Point3d secondVertex = Contour.Vertices[1]; 
            Point3d thirdVertex = Contour.Vertices[2]; 
            Vector3d checkVec = secondVertex.Subtract(firstVertex);
            // Making sure that the first vector is perpendicular to the cylinder axis
            // In the Revit wall creation:
            // - the second vertex defines the middle of the quarter of curve
            // - the third vertex defines the end
            if (checkVec.IsPerpendicularTo(AxeDirection) == false)
            {
                // When the first edge runs along the axis, the start moves up one vertex so that
                // the first-to-second edge is the chord across the arc.
                firstVertex = new Point3d(secondVertex);
                secondVertex = new Point3d(thirdVertex);
                checkVec = secondVertex.Subtract(firstVertex);
            }
            // Project axe origin onto the first vertex plane normal to AxeDirection
            Point3d projected = new Auto.Geometry.Plane(firstVertex, AxeDirection).GetClosestPointTo(AxeOrigin);
            // Get normal direction from circle PrincipalCenter
            double dfRad = firstVertex.DistanceTo(projected);
            // The unit radial direction from the axis, at firstVertex's height, toward
            // firstVertex.
            Vector3d normalDir = firstVertex.Subtract(projected);
            normalDir.Normalize();

            // Despite its name, this is the radial direction toward secondVertex, the other end of
            // the chord.
            Vector3d midNormalDir = secondVertex.Subtract(projected);
            midNormalDir.Normalize();

            // Computing the axe normal to normal direction to find out the rotation for the mid normal direction
            Vector3d axe = new Vector3d(AxeDirection);
            // The axis is flipped when axis × chord opposes the contour normal, so the signed
            // angle is measured in the arc's own turning sense.
            if (AxeDirection.CrossProduct(checkVec).DotProduct(Normal) < 0)
                axe.Negate();
            // Rotation between the 2 extreme vectors
            double angle = normalDir.GetAngleTo(midNormalDir, axe);
            // Adjust unit normal direction vector
            normalDir.RotateBy(angle / 2.0, axe);
            // Set it to length of Princ. Center.
            normalDir *= dfRad;
            // Compute vertex position for the  revit curved wall
            Point3d midPoint = new Point3d(projected);
            // Rotating the start direction by half the angle gives the bisector, and scaling it by
            // the radius puts midPoint on the circle between the two vertices. For example, a 90°
            // span is rotated by 45°.
            midPoint.Add(normalDir);

            // The two chord ends and the computed arc point are passed in this order.
            return RevitLinkUtils.CreateCurve(firstVertex.ToXYZ(), 
                secondVertex.ToXYZ(), midPoint.ToXYZ());
        }

        /// <summary>
        /// Moves pt radially so that it sits at dfNewDist from the axis at the same height. For
        /// example, a point 10 from the axis with dfNewDist 9.5 moves 0.5 toward the axis.
        /// </summary>
        private void ProjectPoint(ref Point3d pt, double dfNewDist)
        {
            Auto.Geometry.Plane oPlane = new Auto.Geometry.Plane(pt, AxeDirection);
            Point3d projPoint = new Point3d(AxeOrigin);
            // Projecting the axis origin onto the plane through pt gives the axis point at pt's
            // height.
            projPoint = projPoint.OrthoProject(oPlane);

            Vector3d dirVect = pt.Subtract(projPoint).Normalize();
            dirVect *= dfNewDist;
            pt = new Point3d(projPoint);
            pt.Add(dirVect);
        }

        #endregion
    }
}
