/*
 * Turns an exchange model object or a host reference into the matching RevitObject, then has that
 * object fill itself through SetFromALDENOR or SetFromRevit. Both directions choose the kind by a
 * chain of tests in which the first match wins, so a test placed earlier takes precedence over a
 * broader one later (folded plate before plate, column before beam). On the host side, the
 * category of the reference picks connection parts first; only whole elements then go through the
 * class tests in the private overload. IsFoldedPlate opens a fabrication transaction just long
 * enough to read the steel object behind a plate reference.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Objects.Loads;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.SteelConnectionsDB;
using FoldedPlate = Autodesk.AdvanceSteel.Modelling.FoldedPlate;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    /// <summary>
    /// Builds the link object for an exchange object (by its kind) or for a host element (by its
    /// category or class), and fills it from that object; null when there is none for it or when
    /// it cannot be read.
    /// </summary>
    public static class RevitFactoryObject
    {
        /// <summary>
        /// Always skips objects that already have their element, as the overload with skipImported
        /// set to true does.
        /// </summary>
        public static RevitObject GetObject(IGREXObject garronoObject)
        {
            return GetObject(garronoObject, true);
        }

        /// <summary>
        /// With skipImported, an object that already has its element in the document (in the
        /// storage table) gives none, so an import does not create it twice.
        /// </summary>
        public static RevitObject GetObject(IGREXObject garronoObject, bool skipImported)
        {
            if (garronoObject == null)
                return null;

            // Only a positive ID is looked up in the storage table, so an object with ID 0 or
            // below is never treated as imported and is always built again.
            if (skipImported && garronoObject.ID > 0 && StorageTableUtils.GetReferences(garronoObject.ID).Count > 0)
                return null;

            RevitObject revitObject = null;

            // Folds and fold relations belong to their folded plate, cut-outs and holes to their
            // owner: each owner creates them.
            if (garronoObject is GARRONOFoldedPlate)
                revitObject = new RevitFoldedPlate();
            else if (garronoObject is GARRONOPlateFold)
                revitObject = null;
            else if (garronoObject is GARRONOPlate)
                revitObject = new RevitSteelPlate();
            else if (garronoObject is GARRONOPolyBeam)
                revitObject = new RevitPolyBeam();
            else if (garronoObject is GARRONOColumn)
                revitObject = new RevitColumn();
            else if (garronoObject is GARRONOBeam)
                revitObject = new RevitBeam();
            else if (garronoObject is GARRONOSlab)
                revitObject = new RevitSlab();
            else if (garronoObject is GARRONOWall)
            {
                // Only a positive cylinder radius makes a cylindrical wall; a radius of 0 or less
                // gives a polygonal one.
                if ((garronoObject as GARRONOWall).CylinderRadius > 0)
                    revitObject = new RevitCylindricalWall();
                else
                    revitObject = new RevitPolygonalWall();
            }
            else if (garronoObject is GARRONOFootingI)
                revitObject = new RevitFootingI();
            else if (garronoObject is GARRONOFootingC)
                revitObject = new RevitFootingC();
            else if (garronoObject is GARRONOGrid)
                revitObject = new RevitGrid();
            else if (garronoObject is GARRONONode)
                revitObject = new RevitNode();
            else if (garronoObject is GARRONOAnchorPattern)
                revitObject = new RevitAnchor();
            else if (garronoObject is GARRONOBoltPattern)
                revitObject = new RevitBolt();
            else if (garronoObject is GARRONOWeld)
                revitObject = new RevitWeld();
            else if (garronoObject is GARRONOJoint)
                revitObject = new RevitJoint();
            else if (garronoObject is GARRONOSpecialPart)
                revitObject = new RevitSpecialPart();
            else if (garronoObject is GARRONOLoad)
            {
                // One point makes a point load, two a line load, more an area load.
                int points = (garronoObject as GARRONOLoad).NbOfPoints;
                // A load with 0 or fewer points matches no branch, so revitObject stays null and
                // the method returns null below.
                if (points == 1)
                    revitObject = new RevitPointLoad();
                else if (points == 2)
                    revitObject = new RevitLineLoad();
                else if (points > 2)
                    revitObject = new RevitAreaLoad();
            }

            // Null means either that the kind has no link object or that the object could not read
            // the exchange object; callers cannot tell these apart.
            if (revitObject == null || !revitObject.SetFromALDENOR(garronoObject))
                return null;

            return revitObject;
        }

        public static RevitObject GetObject(Document doc, Reference reference)
        {
            if (doc == null || reference == null)
                return null;

            Element element = doc.GetElement(reference);
            if (element == null)
                return null;

            // The element of a sub-element reference is the connection that holds it, so the
            // category of the reference decides first.
            Category category = reference.GetCateogry(doc);
            // A reference with no category becomes INVALID and so falls to the default branch.
            BuiltInCategory builtInCategory = category != null ? (BuiltInCategory)category.Id.Value : BuiltInCategory.INVALID;

            RevitObject revitObject = null;
            switch (builtInCategory)
            {
                case BuiltInCategory.OST_StructConnectionPlates:
                    // Plates are split by the type of their steel object, not by their category.
                    revitObject = IsFoldedPlate(doc, reference) ? new RevitFoldedPlate() : new RevitSteelPlate();
                    break;
                case BuiltInCategory.OST_StructConnectionBolts:
                    revitObject = new RevitBolt();
                    break;
                case BuiltInCategory.OST_StructConnectionAnchors:
                    revitObject = new RevitAnchor();
                    break;
                case BuiltInCategory.OST_StructConnectionWelds:
                    revitObject = new RevitWeld();
                    break;
                case BuiltInCategory.OST_StructConnectionModifiers:
                    revitObject = new RevitModifier();
                    break;
                case BuiltInCategory.OST_StructConnectionProfiles:
                    revitObject = new RevitBeam();
                    break;
                default:
                    // A sub-element reference outside the connection categories gives no object;
                    // only whole elements reach the class tests.
                    if (!reference.IsSubelement())
                        revitObject = GetObject(element, builtInCategory);
                    break;
            }

            // The reference, not the element, is passed on, so a connection part reads its own
            // sub-element rather than the connection that holds it.
            if (revitObject == null || !revitObject.SetFromRevit(doc, reference))
                return null;

            return revitObject;
        }

        /// <summary>
        /// For a wall, an arc location curve gives a cylindrical wall; any other curve, or no
        /// location curve, gives a polygonal one.
        /// </summary>
        private static RevitObject GetObject(Element element, BuiltInCategory builtInCategory)
        {
            if (element is Grid)
                return new RevitGrid();
            if (element is Floor)
                return new RevitSlab();
            if (element is WallFoundation)
                return new RevitFootingC();
            if (element is BoundaryConditions)
                return new RevitBoundaryConditions();
            if (element is Wall)
            {
                var location = (element as Wall).Location as LocationCurve;
                if (location != null && location.Curve is Arc)
                    return new RevitCylindricalWall();
                return new RevitPolygonalWall();
            }
            if (element is Hub)
                return new RevitNode();
            if (element is AreaLoad)
                return new RevitAreaLoad();
            if (element is LineLoad)
                return new RevitLineLoad();
            if (element is PointLoad)
                return new RevitPointLoad();
            if (element is StructuralConnectionHandler)
                return new RevitJoint();
            // Old steel plates are tested before the family instance categories, so such an
            // element becomes an obsolete plate whatever its category.
            if (element.IsOldSteelPlate())
                return new RevitPlateObsolete();

            // A family instance outside framing, columns and foundations gets no object here and
            // falls through to the solid test.
            if (element is FamilyInstance)
            {
                switch (builtInCategory)
                {
                    case BuiltInCategory.OST_StructuralFraming:
                        return new RevitBeam();
                    case BuiltInCategory.OST_StructuralColumns:
                        return new RevitColumn();
                    case BuiltInCategory.OST_StructuralFoundation:
                        return new RevitFootingI();
                }
            }

            // Any element not matched above becomes a special part when its solid can be exported;
            // otherwise it gets no object.
            if (RevitLinkUtils.CanExportSolid(element))
                return new RevitSpecialPart();

            return null;
        }

        private static bool IsFoldedPlate(Document doc, Reference reference)
        {
            // The transaction is disposed as soon as the filer object has been read and tested,
            // including when the return leaves the block.
            using (new FabricationTransaction(doc, true, ResourceManager.GetString("R187")))
            {
                return SteelUtils.GetFilerObject(doc, reference) is FoldedPlate;
            }
        }
    }
}
