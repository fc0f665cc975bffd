namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    using System;
#if RELEASE2018
    using ADVANCEEXCHANGEMODELLibRelease2018;
#elif RELEASE2019
    using ADVANCEEXCHANGEMODELLibRelease2019;
#elif RELEASE2020
    using ADVANCEEXCHANGEMODELLibRelease2020;
#elif RELEASE2021
    using ADVANCEEXCHANGEMODELLibRelease2021;
#elif RELEASE2022
    using ADVANCEEXCHANGEMODELLibRelease2022;
#elif RELEASE2023
    using ADVANCEEXCHANGEMODELLibRelease2023;
#elif RELEASE2024
    using ADVANCEEXCHANGEMODELLibRelease2024;
#elif RELEASE2025
    using ADVANCEEXCHANGEMODELLibRelease2025;
#elif RELEASE2026
    using ADVANCEEXCHANGEMODELLibRelease2026;
#elif RELEASE2027
    using ADVANCEEXCHANGEMODELLibRelease2027;
#else
    using ADVANCEEXCHANGEMODELLib21;
#endif

#if IMPORT
    using Autodesk.AdvanceSteelLink.IndexingService;
#endif
    using Autodesk.AdvanceSteel.Geometry;
    using Autodesk.AdvanceSteelLink.Application.Utils;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class ElementFeaturesHelper
    {
        public static void ClearCache()
        {
        }

        public static List<RevitCutOut> GetCutOuts(Element element, Document doc)
        {
            List<RevitCutOut> cutOuts = new List<RevitCutOut>();

            if (element == null || doc == null)
            {
                return cutOuts;
            }

            List<Polyline3d> profiles = new List<Polyline3d>();
            var openings = RevitModelOpenings.GetOpenings(doc, element.Id);
            foreach (var opening in openings)
            {
                profiles.AddRange(ProcessOpening(opening));
            }

            if (element is Wall)
            {
                var dependentFamilyInstances =
                    GetDependentElements<FamilyInstance>(element, doc,
                        BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows);
                profiles.AddRange(ProcessDoorsAndWindows(dependentFamilyInstances, doc));
            }

            profiles.AddRange(GetInnerContours(element as HostObject));
#if RELEASE2015
            profiles = profiles.Distinct(EqualityComparer<Polyline3d>.Default).ToList();
#else
            profiles = profiles.Distinct(new InlineComparer<Polyline3d>((x, y) => x.IsEqualTo(y, new Tol(1e-4, 1e-4)),
                x => 0)).ToList();
#endif

            foreach (var profile in profiles)
            {
                cutOuts.Add(new RevitCutOut(profile));
            }

            return cutOuts;
        }

        public static List<Polyline3d> ProcessOpening(Opening opening)
        {
            List<Polyline3d> polyList = new List<Polyline3d>();
            if (opening == null)
            {
                return polyList;
            }
            if (opening.IsRectBoundary)
            {
                Polyline3d poly = new Polyline3d();
                if (opening.BoundaryRect.Count >= 4)
                {
                    foreach (var point in opening.BoundaryRect)
                    {
                        poly.Append(point.ToPoint3d());
                    }
                }
                else
                {
                    if (opening.Host == null || !(opening.Host is HostObject))
                    {
                        return polyList;
                    }

                    var face = GetHostFace(opening.Host as HostObject);
                    if (face == null)
                    {
                        return polyList;
                    }

                    var openingFacePlane = face.AsPlane();
                    var minPoint  = opening.BoundaryRect[0].ToPoint3d();
                    var maxPoint  = opening.BoundaryRect[1].ToPoint3d();

                    var normal    = openingFacePlane.Normal.GetPerpVector();
                    var maxPlane  = new Autodesk.AdvanceSteel.Geometry.Plane(maxPoint, normal);
                    var minPlane  = new Autodesk.AdvanceSteel.Geometry.Plane(minPoint, normal);

                    var maxPrime  = maxPoint.OrthoProject(minPlane);
                    var minPrime  = minPoint.OrthoProject(maxPlane);

                    poly.Append(minPoint);
                    poly.Append(minPrime);
                    poly.Append(maxPoint);
                    poly.Append(maxPrime);
                    poly.Reinitialize(0);
                }

                if (poly.IsValid)
                {
                    poly.IsClosed = true;
                    polyList.Add(poly);
                }
            }
            else
            {
                List<Sketch> dependentSketches = GetDependentElements<Sketch>(opening, opening.Document);
                if (dependentSketches.Count > 0)
                {
                    polyList.AddRange(ProcessSketchList(dependentSketches));
                }
                else
                {
                    Polyline3d poly = SortCurves(opening.BoundaryCurves.ToList()).ToCurveArray().ToPolyline();

                    if (poly.IsValid)
                    {
                        poly.IsClosed = true;
                        polyList.Add(poly);
                    }
                }
            }

            return polyList;
        }

        public static List<Polyline3d> GetInnerContours(HostObject host)
        {
            List<Polyline3d> polyList = new List<Polyline3d>();

            if (host == null)
            {
                return polyList;
            }

            var contourList =
                ProcessSketchList(GetDependentElements<Sketch>(host, host.Document));

            contourList = contourList.OrderByDescending(x => x.Area).ToList();

            if (contourList.Count == 0)
            {
                return polyList;
            }

            var polymax = new Polyline3d(contourList.FirstOrDefault());

            for (int i = 1; i < contourList.Count; i++)
            {
                if (polymax.IsInside(contourList[i]))
                {
                    polyList.Add(contourList[i]);
                }
            }

            return polyList;
        }

        public static Face GetHostFace(HostObject host)
        {
            Face wallFace = null;

            Reference sideFace = null;

            if (host is Wall)
            {
                sideFace = HostObjectUtils.GetSideFaces(host, ShellLayerType.Exterior).FirstOrDefault();
            }
            else if (host is Floor)
            {
                sideFace = HostObjectUtils.GetBottomFaces(host).FirstOrDefault();
            }

            if (sideFace != null)
            {
                var face = host.GetGeometryObjectFromReference(sideFace);

                if (face != null && face is Face)
                {
                    wallFace = face as Face;
                }
            }

            return wallFace;
        }

        public static List<Polyline3d> GetFaceContours(Face face)
        {
            List<Polyline3d> polyList = new List<Polyline3d>();

            if (face == null)
            {
                return polyList;
            }

            var openingFacePlane = face.AsPlane();

            foreach (EdgeArray loop in face.EdgeLoops)
            {
                CurveArray faceLoop = new CurveArray();
                foreach (Edge faceEdge in loop)
                {
                    faceLoop.Append(faceEdge.AsCurveFollowingFace(face));
                }

                var poly = faceLoop.ToPolyline();
                if (poly != null)
                {
                    poly.IsClosed = true;
                    poly.Project(openingFacePlane, openingFacePlane.Normal);
                    polyList.Add(poly);
                }
            }

            return polyList;
        }

        public static List<Curve> SortCurves(List<Curve> curves)
        {
            List<Curve> sortedCurves = new List<Curve>();
            if (curves.Count == 0)
            {
                return sortedCurves;
            }

            int count = curves.Count - 1;
            sortedCurves.Add(curves.First());
            curves.RemoveAt(0);

            for (int i = 0; i < count; i++)
            {
                var lastCurve = sortedCurves.Last();
                for (int k = 0; k < curves.Count; k++)
                {
                    var currentCurve = curves[k];
                    var endPoint = lastCurve.GetEndPoint(1);
                    var startPt = currentCurve.GetEndPoint(0);
                    var endPt = currentCurve.GetEndPoint(1);
                    if (endPoint.IsAlmostEqualTo(startPt))
                    {
                        sortedCurves.Add(currentCurve);
                        curves.RemoveAt(k);
                        break;
                    }

                    if (endPoint.IsAlmostEqualTo(endPt))
                    {
                        sortedCurves.Add(currentCurve.CreateReversed());
                        curves.RemoveAt(k);
                        break;
                    }
                }
            }

            return sortedCurves;
        }
        
        static List<Polyline3d> ProcessSketchList(List<Sketch> sketchList)
        {
            List<Polyline3d> polyList = new List<Polyline3d>();
            foreach (var sketch in sketchList)
            {
                if (sketch == null)
                {
                    continue;
                }

                try
                {
                    foreach (CurveArray profile in sketch.Profile)
                    {
                        var poly =
                            SortCurves(profile.ToList()).ToCurveArray().ToPolyline();

                        if (poly.IsValid)
                        {
                            poly.IsClosed = true;
                            polyList.Add(poly);
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            return polyList;
        }
        
        static List<Polyline3d> ProcessDoorsAndWindows(
            List<FamilyInstance> doorsAndWindows, Document doc)
        {
            List<Polyline3d> polyList = new List<Polyline3d>();
            var groupedDoorsAndWindows = doorsAndWindows
                .GroupBy(x => x.Symbol.Family.Name + x.Symbol.Name).ToList();
#if RELEASE2015
            for (int gi = 0; gi < groupedDoorsAndWindows.Count(); gi++)
#else
            for (int gi = 0; gi < groupedDoorsAndWindows.Count; gi++)
#endif
            {
                List<Polyline3d> cutOuts = new List<Polyline3d>();

                var dw = groupedDoorsAndWindows[gi].FirstOrDefault();
                Document famDoc = null;
                try
                {
                    famDoc = doc.EditFamily(dw.Symbol.Family);

                    foreach (var op in new FilteredElementCollector(famDoc).OfClass(typeof(Opening)))
                    {
                        cutOuts.AddRange(ProcessOpening(op as Opening));
                    }

                    famDoc.Close(false);
                    famDoc = null;
                }
                catch (Exception)
                {
                    famDoc?.Close(false);
                    continue;
                }

                if (cutOuts.Count > 0)
                {
                    foreach (var dorw in groupedDoorsAndWindows[gi])
                    {
                        var transform = dorw.GetTotalTransform();
                        if (transform != null)
                        {
                            var m = new Matrix3d();
                            m.SetCoordSystem(transform.Origin.ToPoint3d(),
                                transform.BasisX.ToVector3d(), transform.BasisY.ToVector3d(),
                                transform.BasisZ.ToVector3d());
                            foreach (var contour in cutOuts)
                            {
                                var placed = new Polyline3d(contour);
                                placed.TransformBy(m);
                                polyList.Add(placed);
                            }
                        }
                    }
                }
            }

            return polyList;
        }
    }
}
