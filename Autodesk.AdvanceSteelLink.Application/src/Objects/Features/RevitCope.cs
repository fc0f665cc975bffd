using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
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

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    public class RevitCope : RevitFeatureBase
    {
        #region Constructors

        public RevitCope()
        {
            CS = Matrix3d.kIdentity;
            Radius = 0;
            _isConcrete = false;
        }

        #endregion

        #region Overrides

        public override FeatureType FeatType
        {
            get { return FeatureType.Cope; }
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Feature; }
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOCope garronoObj = new GARRONOCopeClass();
            SetInfo(garronoObj);

            var cs = CS.FeetToMeter();
            if (!_isConcrete)
            {
                cs = cs.TransformBy(
                    OwnerCS.FeetToMeter());
            }
            Autodesk.AdvanceSteel.Geometry.Point3d origin;
            Autodesk.AdvanceSteel.Geometry.Vector3d vX;
            Autodesk.AdvanceSteel.Geometry.Vector3d vY;
            Autodesk.AdvanceSteel.Geometry.Vector3d vZ;
            cs.GetCoordSystem(out origin, out vX, out vY, out vZ);
            cs.SetCoordSystem(origin, vY.CrossProduct(vX), vY, vX);

            garronoObj.CoordinateSystem = cs.ToCoordinateSystem();
            garronoObj.Radius = Radius.FeetToMeter();

            return garronoObj;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            var garronoCope = garronoObject as GARRONOCope;
            var cope = garronoCope.CoordinateSystem.ToMatrix3d().MeterToFeet();
            Autodesk.AdvanceSteel.Geometry.Point3d origin;
            Autodesk.AdvanceSteel.Geometry.Vector3d vX;
            Autodesk.AdvanceSteel.Geometry.Vector3d vY;
            Autodesk.AdvanceSteel.Geometry.Vector3d vZ;
            cope.GetCoordSystem(out origin, out vX, out vY, out vZ);
            cope.SetCoordSystem(origin, vZ, vY, -vX);

            CS = cope.TransformBy(OwnerCS);
            Radius = garronoCope.Radius.MeterToFeet();
            Id = garronoCope.ID;
            return true;
        }

        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);

            var beamNotch = fo as Autodesk.AdvanceSteel.Modelling.BeamNotch;
            double radius = 0.0;
            if (beamNotch.CornerType == BeamNotch.eBeamNotchCornerType.kScalloping)
            {
                radius = -beamNotch.CornerRadius;
            }
            else if (beamNotch.CornerType == BeamNotch.eBeamNotchCornerType.kFilled)
            {
                radius = beamNotch.CornerRadius;
            }
            CS = beamNotch.CS.MMToFeet();
            Radius = radius.MMToFeet();
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        #endregion

        #region Properties

        public Matrix3d CS { get; set; }
        public double Radius { get; set; }
        private bool _isConcrete;

        #endregion
    }
}
