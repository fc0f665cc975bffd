/*
 * Resets the Revit-side lookup caches and the family-mapping and ACIS-export singletons in one
 * call, so later lookups start empty.
 */
using Autodesk.Revit.DB;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitCache
    {
        /// <summary>
        /// キャッシュのクリア
        /// </summary>
        public static void ClearAll()
        {
            RevitMaterials.Clear();
            RevitLevels.Clear();
            RevitSymbols.Clear();
            RevitSections.Clear();
            RevitWallFoundationLink.Clear();
            // These two are reached through Instance, so their state is cleared in place.
            FamilyMappingUtils.Instance.Clear();
            RevitModelOpenings.Clear();
            AcisExporter.Instance.Clear();
            RevitPhases.Clear();
        }
    }
}
