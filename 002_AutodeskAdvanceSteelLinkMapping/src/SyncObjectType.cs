using System.Runtime;

namespace Autodesk.AdvanceSteelLink.Mapping
{
  public enum SyncObjectType
  {
    Unknown = 0,
    Wall = 1,   // wall mapped user type
    Slab,				// slab mapped user type
    FootingC,		// foundation_wall
    Beam,				// normal_beam
    Column,			// normal_column
                FootingI,		// pad_footing
    Load,				// not used
    Joint,			// not used
    Node,        // not used
    SpecialPart,	// special part mapped user type
    Hole,				// not used
    Plate,			// not used
    Support,		// mapped users assigned on -> beam, column, footing...
    Grid,				// mapped user - grid
    Bolt,				// not used
    Anchor,			// not used
    Weld,				// not used
    CustomJoint,  // mapped user if not connected to other object
    Feature,      // mapped user FeatureLine and other features
    // names the other parts use: the same object type under another name shares its value,
    // so that a switch on BEAM or COLUMN meets the type that the objects report
    BEAM = Beam, eBeam = Beam, ConcreteBeam = Beam,
    COLUMN = Column, eColumn = Column, eColumn_Revit = Column, ConcreteColumn = Column,
    WALL = Wall, EOT_Wall = Wall,
    STRUCTURALSLAB = Slab,
    FOOTING = FootingC, Footing = FootingC,
    ISOLATEDFOOTING = FootingI, Sync_FootingI = FootingI,
    PLATE = Plate, ObjectType_Plate = Plate,
    AS2024_Bolt = Bolt, tAnchor = Anchor, sotHole = Hole,
    AnalyticalNode = Node, SyncComposite = Joint, ePlate_Revit_CJ = CustomJoint,
    eBoundaryConditions_AS = Support,
    FeatureCope = Feature, FeaturesCutOut = Feature, CuttingPlane = Feature,
    // types of their own
    Assembly = 100, AssemblyPart, AssemblyBolted, Purlin, Brace, Rebar, Report, SteelConnection,
    BoltArray, Profile, FoldedPlate, AS2024_Modifier, FreeForm, Tube, kBeam_Length
  }
}
