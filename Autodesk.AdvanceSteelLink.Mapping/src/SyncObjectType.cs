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
    // types of their own
    Assembly = 100, AssemblyPart, AssemblyBolted, Purlin, Brace, Rebar, Report, SteelConnection,
    BoltArray, Profile, FoldedPlate, AS2024_Modifier, FreeForm, Tube, kBeam_Length
  }
}
