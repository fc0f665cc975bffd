using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// A family type of the document and the exchange section (standard and name) it stands for;
    /// FamilyMappingUtils.MissingKey in both when no section is mapped to it yet.
    /// </summary>
    public class MappingElement
    {
        public MappingElement(SyncObjectType objectType, string sectionStandard, string sectionName, string familyName, string symbolName, ElementId symbolId)
        {
            ObjectType = objectType;
            SectionStandard = sectionStandard;
            SectionName = sectionName;
            FamilyName = familyName;
            SymbolName = symbolName;
            SymbolId = symbolId;
        }

        public SyncObjectType ObjectType { get; private set; }
        public string SectionStandard { get; private set; }
        public string SectionName { get; private set; }
        public string FamilyName { get; private set; }
        public string SymbolName { get; private set; }
        public ElementId SymbolId { get; private set; }
    }
}
