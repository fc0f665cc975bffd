/*
 * Gathers the type identifiers of synchronizer objects as compile-time string constants. Each use
 * is copied into the calling code, and each identifier is matched by its exact text.
 */
using System;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    /// <summary>
    /// Sync object types class. Type is a identifier of component in synchronizer Geometry Table
    /// </summary>
    public static class SyncObjectTypes
    {
        /// <summary>
        /// Each value is "GARRONO" followed by a kind name. Because consts are copied into callers,
        /// other assemblies see a changed value only after they are rebuilt.
        /// </summary>
        public const String GARRONO_TYPE_OBJECT = "GARRONOObject";
        public const String GARRONO_TYPE_EFFORT = "GARRONOEffort";
        public const String GARRONO_TYPE_JOINT = "GARRONOJoint";
        public const String GARRONO_TYPE_LEVEL = "GARRONOLevel";
        public const String GARRONO_TYPE_NODE = "GARRONONode";
        public const String GARRONO_TYPE_MATERIAL = "GARRONOMaterial";
        public const String GARRONO_TYPE_SECTION = "GARRONOSection";
        public const String GARRONO_TYPE_MEMBER = "GARRONOMember";
        public const String GARRONO_TYPE_LINE = "GARRONOLine";
        public const String GARRONO_TYPE_BEAM = "GARRONOBeam";
        public const String GARRONO_TYPE_COLUMN = "GARRONOColumn";
        /// <summary>
        /// FootingC and FootingI differ only in their last letter, so a typo between them still
        /// compiles and quietly picks the other type.
        /// </summary>
        public const String GARRONO_TYPE_FOOTINGC = "GARRONOFootingC";
        public const String GARRONO_TYPE_POINT = "GARRONOPoint";
        public const String GARRONO_TYPE_FOOTINGI = "GARRONOFootingI";
        public const String GARRONO_TYPE_SURFACE = "GARRONOSurface";
        public const String GARRONO_TYPE_PLATE = "GARRONOPlate";
        public const String GARRONO_TYPE_SLAB = "GARRONOSlab";
        public const String GARRONO_TYPE_WALL = "GARRONOWall";
        public const String GARRONO_TYPE_MODEL = "GARRONOModel";
        public const String GARRONO_TYPE_GRID = "GARRONOGrid";
    }
}
