using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;

#if IMPORT
using Autodesk.AdvanceSteelLink.IndexingService;
#endif

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    using ADVANCEEXCHANGEMODELLib21;

    public class SlabAdapter : FeatureAdapter<GARRONOSlab>
    {
        #region Constructors

        public SlabAdapter(GARRONOSlab item)
            : base(item)
        {
        }

        #endregion

        #region Overrides
        
        public override double CutBackEnd
        {
            set { }
        }

        public override double CutBackStart
        {
            set { }
        }

        public override int FeaturesCount
        {
            get { return _item.NbOfCutOuts; }
        }

        public override int HolesCount
        {
            get { return _item.NbOfHoles; }
        }

        public override void AddCutOut(IGREXCutOut cutOut)
        {
            if (cutOut != null)
            {
                _item.AddCutOut(cutOut);
            }
        }

        public override void AddHole(GARRONOHole hole)
        {
            if (hole != null)
            {
                _item.AddHole(hole);
            }
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            if (index < 0 || index >= FeaturesCount)
            {
                return null;
            }

            return _item.get_CutOut(index);
        }

        public override GARRONOHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount)
            {
                return null;
            }

            return _item.get_Hole(index);
        }

        public override Matrix3d GetCS()
        {
            return Matrix3d.kIdentity;
        }

        public override Matrix3d GetOwnerCSHole()
        {
            var thickness = _item.Offset;
            var holeProfile = _item.ToPolyline();
            var normal = _item.Normal.ToVector3d();
            holeProfile.TransformBy(Matrix3d.GetTranslation(thickness * normal));
            return RevitGeometryUtils.GetCS(holeProfile);
        }
        #endregion
    }
}
