/*
 * Turns a Revit boundary condition into a support object in the exchange model, in that direction
 * only, since CreateToRevit returns null. SetFromRevit fills Points and Bulges in step, one bulge
 * per point, and takes the restraint torsor from the element. GetALDENORObject then converts each
 * point and bulge from feet to meters, adds them to a new GARRONOSupportClass, attaches the torsor
 * as its release and adds the support to the model. GetALDENORObject reads Bulges at each index of
 * Points, so the two lists must always grow together, one entry each.
 */
using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ExtensionMethods = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitBoundaryConditions : RevitObject
    {
        /// <summary>
        /// Empty lists and a default torsor mean an object that was never filled still exports, as
        /// a support with no points.
        /// </summary>
        public RevitBoundaryConditions()
        {
            Points = new List<XYZ>();
            Bulges = new List<double>();
            Torsor = new GARRONOGeometryTorsorClass();
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var part = new GARRONOSupportClass();
            SetInfo(part);

            // Bulges[i] is read at the same index as Points[i], so both lists must have the same
            // length.
            for (int i = 0; i < Points.Count; i++)
            {
                part.AddPoint(ExtensionMethods.ToGeometryPoint(ExtensionMethods.FeetToMeter(Points[i])));
                part.AddBulge(ExtensionMethods.FeetToMeter(Bulges[i]));
            }
            // The release is the torsor from SetFromRevit, or the default one made in the
            // constructor.
            part.Release = Torsor;
            model.AddObject(part);
            return part;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        /// <summary>
        /// A point condition gives its point, a line condition its ends (the first with the
        /// bulge of an arc), an area condition the start of each curve of its outline; the
        /// torsor holds how each direction is restrained.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            BoundaryConditions boundary = doc.GetElement(reference) as BoundaryConditions;
            if (boundary == null)
                return false;

            switch (boundary.GetBoundaryConditionsType())
            {
                case BoundaryConditionsType.Point:
                    // A point condition has no curve, so its one point gets a zero bulge.
                    Points.Add(boundary.Point);
                    Bulges.Add(0.0);
                    break;
                case BoundaryConditionsType.Line:
                    // AddCurve adds the start with the arc's bulge, then the end is added with
                    // zero bulge, so a line condition always gives two points.
                    AddCurve(boundary.GetCurve());
                    Points.Add(boundary.GetCurve().GetEndPoint(1));
                    Bulges.Add(0.0);
                    break;
                case BoundaryConditionsType.Area:
                    // Only the start of each curve is added, and the curves of every loop go into
                    // the same lists, one loop after another.
                    foreach (CurveLoop loop in boundary.GetLoops())
                        foreach (Curve curve in loop)
                            AddCurve(curve);
                    break;
            }

            Torsor = RevitReleases.GetTorsor(boundary);
            return true;
        }

        // The curve's start, with the distance from its chord's middle to its own (feet) for an arc.
        private void AddCurve(Curve curve)
        {
            Points.Add(curve.GetEndPoint(0));
            // For an arc from (0,0,0) to (2,0,0) whose normalized midpoint Evaluate(0.5, true) is
            // (1,1,0), the chord middle is (1,0,0), so the bulge is 1 foot. Any curve that is not
            // an Arc gets 0.
            Bulges.Add(curve is Arc ? curve.Evaluate(0.5, true).DistanceTo(RevitLinkUtils.GetMidPoint(curve.GetEndPoint(0), curve.GetEndPoint(1))) : 0.0);
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Support; }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public List<XYZ> Points { get; private set; }
        public List<double> Bulges { get; private set; }

        public GARRONOGeometryTorsor Torsor { get; private set; }
    }
}
