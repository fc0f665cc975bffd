/*
 * Holds one fold of a folded plate and moves it between Advance Steel, the GARRONO exchange model
 * and Revit. It reuses the plate geometry and features handling of RevitSteelPlate, and adds a
 * fold Id and a flag that marks the parent's main fold.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitPlateFold : RevitSteelPlate
    {
        public RevitPlateFold()
        {
            // Id -1 means no fold Id has been read yet, and IsMainFold stays false unless
            // SetFromAS matches this fold to its parent's MainFoldId.
            IsMainFold = false;
            Id = -1;
        }

        public bool IsMainFold { get; set; }
        public int Id { get; set; }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var plateFold = new GARRONOPlateFold();
            SetInfo(plateFold);

            plateFold.Thickness = Thickness.MMToMeter();
            plateFold.Offset = Offset.MMToMeter();
            plateFold.Normal = Normal.ToGeometryVector();

            plateFold.AddPolyline(Contour.MMToMeter());

            // The features manager works through a plate adapter, so the fold is cast to
            // GARRONOPlate here. Features are saved before the fold itself is added to the model.
            _featManager.SetAdapter(new PlateAdapter((GARRONOPlate)plateFold));
            _featManager.SaveToALDENOR(model);

            model.AddObject(plateFold);

            return plateFold;
        }


        public override void SetFromAS(Document doc, Plate plate)
        {
            base.SetFromAS(doc, plate);
            if (!(plate is PlateFold))
            {
                return;
            }

            var pFold = plate as PlateFold;
            // Only the fold whose Id equals the parent's MainFoldId is flagged; every other fold
            // of the same parent keeps false.
            IsMainFold = (pFold.Parent.MainFoldId == pFold.Id);
            Id = pFold.Id;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);
            // The base call has already read thickness, offset, contour and features, so false
            // here only means that no fold Id was taken.
            if (!(garronoObject is GARRONOPlateFold))
            {
                return false;
            }

            GARRONOPlateFold plate = garronoObject as GARRONOPlateFold;
            Id = plate.ID;
            return true;
        }
    }
}
