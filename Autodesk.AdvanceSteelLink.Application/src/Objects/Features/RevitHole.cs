/*
 * Abstract base for hole features that hold one coordinate system (CS), a list of locations, and a
 * diameter, depth and hole type, and copies them between a GARRONO exchange object, an Advance
 * Steel connection hole feature and this object. GetALDENORObject and SetFromALDENOR mirror each
 * other through FeetToMeter and MeterToFeet, while SetFromAS reads an Advance Steel feature.
 * CreateToAS writes one ConnectionHoleFeature per location back onto a plate or beam. CreateEmpty
 * picks the subclass from an Advance Steel hole type, and each subclass supplies its family name
 * and its hole contour through CreateHole.
 */
using System;
using System.Collections.Generic;

using Autodesk.AdvanceSteel.Geometry;
using asg = Autodesk.AdvanceSteel.Geometry;
using Asg = Autodesk.AdvanceSteel.Geometry;
using Asc = Autodesk.AdvanceSteel.ConstructionTypes;
using ads_cad = Autodesk.AdvanceSteel.ConstructionTypes;
using ads_mod = Autodesk.AdvanceSteel.Modelling;
using ads_conn = Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Application.Utils;

using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    public abstract class RevitHole: RevitFeatureBase
    {
        public abstract string FamilyName { get; }

        /// <summary>
        /// Frame the Locations are expressed in; CreateToAS takes its origin and x and y axes to
        /// place each hole.
        /// </summary>
        public Asg.Matrix3d CS { get; set; }

        /// <summary>
        /// Points are local to CS: SetFromAS maps each origin through the inverse of the feature
        /// frame before storing it.
        /// </summary>
        public List<Asg.Point3d> Locations { get; set; }

        public double Diameter { get; set; }

        public double Depth { get; set; }

        public eHoleType HoleType { get; protected set; }

        protected abstract Autodesk.AdvanceSteel.Contours.Hole CreateHole();

        /// <summary>
        /// The defaults let GetALDENORObject and CreateToAS run before any Set call.
        /// </summary>
        protected RevitHole()
        {
            CS = asg.Matrix3d.kIdentity;
            Locations = new List<asg.Point3d>();
            Diameter = 1.0;
            Depth = 1.0;

            HoleType = eHoleType.eNONE;
        }

        public override FeatureType FeatType
        {
            get { return FeatureType.Hole; }
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Hole; }
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var hole = new GARRONOHoleClass();
            // Base information is written first and the hole-specific fields follow.
            SetInfo(hole);

            hole.CoordinateSystem = CS.FeetToMeter().ToCoordinateSystem();

            // locations
            foreach (var location in Locations)
            {
                hole.AddLocation(location.FeetToMeter().ToGeometryPoint());
            }

            hole.Diameter = Diameter.FeetToMeter();
            hole.Depth = Depth.FeetToMeter();
            hole.Type = HoleType;

            return hole;
        }

        /// <summary>
        /// Locations are appended, not cleared, so calling this twice on one instance duplicates
        /// them.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            // base
            base.SetFromALDENOR(garronoObject);

            // The object must be a GARRONOHole; otherwise the 'as' cast gives null and the next
            // line throws.
            var garronoHole = garronoObject as GARRONOHole;
            CS = garronoHole.CoordinateSystem.ToMatrix3d().MeterToFeet();
            // Only CS is moved into the owner's frame; the locations stay local to it.
            CS = CS.TransformBy(OwnerCS);

            for (int i = 0; i < garronoHole.NbOfLocations; i++)
            {
                    Locations.Add(garronoHole.Location[i].ToPoint3d().MeterToFeet());
            }

            Diameter    = garronoHole.Diameter.MeterToFeet();
            Depth       = garronoHole.Depth.MeterToFeet();
            HoleType    = garronoHole.Type;
            Id          = garronoHole.ID;

            return true;
        }

        public override void SetFromAS(Autodesk.Revit.DB.Document doc, Asc.FeatureObject fo)
        {
            base.SetFromAS(doc, fo);

            // fo must be a ConnectionHoleFeature.
            ConnectionHoleFeature hfeat = (fo as ConnectionHoleFeature);

            Point3d[] positions;
            hfeat.GetElementOrigins(out positions);
            // The inverse maps world origins into feature-local points. For example, a feature
            // origin at (100,0,0) with aligned axes turns a position (150,20,0) into (50,20,0)
            // before MMToFeet.
            Matrix3d fmat = hfeat.CS.GetInverse();
            for (int i = 0; i < positions.Length; i++)
            {
                Point3d p = new Point3d(positions[i]);
                p = p.TransformBy(fmat);
                Locations.Add(p.MMToFeet());
            }
            CS       = OwnerCS * fo.CS.MMToFeet();
            Diameter = hfeat.Hole.Diameter.MMToFeet();
            Depth    = (hfeat.Depth).MMToFeet();
        }

        /// <summary>
        /// Returns the unique ids of the created features: an empty list for a null element, and no
        /// entry for elements that are neither Plate nor Beam.
        /// </summary>
        public List<Guid> CreateToAS(Asc.AtomicElement atomicElement)
        {
            var holeHandles = new List<Guid>();

            if (atomicElement == null)
                return holeHandles;

            Matrix3d mmCs = CS.FeetToMM();

            foreach (var location in Locations)
            {
                Point3d origin;
                Vector3d x;
                Vector3d y;
                Vector3d z;

                mmCs.GetCoordSystem(out origin, out x, out y, out z);

                Point3d pt = location.FeetToMM();
                // Only the location's x and y are used, so every hole lies on the CS XY plane.
                // With origin (0,0,0) and unit axes, a location of (10,5,3) mm gives p = (10,5,0).
                Point3d p = origin + (pt.x * x) + (pt.y * y);

                // Each hole gets its own frame with the shared axes and a shifted origin.
                Matrix3d newcs = new Matrix3d();
                newcs.SetCoordSystem(p, x, y, z);

                ConnectionHoleFeature hfeat = null;

                if (atomicElement is Plate)
                {
                    hfeat = new ConnectionHolePlate((atomicElement as Plate), newcs);
                }
                else if (atomicElement is Beam)
                {
                    // Beam holes are referenced to the start end.
                    hfeat = new ConnectionHoleBeam((atomicElement as Beam), newcs, Beam.eEnd.kEndStart);
                }

                if (hfeat != null)
                {
                    // A 1 by 1 arranger with zero spacing makes each feature carry exactly one
                    // hole at its frame origin.
                    hfeat.Arranger = new RectangularArranger(new asg.Matrix2d(), 0.0, 0.0, 1, 1);
                    hfeat.Hole = CreateHole();
                    hfeat.Role = JointTransferID;

                    // add to element
                    atomicElement.AddFeature(hfeat);
                    // The id is read after AddFeature.
                    holeHandles.Add(hfeat.GetUniqueId());
                }
            }

            return holeHandles;
        }

        /// <summary>
        /// Returns null for hole types with no case. All extended types share RevitExtendedHole and
        /// differ only by the HoleType set here.
        /// </summary>
        public static RevitHole CreateEmpty(Autodesk.AdvanceSteel.Contours.Hole.eHoleType type)
        {
            RevitHole rhole = null;

            switch (type)
            {
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kRound:
                    rhole = new RevitRoundHole();
                    break;

                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kSlotted:
                    rhole = new RevitSlottedHole();
                    break;

                //extended hole types
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kExtTwoBoltSlip:
                    rhole = new RevitExtendedHole();
                    rhole.HoleType = eHoleType.eEXT_TWO_BOLT_SLIP;
                    break;
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kExtOneBoltSlip:
                    rhole = new RevitExtendedHole();
                    rhole.HoleType = eHoleType.eEXT_ONE_BOLT_SLIP;
                    break;
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kExtOneBoltCenter:
                    rhole = new RevitExtendedHole();
                    rhole.HoleType = eHoleType.eEXT_ONE_BOLT_CENTER;
                    break;
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kExtOneBoltSide:
                    rhole = new RevitExtendedHole();
                    rhole.HoleType = eHoleType.eEXT_ONE_BOLT_SIDE;
                    break;
                case Autodesk.AdvanceSteel.Contours.Hole.eHoleType.kExtTwoBoltFix:
                    rhole = new RevitExtendedHole();
                    rhole.HoleType = eHoleType.eEXT_TWO_BOLT_FIX;
                    break;
                default:
                    break;
            }

            return rhole;
        }
    }
}
