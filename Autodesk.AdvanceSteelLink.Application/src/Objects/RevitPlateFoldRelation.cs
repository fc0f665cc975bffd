/*
 * Holds the bend between two plate folds: its radius, a start point and the Ids of the driven and
 * driver folds. It is built from either an Advance Steel relation, which is in millimetres, or a
 * GARRONO relation, which is in metres and is converted.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitPlateFoldRelation
    {
        public double Radius { get; set; }
        public Point3d StartPoint { get; set; }

        public int DrivenId { get; set; }
        public int DriverId { get; set; }

        public RevitPlateFoldRelation()
        {
            Radius = 0;
            StartPoint = new Point3d();
            DrivenId = -1;
            // -1 marks a fold Id that could not be read, for example when the source relation or
            // one of its plates is null.
            DriverId = -1;
        }
        public RevitPlateFoldRelation(PlateFoldRelation rel) : this()
        {
            if (rel != null)
            {
                Radius = rel.Radius;
                // The start point is taken as the centre of the relation's geometric extents.
                StartPoint = rel.GeomExtents.Center;
                if (rel.DrivenPlate != null)
                {
                    DrivenId = rel.DrivenPlate.Id;  
                }
                if (rel.DriverPlate != null)
                {
                    DriverId = rel.DriverPlate.Id;
                }
            }
        }

        /// <summary>
        /// Radius and start point are converted from metres to millimetres. Only Fold1 is read, as
        /// the driven Id, so DriverId always stays -1 on this path.
        /// </summary>
        public RevitPlateFoldRelation(GARRONOPlateFoldRelation rel) : this()
        {
            if (rel != null)
            {
                Radius = rel.Radius.MeterToMM();
                StartPoint = rel.StartPoint.ToPoint3d().MeterToMM();
                DrivenId = rel.Fold1.ID;
            }
        }
    }
}
