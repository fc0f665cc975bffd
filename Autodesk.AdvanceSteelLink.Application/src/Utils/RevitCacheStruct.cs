/*
 * Plain data holders used by the caches. The material and level holders each pair a GARRONO object
 * with a Revit Element. The section holder keeps an IGREXSection together with its family and
 * symbol names, sync type and profile info.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class MaterialStructure
    {
        public MaterialStructure()
        {
            ALDENORMaterial = null;
            RevitMaterial = null;
        }

        /// <summary>
        /// 定義材
        /// </summary>
        public GARRONOMaterial ALDENORMaterial { get; set; }

        /// <summary>
        /// Revitの材質
        /// </summary>
        public Autodesk.Revit.DB.Element RevitMaterial { get; set; }
    }

    /// <summary>
    /// This class has the same shape as MaterialStructure, applied to levels.
    /// </summary>
    public class LevelStructure
    {
        public LevelStructure()
        {
            ALDENORLevel = null;
            RevitLevel = null;
        }

        /// <summary>
        /// 定義レベル
        /// </summary>
        public GARRONOLevel ALDENORLevel { get; set; }

        /// <summary>
        /// Revitのレベル
        /// </summary>
        public Autodesk.Revit.DB.Element RevitLevel { get; set; }
    }

    public class SectionStructure
    {
        /// <summary>
        /// The empty-string defaults keep FamilyName and SymbolName non-null unless null is
        /// assigned explicitly.
        /// </summary>
        public string FamilyName { get; set; } = string.Empty;

        public string SymbolName { get; set; } = string.Empty;

        public SectionStructure()
        {
        }

        public IGREXSection Section { get; set; }

        public SyncObjectType SectionType { get; set; }

        public IFamilyProfileInfo ProfileInfo { get; set; }
    }
}
