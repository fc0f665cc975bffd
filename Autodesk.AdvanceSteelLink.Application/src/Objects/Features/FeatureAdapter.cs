/*
 * Wraps four model object types behind one abstract adapter, so a feature manager can read and add
 * cut-outs and holes, set cutbacks and get coordinate systems without knowing which type it holds.
 * Each concrete adapter forwards counts, indexed getters and add calls to the wrapped item.
 * Out-of-range indexes return null, and null arguments are dropped. Beams and columns take their
 * system from the start of their line, and plates take it from their surface shifted by the offset
 * along the normal. Walls use identity for cut-outs but the shifted surface for holes, and plates
 * and walls ignore cutback values.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    #region Adapter implementation

    public abstract class FeatureAdapter<T> where T : class
    {
        protected FeatureAdapter(T item)
        {
            _item = item;
        }

        /// <summary>
        /// Returns the wrapped object passed to the constructor, not a copy made here.
        /// </summary>
        public T GetItem()
        {
            return _item;
        }
        /// <summary>
        /// Write-only: the manager sets it when saving a cutting plane on the start of the member,
        /// passing a distance already converted from feet to meters.
        /// </summary>
        public abstract double CutBackStart
        {
            set;
        }

        public abstract double CutBackEnd
        {
            set;
        }
        public abstract int HolesCount
        {
            get;
        }
        /// <summary>
        /// Number of cut-outs on the wrapped item; SetFromALDENOR loops from zero up to this value
        /// and calls GetCutOut for each index.
        /// </summary>
        public abstract int FeaturesCount
        {
            get;
        }

        public abstract IGREXCutOut GetCutOut(int index);

        public abstract GARRONOHole GetHole(int index);

        public abstract void AddCutOut(IGREXCutOut cutOut);

        public abstract void AddHole(GARRONOHole hole);

        /// <summary>
        /// Coordinate system given to every cut-out read back by SetFromALDENOR, after the manager
        /// converts it with MeterToFeet.
        /// </summary>
        public abstract Matrix3d GetCS();

        /// <summary>
        /// Coordinate system given to holes; kept separate from GetCS because a wall returns
        /// different systems for the two.
        /// </summary>
        public abstract Matrix3d GetOwnerCSHole();

        protected T _item;
    }

    /// <summary>
    /// Forwards everything to a GARRONOBeam, including real cutback values, and uses the same
    /// system for cut-outs and holes.
    /// </summary>
    public class BeamAdapter : FeatureAdapter<GARRONOBeam>
    {
        public BeamAdapter(GARRONOBeam item) : base(item) { }

        public override double CutBackEnd
        {
            set { _item.CutBackEnd = value; }
        }

        public override double CutBackStart
        {
            set { _item.CutBackStart = value; }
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
                _item.AddCutOut(cutOut);
        }

        public override void AddHole(GARRONOHole hole)
        {
            if (hole != null)
                _item.AddHole(hole);
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            // Guards the indexed getter: with FeaturesCount 3, indexes 0 to 2 reach get_CutOut,
            // while -1 or 3 return null, which the manager skips.
            if (index < 0 || index >= FeaturesCount)
                return null;
            else
                return _item.get_CutOut(index);
        }

        public override GARRONOHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount)
                return null;
            else
                return _item.get_Hole(index);
        }

        /// <summary>
        /// The beam is cast to IGREXLine so the system is built at the start point of its line.
        /// </summary>
        public override Matrix3d GetCS()
        {
            return RevitGeometryUtils.GetMatPhysCSStart((IGREXLine)_item);
        }

        /// <summary>
        /// Holes on a beam share the cut-out system.
        /// </summary>
        public override Matrix3d GetOwnerCSHole()
        {
            return GetCS();
        }
    }

    /// <summary>
    /// Same behaviour as BeamAdapter, applied to a GARRONOColumn.
    /// </summary>
    public class ColumnAdapter : FeatureAdapter<GARRONOColumn>
    {
        public ColumnAdapter(GARRONOColumn item) : base(item) { }

        public override double CutBackEnd
        {
            set { _item.CutBackEnd = value; }
        }

        public override double CutBackStart
        {
            set { _item.CutBackStart = value; }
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
                _item.AddCutOut(cutOut);
        }

        public override void AddHole(GARRONOHole hole)
        {
            if (hole != null)
                _item.AddHole(hole);
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            if (index < 0 || index >= FeaturesCount)
                return null;

            return _item.get_CutOut(index);
        }

        public override GARRONOHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount)
                return null;

            return _item.get_Hole(index);
        }

        public override Matrix3d GetCS()
        {
            return RevitGeometryUtils.GetMatPhysCSStart((IGREXLine)_item);
        }

        public override Matrix3d GetOwnerCSHole()
        {
            return GetCS();
        }
    }

    /// <summary>
    /// Adapter for GARRONOPlate. The cutback setters accept and discard values, so a cutting plane
    /// saved on a plate only adds its cut-out.
    /// </summary>
    public class PlateAdapter : FeatureAdapter<GARRONOPlate>
    {

        public PlateAdapter(GARRONOPlate item) : base(item) { }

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
                _item.AddCutOut(cutOut);
        }

        public override void AddHole(GARRONOHole hole)
        {
            if (hole != null)
                _item.AddHole(hole);
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            if (index < 0 || index >= FeaturesCount)
                return null;

            return _item.get_CutOut(index);
        }

        public override GARRONOHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount)
                return null;

            return _item.get_Hole(index);
        }

        public override Matrix3d GetCS()
        {
            // Builds the system from the plate surface as a polyline moved along the normal by
            // Offset. For example, an offset of 0.01 with normal (0,0,1) shifts every vertex by
            // 0.01 in z before RevitGeometryUtils.GetCS reads it.
            double d = _item.Offset;
            Polyline3d p = ((IGREXSurface)_item).ToPolyline();
            Vector3d v = _item.Normal.ToVector3d();
            p.TransformBy(Matrix3d.GetTranslation(d * v));

            return RevitGeometryUtils.GetCS(p);
        }

        public override Matrix3d GetOwnerCSHole()
        {
            return GetCS();
        }
    }

    /// <summary>
    /// Adapter for GARRONOWall. Cutbacks are ignored, and the two coordinate-system methods return
    /// different results.
    /// </summary>
    public class WallAdapter : FeatureAdapter<GARRONOWall>
    {
        public WallAdapter(GARRONOWall item) : base(item) { }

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
                _item.AddCutOut(cutOut);
        }

        public override void AddHole(GARRONOHole hole)
        {
            if (hole != null)
                _item.AddHole(hole);
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            if (index < 0 || index >= FeaturesCount)
                return null;

            return _item.get_CutOut(index);
        }

        public override GARRONOHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount)
                return null;

            return _item.get_Hole(index);
        }

        public override Matrix3d GetCS()
        {
            // Cut-outs on a wall are read with the identity system, so their geometry stays as
            // stored.
            return Matrix3d.kIdentity;
        }

        public override Matrix3d GetOwnerCSHole()
        {
            // Holes on a wall use the surface polyline shifted by Offset along the normal, the
            // same steps PlateAdapter.GetCS uses.
            double d = _item.Offset;
            Polyline3d p = ((IGREXSurface)_item).ToPolyline();
            Vector3d v = _item.Normal.ToVector3d();
            p.TransformBy(Matrix3d.GetTranslation(d * v));

            return RevitGeometryUtils.GetCS(p);
        }
    }
    #endregion
}
