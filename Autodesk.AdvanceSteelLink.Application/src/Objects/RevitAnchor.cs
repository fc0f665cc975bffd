/*
 * Carries an anchor bolt pattern between the Advance Steel fabrication model inside Revit and the
 * GARRONO exchange model. SetFromRevit reads a Revit-hosted AnchorPattern into this object's
 * properties and point lists, and GetALDENORObject then writes them into the exchange model.
 * SetFromALDENOR reads an exchange pattern back, and CreateToRevit builds a new AnchorPattern from
 * the values and returns the Revit element for it. Lengths are held here in millimetres and are
 * converted to and from metres only at the exchange model. The Set methods append to the lists
 * rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;

using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitAnchor : RevitObject
    {
        /// <summary>
        /// Starts with empty strings, zero sizes and a 1 x 1 grid, and with empty lists so the Set
        /// methods can append without null checks.
        /// </summary>
        public RevitAnchor() : base()
        {
            ConnectedElementIds = new List<Reference>();

            Standard = string.Empty;
            Assembly = string.Empty;
            Grade = string.Empty;

            Diameter = 0;
            Length = 0;
            DistanceOnX = 0;
            DistanceOnY = 0;
            NumberOnX = 1;
            NumberOnY = 1;

            CS = new Autodesk.AdvanceSteel.Geometry.Matrix3d();

            AssemblyLocation = ePlaceOfAssembly.ePAWorkshopAssembly;
            Orientation = eOrientationType.eOTTypeA;

            Origins = new List<Autodesk.AdvanceSteel.Geometry.Point3d>();
            Locations = new List<Autodesk.AdvanceSteel.Geometry.Point3d>();
            OrientationVectors = new List<Autodesk.AdvanceSteel.Geometry.Vector3d>();
        }

        /// <summary>
        /// Tells the sync code that this object is an anchor pattern.
        /// </summary>
        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Anchor;
            }
        }

        /// <summary>
        /// Opens a fabrication transaction and builds a rectangular AnchorPattern centred on CS. It
        /// copies the properties onto it, connects it to the Advance Steel counterparts of
        /// ConnectedElementIds, commits, and then returns the Revit element found by the pattern's
        /// unique id.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Autodesk.Revit.DB.Document rvtDoc = RevitLinkUtils.getActiveDocument(app);
            // Declared outside the transaction so the id read inside it is still available for the
            // lookup after commit.
            Guid uid = new Guid();

            using (FabricationTransaction t = new FabricationTransaction(rvtDoc, false, ResourceManager.GetString("R205"), true))
            {
                Autodesk.AdvanceSteel.Geometry.Point3d center;
                Autodesk.AdvanceSteel.Geometry.Vector3d x, y, z;
                CS.GetCoordSystem(out center, out x, out y, out z);

                // Span of the grid along each axis, used only to place the two corner points. With
                // NumberOnX = 4 and DistanceOnX = 100, dxx = 3 * 100 = 300, so the corners sit 150
                // either side of the centre. With NumberOnX = 2 or 1, dxx is just DistanceOnX,
                // giving 50 either side.
                double dxx = (NumberOnX < 3) ? DistanceOnX : (NumberOnX - 1) * DistanceOnX;
                double dyy = (NumberOnY < 3) ? DistanceOnY : (NumberOnY - 1) * DistanceOnY;

                // p1 and p2 are opposite corners of the rectangle around the CS origin, offset in
                // x and y only. The pattern is built on the world X and Y axes and then placed by
                // SetCS.
                Autodesk.AdvanceSteel.Geometry.Point3d p1 = new Autodesk.AdvanceSteel.Geometry.Point3d(center);
                Autodesk.AdvanceSteel.Geometry.Point3d p2 = new Autodesk.AdvanceSteel.Geometry.Point3d(center);
                p1.x -= dxx / 2.0;
                p1.y -= dyy / 2.0;
                p2.x += dxx / 2.0;
                p2.y += dyy / 2.0;

                Autodesk.AdvanceSteel.Modelling.AnchorPattern newAnchorPattern = new
                    Autodesk.AdvanceSteel.Modelling.AnchorPattern(p1, p2, Autodesk.AdvanceSteel.Geometry.Vector3d.kXAxis, Autodesk.AdvanceSteel.Geometry.Vector3d.kYAxis);
                // The pattern is written to the database first, before its arranger, CS and
                // properties are assigned and before its unique id is read.
                newAnchorPattern.WriteToDb();

                newAnchorPattern.ArrangerType = Autodesk.AdvanceSteel.Arrangement.Arranger.eArrangerType.RectArranger;

                newAnchorPattern.SetCS(CS);

                newAnchorPattern.Standard = Standard;
                newAnchorPattern.BoltAssembly = Assembly;
                newAnchorPattern.Grade = Grade;
                newAnchorPattern.ScrewDiameter = Diameter;
                newAnchorPattern.ScrewLength = Length;

                newAnchorPattern.Nx = NumberOnX;
                newAnchorPattern.Ny = NumberOnY;

                newAnchorPattern.Dx = DistanceOnX;
                newAnchorPattern.Dy = DistanceOnY;

                // Converts the exchange orientation enum with the overload at the end of the
                // class.
                newAnchorPattern.OrientationType = GetOrientation(Orientation);

                // Coating, Phase, PostIt and JointTransferID are not declared in this class and
                // come from RevitObject.
                newAnchorPattern.Coating = Coating;
                newAnchorPattern.Assembly = Phase;
                newAnchorPattern.Note = PostIt;

                newAnchorPattern.Role = JointTransferID;

                // Turns the Revit references into Advance Steel ids. Connect is called only when
                // at least one id comes back, so a pattern with no connected elements stays
                // unconnected.
                var asEleIds = SteelUtils.AddFabricationInformationForRevitElements(rvtDoc, ConnectedElementIds).ToArray();
                if (asEleIds != null && asEleIds.Length > 0)
                {
                    // Shop assembly maps to kAssemblyAtSite and every other place of assembly maps
                    // to kAssemblyInWorkshop. SetFromRevit applies the reverse mapping.
                    newAnchorPattern.Connect(asEleIds, AssemblyLocation == ePlaceOfAssembly.ePAShopAssembly ? Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kAssemblyAtSite : Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kAssemblyInWorkshop);
                }

                newAnchorPattern.Role = JointTransferID;

                uid = newAnchorPattern.GetUniqueId();

                t.Commit();
            }

            return SteelUtils.GetElement(rvtDoc, uid);
        }

        /// <summary>
        /// Adds one exchange pattern to the model for each entry in Origins. Each one has CS's axes
        /// moved to that origin and the same properties, locations, orientation vectors and
        /// connected members. It returns the last pattern added, or null when Origins is empty. For
        /// example, a point-arranged pattern read with three midpoints exports three patterns, and
        /// each lists all three locations.
        /// </summary>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            Autodesk.AdvanceSteel.Geometry.Point3d center;
            Autodesk.AdvanceSteel.Geometry.Vector3d x, y, z;
            CS.GetCoordSystem(out center, out x, out y, out z);

            GARRONOAnchorPattern anchorPattern = null;
            foreach (var org in Origins)
            {
                Autodesk.AdvanceSteel.Geometry.Matrix3d tmp = new Autodesk.AdvanceSteel.Geometry.Matrix3d();
                tmp.SetCoordSystem(org, x, y, z);

                GARRONOAnchorPattern newAnchorPattern = new GARRONOAnchorPattern();

                SetInfo(newAnchorPattern);

                // Positions and sizes go from millimetres to metres. The counts and the
                // orientation enum are copied as they are.
                newAnchorPattern.CoordinateSystem = tmp.MMToMeter().ToCoordinateSystem();
                newAnchorPattern.AnchorType = Standard;
                newAnchorPattern.AnchorSet = Assembly;
                newAnchorPattern.Material = Grade;

                newAnchorPattern.Diameter = Diameter.MMToMeter();
                newAnchorPattern.Length = Length.MMToMeter();

                newAnchorPattern.PlaceOfAssembly = AssemblyLocation;

                newAnchorPattern.NumberOnX = NumberOnX;
                newAnchorPattern.NumberOnY = NumberOnY;
                newAnchorPattern.DistanceOnX = DistanceOnX.MMToMeter();
                newAnchorPattern.DistanceOnY = DistanceOnY.MMToMeter();

                newAnchorPattern.Orientation = Orientation;

                foreach (var loc in Locations)
                {
                    newAnchorPattern.AddLocation(loc.MMToMeter().ToGeometryPoint());
                }

                // Orientation vectors are directions, so unlike the locations they are passed
                // without unit conversion.
                foreach (var vec in OrientationVectors)
                {
                    newAnchorPattern.AddOrientationVector(vec.ToGeometryVector());
                }

                // Connected members are looked up again for each origin, so every exported pattern
                // is linked to the same members.
                foreach (var mem in ExtensionMethods.GetConnectedMembers(ConnectedElementIds, model))
                {
                    newAnchorPattern.AddConnectedObject(mem);
                }

                model.AddObject(newAnchorPattern);

                anchorPattern = newAnchorPattern;
            }

            return anchorPattern;
        }

        /// <summary>
        /// Expects a GARRONOAnchorPattern. Any other object makes anchorPattern null, and its first
        /// use then throws. Only CS, the properties and the connections are filled here. Origins,
        /// Locations and OrientationVectors are left as they were, and CreateToRevit does not use
        /// them.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            GARRONOAnchorPattern anchorPattern = garronoObject as GARRONOAnchorPattern;

            CS = anchorPattern.CoordinateSystem.ToMatrix3d().MeterToMM();
            Standard = anchorPattern.AnchorType;
            Assembly = anchorPattern.AnchorSet;
            Grade = anchorPattern.Material;
            Diameter = anchorPattern.Diameter.MeterToMM();
            Length = anchorPattern.Length.MeterToMM();

            AssemblyLocation = anchorPattern.PlaceOfAssembly;

            NumberOnX = anchorPattern.NumberOnX;
            NumberOnY = anchorPattern.NumberOnY;
            DistanceOnX = anchorPattern.DistanceOnX.MeterToMM();
            DistanceOnY = anchorPattern.DistanceOnY.MeterToMM();

            Orientation = anchorPattern.Orientation;

            // Null connected objects are skipped. The others are resolved to Revit references
            // through the storage table by their ID, and an object with no stored references adds
            // nothing.
            for (int j = 0; j < anchorPattern.NbOfConnectedObjects; j++)
            {
                var mem = anchorPattern.get_ConnectedObject(j);
                if (mem != null)
                {
                    var eleRef = StorageTableUtils.GetReferences(mem.ID);
                    if (eleRef.Count != 0)
                    {
                        ConnectedElementIds.AddRange(eleRef);
                    }
                }
            }

            // Returns true whenever it does not throw. No field is checked.
            return true;
        }

        /// <summary>
        /// Reads the AnchorPattern behind the reference inside a fabrication transaction. It
        /// returns false, with only the base data set, when no filer object is found. The filer
        /// object is assumed to be an AnchorPattern.
        /// </summary>
        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            bool ret = false;

            using (FabricationTransaction t = new FabricationTransaction(doc, true, ResourceManager.GetString("R206")))
            {
                Autodesk.AdvanceSteel.CADAccess.FilerObject fo = SteelUtils.GetFilerObject(doc, reference);
                if (fo != null)
                {
                    ret = true;
                    Autodesk.AdvanceSteel.Modelling.AnchorPattern anchorPattern = fo as Autodesk.AdvanceSteel.Modelling.AnchorPattern;

                    CS = anchorPattern.CS;
                    Standard = anchorPattern.Standard;
                    Assembly = anchorPattern.BoltAssembly;
                    Grade = anchorPattern.Grade;
                    Diameter = anchorPattern.ScrewDiameter;
                    Length = anchorPattern.ScrewLength;

                    AssemblyLocation = anchorPattern.AssemblyLocation == Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kAssemblyInWorkshop
                        ? ePlaceOfAssembly.ePAWorkshopAssembly : ePlaceOfAssembly.ePAShopAssembly;

                    Orientation = GetOrientation(anchorPattern.OrientationType);

                    // Each midpoint yields one entry in Locations and one orientation vector, in
                    // the same order, so the two lists stay index-aligned.
                    Autodesk.AdvanceSteel.Geometry.Point3d[] mids;
                    anchorPattern.GetMidpoints(out mids);

                    foreach (var mid in mids)
                    {
                        OrientationVectors.Add(anchorPattern.GetOrientationVector(mid));
                    }
                    Locations.AddRange(mids);

                    // A point-arranged pattern uses every midpoint as an origin and leaves the
                    // grid counts and spacings at their current values, 1 x 1 and 0 on a fresh
                    // object. Any other arranger gives a single origin at CenterPoint and copies
                    // the grid. GetALDENORObject therefore exports one pattern per midpoint in the
                    // first case and one in the second.
                    if (anchorPattern.ArrangerType == Autodesk.AdvanceSteel.Arrangement.Arranger.eArrangerType.PointArranger)
                    {
                        Origins.AddRange(mids);
                    }
                    else
                    {
                        Origins.Add(anchorPattern.CenterPoint);

                        NumberOnX = anchorPattern.Nx;
                        NumberOnY = anchorPattern.Ny;
                        DistanceOnX = anchorPattern.Dx;
                        DistanceOnY = anchorPattern.Dy;
                    }

                    IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> asEleIds1;
                    IEnumerable<Autodesk.AdvanceSteel.CADLink.Database.ObjectId> asEleIds2;
                    // Connections are gathered for both assembly locations, and Union drops any id
                    // returned by both calls. An object that fails to open, another AnchorPattern,
                    // or an object with no Revit reference is not added.
                    anchorPattern.GetConnectedObjects(out asEleIds1, Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kAssemblyInWorkshop);
                    anchorPattern.GetConnectedObjects(out asEleIds2, Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kAssemblyAtSite);

                    foreach (var mem in asEleIds1.Union(asEleIds2))
                    {
                        var asObj = Autodesk.AdvanceSteel.CADAccess.DatabaseManager.Open(mem);
                        if (asObj != null && !(asObj is Autodesk.AdvanceSteel.Modelling.AnchorPattern))
                        {
                            var eleRef = SteelElementProperties.GetReference(doc, asObj.GetUniqueId());
                            if (eleRef != null)
                            {
                                ConnectedElementIds.Add(eleRef);
                            }
                        }
                    }
                }
            }
            // True only when a filer object was found.
            return ret;
        }
                
        /// <summary>
        /// Revit elements the anchors connect to. It is filled by both Set methods and used for
        /// Connect and for the exported connected members.
        /// </summary>
        public List<Reference> ConnectedElementIds { get; set; }

        public string Standard { get; set; }

        public string Assembly { get; set; }

        public string Grade { get; set; }

        /// <summary>
        /// Bolt diameter and length in millimetres, converted to metres on export.
        /// </summary>
        public double Diameter { get; set; }

        public double Length { get; set; }

        /// <summary>
        /// Spacing between anchors along the pattern's X and Y axes, in millimetres.
        /// </summary>
        public double DistanceOnX { get; set; }

        public double DistanceOnY { get; set; }

        /// <summary>
        /// Anchor counts along X and Y. CreateToRevit also uses them to size the corner span.
        /// </summary>
        public int NumberOnX { get; set; }

        public int NumberOnY { get; set; }

        /// <summary>
        /// Placement of the pattern. Its origin is the grid centre in CreateToRevit, and its axes
        /// are reused for every exported origin.
        /// </summary>
        public Autodesk.AdvanceSteel.Geometry.Matrix3d CS { get; set; }

        /// <summary>
        /// Origins are the insertion points for export, one per exported pattern. Locations are the
        /// anchor midpoints read from Revit.
        /// </summary>
        public List<Autodesk.AdvanceSteel.Geometry.Point3d> Origins { get; set; }
        public List<Autodesk.AdvanceSteel.Geometry.Point3d> Locations { get; set; }
        public ePlaceOfAssembly AssemblyLocation { get; set; }
        public eOrientationType Orientation { get; set; }
        public List<Autodesk.AdvanceSteel.Geometry.Vector3d> OrientationVectors { get; set; }

        /// <summary>
        /// Maps the Advance Steel orientation to the exchange enum. Any value not listed falls back
        /// to eOTTypeA.
        /// </summary>
        private eOrientationType GetOrientation(Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType fo)
        {
            eOrientationType oe = eOrientationType.eOTTypeA;

            switch (fo)
            {
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientTypeB:
                    oe = eOrientationType.eOTTypeB;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientB:
                    oe = eOrientationType.eOTOrientB;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientA1:
                    oe = eOrientationType.eOTOrientA1;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientA2:
                    oe = eOrientationType.eOTOrientA2;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientDC:
                    oe = eOrientationType.eOTOrientDC;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kTypeA:
                    oe = eOrientationType.eOTTypeA;
                    break;
                case Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientUser:
                    oe = eOrientationType.eOTOrientUser;
                    break;
            }
            return oe;
        }

        /// <summary>
        /// The inverse of the overload above. Any value not listed falls back to kTypeA, so the
        /// seven listed values survive a round trip.
        /// </summary>
        private Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType GetOrientation(eOrientationType fo)
        {
            Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kTypeA;

            switch (fo)
            {
                case eOrientationType.eOTTypeB:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientTypeB;
                    break;
                case eOrientationType.eOTOrientB:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientB;
                    break;
                case eOrientationType.eOTOrientA1:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientA1;
                    break;
                case eOrientationType.eOTOrientA2:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientA2;
                    break;
                case eOrientationType.eOTOrientDC:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientDC;
                    break;
                case eOrientationType.eOTTypeA:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kTypeA;
                    break;
                case eOrientationType.eOTOrientUser:
                    oe = Autodesk.AdvanceSteel.Modelling.AnchorPattern.eOrientationType.kOrientUser;
                    break;
            }
            return oe;
        }
    }
}
