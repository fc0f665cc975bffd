using System.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    /// <summary>
    /// One element of the link: read from an exchange model object (SetFromALDENOR) or from a
    /// host element (SetFromRevit), and written to the other side (CreateToRevit,
    /// GetALDENORObject). The base keeps what every member carries: its level and material by
    /// name, and its coating, phase, note and role.
    /// </summary>
    public abstract class RevitObject
    {
        public RevitObject()
        {
            LevelId = string.Empty;
            MaterialId = string.Empty;
            Coating = string.Empty;
            Phase = string.Empty;
            PostIt = string.Empty;
            JointTransferID = string.Empty;
        }

        public abstract SyncObjectType SyncType { get; }

        /// <summary>
        /// Name of the level, the key of RevitLevels.
        /// </summary>
        public string LevelId { get; set; }

        /// <summary>
        /// Name of the exchange material, the key of RevitMaterials.
        /// </summary>
        public string MaterialId { get; set; }

        public string Coating { get; set; }
        public string Phase { get; set; }
        public string PostIt { get; set; }

        /// <summary>
        /// The role the steel-detailing application gives the element.
        /// </summary>
        public string JointTransferID { get; set; }

        /// <summary>
        /// Creates the host element; element is the host of the created one, where the kind has
        /// one (features).
        /// </summary>
        public abstract Element CreateToRevit(UIApplication app, Element element = null);

        /// <summary>
        /// Kinds without an exchange counterpart give none.
        /// </summary>
        public virtual IGREXObject GetALDENORObject(GARRONOModel model)
        {
            return null;
        }

        /// <summary>
        /// Reads what members carry; any other exchange object only has to be there.
        /// </summary>
        public virtual bool SetFromALDENOR(IGREXObject garronoObject)
        {
            if (garronoObject == null)
                return false;

            IGREXMember member = garronoObject as IGREXMember;
            if (member == null)
                return true;

            var level = RevitLinkUtils.TryCatch(() => member.Level);
            if (level != null)
                LevelId = level.Name;

            var material = RevitLinkUtils.TryCatch(() => member.Material);
            if (material != null)
                MaterialId = material.Name;

            Coating = member.Coating ?? string.Empty;
            Phase = member.Phase ?? string.Empty;
            PostIt = member.PostIt ?? string.Empty;
            JointTransferID = member.Role ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Reads the level and the material of the element (both registered for the export), its
        /// creation phase and its comment; RevitPhases.ImportParameters writes the last two back.
        /// A steel element's coating, phase, note and role come from its steel object, where the
        /// import wrote them.
        /// </summary>
        public virtual bool SetFromRevit(Document doc, Reference reference)
        {
            Element element = doc.GetElement(reference);
            if (element == null)
                return false;

            LevelId = RevitLevels.ExportLevel(RevitLevels.GetLevels(element).FirstOrDefault());

            // ExportMaterial takes no material as the default concrete one, which only suits
            // walls and floors.
            Material material = RevitMaterials.GetMaterial(doc, reference);
            if (material != null || element is HostObject)
                MaterialId = RevitMaterials.ExportMaterial(material, element);

            Parameter parameter = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
            Element phase = parameter != null ? RevitLinkUtils.GetElement(parameter.AsElementId(), doc) : null;
            if (phase != null)
                Phase = phase.Name;

            parameter = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            if (parameter != null)
                PostIt = ParameterUtils.GetParameterValue<string>(parameter) ?? string.Empty;

            if (element.HasFabrication())
            {
                using (new FabricationTransaction(doc, true, ResourceManager.GetString("R186")))
                {
                    if (doc.GetFilerObject(reference) is ConstructionElement fabrication)
                    {
                        Coating = fabrication.Coating;
                        JointTransferID = fabrication.Role;
                        if (!string.IsNullOrEmpty(fabrication.Assembly))
                            Phase = fabrication.Assembly;
                        if (!string.IsNullOrEmpty(fabrication.Note))
                            PostIt = fabrication.Note;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes level, material, coating, phase, note and role to an exchange member.
        /// </summary>
        protected void SetInfo(IGREXObject garronoObject)
        {
            IGREXMember member = garronoObject as IGREXMember;
            if (member == null)
                return;

            LevelStructure level = RevitLevels.GetLevelByName(LevelId);
            if (level != null && level.ALDENORLevel != null)
                member.Level = level.ALDENORLevel;

            MaterialStructure material = RevitMaterials.GetByKey(MaterialId);
            if (material != null && material.ALDENORMaterial != null)
                member.Material = material.ALDENORMaterial;

            member.Coating = Coating;
            member.Phase = Phase;
            member.PostIt = PostIt;
            member.Role = JointTransferID;
        }

        /// <summary>
        /// Gives the created element the host material imported for MaterialId: family instances
        /// through their material parameter (their structural material while none holds a
        /// material), other elements as connection hosts.
        /// </summary>
        protected void SetMaterial(Element element)
        {
            MaterialStructure material = RevitMaterials.GetByKey(MaterialId);
            if (element == null || material == null || material.RevitMaterial == null)
                return;

            Parameter parameter = element is FamilyInstance
                ? RevitMaterials.GetMaterialParameter(element) ?? element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)
                : element.get_Parameter(BuiltInParameter.CONNECTION_HOST_MATERIAL);
            ParameterUtils.SetParameterValue(ref parameter, material.RevitMaterial.Id);
        }
    }
}
