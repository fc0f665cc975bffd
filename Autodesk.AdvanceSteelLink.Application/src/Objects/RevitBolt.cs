/*
 * Holds the settings of one bolt pattern and moves them between Advance Steel fabrication objects
 * in a Revit document and bolt patterns in the exchange model. SetFromRevit and SetFromALDENOR
 * fill the properties, and CreateToRevit and GetALDENORObject build new objects from them. Sizes
 * are kept in millimetres and converted to or from metres at each exchange-model call. Connected
 * members are carried as Revit references in ConnectedElementIds, which both readers append to
 * rather than replace. Within this class, Origins is filled only by SetFromRevit, and its entries
 * set how many exchange patterns GetALDENORObject writes.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitBolt : RevitObject
    {
        /// <summary>
        /// The defaults describe a 1 by 1 pattern with zero sizes, assembled in the shop, with no
        /// connected elements and no origins.
        /// </summary>
        public RevitBolt()
            : base()
        {
            ConnectedElementIds = new List<Reference>();
            Standard = string.Empty;
            Assembly = string.Empty;
            Grade = string.Empty;
            Diameter = 0.0;
            Length = 0.0;
            DistanceOnX = 0.0;
            DistanceOnY = 0.0;
            NumberOnX = 1;
            NumberOnY = 1;
            CS = new Matrix3d();
            AssemblyLocation = ePlaceOfAssembly.pLocalShopAssembly;
            Origins = new List<Point3d>();
        }

        /// <summary>
        /// References to the Revit elements the bolts join. CreateToRevit resolves them to
        /// fabrication objects, and GetALDENORObject resolves them to exchange-model members.
        /// </summary>
        public List<Reference> ConnectedElementIds { get; set; }
        public string Standard { get; set; }
        public string Assembly { get; set; }
        public string Grade { get; set; }
        /// <summary>
        /// Diameter, Length and the two spacings are in millimetres; the exchange calls convert
        /// them with MMToMeter and MeterToMM.
        /// </summary>
        public double Diameter { get; set; }
        public double Length { get; set; }
        public double DistanceOnX { get; set; }
        public double DistanceOnY { get; set; }
        public int NumberOnX { get; set; }
        public int NumberOnY { get; set; }
        public Matrix3d CS { get; set; }
        /// <summary>
        /// Pattern centre points; GetALDENORObject writes one exchange pattern at each entry, using
        /// the axes of CS.
        /// </summary>
        public List<Point3d> Origins { get; set; }
        public ePlaceOfAssembly AssemblyLocation { get; set; }

        public override SyncObjectType SyncType => SyncObjectType.Bolt;

        /// <summary>
        /// Create AS object from Revit input 
        /// </summary>
        /// <returns>Element</returns>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            Guid guid = Guid.Empty;
            using (var tx = new FabricationTransaction(doc, false, ResourceManager.GetString("R195"), true))
            {
                Point3d org;
                Vector3d xVec, yVec, zVec;
                CS.GetCoordSystem(out org, out xVec, out yVec, out zVec);
                // The rectangle side is the full span for three or more bolts and one spacing
                // otherwise. For example, NumberOnX = 4 and DistanceOnX = 50 give x = 150, while
                // NumberOnX = 1 still gives x = 50.
                double x = NumberOnX < 3 ? DistanceOnX : (NumberOnX - 1) * DistanceOnX;
                double y = NumberOnY < 3 ? DistanceOnY : (NumberOnY - 1) * DistanceOnY;
                // The corners are offset by half a side along world X and Y from the CS origin, so
                // with org.x = 0 and x = 150 they lie at -75 and 75. The pattern's own coordinate
                // system is applied afterwards by SetCS.
                Point3d p1 = new Point3d(org);
                Point3d p2 = new Point3d(org);
                p1.x -= x / 2;
                p1.y -= y / 2;
                p2.x += x / 2;
                p2.y += y / 2;
                // The pattern is written to the database first; its properties, connections and
                // unique id are set or read only after that.
                FinitRectScrewBoltPattern bolt = new FinitRectScrewBoltPattern(p1, p2, Vector3d.kXAxis, Vector3d.kYAxis);
                bolt.WriteToDb();
                bolt.Coating = Coating;
                bolt.Assembly = Phase;
                bolt.Note = PostIt;
                bolt.Role = JointTransferID;
                bolt.SetCS(CS);
                bolt.Standard = Standard;
                bolt.BoltAssembly = Assembly;
                bolt.Grade = Grade;
                bolt.ScrewDiameter = Diameter;
                bolt.ScrewLength = Length;
                bolt.Nx = NumberOnX;
                bolt.Ny = NumberOnY;
                bolt.Dx = DistanceOnX;
                bolt.Dy = DistanceOnY;
                // Connections are made only when at least one referenced element resolves to a
                // fabrication object; a field-assembly setting maps to on-site, and every other
                // value maps to in-shop.
                Autodesk.AdvanceSteel.CADAccess.FilerObject[] objs =
                    SteelUtils.AddFabricationInformationForRevitElements(doc, ConnectedElementIds).ToArray();
                if (objs != null && objs.Length > 0)
                    bolt.Connect(objs, AssemblyLocation == ePlaceOfAssembly.pFieldAssembly
                        ? AtomicElement.eAssemblyLocation.kOnSite
                        : AtomicElement.eAssemblyLocation.kInShop);
                bolt.Role = JointTransferID;
                // The id is taken inside the transaction so that the committed pattern can be
                // looked up as a Revit element once the transaction is closed.
                guid = bolt.GetUniqueId();
                tx.Commit();
            }

            return SteelUtils.GetElement(doc, guid);
        }

        /// <summary>
        /// Create GarroNoObject from AS input
        /// </summary>
        /// <returns>IGREXObject</returns>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            Point3d org;
            Vector3d xVec, yVec, zVec;
            // Only the three axes are reused; each pattern below replaces the origin with one
            // entry of Origins.
            CS.GetCoordSystem(out org, out xVec, out yVec, out zVec);
            IGREXObject returnValue = null;
            // Each origin adds its own pattern to the model. The method returns the last one
            // added, or null when Origins is empty.
            foreach (var origin in Origins)
            {
                Matrix3d mat = new Matrix3d();
                mat.SetCoordSystem(origin, xVec, yVec, zVec);

                GARRONOBoltPattern pattern = new GARRONOBoltPattern();
                SetInfo(pattern);
                // The coordinate system and every length are converted from millimetres to metres
                // before being stored on the pattern.
                pattern.CoordinateSystem = mat.MMToMeter().ToCoordinateSystem();
                pattern.Norm = this.Standard;
                pattern.BoltSet = this.Assembly;
                pattern.Material = this.Grade;
                pattern.Diameter = this.Diameter.MMToMeter();
                pattern.Length = this.Length.MMToMeter();
                pattern.PlaceOfAssembly = this.AssemblyLocation;
                pattern.NumberOnX = this.NumberOnX;
                pattern.NumberOnY = this.NumberOnY;
                pattern.DistanceOnX = this.DistanceOnX.MMToMeter();
                pattern.DistanceOnY = this.DistanceOnY.MMToMeter();

                // Every pattern written in this loop gets the same connected members.
                foreach (var elem in ConnectedElementIds.GetConnectedMembers(model))
                {
                    pattern.AddConnectedObject(elem);
                }

                model.AddObject(pattern);
                returnValue = pattern;
            }

            return returnValue;
        }

        /// <summary>
        /// Fill the RevitObject information with ALDENORObject IGREXBoltPattern information
        /// </summary>
        /// <returns>bool</returns>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            GARRONOBoltPattern bolt = garronoObject as GARRONOBoltPattern;
            // Values arrive in metres and are converted back to millimetres; Origins is not
            // changed here.
            CS = bolt.CoordinateSystem.ToMatrix3d().MeterToMM();
            Standard = bolt.Norm;
            Assembly = bolt.BoltSet;
            Grade = bolt.Material;
            Diameter = bolt.Diameter.MeterToMM();
            Length = bolt.Length.MeterToMM();
            AssemblyLocation = bolt.PlaceOfAssembly;
            NumberOnX = bolt.NumberOnX;
            NumberOnY = bolt.NumberOnY;
            DistanceOnX = bolt.DistanceOnX.MeterToMM();
            DistanceOnY = bolt.DistanceOnY.MeterToMM();

            // Null members are skipped, and members with no stored references add nothing to
            // ConnectedElementIds.
            for (int i = 0; i < bolt.NbOfConnectedObjects; i++)
            {
                IGREXMember connectedObject = bolt.get_ConnectedObject(i);
                if (connectedObject != null)
                {
                    var refs = StorageTableUtils.GetReferences(connectedObject.ID);
                    if (refs.Count > 0)
                    {
                        ConnectedElementIds.AddRange(refs);
                    }
                }
            }

            // Returns true whenever it completes, whatever number of connections was found.
            return true;
        }

        /// <summary>
        /// Fill the RevitObject information with Revit FabricationPart information
        /// </summary>
        /// <returns>bool</returns>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            bool returnValue = false;
            using (var tx = new FabricationTransaction(doc, true, ResourceManager.GetString("R194")))
            {
                // When the reference does not resolve to a fabrication object, every property
                // except those set by the base call keeps its value and the method returns false.
                var elem = SteelUtils.GetFilerObject(doc, reference);
                if (elem != null)
                {
                    returnValue = true;
                    var s = elem as AdvanceSteel.Modelling.ScrewBoltPattern;
                    CS = s.CS;
                    Standard = s.Standard;
                    Assembly = s.BoltAssembly;
                    Grade = s.Grade;
                    Diameter = s.ScrewDiameter;
                    Length = s.ScrewLength;
                    // Only in-shop maps to a local shop assembly; any other location becomes field
                    // assembly.
                    AssemblyLocation = s.AssemblyLocation == AtomicElement.eAssemblyLocation.kInShop
                        ? ePlaceOfAssembly.pLocalShopAssembly
                        : ePlaceOfAssembly.pFieldAssembly;
                    IEnumerable<ObjectId> shopMembers;
                    IEnumerable<ObjectId> onsiteMembers;
                    // A countable pattern contributes its single centre point plus its counts and
                    // spacings. A circular pattern contributes all its midpoints and keeps the
                    // default counts of 1. Other pattern types add no origins.
                    if (elem is CountableScrewBoltPattern boltPattern)
                    {
                        Origins.Add(s.CenterPoint);
                        NumberOnX = boltPattern.Nx;
                        NumberOnY = boltPattern.Ny;
                        DistanceOnX = boltPattern.Dx;
                        DistanceOnY = boltPattern.Dy;
                    }
                    else if (elem is CircleScrewBoltPattern)
                    {
                        s.GetMidpoints(out Point3d[] mPoints);
                        Origins.AddRange(mPoints);
                    }

                    s.GetConnectedObjects(out shopMembers, AtomicElement.eAssemblyLocation.kInShop);
                    s.GetConnectedObjects(out onsiteMembers, AtomicElement.eAssemblyLocation.kOnSite);
                    // Union merges the shop and on-site lists, so an object listed in both is
                    // added only once.
                    foreach (var connectedObjectId in shopMembers.Union(onsiteMembers))
                    {
                        var conObj = DatabaseManager.Open(connectedObjectId);
                        // Other bolt patterns and objects without a Revit reference are left out
                        // of ConnectedElementIds.
                        if (conObj != null && !(conObj is AdvanceSteel.Modelling.ScrewBoltPattern))
                        {
                            var rev = SteelElementProperties.GetReference(doc, conObj.GetUniqueId());
                            if (rev != null)
                            {
                                ConnectedElementIds.Add(rev);
                            }
                        }
                    }
                }
            }

            return returnValue;
        }
    }
}
