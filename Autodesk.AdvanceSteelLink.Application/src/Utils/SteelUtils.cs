/*
 * Links Revit elements to Advance Steel filer objects and computes beam-cut geometry. Revit
 * references are resolved to filer objects through their fabrication unique ID and the Advance
 * Steel uid dictionary, and back to Revit elements through a filer object's unique ID. Parametric
 * unfolded sections become UnfoldedStraightBeam objects inside a fabrication transaction.
 * GetCutOuterCS finds where a secondary beam meets the main beam's infinite system line, using
 * IntersectCurves and GetClosestPointsToCurve for candidate points and GetClosetPointToCurve or a
 * straight-distance sort to pick one. It then builds the cut coordinate system through
 * GetFaceCSAtPoint, GetCurrentSys2PhysOffset3d and GetEndAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using PS = ADVANCEEXCHANGEMODELLib21;
using Autodesk.SteelConnectionsDB;

using Document = Autodesk.Revit.DB.Document;
using Line3d = Autodesk.AdvanceSteel.Geometry.Line3d;
using LineSeg3d = Autodesk.AdvanceSteel.Geometry.LineSeg3d;
using Point3d = Autodesk.AdvanceSteel.Geometry.Point3d;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;
using Polyline3d = Autodesk.AdvanceSteel.Geometry.Polyline3d;
using Vector3d = Autodesk.AdvanceSteel.Geometry.Vector3d;
using Autodesk.AdvanceSteelLink.Mapping.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Stateless extension helpers; nothing is cached between calls.
    /// </summary>
    public static class SteelUtils
    {
        /// <summary>
        /// Gets the FilerObject corresponding to given reference.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="reference">The reference to the Revit element.</param>
        /// <returns>The FilerObject corresponding to to the specified Reference or null if none is found.</returns>
        public static FilerObject GetFilerObject(this Document doc, Reference reference)
        {
            // Stays null when there is no current Advance Steel document or it has no open
            // database.
            FilerObject filerObject = null;
            Autodesk.AdvanceSteel.DocumentManagement.Document currentDocument = DocumentManager.GetCurrentDocument();
            if (currentDocument != null)
            {
                OpenDatabase asDocument = currentDocument.CurrentDatabase;
                if (asDocument != null)
                {
                    // The Guid comes from the Revit element's fabrication data and is mapped to an
                    // Advance Steel handle through the document's uid dictionary.
                    Guid guid = SteelElementProperties.GetFabricationUniqueID(doc, reference);
                    ObjectId objectId = asDocument.getUidDictionary().GetHandle(guid);
                    filerObject = FilerObject.GetFilerObjectByHandle(objectId);
                }
            }

            return filerObject;
        }

        /// <summary>
        /// Gets the object, other than its owner, that drives a feature: the bolt pattern or the
        /// connection that made it.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>The driver, or null for a feature that stands on its own.</returns>
        public static FilerObject GetIndependentDriver(FilerObject feature)
        {
            // Only FeatureObject instances have drivers; any other object, or null, yields null.
            var featureObject = feature as Autodesk.AdvanceSteel.ConstructionTypes.FeatureObject;
            if (featureObject == null)
                return null;

            FilerObject owner = featureObject.GetOwner();
            // Each driver id is opened in turn, and the first that opens to a non-null object
            // differing from the owner is returned. If only the owner or nothing opens, the result
            // is null.
            return featureObject.Drivers.Select(x => DatabaseManager.Open(x)).FirstOrDefault(x => x != null && x != owner);
        }

        #region ===================================== GETTERS FROM OBJECTID/GUID ===================================================

        /// <summary>
        /// Gets the Element corresponding to given ObjectId.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="id">The ObjectId.</param>
        /// <returns>The Element corresponding to to the specified ObjectId or null if none is found.</returns>
        public static Element GetElement(Document doc, ObjectId id)
        {
            // A null document or a null ObjectId returns null before the database is touched.
            if (doc == null || id == ObjectId.kNull)
            {
                return null;
            }

            Element result = null;
            // The opened object's unique ID is the key used to find the matching Revit reference.
            FilerObject source = DatabaseManager.Open(id);

            // get the element from Revit
            Reference reference = SteelElementProperties.GetReference(doc, source.GetUniqueId());
            // With no matching Revit reference the result stays null.
            if(reference != null)
            {
                result = RevitLinkUtils.GetElement(reference.ElementId, doc);
            }
            return result;
        }
        
        /// <summary>
        /// Gets the Element corresponding to given Guid.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="uid">The Guid.</param>
        /// <returns>The Element corresponding to to the specified Guid or null if none is found.</returns>
        public static Element GetElement(Document doc, Guid uid)
        {
            // Guid.Empty is treated like a missing id and returns null.
            if (doc == null || uid == Guid.Empty)
            {
                return null;
            }

            Element result = null;
            // get the element from Revit
            Reference reference = SteelElementProperties.GetReference(doc, uid);
            if (reference != null)
            {
                result = RevitLinkUtils.GetElement(reference.ElementId, doc);
            }
            return result;
        }

        #endregion


        /// <summary>
        /// Add fabrication information for the given references.
        /// </summary>
        /// <param name="references">Revit references.</param>
        /// <returns>List of FilerObjects corresponding to given references.</returns>
        public static List<FilerObject> AddFabricationInformationForRevitElements(this Document doc,
            ICollection<Reference> references)
        {
            // Only references that resolve to a filer object end up in the list, so it can be
            // shorter than the input.
            List<FilerObject> objects = new List<FilerObject>();
            foreach (Reference r in references)
            {
                // Fabrication information is added only for whole elements; subelement references
                // skip this step but are still looked up below.
                if (!r.IsSubelement())
                {
                    // add Fabrication Information if it doesn't have it already
                    Element e = doc.GetElement(r);
                    // Elements that already carry fabrication information are left alone, so
                    // repeated calls do not add it twice.
                    if (e != null && !e.HasFabrication())
                    {
                        List<ElementId> elementIds = new List<ElementId> {e.Id};
                        SteelElementProperties.AddFabricationInformationForRevitElements(doc, elementIds);
                    }
                }

                // The lookup runs after the fabrication step so that an element given fabrication
                // information in this pass can be found in the same pass.
                FilerObject o = GetFilerObject(doc, r);
                if (o != null)
                {
                    objects.Add(o);
                }
            }
            return objects;
        }

        /// <summary>
        /// Adds Fabrication Information for Unfolded Profile.
        /// </summary>
        /// <param name="familyInstance">The family instance.</param>
        /// <param name="doc">The document.</param>
        /// <param name="section">The Rivet section.</param>
        /// <param name="data">Family profile info.</param>
        /// <returns>True if fabrication information set successfully.</returns>
        public static bool AddFabricationInformationForUnfoldedProfile(FamilyInstance familyInstance, Document doc, PS.IGREXSection section, FamilyProfileData data)
        {
            // Only parametric (dynamic) sections are handled; any other section returns false.
            if (!section.IsPSDynamic())
            {
                return false;
            }

            // is unfolded
            if (!Convert.ToBoolean(
                ParameterUtils.GetParameterValue<int>(familyInstance.Symbol.LookupParameter("Is Unfolded")))) 
            {
                return false;
            }

            // get the boundary in MM
            Polyline3d polyline = section.ToPolyline().MeterToMM();

            // The section outline is converted from meters to millimeters; a null or invalid
            // outline returns false before any transaction is opened.
            if (polyline == null || !polyline.IsValid)
            {
                return false;
            }

            // An exception in the block is caught and swallowed. The method then returns whatever
            // result held at that moment, which is false unless AddToElement had already finished.
            bool result = false;
            try
            {
                // The transaction is committed only after the beam is written and attached, so an
                // earlier failure leaves it uncommitted.
                using (FabricationTransaction t = new FabricationTransaction(doc, false,
                    ResourceManager.GetString("R214"), true))
                {
                    // Units are converted separately: start and end points and offsets are in feet
                    // and become millimeters, and thickness is in meters and becomes millimeters.
                    // For example, an OffsetOnY of 0.5 ft becomes 152.4 mm.
                    UnfoldedStraightBeam unfoldedBeam =
                        new UnfoldedStraightBeam(polyline, 
                            data.StartPoint.ToPoint3d().FeetToMM(), data.EndPoint.ToPoint3d().FeetToMM(),
                            data.Normal.ToVector3d(), section.Thickness.MeterToMM(), section.Portioning)
                        {
                            RefAxis = data.ReferenceAxis,
                            Offsets = new Vector2d(data.OffsetOnY.FeetToMM(), data.OffsetOnZ.FeetToMM()),
                        };
                    // The mirror flag from the family data is applied to the new cross section.
                    unfoldedBeam.SetCrossSectionMirrored(data.IsMirrored, true);

                    // The material is set only when the Revit instance has one; otherwise the beam
                    // keeps its default.
                    Material material = RevitMaterials.GetMaterial(doc, new Reference(familyInstance));
                    if (material != null)
                    {
                        unfoldedBeam.Material = SteelElementProperties.GetExternalMaterial(doc, material.Id);
                    }

                    // commit to the database
                    unfoldedBeam.WriteToDb();

                    // The unique ID is read after WriteToDb and stored on the Revit instance,
                    // which links the two objects.
                    result = SteelElementProperties.AddToElement(familyInstance, unfoldedBeam.GetUniqueId(), true);
                    t.Commit();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Computes the coordinate system for cutting mainBeam where secBeam meets it, and reports
        /// which end of mainBeam that is. nPreferedBeamEnd -1 picks the end automatically;
        /// GetClosetPointToCurve treats 1 as measuring from the start and 2 from the end. If either
        /// system line is missing, outerCS stays a default matrix and end stays kStart.
        /// </summary>
        public static void GetCutOuterCS(this Beam mainBeam, Beam secBeam, int nPreferedBeamEnd, out Matrix3d outerCS, out Beam.eEnd end,
            bool bOuter, bool bOnMinAngleSide)
        {
            outerCS = new Matrix3d();
            end = Beam.eEnd.kStart;
            // Both tolerances are 1e-6 and are used for every parallel, on-curve and intersection
            // test below.
            Tol tol = new Tol(1E-6, 1E-6);
            Point3d intersectionPoint = new Point3d();

            Curve3d systemLineMain = null;
            mainBeam.GetSystemlineCurve(ref systemLineMain, true, true);

            if (systemLineMain != null)
            {
                Curve3d systemLineSec = null;
                secBeam.GetSystemlineCurve(ref systemLineSec, true, true);

                if (systemLineSec != null)
                {
                    Curve3d systemLineMainOffset;
                    // Each system line is shifted by the system-to-physical offset so
                    // intersections are taken on the physical axes. If no offset curve is
                    // produced, the unshifted line is kept.
                    systemLineMain.Get3dOffset(mainBeam.GetCurrentSys2PhysOffset3d(), out systemLineMainOffset);
                    if (systemLineMainOffset != null)
                    {
                        systemLineMain = systemLineMainOffset;
                    }

                    Curve3d systemLineSecOffset;
                    systemLineSec.Get3dOffset(secBeam.GetCurrentSys2PhysOffset3d(), out systemLineSecOffset);
                    if (systemLineSecOffset != null)
                    {
                        systemLineSec = systemLineSecOffset;
                    }

                    // Composite secondary lines are split so each segment is intersected on its
                    // own.
                    List<Curve3d> secList = new List<Curve3d>();
                    if (systemLineSec.GetType() == Curve3d.EntityType.kCompositeCurve3d)
                    {
                        Curve3d[] compList;
                        (systemLineSec as CompositeCurve3d).GetCurveList(out compList);
                        secList.AddRange(compList);
                    }
                    else
                    {
                        secList.Add(systemLineSec);
                    }

                    // The infinite version of the main line still meets a secondary beam that
                    // stops short of the main beam.
                    Curve3d infLine = systemLineMain.GetInfiniteCurve();

                    int nCount = secList.Count;
                    List<Point3d> lstPoints = new List<Point3d>();
                    for (int i = 0; i < nCount; i++)
                    {
                        // The normal is evaluated at each segment's parameter 0. When it comes
                        // back zero length, the secondary beam's start Y axis is used instead.
                        Point3d currentPoint = secList[i].EvalPoint(0);
                        Vector3d vCurrentNormal = new Vector3d(0, 1, 0);
                        Vector3d normal = systemLineSec.GetNormalAtPoint(secBeam.PhysCSStart.GetOrigin(), vCurrentNormal,
                            currentPoint);

                        if (normal.IsZeroLength())
                        {
                            normal = secBeam.PhysCSStart.GetY();
                        }

                        // A second search direction, perpendicular to both the normal and the
                        // tangent, gives intersections that the normal alone can miss.
                        Vector3d vPerpOnNormal = systemLineSec.GetTangentVector(currentPoint);
                        vPerpOnNormal = normal.CrossProduct(vPerpOnNormal);

                        lstPoints.AddRange(IntersectCurves(infLine, secList[i], normal, tol));
                        lstPoints.AddRange(IntersectCurves(infLine, secList[i], vPerpOnNormal, tol));
                    }

                    // When no intersection is found, the point from GetClosestPointTo's out
                    // parameter is used. This guarantees lstPoints is never empty for the
                    // selection steps below.
                    if (lstPoints.Count == 0)
                    {
                        Point3d aPoint;
                        systemLineSec.GetClosestPointTo(infLine, out aPoint);
                        lstPoints.Add(aPoint);
                    }

                    // Both parameters stay 0 when the main line reports no start or end point.
                    double dsparam = 0.0;
                    double deparam = 0.0;
                    Point3d sp = null;
                    Point3d ep = null;
                    if (systemLineMain.HasStartPoint(out sp) && sp != null)
                    {
                        dsparam = systemLineMain.GetParamOf(sp);
                    }

                    if (systemLineMain.HasEndPoint(out ep) && ep != null)
                    {
                        deparam = systemLineMain.GetParamOf(ep);
                    }

                    Point3d farpoint = new Point3d();
                    bool bArc = false;
                    int nRequestedBeamEnd = nPreferedBeamEnd;
                    // In automatic mode the end of the main beam nearest to the returned closest
                    // point is used, and that point is kept as farpoint.
                    if (nRequestedBeamEnd == -1)
                    {
                        Point3d clPoint;
                        farpoint = systemLineSec.GetClosestPointTo(infLine, out clPoint);
                        nRequestedBeamEnd = (int) mainBeam.GetEndAt(farpoint);
                    }

                    // bArc is set only when the infinite main curve is a full circle.
                    if (infLine.GetType() == Curve3d.EntityType.kCircArc3d)
                    {
                        if ((infLine as CircArc3d).Type == CircArc3d.ArcType.kCircle)
                        {
                            bArc = true;
                        }
                    }

                    // For a circle in automatic mode, the candidate nearest to farpoint by
                    // straight-line distance wins. Distances within 1e-9 count as equal.
                    if (nPreferedBeamEnd == -1 && bArc)
                    {
                        List<GeomInfo> sortedPoints = new List<GeomInfo>();
                        for (int i = 0; i < lstPoints.Count; i++)
                        {
                            sortedPoints.Add(new GeomInfo()
                            {
                                Distance = lstPoints[i].DistanceTo(farpoint),
                                Point = lstPoints[i]
                            });
                        }

                        sortedPoints.Sort(delegate(GeomInfo x, GeomInfo y)
                        {
                            if (!RevitLinkUtils.ISEQUAL(x.Distance, y.Distance, 1e-9))
                            {
                                return (x.Distance > y.Distance) ? 1 : -1;
                            }

                            return 0;
                        });
                        // FirstOrDefault never returns null here, because lstPoints holds at least
                        // one point.
                        intersectionPoint = sortedPoints.FirstOrDefault().Point;
                    }
                    else
                    {
                        GetClosetPointToCurve(lstPoints, infLine, dsparam, deparam, ref intersectionPoint, nRequestedBeamEnd, tol);
                    }

                    // On a circle dpar is 0 or 1 depending on the nearer beam end; otherwise it is
                    // the point's parameter on the infinite main line.
                    double dpar = 0.0;
                    if (bArc)
                    {
                        dpar = (mainBeam.GetEndAt(intersectionPoint) == Beam.eEnd.kStart) ? (0) : (1);
                    }
                    else
                    {
                        dpar = infLine.GetParamOf(intersectionPoint);
                    }

                    Vector3d vDir = infLine.GetTangentVector(intersectionPoint);

                    // Example: with dsparam 0, deparam 10 and dpar 2, distS is 2 and distE is 8.
                    // The cut is near the start and vDir keeps the tangent direction; near the end
                    // it is reversed. bOuter false reverses it once more.
                    double distE = deparam - dpar;
                    double distS = dpar - dsparam;
                    if (distE < distS)
                    {
                        vDir *= -1;
                    }

                    if (!bOuter)
                    {
                        vDir *= -1;
                    }

                    Vector3d vMainX = mainBeam.GetCSAtPoint(intersectionPoint).GetX();
                    Vector3d vSecX = secBeam.GetCSAtPoint(intersectionPoint).GetX();

                    vMainX.Normalize();
                    vSecX.Normalize();

                    Matrix3d cs = new Matrix3d(); ;

                    // Parallel X axes take the secondary beam's coordinate system directly;
                    // otherwise a face coordinate system is built along vDir.
                    if (vMainX.IsParallelTo(vSecX, tol))
                    {
                        cs = secBeam.GetCSAtPoint(intersectionPoint);
                    }
                    else
                    {
                        cs = secBeam.GetFaceCSAtPoint(ref intersectionPoint, ref vDir, true, bOnMinAngleSide);
                    }

                    //Beam section rotated -90deg/90deg with section axes, outer cs change
                    Point3d origin = new Point3d(); ;
                    Vector3d x, y, z;
                    cs.GetCoordSystem(out origin, out x, out y, out z);

                    Vector3d vTang = systemLineMain.GetTangentVector(origin);
                    // Ties (distS equal to distE) fall to kEnd. Negating y and z together keeps
                    // the system right-handed. The flip leaves z pointing against the main tangent
                    // at the start and along it at the end.
                    if (distS < distE)
                    {
                        end = Beam.eEnd.kStart;
                        if (z.DotProduct(vTang) > 0)
                        {
                            cs.SetCoordSystem(origin, x, -y, -z);
                        }
                    }
                    else
                    {
                        end = Beam.eEnd.kEnd;
                        if (z.DotProduct(vTang) < 0)
                        {
                            cs.SetCoordSystem(origin, x, -y, -z);
                        }
                    }

                    Vector3d mainCsZ = mainBeam.GetCSAtPoint(origin).GetZ();
                    Vector3d csZ = cs.GetZ();

                    // The axes are rebuilt as X = mainZ × csZ and Y = csZ × X, with csZ as Z. This
                    // makes Y the part of the main beam's Z that lies perpendicular to csZ, scaled
                    // by csZ's squared length.
                    Vector3d crossZ = mainCsZ.CrossProduct(csZ);
                    mainCsZ = csZ.CrossProduct(crossZ);

                    cs.SetCoordSystem(origin, crossZ, mainCsZ, csZ);
                    outerCS = cs;
                }
            }
        }

        /// <summary>
        /// Returns the coordinate system of the main beam's profile face hit from point along
        /// direction, expressed in model space. Without a system line it returns a default matrix.
        /// </summary>
        public static Matrix3d GetFaceCSAtPoint(this Beam mainBeam, ref Point3d point, ref Vector3d direction, bool hullSection, bool bOnMinAngleSide)
        {
            Matrix3d toRevitCS = new Matrix3d();
            Curve3d systemLine = null;
            mainBeam.GetSystemlineCurve(ref systemLine, true, false);

            if (systemLine != null)
            {
                Curve3d offsetSystemLine;
                systemLine.Get3dOffset(mainBeam.GetCurrentSys2PhysOffset3d(), out offsetSystemLine);
                if (offsetSystemLine != null)
                {
                    systemLine = offsetSystemLine;
                }

                Point3d onPoint = systemLine.GetClosestPointTo(point);
                Vector3d Y = systemLine.GetTangentVector(onPoint);
                // The beam tangent becomes the local Z axis, negated unless the cross section is
                // mirrored.
                if (!mainBeam.IsCrossSectionMirrored)
                {
                    Y *= -1;
                }

                Vector3d nVectorUp = new Vector3d(0, 0, 1);
                // The curve normal is sought with global Z as the up hint; a zero result falls
                // back to the beam's physical start Z axis.
                Vector3d Z = systemLine.GetNormalAtPoint(mainBeam.PhysCSStart.GetOrigin(), nVectorUp, onPoint);

                if (Z.IsZeroLength())
                {
                    Z = mainBeam.PhysCSStart.GetZ();
                }

                Vector3d X = Z.CrossProduct(Y);

                Matrix3d toLocalCs = new Matrix3d();
                // The local frame takes X, the curve normal and the tangent as its x, y and z
                // axes. Its inverse moves the point and direction into profile space, and the
                // profile's face system is mapped back with toLocalCs.
                toLocalCs.SetCoordSystem(onPoint, X, Z, Y);

                Matrix3d localCs = toLocalCs.GetInverse();

                Point3d localPoint = new Point3d(point);
                Vector3d localDirection = new Vector3d(direction);
                localDirection.Normalize();
                localPoint.TransformBy(localCs);
                localDirection.TransformBy(localCs);

                toRevitCS = mainBeam.GetProfType().GetFaceCSAtPoint(localPoint, localDirection, hullSection, bOnMinAngleSide);
                toRevitCS = toRevitCS.TransformBy(toLocalCs);
            }

            return toRevitCS;
        }

        /// <summary>
        /// Returns the vector from the system coordinate system's start origin to the physical
        /// one's. For example, a system origin at (0,0,0) and a physical origin at (0,50,100) give
        /// (0,50,100).
        /// </summary>
        public static Vector3d GetCurrentSys2PhysOffset3d(this Beam mainBeam)
        {
            Point3d pntOrigin = Point3d.kOrigin;
            Point3d pntSysCSorigin = Point3d.kOrigin;
            pntSysCSorigin.TransformBy(mainBeam.SysCSStart);
            pntOrigin.TransformBy(mainBeam.PhysCSStart);

            return pntOrigin - pntSysCSorigin;
        }

        /// <summary>
        /// Compares straight distances to the two endpoint positions; an exact tie returns kEnd.
        /// </summary>
        public static Beam.eEnd GetEndAt(this Beam beam, Point3d point)
        {
            if (point.DistanceTo(beam.GetPointAtStart()) < point.DistanceTo(beam.GetPointAtEnd()))
            {
                return Beam.eEnd.kStart;
            }

            return Beam.eEnd.kEnd;
        }

        /// <summary>
        /// Collects points where curve crosses curveBoundary when approached along direction.
        /// Boundaries that are not an arc, line or line segment produce an empty list.
        /// </summary>
        public static List<Point3d> IntersectCurves(Curve3d curve, Curve3d curveBoundary, Vector3d direction, Tol tol)
        {
            List<Point3d> intersectionPoint = new List<Point3d>();
            bool bParallelToDirection = false;
            Plane boundaryPlane = null;
            if (curveBoundary is CircArc3d)
            {
                CircArc3d circArc = curveBoundary as CircArc3d;
                boundaryPlane = new Plane(circArc.Center, circArc.Normal);

                // When the arc's normal is parallel to the direction, the arc's own plane is
                // intersected once, in the shared block below.
                if (circArc.Normal.IsParallelTo(direction, tol))
                {
                    bParallelToDirection = true;
                }
                else
                {
                    Point3d[] intPnts = new Point3d[] {};
                    List<Point3d> closestPoints = new List<Point3d>();

                    // The arc plane is intersected directly only when the direction is not
                    // perpendicular to the arc's normal.
                    if (!circArc.Normal.IsPerpendicularTo(direction, tol))
                    {
                        boundaryPlane.IntersectWith(curve, ref intPnts, tol);
                        GetClosestPointsToCurve(curveBoundary, intPnts, ref closestPoints, tol);
                        intersectionPoint.AddRange(closestPoints);
                    }

                    Point3d[] projectedPnts;
                    // The curve is projected onto the arc plane along the arc normal. Each hit on
                    // the arc then gets a plane through it whose normal points radially from the
                    // center, and that plane is intersected with the curve.
                    curve.Project(boundaryPlane, circArc.Normal).IntersectWith(curveBoundary, out projectedPnts, tol);

                    for (int i = 0; i < projectedPnts.Length; i++)
                    {
                        boundaryPlane =
                            new Plane(projectedPnts[i], (projectedPnts[i] - circArc.Center).Normalize());
                        intPnts = new Point3d[] {};
                        closestPoints.Clear();

                        boundaryPlane.IntersectWith(curve, ref intPnts, tol);
                        GetClosestPointsToCurve(curveBoundary, intPnts, ref closestPoints, tol);
                        intersectionPoint.AddRange(closestPoints);
                    }
                }
            }
            else if (curveBoundary is Line3d)
            {
                // Line boundaries use a plane built from the line's direction and the cross
                // product of direction with it.
                bParallelToDirection = true;
                Line3d line = curveBoundary as Line3d;
                boundaryPlane = new Plane(line.PointOnLine, line.Direction, direction.CrossProduct(line.Direction));
            }
            else if (curveBoundary is LineSeg3d)
            {
                bParallelToDirection = true;
                LineSeg3d line = curveBoundary as LineSeg3d;
                // The end-to-start vector only fixes the plane's orientation, so its sign does not
                // matter.
                Vector3d startPntToEndPnt = (line.StartPoint - line.EndPoint).Normalize();
                boundaryPlane = new Plane(line.StartPoint, startPntToEndPnt, direction.CrossProduct(startPntToEndPnt));
            }

            if (boundaryPlane != null && bParallelToDirection)
            {
                Point3d[] intPnts = new Point3d[] {};

                boundaryPlane.IntersectWith(curve, ref intPnts, tol);
                GetClosestPointsToCurve(curveBoundary, intPnts, ref intersectionPoint, tol);
            }

            return intersectionPoint;
        }

        /// <summary>
        /// Appends the points that lie on curve within tol. If none do and points is non-empty,
        /// every point is appended as a fallback.
        /// </summary>
        public static void GetClosestPointsToCurve(Curve3d curve, Point3d[] points, ref List<Point3d> closestPoints, Tol tol)
        {
            if (points == null)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                if (curve.IsOn(points[i], tol))
                {
                    closestPoints.Add(points[i]);
                }
            }

            // The fallback checks the list's total count, so a list that already held points
            // before the call gets no fallback points.
            if (closestPoints.Count == 0 && points.Length != 0)
            {
                closestPoints.AddRange(points);
            }
        }

        /// <summary>
        /// Picks the point nearest the requested beam end, measured in parameter space along curve.
        /// nPreferedBeamEnd 1 measures from dStart, 2 from dEnd, and anything else uses the nearer
        /// of the two.
        /// </summary>
        public static void GetClosetPointToCurve(List<Point3d> points, Curve3d curve, double dStart, double dEnd, ref Point3d closestPoint,
            int nPreferedBeamEnd, Tol tol)
        {
            List<GeomInfo> sortedPoints = new List<GeomInfo>();
            for (int i = 0; i < points.Count; i++)
            {
                double dParamOfPoint = curve.GetParamOf(points[i]);
                double distance = 0;

                if (nPreferedBeamEnd == 1)
                {
                    distance = Math.Abs(dParamOfPoint - dStart);
                }
                else if (nPreferedBeamEnd == 2)
                {
                    distance = Math.Abs(dEnd - dParamOfPoint);
                }
                else
                {
                    // Example: dStart 0, dEnd 10 and a point at parameter 3 give min(3, 7) = 3.
                    distance = Math.Min(Math.Abs(dParamOfPoint - dStart), Math.Abs(dEnd - dParamOfPoint));
                }

                sortedPoints.Add(new GeomInfo(distance, points[i]));
            }

            // The sort is ascending, so the smallest distance comes first. Distances within 1e-9
            // compare equal, and their order is then left to List.Sort.
            sortedPoints.Sort(delegate(GeomInfo x, GeomInfo y)
            {
                if (!RevitLinkUtils.ISEQUAL(x.Distance, y.Distance, 1e-9))
                {
                    return (x.Distance > y.Distance) ? 1 : -1;
                }

                return 0;
            });

            closestPoint = sortedPoints.FirstOrDefault().Point;
        }

        /// <summary>
        /// Pairs a candidate point with its distance so candidates can be sorted; the default
        /// constructor gives distance 0 and a new point.
        /// </summary>
        public class GeomInfo
        {
            public GeomInfo()
            {
                Distance = 0;
                Point = new Point3d();
            }

            public GeomInfo(double distance, Point3d point)
            {
                Distance = distance;
                Point = point;
            }

            public double Distance { get; set; }
            public Point3d Point { get; set; }
        }
    }
}
