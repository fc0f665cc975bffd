/*
 * Geometry helpers between Revit elements and Advance Steel geometry. GetCS and the two
 * GetMatPhysCSStart overloads build coordinate-system matrices from a contour, or from a start
 * point, an end point and a normal. GetCuttingPlanesFromFamilyInstance reads a family instance's
 * fine solid and end points, and gets a reference face area from the uncut geometry through
 * GetFaceAreaAtBeamEndNoCuts. It passes them to GetCuttingPlanesFromBody, which turns planar faces
 * crossing the beam axis into start and end cutting planes. Other helpers return a host object's
 * largest face contour, an analytical curve and a family symbol's section contours, while the
 * static geomTol is shared by the plane tests.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ADVANCEEXCHANGEMODELLib21;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  public static class RevitGeometryUtils
  {
    #region Pipe Coordinate System

    /// <summary>
    /// The normal comes from the contour itself, so the overload's parallel check passes unless
    /// that normal is zero.
    /// </summary>
    public static Autodesk.AdvanceSteel.Geometry.Matrix3d GetCS(Polyline3d contour)
    {
      if (!contour.IsValid)
        return Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity;

      Vector3d normal = contour.Normal.Normalize();
      return GetCS(contour, normal);
    }

    /// <summary>
    /// The origin is the first vertex. U is the given normal, V points from the first vertex to the
    /// second vertex, or to the center of the first vertex's arc for a circle, and W = U × V. V, W
    /// and U are passed to SetCoordSystem in that order. An invalid contour, a zero normal or a
    /// normal not parallel to the contour's own gives identity.
    /// </summary>
    public static Autodesk.AdvanceSteel.Geometry.Matrix3d GetCS(this Polyline3d contour, Vector3d normal)
    {
      if (!contour.IsValid)
        return Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity;

      if (normal.IsZeroLength())
        return Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity;

      if (!normal.IsParallelTo(contour.Normal))
        return Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity;

      Point3d p0 = contour.Vertices[0];
      Point3d p1 = new Point3d();
      Point3d origin = new Point3d(p0);
      if (contour.IsCircle)
      {
        p1 = contour.VertexInformation[0].Center;
      }
      else
      {
        p1 = contour.Vertices[1];
      }

      Vector3d U = normal.Normalize();
      Vector3d V = (p1 - p0).Normalize();
      Vector3d W = U.CrossProduct(V);

      return new Matrix3d().SetCoordSystem(origin, V, W, U);
    }

    #endregion

    #region *******HOST OBJECT*******

    /// <summary>
    /// Returns the host face contour with the largest area, or null when the element, the face or
    /// every contour is missing. Thickness comes from the wall type width or the floor type
    /// thickness and is 0 for other hosts.
    /// </summary>
    public static Polyline3d GetContourFromHostObject(HostObject element, ref double offset)
    {
      if (element == null)
        return null;

      Autodesk.Revit.DB.Face face = ElementFeaturesHelper.GetHostFace(element);
      if (face == null)
        return null;

      double thickness = 0;
      if (element is Wall)
      {
        thickness = ParameterUtils.GetParameterValue<double>((element as Wall).WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM));
      }
      else if (element is Floor)
      {
        thickness = ParameterUtils.GetParameterValue<double>((element as Floor).FloorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM));
      }

      var plane = face.AsPlane();
      Matrix3d translation = Matrix3d.GetTranslation(plane.Normal * (-thickness / 2.0));
      plane.TransformBy(translation);

      var contours = ElementFeaturesHelper.GetFaceContours(face);
      contours = contours.OrderByDescending(x => x.Area).ToList();
      Polyline3d contour = null;
      if (contours.Count > 0)
      {
        contour = new Polyline3d(contours[0]);
      }
      // offset is written only after a face is found, so the early null returns leave the caller's
      // value unchanged.
      offset = -thickness;

      return contour;
    }

    // get the curve of the element's analytical counterpart, if it is a single curve
    public static Curve GetAnalyticalCurve(this Element element)
    {
      if (element == null)
        return null;
      
      Curve curve = null;
      // The counterpart is looked up in the element's own document.
      var analyticalElement = element.GetCounterPart<AnalyticalElement>(element.Document);

      if (analyticalElement != null && analyticalElement.IsSingleCurve())
        curve = analyticalElement.GetCurve();

      return curve;
    }

    #endregion *******END HOST OBJECT*******

    #region CUTTING PLANES

    /// <summary>
    /// Only the first solid of the fine-detail geometry is used, and no solid gives an empty list.
    /// </summary>
    public static List<RevitCuttingPlane> GetCuttingPlanesFromFamilyInstance(FamilyInstance family, Document doc)
    {
      Options options = new Options();
      options.DetailLevel = ViewDetailLevel.Fine;
      List<Solid> solids = family.GetSolids(options, true);
      if (solids.Count > 0)
      {
        XYZ startPoint, endPoint;
        Utilities.GetEndPoints(family, doc, out startPoint, out endPoint);

        double minFaceArea = GetFaceAreaAtBeamEndNoCuts(family);
        // -1 means no reference end face was found, and MaxValue sets the area filter to its
        // highest possible threshold.
        if (minFaceArea == -1)
          minFaceArea = double.MaxValue;

        return GetCuttingPlanesFromBody(startPoint, endPoint, solids.FirstOrDefault(), minFaceArea);
      }

      return new List<RevitCuttingPlane>();
    }

    /// <summary>
    /// Reads the geometry before cuts at medium detail and takes the first solid with faces and
    /// positive volume. It returns the area of the planar face that GetPlanarFace gives for the X
    /// direction (Z for columns) with tolerance 0.01. Any step that finds nothing leaves -1.
    /// </summary>
    public static double GetFaceAreaAtBeamEndNoCuts(FamilyInstance familyInstance)
    {
      double area = -1;

      //solid size for where there are no cuts
      Options opt = new Options();
      opt.DetailLevel = ViewDetailLevel.Medium;
      GeometryElement g = familyInstance.GetOriginalGeometry(opt);
      if (g != null)
      {
        Solid s = g.OfType<Solid>().Where(x => !x.Faces.IsEmpty && x.Volume > 0).FirstOrDefault();
        if(s != null)
        {
          Vector3d dir = new Vector3d(1, 0, 0);
          if (Mapping.Utils.ExtensionMethods.IsColumn(familyInstance))
            dir = new Vector3d(0, 0, 1);

          PlanarFace face = s.GetPlanarFace(dir.ToXYZ(), 0.01);
          if (face != null)
            area = face.Area;
        }
      }

      return area;
    }

    /// <summary>
    /// Each kept face whose normal has a positive dot product with beamDirection becomes a start
    /// candidate, and every other face becomes an end candidate. A later candidate replaces an
    /// earlier one, so the last qualifying face on each side wins. Results are added only after the
    /// loop, so any exception returns an empty list.
    /// </summary>
    public static List<RevitCuttingPlane> GetCuttingPlanesFromBody(XYZ pntStart, XYZ pntEnd, Solid body, double minFaceArea)
    {
      List<RevitCuttingPlane> list = new List<RevitCuttingPlane>();

      Point3d startPoint = pntStart.ToPoint3d();
      Point3d endPoint = pntEnd.ToPoint3d();

      // beamDirection points from end toward start: start (0,0,0) and end (10,0,0) give (-1,0,0).
      Vector3d beamDirection = startPoint.Subtract(endPoint).Normalize();

      try
      {
        RevitCuttingPlane resultStart = null;
        RevitCuttingPlane resultEnd = null;
        bool foundStartPlane = false;
        bool foundEndPlane = false;
        foreach (PlanarFace face in body.Faces.OfType<PlanarFace>())
        {
          // Faces smaller than the reference end-face area, within 0.009, are skipped.
          if (RevitLinkUtils.ISSMALLER(face.Area, minFaceArea, 0.009))
            continue;

          BoundingBoxUV bboxUV = face.GetBoundingBox();
          UV p1 = bboxUV.Min; UV p2 = bboxUV.Max;
          // The normal is taken at the centre of the face's UV bounding box.
          UV midUV = p1 + 0.5 * (p2 - p1);
          Vector3d normal = ExtensionMethods.ToVector3d(face.ComputeNormal(midUV));
          
          Autodesk.AdvanceSteel.Geometry.Plane plane = new Autodesk.AdvanceSteel.Geometry.Plane(face.Origin.ToPoint3d(), normal);
          Line3d line = new Line3d(startPoint, endPoint);
         
          // |cos| ≤ 0.1 means the axis and the normal are about 84° or more apart, so the face
          // runs nearly along the beam.
          if (Math.Abs(line.Direction.DotProduct(normal)) <= 0.1)
            continue;

          
          // A line lying in the plane has no single intersection point, so such faces are skipped.
          if (plane.IsOn(line, geomTol))
            continue;

          Point3d intersectionPoint = new Point3d();
          
          if (!plane.IntersectWith(line, out intersectionPoint, geomTol))
            continue;

          double planeTol = 3.2e-4;
          double distStart = intersectionPoint.DistanceTo(startPoint);
          double distEnd = intersectionPoint.DistanceTo(endPoint);

          if (normal.DotProduct(beamDirection) > 0)
          {
            // A start plane is built while no start face has been matched, and only if the face
            // either misses the start point or is tilted against the axis. A perpendicular face
            // through the start point is the plain end.
            if (foundStartPlane == false && (!RevitLinkUtils.ISEQUAL(distStart, 0, planeTol) || !normal.IsParallelTo(beamDirection, new Tol(1e-5, 1e-5))))
            {
              resultStart = new RevitCuttingPlane(new Point3d(intersectionPoint), new Vector3d(normal), 0, true);
              if (resultStart.Normal.IsParallelTo(beamDirection, new Tol(1e-5, 1e-5)))
              {
                // Example with the axis above: a perpendicular face at x = 0.5 gives distStart
                // 0.5. Since startPoint − intersection = (-0.5,0,0) is codirectional with
                // beamDirection, Distance is +0.5, and a face at x = -0.5 gives -0.5.
                resultStart.Distance = distStart;
                //test for normal
                Vector3d testpnt = startPoint.Subtract(intersectionPoint).Normalize();
                if (!(testpnt.IsCodirectionalTo(beamDirection, new Tol(0.01, 0.01))))
                  resultStart.Distance *= -1;
              }
              else
              {
                //if normal is not correct, we project pntStart on the line formed by intersectionPnt with (-1*)surface normal
                Point3d pntOnCutLine = new Point3d(intersectionPoint);
                double projectionDist = 0;
                // For a tilted face, CalculateExtremityPoint supplies the distance and the point
                // on the cut line. The sign turns negative when that point lies beyond the start,
                // outside the beam.
                RevitLinkUtils.CalculateExtremityPoint(face, endPoint, startPoint, ref projectionDist, ref pntOnCutLine);
                resultStart.Distance = projectionDist;
                //test for normal
                if (startPoint.Subtract(pntOnCutLine).Normalize().DotProduct(beamDirection) < 0)
                  resultStart.Distance *= -1;
              }
            }
            else if (RevitLinkUtils.ISEQUAL(distStart, 0, planeTol))
              foundStartPlane = true;

            continue;
          }
          else
          {
            // An end candidate is built when no end face has been matched and the intersection is
            // away from the end point, or whenever the normal is not parallel to the axis.
            if ((foundEndPlane == false && !RevitLinkUtils.ISEQUAL(distEnd, 0, planeTol)) || !normal.IsParallelTo(beamDirection, new Tol(1e-5, 1e-5)))
            {
              resultEnd = new RevitCuttingPlane(new Point3d(intersectionPoint), new Vector3d(normal), 0, false);
              if (resultEnd.Normal.IsParallelTo(beamDirection, new Tol(1e-5, 1e-5)))
              {
                // Mirrors the start case: a perpendicular face at x = 9.5 gives intersection − end
                // = (-0.5,0,0), codirectional with beamDirection, so Distance is +0.5.
                resultEnd.Distance = distEnd;
                //test for normal
                Vector3d testpnt = intersectionPoint.Subtract(endPoint).Normalize();
                if (!testpnt.IsCodirectionalTo(beamDirection, new Tol(0.01, 0.01)))
                  resultEnd.Distance *= -1;
              }
              else
              {
                //if normal is not correct, we project pntEnd on the line formed by intersectionPnt with (-1*)surface normal
                Point3d pntOnCutLine = new Point3d(intersectionPoint);
                double projectionDist = 0;
                RevitLinkUtils.CalculateExtremityPoint(face, startPoint, endPoint, ref projectionDist, ref pntOnCutLine);
                resultEnd.Distance = projectionDist;
                //test for normal
                if(pntOnCutLine.Subtract(endPoint).Normalize().DotProduct(beamDirection) < 0)
                  resultEnd.Distance *= -1;
              }
            }
            else if (RevitLinkUtils.ISEQUAL(distEnd, 0, planeTol))
              foundEndPlane = true;
          }
        }
        
        // The start plane is listed before the end plane, and a side is dropped when its uncut end
        // face was found.
        if (resultStart != null && !foundStartPlane)
          list.Add(resultStart);
        if (resultEnd != null && !foundEndPlane)
          list.Add(resultEnd);
      }
      catch (Exception ex)
      {
      }

      return list;
    }

    #endregion CUTTING PLANES

    #region *******ELEMENT PROFILE*******

    /// <summary>
    /// For each solid of the fine geometry, including non-visible objects, takes the planar face
    /// GetPlanarFace returns for the X direction. Only the face's first edge loop becomes a
    /// polyline, with edges following the face orientation. Solids without such a face add nothing,
    /// and an exception stops the scan but keeps the contours already added.
    /// </summary>
    public static List<Polyline3d> GetSectionContours(this FamilySymbol symbol)
    {
      List<Polyline3d> retValue = new List<Polyline3d>();

      if (symbol == null)
        return retValue;

      try
      {
        // Get solid

        Options opt = new Options();
        opt.DetailLevel = ViewDetailLevel.Fine;
        opt.IncludeNonVisibleObjects = true;

        List<Solid> solids = symbol.GetSolids(opt, false);

        foreach (Solid s in solids)
        {
          Face face = s.GetPlanarFace(XYZ.BasisX, 0.01);
          if (face != null)
          {
            EdgeArray edgeArray = face.EdgeLoops[0];
            CurveArray curveArray = new CurveArray();

            foreach (Edge edge in edgeArray)
            {
              curveArray.Append(edge.AsCurveFollowingFace(face));
            }

            retValue.Add(curveArray.ToPolyline());
          }
        }
      }
      catch (Exception ex)
      {
      }

      return retValue;
    }

    #endregion *******END ELEMENT PROFILE*******

    #region *******GEOMETRY CALCULUS SA->REVIT*******

    /// <summary>
    /// Shared 2e-3 tolerance for IsOn and IntersectWith in GetCuttingPlanesFromBody; it is public
    /// and static, so a change affects every call.
    /// </summary>
    public static Tol geomTol = new Tol(2e-3, 2e-3);
    /// <summary>
    /// The origin is CADStart, U is the line normal and V points from CADStart to CADEnd. W = U ×
    /// V, and V is then recomputed as W × U, which drops any part of V along U. A null line gives a
    /// default-constructed Matrix3d.
    /// </summary>
    public static Matrix3d GetMatPhysCSStart(IGREXLine line)
    {
      if (line == null)
        return new Matrix3d();

      Vector3d vdirU = line.Normal.ToVector3d().Normalize();
      Point3d start = line.CADStart.ToPoint3d();
      Vector3d vdirV = line.CADEnd.ToPoint3d().Subtract(start).Normalize();
      Vector3d vdirW = vdirU.CrossProduct(vdirV);
      vdirV = vdirW.CrossProduct(vdirU);

      return new Matrix3d().SetCoordSystem(start, vdirV, vdirW, vdirU);
    }

    /// <summary>
    /// Builds the same matrix from the provider's profile data, and a null provider or null data
    /// gives identity.
    /// </summary>
    public static Matrix3d GetMatPhysCSStart(this IFamilyProfileDataProvider provider)
    {
      if (provider == null)
        return Matrix3d.kIdentity;

      FamilyProfileData profileData = provider.GetProfileData();
      if (profileData == null)
        return Matrix3d.kIdentity;

      // get defined normal
      Vector3d vdirU = profileData.Normal.ToVector3d().Normalize();

      // get defined position
      Point3d start = profileData.StartPoint.ToPoint3d();

      // get vector on between the two profiles
      Vector3d vdirV = profileData.EndPoint.ToPoint3d().Subtract(start).Normalize();

      Vector3d vdirW = vdirU.CrossProduct(vdirV);
      // Example: with normal (0,0,1) and an end point one unit along x and one unit up, the
      // vertical part of V is removed and V points along x.
      vdirV = vdirW.CrossProduct(vdirU);

      return new Matrix3d().SetCoordSystem(start, vdirV, vdirW, vdirU);
    }

    #endregion *******END GEOMETRY CALCULUS*******
  }
}
