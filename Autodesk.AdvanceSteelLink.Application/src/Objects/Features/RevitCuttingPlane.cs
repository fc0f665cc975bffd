/*
 * Models a cutting-plane feature, a beam shortening, and converts it between Advance Steel feature
 * objects, exchange-model objects and Revit. The base class's SetFromAS runs first and sets
 * OwnerCS; this class's SetFromAS then fills the plane's data in feet. GetALDENORObject and
 * SetFromALDENOR carry the plane through one coordinate system built by GetCS, converting between
 * feet and meters and applying OwnerCS.
 */
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using AsGeometry = Autodesk.AdvanceSteel.Geometry;
using ConstructionTypes = Autodesk.AdvanceSteel.ConstructionTypes;
using Mod = Autodesk.AdvanceSteel.Modelling;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    public class RevitCuttingPlane : RevitFeatureBase
    {
        public RevitCuttingPlane()
        {
            Origin = AsGeometry.Point3d.kOrigin;
            Normal = AsGeometry.Vector3d.kIdentity;
            Distance = 0.0;
            IsOnStart = false;
        }

        public RevitCuttingPlane(AsGeometry.Point3d origin, AsGeometry.Vector3d normal, double distance,
            bool isOnStart)
        {
            Origin = origin;
            Normal = normal;
            Distance = distance;
            IsOnStart = isOnStart;
        }

        public override FeatureType FeatType
        {
            get { return FeatureType.CuttingPlane; }
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Feature; }
        }

        public AsGeometry.Point3d Origin { get; set; }
        public AsGeometry.Vector3d Normal { get; set; }
        public double Distance { get; set; }
        public bool IsOnStart { get; set; }


        public override ADVANCEEXCHANGEMODELLib21.IGREXObject GetALDENORObject(ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            var cuttingPlane = new ADVANCEEXCHANGEMODELLib21.GARRONOCuttingPlaneClass();
            SetInfo(cuttingPlane);

            // The local frame is converted from feet to meters, and so is the owner matrix, so
            // that both are in meters before they are combined.
            var cs = GetCS().FeetToMeter().TransformBy(OwnerCS.FeetToMeter());

            cuttingPlane.CoordinateSystem = cs.ToCoordinateSystem();
            return cuttingPlane;
        }

        public override bool SetFromALDENOR(ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);
            var cuttingPlane = garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOCuttingPlane;

            // This runs the export steps in reverse: meters to feet first, then OwnerCS, which is
            // kept in feet. GetCS puts the normal on the Z axis, so the origin and the Z axis are
            // read back as Origin and Normal.
            var cs = cuttingPlane.CoordinateSystem.ToMatrix3d().MeterToFeet();
            cs = cs.TransformBy(OwnerCS);

            Origin = cs.GetOrigin();
            Normal = cs.GetZ().Normalize();
            Id = cuttingPlane.ID;
            return true;
        }

        public override void SetFromAS(Document doc, ConstructionTypes.FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
            var beamShortening = fo as Mod.BeamShortening;
            // A shortening with no beam leaves Normal, IsOnStart, Origin and Distance at their
            // current values.
            if (beamShortening.GetBeam() == null) return;

            // Normal is the reversed Z axis of the recipe matrix. IsOnStart is true only when the
            // shortened end is kStart.
            Normal = beamShortening.Recipe.Mat2WCS.GetZ().Negate();
            IsOnStart = beamShortening.End == Mod.Beam.eEnd.kStart;

            Origin = beamShortening.CS.GetOrigin().MMToFeet();

            Distance = beamShortening.InsLength.MMToFeet();
        }


        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        /// <summary>
        /// The frame has its origin at Origin and its Z axis along Normal. X is a vector
        /// perpendicular to Normal from GetPerpVector, and Y is Normal crossed with that X.
        /// </summary>
        public AsGeometry.Matrix3d GetCS()
        {
            var normalX = new AsGeometry.Vector3d(Normal);
            var tmpY = normalX.GetPerpVector();
            var normalY = normalX.CrossProduct(tmpY);
            var cs = new AsGeometry.Matrix3d();
            cs.SetCoordSystem(Origin, tmpY, normalY, normalX);
            return cs;
        }
    }
}
