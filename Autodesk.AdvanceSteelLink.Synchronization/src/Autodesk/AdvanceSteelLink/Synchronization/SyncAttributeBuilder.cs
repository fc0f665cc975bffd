/*
 * Builds the attribute descriptors the synchronization manager uses for each supported object
 * kind. BuildSyncTypeDesc looks a kind name up in MapDescObjectType and runs the matching private
 * builder. Each builder names the kind, sets a localized display name, and adds one BuildAttribute
 * descriptor per synchronized property. BuildAttribute resolves the display name from a resource
 * key and reuses the internal name as the method name. SyncCommand.AddTypeDesc calls
 * BuildSyncTypeDesc once per kind while setting up a session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AdvanceSyncALDENORLib21;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    public static class SyncAttributeBuilder
    {
        /// <summary>
        /// Internal attribute names. BuildAttribute stores each one both as InternalAttName and as
        /// the name of the attribute's single method descriptor, so renaming one changes both.
        /// </summary>
        public const string ATT_NAME_THICKNESS = "Thickness";
        public const string ATT_NAME_RELEASESTART = "ReleaseStart";
        public const string ATT_NAME_RELEASEEND = "ReleaseEnd";
        public const string ATT_NAME_EFFORTS = "Efforts...";
        public const string ATT_NAME_ELEMENTTYPE = "Element type";
        public const string ATT_NAME_TYPE = "Type";
        public const string ATT_NAME_MATERIAL = "Material";
        public const string ATT_NAME_ANGLE = "Angle";
        public const string ATT_NAME_POSITION = "Position";
        public const string ATT_NAME_JOINT_PARAMETERS = "Connection parameters";
        public const string ATT_NAME_APPROVAL_STATUS = "Approval status";
        public const string ATT_LINESX_GRID = "Grid Group Details";
        public const string ATT_LINESY_GRID = "Grid Group Details (second)";
        public const string ATT_MARK = "Assembly mark";
        public const string ATT_SINGLE_PART_MARK = "Single part mark";

        /// <summary>
        /// attributeName is a resource key such as "S114", not display text. It is looked up
        /// through ResourceManager, and the internal name identifies the attribute. Each descriptor
        /// gets exactly one method descriptor, whose name equals the internal name.
        /// evaluatedByHostApp is passed through unchanged.
        /// </summary>
        public static GRTCSyncALDENORAttDesc BuildAttribute(string attributeName, string internalAttributeName, bool evaluatedByHostApp)
        {
            GRTCSyncALDENORAttDesc attElement = new GRTCSyncALDENORAttDesc();
            attElement.AttName = Application.ResourceManager.GetString(attributeName);
            attElement.InternalAttName = internalAttributeName;
            attElement.EvaluatedByHostApp = evaluatedByHostApp;

            GRTCSyncALDENORMethodDesc methodDescElement = new GRTCSyncALDENORMethodDesc();
            methodDescElement.MethodName = internalAttributeName;
            attElement.addMethodDesc(methodDescElement);
            return attElement;
        }
        /// <summary>
        /// Unknown names return null, and AddTypeDesc skips null. Each call runs the builder again,
        /// so every call returns a new descriptor object.
        /// </summary>
        public static GRTCSyncGTCGREXTypeDesc BuildSyncTypeDesc(string objectName)
        {
            if (MapDescObjectType.ContainsKey(objectName))
                return MapDescObjectType[objectName]();
            return null;
        }

        /// <summary>
        /// Column and beam share the same seven attributes. Element type and material are marked as
        /// not evaluated by the host application; type, angle, position and both marks are.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildColumnDesc()
        {
            GRTCSyncGTCGREXTypeDesc columnDesc = new GRTCSyncGTCGREXTypeDesc();
            columnDesc.GARRONOTypeName = "GARRONOColumn";
            columnDesc.UserTypeName = Application.ResourceManager.GetString("S108");

            // "S114" is also the resource passed to setAttElementTypeName in SyncCommand, so this
            // attribute's display name matches the element-type name the manager is given.
            columnDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            columnDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
            columnDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
            columnDesc.addAttDesc(BuildAttribute("S116", ATT_NAME_ANGLE, true));
            columnDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
            columnDesc.addAttDesc(BuildAttribute("S130", ATT_MARK, true));
            columnDesc.addAttDesc(BuildAttribute("S131", ATT_SINGLE_PART_MARK, true));
            return columnDesc;
        }
        /// <summary>
        /// Same attribute list and flags as BuildColumnDesc. Only the type name and the
        /// display-name resource ("S109") differ.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildBeamDesc()
        {
            GRTCSyncGTCGREXTypeDesc beamDesc = new GRTCSyncGTCGREXTypeDesc();
            beamDesc.GARRONOTypeName = "GARRONOBeam";
            beamDesc.UserTypeName = Application.ResourceManager.GetString("S109");

            beamDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            beamDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
            beamDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
            beamDesc.addAttDesc(BuildAttribute("S116", ATT_NAME_ANGLE, true));
            beamDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
            beamDesc.addAttDesc(BuildAttribute("S130", ATT_MARK, true));
            beamDesc.addAttDesc(BuildAttribute("S131", ATT_SINGLE_PART_MARK, true));
            return beamDesc;
        }
        /// <summary>
        /// Walls carry only element type and thickness, and only thickness is evaluated by the host
        /// application.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildWallDesc()
        {
            GRTCSyncGTCGREXTypeDesc wallDesc = new GRTCSyncGTCGREXTypeDesc();
            wallDesc.GARRONOTypeName = "GARRONOWall";
            wallDesc.UserTypeName = Application.ResourceManager.GetString("S102");

            wallDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            wallDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
            return wallDesc;
        }
        /// <summary>
        /// Same two attributes as walls under the slab type name.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildSlabDesc()
        {
            GRTCSyncGTCGREXTypeDesc slabDesc = new GRTCSyncGTCGREXTypeDesc();
            slabDesc.GARRONOTypeName = "GARRONOSlab";
            slabDesc.UserTypeName = Application.ResourceManager.GetString("S111");

            slabDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            slabDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
            return slabDesc;
        }
        /// <summary>
        /// Plates combine thickness with material, position and both marks, but have no type or
        /// angle attribute.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildPlateDesc()
        {
            GRTCSyncGTCGREXTypeDesc plateDesc = new GRTCSyncGTCGREXTypeDesc();
            plateDesc.GARRONOTypeName = "GARRONOPlate";
            plateDesc.UserTypeName = Application.ResourceManager.GetString("S103");

            plateDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            plateDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
            plateDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
            plateDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
            plateDesc.addAttDesc(BuildAttribute("S130", ATT_MARK, true));
            plateDesc.addAttDesc(BuildAttribute("S131", ATT_SINGLE_PART_MARK, true));
            return plateDesc;
        }
        /// <summary>
        /// Reads the "S106" resource for the display name and adds element type plus type.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildFootingCDesc()
        {
            GRTCSyncGTCGREXTypeDesc foodingCDesc = new GRTCSyncGTCGREXTypeDesc();
            foodingCDesc.GARRONOTypeName = "GARRONOFootingC";
            foodingCDesc.UserTypeName = Application.ResourceManager.GetString("S106");

            foodingCDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            foodingCDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
            return foodingCDesc;
        }
        /// <summary>
        /// Like the FootingC descriptor with material added between element type and type. Material
        /// is not evaluated by the host application.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildFootingIDesc()
        {
            GRTCSyncGTCGREXTypeDesc foodingIDesc = new GRTCSyncGTCGREXTypeDesc();
            foodingIDesc.GARRONOTypeName = "GARRONOFootingI";
            foodingIDesc.UserTypeName = Application.ResourceManager.GetString("S105");

            foodingIDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            foodingIDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
            foodingIDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
            return foodingIDesc;
        }

        /// <summary>
        /// Joints add connection parameters and approval status, both evaluated by the host
        /// application, alongside type and both marks.
        /// </summary>
        private static GRTCSyncGTCGREXTypeDesc BuildJointDesc()
        {
            GRTCSyncGTCGREXTypeDesc jointDesc = new GRTCSyncGTCGREXTypeDesc();
            jointDesc.GARRONOTypeName = "GARRONOJoint";
            jointDesc.UserTypeName = Application.ResourceManager.GetString("S104");

            jointDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            jointDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
            jointDesc.addAttDesc(BuildAttribute("S117", ATT_NAME_JOINT_PARAMETERS, true));
            jointDesc.addAttDesc(BuildAttribute("S118", ATT_NAME_APPROVAL_STATUS, true));
            jointDesc.addAttDesc(BuildAttribute("S130", ATT_MARK, true));
            jointDesc.addAttDesc(BuildAttribute("S131", ATT_SINGLE_PART_MARK, true));
            return jointDesc;
        }
        /// <summary>
        /// Only builder declared public, so it can be called directly as well as through
        /// BuildSyncTypeDesc. It adds element type and ATT_LINESX_GRID, with "S120" as the
        /// display-name resource.
        /// </summary>
        public static GRTCSyncGTCGREXTypeDesc BuildGridDesc()
        {
            GRTCSyncGTCGREXTypeDesc gridDesc = new GRTCSyncGTCGREXTypeDesc();
            gridDesc.GARRONOTypeName = "GARRONOGrid";
            gridDesc.UserTypeName = Application.ResourceManager.GetString("S119");

            gridDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
            gridDesc.addAttDesc(BuildAttribute("S120", ATT_LINESX_GRID, true));
            return gridDesc;
        }

        /// <summary>
        /// Keys must equal the GARRONOTypeName each builder sets, and the names in
        /// SyncCommand.AddTypeDesc, or the kind is silently dropped.
        /// </summary>
        private static Dictionary<string, Func<GRTCSyncGTCGREXTypeDesc>> MapDescObjectType
            = new Dictionary<string, Func<GRTCSyncGTCGREXTypeDesc>>
            {
                {"GARRONOColumn", BuildColumnDesc },
                {"GARRONOBeam", BuildBeamDesc },
                {"GARRONOWall", BuildWallDesc },
                {"GARRONOSlab", BuildSlabDesc },
                {"GARRONOPlate", BuildPlateDesc },
                {"GARRONOFootingC", BuildFootingCDesc },
                {"GARRONOFootingI", BuildFootingIDesc },
                {"GARRONOJoint", BuildJointDesc },
                {"GARRONOGrid", BuildGridDesc }
           };
    }
}
