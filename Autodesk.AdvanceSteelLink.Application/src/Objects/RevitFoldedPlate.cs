/*
 * Converts a folded steel plate between three forms: a Revit element backed by an Advance Steel
 * FoldedPlate, a GARRONOFoldedPlate in the exchange model, and this object with its Folds and
 * Relations lists. SetFromRevit and SetFromALDENOR fill the lists. GetALDENORObject writes them to
 * the exchange model. CreateToRevit builds one standalone PlateFold per fold, builds the
 * FoldedPlate from the main fold, and then extends it by each driven fold. Relations point at
 * folds through DriverId and DrivenId, which match fold Ids. In the exchange model a relation
 * hangs under its driver fold, so reading it back takes DriverId from the owning fold.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections.Generic;
using System.Linq;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitFoldedPlate: RevitSteelPlate
    {
        /// <summary>
        /// The lists start empty so that the SetFrom methods can Add to them without null checks.
        /// </summary>
        public RevitFoldedPlate()
        {
            Folds = new List<RevitPlateFold>();
            Relations = new List<RevitPlateFoldRelation>();
        }

        public override SyncObjectType SyncType => SyncObjectType.FoldedPlate;
        public List<RevitPlateFold> Folds { get; set; }
        public List<RevitPlateFoldRelation> Relations { get; set; }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            Element plate = null;
            Guid id = Guid.Empty;            

            using (FabricationTransaction tr = new FabricationTransaction(doc, false, ResourceManager.GetString("R185"), true))
            {
                // Maps each fold Id to the PlateFold built for it, so relations can look up driver
                // and driven folds by Id. Folds with the same Id make Add throw ArgumentException.
                var dictPlateFolds = new Dictionary<int, PlateFold>();

                for (int i = 0; i < Folds.Count; i++)
                {
                    // The plane runs through the fold's first contour vertex with the fold's
                    // normal, so each contour needs at least one vertex. SetOuterContour then
                    // replaces the initial outline.
                    var plane = new Plane(Folds[i].Contour.Vertices[0], Folds[i].Normal);
                    var plateFold = new PlateFold(plane, plane.Origin, 100, 100, Folds[i].Thickness);

                    plateFold.SetOuterContour(Folds[i].Contour, out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> child, out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> dependent);

                    // remove the created contour myself
                    foreach (var oid in child)
                    {
                        FilerObject filerObj = DatabaseManager.Open(oid);
                        if (filerObj != null)
                            filerObj.DelFromDb();
                    }

                    // The main fold is also built and stored here, so a relation that names it by
                    // Id still resolves.
                    dictPlateFolds.Add(Folds[i].Id, plateFold);
                }
          
                // create the main plate
                var mainFold = Folds.FirstOrDefault(x => x.IsMainFold);
                var planeFold = new Plane(mainFold.Contour.Vertices[0], mainFold.Normal);
                var foldPlate = new FoldedPlate(planeFold, planeFold.Origin, 100, 100, mainFold.Thickness);                
                foldPlate.WriteToDb();

                // Copies the shared properties: Phase goes to Assembly, PostIt to Note and
                // JointTransferID to Role.
                foldPlate.Coating = Coating;
                foldPlate.Assembly = Phase;
                foldPlate.Note = PostIt;
                foldPlate.Role = JointTransferID;

                foldPlate.MainFold.SetOuterContour(mainFold.Contour, out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> child_2, out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> dependent2);

                // remove the created contour myself
                foreach (var oid in child_2)
                {
                    FilerObject filerObj = DatabaseManager.Open(oid);
                    if (filerObj != null)
                        filerObj.DelFromDb();
                }

                // fold relations
                var relationDrivingGroup = Relations.GroupBy(x => x.DriverId).ToList();
                for (int j = 0; j < relationDrivingGroup.Count(); j++)
                {
                    foreach (var relation in relationDrivingGroup[j])
                    {
                        // A relation is skipped without notice when its driver or driven Id
                        // matches no built fold.
                        if (dictPlateFolds.TryGetValue(relation.DriverId, out PlateFold driverFold) &&
                            driverFold != null)
                        {
                            // get the normal direction for the extendby(), so we can go different direction
                            if (dictPlateFolds.TryGetValue(relation.DrivenId, out PlateFold drivenFold) &&
                                drivenFold != null)
                            {
                                Vector3d direction = null;
                                var len = 0.0;
                                // Reads the driver fold's outer contour as a set of curves, which
                                // is used to find the edge the fold line lies along.
                                driverFold.GetOuterContour(new Matrix3d(), false, true, Autodesk.AdvanceSteel.Modeler.BodyContext.eBodyContext.kPartDefinition).GetCurves(out Curve3d[] curves);
                                if (curves != null)
                                {
                                    // the direction from the relation.startpoint to the closest curves on the contour
                                    var minDistance = double.MaxValue;
                                    // Keeps the edge whose closest point to StartPoint is nearest,
                                    // skipping hits that land exactly on an edge end. It records
                                    // that edge's length and unit direction.
                                    foreach (var c in curves)
                                    {
                                        if (c.HasStartPoint(out Point3d start) && c.HasEndPoint(out Point3d end))
                                        {
                                            var closest = c.GetClosestPointTo(relation.StartPoint);
                                            var distance = closest.DistanceTo(relation.StartPoint);
                                            if (distance < minDistance && closest != start && closest != end)
                                            {
                                                minDistance = distance;
                                                len = c.GetLength();
                                                direction = (end - start).Normalize();
                                            }
                                        }
                                    }
                                }                     
                                
                                // If no edge qualifies, no direction is found and this relation
                                // adds no extension.
                                if (direction != null)
                                {
                                    // find the two endpoints to form the folding line    
                                    var midPoint1 = relation.StartPoint - direction * len / 2;
                                    var midPoint2 = relation.StartPoint + direction * len / 2;
                                    foldPlate.ExtendBy(drivenFold, j, midPoint1, midPoint2);
                                }                               
                            }
                        }
                    }
                }

                // The unique id is read inside the transaction and used after commit to find the
                // matching Revit element.
                id = foldPlate.GetUniqueId();
                tr.Commit();
            }

            // If the lookup returns null, features and material are skipped and null is returned.
            plate = SteelUtils.GetElement(doc, id);

            if (plate != null)
            {
                _featManager.CreateToRevit(doc, new Reference(plate));

                // update the material
                SetMaterial(plate);
            }                          

            return plate;
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            // The exchange plate takes its thickness, offset, normal and contour from this object,
            // and its features are saved through an adapter over that same plate.
            GARRONOFoldedPlate plate = new GARRONOFoldedPlateClass();
            SetInfo(plate);
            plate.Thickness = this.Thickness.MMToMeter();
            plate.Offset = Offset.MMToMeter();
            plate.Normal = Normal.ToGeometryVector();

            plate.AddPolyline(Contour.MMToMeter());
            _featManager.SetAdapter(new Features.PlateAdapter((GARRONOPlate)plate));
            _featManager.SaveToALDENOR(model);

            // Maps each fold Id to its exchange fold so relations can be attached below. Folds
            // whose exchange object is null are left out of the map.
            var dictFolds = new Dictionary<int, GARRONOPlateFold>();
            foreach (var fold in Folds)
            {
                var foldExchange = (GARRONOPlateFold)fold.GetALDENORObject(model);
                if (foldExchange != null)
                {
                    plate.AddFold(foldExchange);
                    // The main fold is marked by storing its exchange ID on the plate, not by a
                    // flag on the fold.
                    if(fold.IsMainFold)
                        plate.MainFoldID = foldExchange.ID;

                    dictFolds.Add(fold.Id, foldExchange);
                }
            }

            // Each relation is added to the model even if its folds are not found. It is linked to
            // the driven fold through Fold1 and stored under the driver fold, which is the layout
            // SetFromALDENOR reads back.
            foreach (var relation in Relations)
            {
                GARRONOPlateFoldRelation foldRelation = new GARRONOPlateFoldRelationClass();
                foldRelation.Radius = relation.Radius.MMToMeter();
                foldRelation.StartPoint = relation.StartPoint.MMToMeter().ToGeometryPoint();
                model.AddObject(foldRelation);

                if (dictFolds.TryGetValue(relation.DrivenId, out GARRONOPlateFold foldDriven) && foldDriven != null)
                    foldRelation.Fold1 = foldDriven;

                if (dictFolds.TryGetValue(relation.DriverId, out GARRONOPlateFold foldDriver) && foldDriver != null)
                    foldDriver.AddFoldRelation(foldRelation);
            }

            // The plate is added to the model after all of its folds and relations exist.
            model.AddObject(plate);

            return plate;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            // The input is expected to be a GARRONOFoldedPlate, because the following lines use
            // the cast result directly.
            var plate = garronoObject as GARRONOFoldedPlate;
            this.Thickness = plate.Thickness.MeterToMM();
            Offset = plate.Offset.MeterToMM();
            this.Contour = plate.ToPolyline().MeterToMM();
            Normal = plate.Normal.ToVector3d();
            
            // need to translate the contour based on offset and normal so we can have the correct offset to the AS model
            // possible better solution is create a folding plate in a free space in AS model, then move it to the Revit
            Contour.TransformBy(Matrix3d.GetTranslation(Offset * Normal));

            // The coordinate system is derived from the contour after it has been shifted by the
            // offset.
            this.CS = RevitGeometryUtils.GetCS(Contour, Normal);
            _featManager.SetAdapter(new Features.PlateAdapter((GARRONOPlate)plate));
            _featManager.SetFromALDENOR();

            // Folds are read by index. A fold is marked as main when its ID equals the plate's
            // MainFoldID.
            for (int i = 0, nFolds = plate.NbOfFolds; i < nFolds; i++)
            {
                var fold = plate.get_Fold(i);
                var revitFold = new RevitPlateFold();
                revitFold.SetFromALDENOR(fold);

                if (fold.ID == plate.MainFoldID)
                    revitFold.IsMainFold = true;

                Folds.Add(revitFold);

                // Relations are stored under their driver fold, so each one gets DriverId from the
                // fold being read.
                for (int j=0,nFRelations = fold.NbOfFoldRelations;j<nFRelations;j++)
                {
                    var foldRelation = new RevitPlateFoldRelation(fold.get_FoldRelation(j));
                    foldRelation.DriverId = fold.ID;
                    Relations.Add(foldRelation);
                }
            }
           
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // Returns early when the base class finds no element, and then no transaction is
            // opened.
            var found = base.SetFromRevit(doc, reference);
            if (!found)
                return found;

            // get the other info from the folded plate
            using (FabricationTransaction tr = new FabricationTransaction(doc, true, ResourceManager.GetString("R187")))
            {
                FilerObject obj = SteelUtils.GetFilerObject(doc, reference);
                if (obj != null)
                {
                    var folderPlate = obj as FoldedPlate;
                    var allFolds = folderPlate.GetAllFolds();
                    var allRelations = folderPlate.GetAllFoldRelations();
                    foreach(var item in allFolds)
                    {
                        var plateFold = new RevitPlateFold();
                        plateFold.SetFromAS(doc, item);
                        // Every fold takes the plate's MaterialId.
                        plateFold.MaterialId = MaterialId;
                        Folds.Add(plateFold);

                        // Only relations whose driver is the current fold are added here, so each
                        // relation is collected once. Relations whose driver is not among the
                        // folds are not collected.
                        foreach(var relation in allRelations.Where(x=> x.DriverPlate.Id == item.Id))
                        {
                            Relations.Add(new RevitPlateFoldRelation(relation));
                        }
                    }                    
                }
                else found = false;
            }

            return found;
        }
    }
}
