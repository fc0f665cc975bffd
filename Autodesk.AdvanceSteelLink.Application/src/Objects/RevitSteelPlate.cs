/*
 * Carries a steel plate's thickness, offset, outer contour, normal and coordinate system between
 * Advance Steel, the GARRONO exchange model and Revit. SetFromRevit reads the Advance Steel plate
 * behind a Revit reference and calls SetFromAS. CreateToRevit writes a new plate and then looks up
 * its Revit element. The GARRONO methods convert lengths between millimetres and metres. A shared
 * FeaturesManager copies plate features along each path, and the GARRONO paths first point it at
 * the current plate through SetAdapter.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Modeler.BodyContext;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitSteelPlate : RevitObject
    {
        protected FeaturesManager<GARRONOPlate> _featManager;

        public RevitSteelPlate()
        {
            Thickness = 0;
            Offset = 0;
            Contour = new Polyline3d();
            Normal = new Vector3d();
            CS = new Matrix3d();

            _featManager = new FeaturesManager<GARRONOPlate>();
        }

        public override SyncObjectType SyncType { get { return SyncObjectType.Plate; } }


        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = app.getActiveDocument();
            Element rvtElem = null;
            Guid guid = Guid.Empty;

            // The transaction is committed only when Plate.Create returns a plate. Otherwise guid
            // stays Guid.Empty and nothing is written.
            using (FabricationTransaction transaction = new FabricationTransaction(doc, false, ResourceManager.GetString("R185"), true))
            {
                var plate = Plate.Create(Contour);
                if (plate != null)
                {
                    plate.Thickness = Thickness;
                    plate.Coating = Coating;
                    plate.Assembly = Phase;
                    plate.Note = PostIt;
                    plate.Role = JointTransferID;

                    plate.WriteToDb();
                    guid = plate.GetUniqueId();

                    transaction.Commit();
                }
            }

            // The element is looked up after the transaction scope ends. Features and material are
            // applied only if an element is found for the new plate's unique id.
            rvtElem = SteelUtils.GetElement(doc, guid);
            if (rvtElem != null)
            {
                _featManager.CreateToRevit(doc, new Reference(rvtElem));
                SetMaterial(rvtElem);
            }

            return rvtElem;
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var plate = new GARRONOPlate();
            SetInfo(plate);

            plate.Thickness = Thickness.MMToMeter();
            plate.Offset = Offset.MMToMeter();
            plate.Normal = Normal.ToGeometryVector();
            plate.AddPolyline(Contour.MMToMeter());

            _featManager.SetAdapter(new PlateAdapter(plate));
            _featManager.SaveToALDENOR(model);

            model.AddObject(plate);

            return plate;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            var plate = (GARRONOPlate)garronoObject;
            Thickness = plate.Thickness.MeterToMM();
            Offset = plate.Offset.MeterToMM();
            Contour = plate.ToPolyline().MeterToMM();
            Normal = plate.Normal.ToVector3d();
            // The contour is moved along the normal by the offset, for example by 5 mm along
            // Normal when Offset is 5. CS is then built from this moved contour.
            Contour.TransformBy(Matrix3d.GetTranslation(Offset * Normal));
            CS = RevitGeometryUtils.GetCS(Contour, Normal);

            _featManager.SetAdapter(new PlateAdapter(plate));
            _featManager.SetFromALDENOR();

            return true;
        }
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            bool success = false;
            using (FabricationTransaction transaction = new FabricationTransaction(doc, true, ResourceManager.GetString("R187")))
            {
                FilerObject fObj = SteelUtils.GetFilerObject(doc, reference);
                if (fObj != null)
                {
                    success = true;
                    // success only reports that a filer object was found. If it is not a Plate,
                    // SetFromAS receives null and returns without reading anything.
                    SetFromAS(doc, fObj as Plate);
                }
            } //end of Fabrication transaction scope

            return success;
        }

        public virtual void SetFromAS(Document doc, Plate plate)
        {
            if (plate == null)
            {
                return;
            }

            Plate mainPlate = plate;
            if (plate is FoldedPlate)
            {
                // For a folded plate, geometry and features come from its main fold only.
                mainPlate = (plate as FoldedPlate).MainFold;
            }

            Thickness = mainPlate.Thickness;
            // Offset = -(1 - Portioning) * Thickness. With Thickness 10, Portioning 0.5 gives -5,
            // Portioning 1 gives 0 and Portioning 0 gives -10.
            Offset = -(1 - mainPlate.Portioning) * mainPlate.Thickness;
            Normal = mainPlate.PlateNormal;
            
            Contour = mainPlate.GetOuterContour(new Matrix3d(), false, true, eBodyContext.kNormal);

            // CS is derived from the contour and normal read above, so it has to be computed after
            // they are set.
            CS = RevitGeometryUtils.GetCS(Contour, Normal);
            _featManager.SetFromAS(doc, mainPlate);
        }


        public double Thickness { get; set; }
        public double Offset { get; set; }
        public Polyline3d Contour { get; set; }
        public Vector3d Normal { get; set; }
        public Matrix3d CS { get; set; }
    }
}
