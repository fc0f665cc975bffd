/*
 * Converts a weld point between three forms: a Revit element backed by an Advance Steel weld, a
 * GARRONOWeld in the exchange model, and this object's properties. CreateToRevit places a
 * WeldPoint from the CS origin and axes, connects it to the referenced Revit elements and copies
 * the weld settings. GetALDENORObject writes the same settings to the exchange model and links the
 * connected members. SetFromALDENOR and SetFromRevit fill the properties and append to
 * ConnectedElementIds.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitWeld: RevitObject
    {
        /// <summary>
        /// Defaults: a groove weld with a flat face, undefined assembly location, zero thickness
        /// and empty strings.
        /// </summary>
        public RevitWeld()
        {
            CS = new Matrix3d();
            ConnectedElementIds = new List<Reference>();
            AssemblyLocation = ePlaceOfAssembly.UNDEFINED;
            AdditionalData = String.Empty;
            Thickness = 0;
            Point = new Point3d();
            ContourPoints = new List<Point3d>();
            WeldType = WeldPattern.eWeldType.kGroove;
            SurfaceType = WeldPattern.eWeldSurface.kFlat;
            WeldPreparation = String.Empty;
        }

        public override SyncObjectType SyncType => SyncObjectType.Weld;

        public Matrix3d CS { get; set; }
        public ePlaceOfAssembly AssemblyLocation { get; set; }
        public String AdditionalData { get; set; }
        public double Thickness { get; set; }
        public Point3d Point { get; set; }
        public List<Reference> ConnectedElementIds { get; set; }
        public WeldPattern.eWeldType WeldType { get; set; }
        public List<Point3d> ContourPoints { get; set; }
        public WeldPattern.eWeldSurface SurfaceType { get; set; }
        public String WeldPreparation { get; set; }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            Guid id = Guid.Empty;            

            using (FabricationTransaction tr = new FabricationTransaction(doc, false, ResourceManager.GetString("R205"), true))
            {
                // The weld is placed at the CS origin with its x and y axes. SetCS then applies
                // the full CS after the weld is connected.
                CS.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);
                WeldPoint weld = new WeldPoint(origin, xAxis, yAxis);               

                weld.WriteToDb();               
                // The connected Revit elements get fabrication information first, and the weld is
                // connected only when this returns at least one reference.
                var references = SteelUtils.AddFabricationInformationForRevitElements(doc, ConnectedElementIds).ToArray();
                // WORKSHOP maps to kWorkshop, and any other value, including UNDEFINED, maps to
                // kSite.
                if (references != null && references.Length > 0)
                    weld.Connect(references, (AssemblyLocation == ePlaceOfAssembly.WORKSHOP) ? 
                        Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kWorkshop : 
                        Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kSite);           

                weld.SetCS(CS);
                weld.AdditionalData = AdditionalData;
                weld.Thickness = Thickness;
                // Only the front seam position is set. SetFromRevit reads back the same position.
                weld.SetWeldType(WeldPattern.eSeamPosition.kFront, WeldType);
                weld.SetFaceShape(WeldPattern.eSeamPosition.kFront, SurfaceType); 
                weld.Coating = Coating;
                weld.Assembly = Phase;
                weld.Note = PostIt;
                weld.Role = JointTransferID;
                id = weld.GetUniqueId();               
                tr.Commit();
            }

            return SteelUtils.GetElement(doc, id);
        }

        // send from Revit to AS
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOWeld weld = new GARRONOWeldClass();
            SetInfo(weld);

            weld.PlaceOfAssembly = AssemblyLocation;
            weld.AdditionalData = AdditionalData;
            weld.FaceType = (int)SurfaceType;
            weld.PlaceOfAssembly = AssemblyLocation;
            // The exchange point comes from the CS origin, not from the Point property.
            weld.Point = CS.GetOrigin().MMToMeter().ToGeometryPoint();
            weld.AddPoint(Point3d.kOrigin.ToGeometryPoint());
            weld.Thickness = Thickness.MMToMeter();
            weld.WeldPreparation = WeldPreparation;
            // Weld type and face type are stored as ints. SetFromALDENOR casts them back to the
            // same enums.
            weld.WeldType = (int)WeldType;

            // Connected Revit references are resolved to exchange members, and each one is linked
            // to the weld.
            var members = ConnectedElementIds.GetConnectedMembers(model);
            foreach (var member in members)
                weld.AddConnectedObject(member);

            model.AddObject(weld);

            return weld;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);
            var weld = garronoObject as GARRONOWeld;
            // CS is rebuilt at the weld point with the world axes, so only the position is carried
            // over, not the orientation.
            CS = new Matrix3d().SetCoordSystem(weld.Point.ToPoint3d().MeterToMM(), Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis);
            AdditionalData = weld.AdditionalData;
            Thickness = weld.Thickness.MeterToMM();
            Point = weld.Point.ToPoint3d().MeterToMM();
            AssemblyLocation = weld.PlaceOfAssembly;
            SurfaceType = (WeldPattern.eWeldSurface)weld.FaceType;
            WeldType = (WeldPattern.eWeldType)weld.WeldType;

            // Connected objects that are not IGREXMember are skipped. Each member ID is mapped to
            // its stored Revit references, which are appended to the list.
            for (int i = 0; i < weld.NbOfConnectedObjects; i++)
            {
                IGREXMember member = weld.get_ConnectedObject(i) as IGREXMember;

                if (member != null)
                {
                    var referencesWithID = StorageTableUtils.GetReferences(member.ID);
                    if (referencesWithID.Count > 0)
                        ConnectedElementIds.AddRange(referencesWithID);
                }
            }

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // The base result is ignored. found depends only on whether the fabrication object
            // opens.
            base.SetFromRevit(doc, reference);

            bool found = false;
            using (FabricationTransaction tr = new FabricationTransaction(doc, true, ResourceManager.GetString("R207")))
            {
                FilerObject obj = SteelUtils.GetFilerObject(doc, reference);
                if (obj != null)
                {
                    found = true;
                    var asWeld = obj as WeldPattern;

                    CS = asWeld.CS;
                    AdditionalData = asWeld.AdditionalData;
                    // kSite maps to UNDEFINED, and every other location maps to WORKSHOP.
                    AssemblyLocation = (asWeld.AssemblyLocation == Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kSite) ?
                        ePlaceOfAssembly.UNDEFINED : ePlaceOfAssembly.WORKSHOP;
                    Thickness = asWeld.Thickness;
                    Point = asWeld.CenterPoint;
                    WeldType = asWeld.GetWeldType(WeldPattern.eSeamPosition.kFront);
                    SurfaceType = asWeld.GetFaceShape(WeldPattern.eSeamPosition.kFront);

                    asWeld.GetConnectedObjects(out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> siteIds, Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kSite);
                    asWeld.GetConnectedObjects(out IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> workshopIds, Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kWorkshop);

                    // Union merges site and workshop connections and drops ids that appear in
                    // both.
                    var objectIds = siteIds.Union(workshopIds);
                    foreach (var oid in objectIds)
                    {
                        FilerObject filerObj = DatabaseManager.Open(oid);
                        if (filerObj != null)
                        {
                            // Anchor patterns are left out of the connected elements.
                            if (filerObj is AnchorPattern) // skip
                                continue;

                            // Only connected objects with a Revit reference are added.
                            var elementReference = Autodesk.Revit.DB.Steel.SteelElementProperties.GetReference(doc, filerObj.GetUniqueId());
                            if (elementReference != null)
                                ConnectedElementIds.Add(elementReference);
                        }
                    }
                }
            }

            return found;
        }
    }
}
