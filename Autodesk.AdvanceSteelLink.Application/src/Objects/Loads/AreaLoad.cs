/*
 * Wraps Revit structural area, line and point loads for exchange with the ALDENOR model. Each
 * class's SetFromRevit reads one load element from a Reference. It appends that element's force
 * and moment vectors to the inherited Forces and Moments lists, and its locations, converted from
 * feet to meters, to Points. CreateToRevit checks that those lists have the shape its load type
 * needs. Create and GetForcesFromTorsor convert a force and moment pair to and from a torsor, each
 * class using its own suffix of the conversion so both directions stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.AdvanceSteelLink.Application.Utils;

using ADVANCEEXCHANGEMODELLib21;
using System.Collections;
namespace Autodesk.AdvanceSteelLink.Application.Objects.Loads
{
    /// <summary>
    /// Area load held as three force vectors plus the corner points of its outline, in meters.
    /// </summary>
    public class RevitAreaLoad : RevitLoadBase
    {
        public RevitAreaLoad()
        {

        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            return base.GetALDENORObject(model);
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // The base class runs before the type check, so it has already processed the reference
            // even when false is returned for an element that is not an area load.
            base.SetFromRevit(doc, reference);
            Element rvtElement = doc.GetElement(reference);
            if (!(rvtElement is AreaLoad))
                return false;
            
            AreaLoad areaLoad = rvtElement as AreaLoad;

            // The forces are added in the order ForceVector1, 2, 3 and stay in Revit's units,
            // unlike Points; CreateToRevit requires exactly these three.
            Forces.Add(areaLoad.ForceVector1);
            Forces.Add(areaLoad.ForceVector2);
            Forces.Add(areaLoad.ForceVector3);

            // Replaces Points with the outline from GetPoints, whose values are already in meters.
            Points = GetPoints(areaLoad);
            
            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = RevitLinkUtils.getActiveDocument(app);
            Element rvtLoad = null;

            // A polygon needs at least three points, and the three forces match what SetFromRevit
            // adds.
            if (Points.Count > 2 && Forces.Count == 3)
            {
                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < Points.Count; i++)
                {
                    var point0 = Points[i];
                    // The modulo closes the outline: with four points, i = 3 pairs Points[3] with
                    // Points[0], giving four edges.
                    var point1 = Points[(i + 1) % Points.Count];
                    Curve curve = RevitLinkUtils.CreateCurve(point0, point1);
                    // A null curve from CreateCurve is dropped, so the edge list can end up
                    // shorter than the point list.
                    if (curve != null)
                    {
                        curves.Add(curve);
                    }
                }

                // CurveLoop.Create throws when the curves do not form a contiguous chain; the
                // catch turns that into a null result.
                try
                {
                    CurveLoop mainLoop = CurveLoop.Create(curves);
                    IList<CurveLoop> loops = new List<CurveLoop>();
                    loops.Add(mainLoop);
                    // One index entry and one direction entry per force vector, three of each,
                    // matching the three forces checked above.
                    IList<int> index = new List<int>();
                    index.Add(-1);
                    index.Add(-1);
                    index.Add(-1);
                    IList<int> direction = new List<int>();
                    direction.Add(0);
                    direction.Add(0);
                    direction.Add(0);
                }
                catch (Exception)
                {
                    return null;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Builds a new torsor from a force and a moment with the A variant of the feet-to-meter
        /// conversion; GetForcesFromTorsor reads it back with the matching MeterToFeetA.
        /// </summary>
        public override GARRONOGeometryTorsor Create(XYZ forceVector, XYZ momentVector)
        {
            GARRONOGeometryTorsorClass result = new GARRONOGeometryTorsorClass();
            result.FeetToMeterA(forceVector, momentVector);
            return result;
        }

        public override void GetForcesFromTorsor(GARRONOGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetA(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType => RevitLoadType.AreaLoad;

        /// <summary>
        /// Uses the curves of only the first loop when the load has any, otherwise the curves from
        /// GetCurves at fine detail. Endpoint 0 and then endpoint 1 of each curve is converted to
        /// meters and passed to AddPointInTabNoDuplicates. A square loop A→B, B→C, C→D, D→A
        /// therefore offers A, B, B, C, C, D, D, A in that order. The final cast to XYZ[] needs
        /// every ArrayList entry to be an XYZ.
        /// </summary>
        private List<XYZ> GetPoints(AreaLoad areaLoad)
        {
            List<Curve> curves = new List<Curve>();
            IList<CurveLoop> curveLoops = areaLoad.GetLoops();
            if (curveLoops.Count > 0)
            {
                CurveLoopIterator clIt = curveLoops[0].GetCurveLoopIterator();
                while (clIt.MoveNext())
                {
                    Curve curve = clIt.Current;
                    curves.Add(curve);
                }
            }
            else
            {
                var opt = new Autodesk.Revit.DB.Options();
                opt.DetailLevel = ViewDetailLevel.Fine;
                curves = areaLoad.GetCurves(opt, true);
            }

            ArrayList tabPoints = new ArrayList();
            var nCurve = curves.Count;
            for (int nc = 0; nc < nCurve; nc++)
            {
                var curve = curves[nc];
                RevitLinkUtils.AddPointInTabNoDuplicates(RevitLinkUtils.GetCurveEndPoint(curve, 0).FeetToMeter(), ref tabPoints);
                RevitLinkUtils.AddPointInTabNoDuplicates(RevitLinkUtils.GetCurveEndPoint(curve, 1).FeetToMeter(), ref tabPoints);
            }
            return new List<XYZ>((XYZ[])tabPoints.ToArray(typeof(XYZ)));
        }
    }

    /// <summary>
    /// Line load held as start and end points in meters plus one force and one moment vector for
    /// each end.
    /// </summary>
    public class RevitLineLoad : RevitLoadBase
    {
        public RevitLineLoad()
        {
            
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            return base.GetALDENORObject(model);
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            Element rvtElement = doc.GetElement(reference);
            if (!(rvtElement is LineLoad))
                return false;

            LineLoad lineLoad = rvtElement as LineLoad;

            // Forces and moments are added pairwise in the order of ForceVector1/2 and
            // MomentVector1/2, which is the count IsValid checks.
            Forces.Add(lineLoad.ForceVector1);
            Forces.Add(lineLoad.ForceVector2);
            Moments.Add(lineLoad.MomentVector1);
            Moments.Add(lineLoad.MomentVector2);

            Points.Add(lineLoad.StartPoint.FeetToMeter());
            Points.Add(lineLoad.EndPoint.FeetToMeter());

            return true;
        }

        /// <summary>
        /// True only for exactly two points, two forces and two moments.
        /// </summary>
        bool IsValid => Points.Count == 2 && Forces.Count == Moments.Count && Forces.Count == 2;

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = RevitLinkUtils.getActiveDocument(app);
            if (!IsValid)
                return null;

            return null;
        }

        /// <summary>
        /// L variant of the conversion, paired with MeterToFeetL in GetForcesFromTorsor below.
        /// </summary>
        public override GARRONOGeometryTorsor Create(XYZ forceVector, XYZ momentVector)
        {
            GARRONOGeometryTorsorClass result = new GARRONOGeometryTorsorClass();
            result.FeetToMeterL(forceVector, momentVector);
            return result;
        }

        public override void GetForcesFromTorsor(GARRONOGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetL(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType => RevitLoadType.LineLoad;
    }

    /// <summary>
    /// Point load held as one location in meters with one force and one moment vector.
    /// </summary>
    public class RevitPointLoad : RevitLoadBase
    {
        public RevitPointLoad()
        {
            
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            return base.GetALDENORObject(model);
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            Element rvtElement = doc.GetElement(reference);
            if (!(rvtElement is PointLoad))
                return false;
            PointLoad pointLoad = rvtElement as PointLoad;

            Forces.Add(pointLoad.ForceVector);
            Moments.Add(pointLoad.MomentVector);

            Points.Add(pointLoad.Point.FeetToMeter());

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = RevitLinkUtils.getActiveDocument(app);
            // Requires at least one point, force and moment; extra entries are not rejected,
            // unlike the exact counts of the line load.
            if (Points.Count == 0 || Forces.Count == 0 || Moments.Count == 0)
                return null;
            
            return null;
        }

        /// <summary>
        /// P variant of the conversion, paired with MeterToFeetP in GetForcesFromTorsor below.
        /// </summary>
        public override GARRONOGeometryTorsor Create(XYZ forceVector, XYZ momentVector)
        {
            GARRONOGeometryTorsorClass result = new GARRONOGeometryTorsorClass();
            result.FeetToMeterP(forceVector, momentVector);
            return result;
        }

        public override void GetForcesFromTorsor(GARRONOGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetP(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType => RevitLoadType.PointLoad;
    }
}
