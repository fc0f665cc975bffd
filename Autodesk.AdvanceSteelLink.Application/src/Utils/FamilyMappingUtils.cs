using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Keeps, for the import, the family types that exchange sections are mapped to and the other
    /// types the document or the loaded family files offer. Types are told apart by the category
    /// of their object type, so a beam and a concrete beam share theirs.
    /// </summary>
    public class FamilyMappingUtils
    {
        /// <summary>
        /// Section standard and name of a type that no section is mapped to yet.
        /// </summary>
        public const string MissingKey = "<none>";

        private static readonly FamilyMappingUtils _instance = new FamilyMappingUtils();

        private readonly List<MappingElement> _elements = new List<MappingElement>();

        private FamilyMappingUtils()
        {
        }

        public static FamilyMappingUtils Instance
        {
            get { return _instance; }
        }

        public void Clear()
        {
            _elements.Clear();
        }

        public void AddType(MappingElement element)
        {
            if (element == null || _elements.Any(x => GetCategory(x.ObjectType) == GetCategory(element.ObjectType)
                    && x.SectionStandard == element.SectionStandard && x.SectionName == element.SectionName
                    && x.FamilyName == element.FamilyName && x.SymbolName == element.SymbolName))
                return;

            _elements.Add(element);
        }

        /// <summary>
        /// Maps every descriptor it can to a family type and gives back those it cannot. A type is
        /// looked for, in the document and then in the indexed family files, under: the family and
        /// type the mapping gives for the section; with family mapping allowed, the families of the
        /// section's steel-detailing profile; and the section's standard (or class) and name.
        /// Concrete and parametric sections left over are built from templates (RevitSymbols).
        /// </summary>
        public FamilyDescriptorArray ResolveDescriptors(Service service, IProfileDataProvider provider, Document doc, FamilyDescriptorArray descriptors)
        {
            var unresolved = new FamilyDescriptorArray();
            if (doc == null || descriptors == null)
                return unresolved;

            foreach (var symbol in doc.GetElementsFromModel<FamilySymbol>())
            {
                var type = symbol.GetSyncObjectTypeFromSymbol();
                if (GetCategory(type) != BuiltInCategory.INVALID)
                    AddType(new MappingElement(type, MissingKey, MissingKey, symbol.Family.Name, symbol.Name, symbol.Id));
            }

            foreach (var descriptor in descriptors)
            {
                if (IsResolved(descriptor) || Resolve(service, provider, doc, descriptor))
                    continue;

                if (!descriptor.IsConcrete && !descriptor.IsDynamic)
                    unresolved.Add(descriptor);
            }
            return unresolved;
        }

        /// <summary>
        /// Distinct family names and type names known for the category of the object type.
        /// </summary>
        public void GetFamiliesAndSymbols(SyncObjectType objectType, out List<string> families, out List<string> symbols)
        {
            var elements = GetElements(objectType).ToList();
            families = elements.Select(x => x.FamilyName).Distinct().ToList();
            symbols = elements.Select(x => x.SymbolName).Distinct().ToList();
        }

        /// <summary>
        /// The family of the first known type with that name; empty when there is none.
        /// </summary>
        public string GetFamilyName(SyncObjectType objectType, string symbolName)
        {
            var element = GetElements(objectType).FirstOrDefault(x => x.SymbolName == symbolName);
            return element != null ? element.FamilyName : string.Empty;
        }

        public IReadOnlyList<string> GetSymbols(SyncObjectType objectType, string familyName)
        {
            return GetElements(objectType).Where(x => x.FamilyName == familyName).Select(x => x.SymbolName).Distinct().ToList();
        }

        public bool IsSymbolMapped(FamilyDescriptor descriptor, string symbolName, string familyName)
        {
            return descriptor != null && GetElements(descriptor.ObjectType).Any(x => x.FamilyName == familyName && x.SymbolName == symbolName);
        }

        /// <summary>
        /// The type names of a family file, read as the indexing service does.
        /// </summary>
        public IReadOnlyList<string> GetSymbolNamesFromFile(string fileName)
        {
            return IndexingService.Utils.GetTypeNames(fileName);
        }

        /// <summary>
        /// The type of the family file, loaded into the document unless it is there already.
        /// </summary>
        public FamilySymbol LoadFamilySymbol(Document doc, string fileName, string symbolName)
        {
            FamilySymbol symbol = GetSymbol(doc, Path.GetFileNameWithoutExtension(fileName), symbolName);
            if (symbol == null && File.Exists(fileName))
            {
                TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R163"), () => doc.LoadFamilySymbol(fileName, symbolName, out symbol));
            }
            return symbol;
        }

        /// <summary>
        /// The type mapped to the section; the invalid id when there is none.
        /// </summary>
        public ElementId GetSymbolId(string sectionStandard, string sectionName, SyncObjectType objectType)
        {
            var element = GetElements(objectType).FirstOrDefault(x => x.SectionStandard == sectionStandard && x.SectionName == sectionName
                && x.SymbolId != null && x.SymbolId != ElementId.InvalidElementId);
            return element != null ? element.SymbolId : ElementId.InvalidElementId;
        }

        /// <summary>
        /// The family file that concrete, parametric and footing types are made from, in the
        /// template folders: by category, then by section class.
        /// </summary>
        public string GetDefaultFamilyFileName(FamilyDescriptor descriptor)
        {
            switch (GetCategory(descriptor.ObjectType))
            {
                case BuiltInCategory.OST_StructuralFoundation:
                    return "Footing-Rectangular.rfa";
                case BuiltInCategory.OST_StructuralColumns:
                    if (descriptor.IsConcrete)
                        return "Concrete-Rectangular-Column.rfa";
                    return descriptor.SectionClass + "-Column.rfa";
                default:
                    if (descriptor.IsConcrete)
                        return "Concrete-Rectangular Beam.rfa";
                    return descriptor.SectionClass + "-Beam.rfa";
            }
        }

        /// <summary>
        /// The family template that profile families are made from, metric unless the document
        /// shows imperial units.
        /// </summary>
        public string GetDefaultFamilyTemplateName(Document doc, SyncObjectType objectType)
        {
            string prefix = doc.DisplayUnitSystem == DisplayUnit.IMPERIAL ? string.Empty : "Metric ";
            if (GetCategory(objectType) == BuiltInCategory.OST_StructuralColumns)
                return prefix + "Structural Column.rft";
            return prefix + "Structural Framing - Beams and Braces.rft";
        }

        public FamilySymbol GetSymbol(Document doc, string familyName, string symbolName)
        {
            return doc.GetElementsFromModel<FamilySymbol>()
                .FirstOrDefault(x => x.Family.Name == familyName && x.Name == symbolName);
        }

        public FamilySymbol GetDefaultSymbol(Document doc, string familyName)
        {
            return doc.GetElementsFromModel<FamilySymbol>()
                .FirstOrDefault(x => x.Family.Name == familyName);
        }

        public BuiltInCategory GetCategory(SyncObjectType objectType)
        {
            if (objectType == SyncObjectType.Beam)
                return BuiltInCategory.OST_StructuralFraming;
            if (objectType == SyncObjectType.Column)
                return BuiltInCategory.OST_StructuralColumns;
            if (objectType == SyncObjectType.FootingI)
                return BuiltInCategory.OST_StructuralFoundation;
            return BuiltInCategory.INVALID;
        }

        private IEnumerable<MappingElement> GetElements(SyncObjectType objectType)
        {
            var category = GetCategory(objectType);
            return _elements.Where(x => GetCategory(x.ObjectType) == category);
        }

        private bool IsResolved(FamilyDescriptor descriptor)
        {
            return GetSymbolId(descriptor.SectionStandard, descriptor.SectionName, descriptor.ObjectType) != ElementId.InvalidElementId;
        }

        private bool Resolve(Service service, IProfileDataProvider provider, Document doc, FamilyDescriptor descriptor)
        {
            var candidates = new List<KeyValuePair<string, string>>();

            string familyName, symbolName;
            if (provider.GetFamily(descriptor, Settings.CountryLibrary, RevitVersion.Revit_default, out familyName, out symbolName))
                candidates.Add(new KeyValuePair<string, string>(familyName, symbolName));

            string profileClass, profileSize;
            if (provider.AllowFamilyMapping() && provider.GetProfile(descriptor, out profileClass, out profileSize))
            {
                foreach (var family in provider.GetFamilyNames(profileClass))
                {
                    candidates.Add(new KeyValuePair<string, string>(family, profileSize));
                    candidates.Add(new KeyValuePair<string, string>(family, descriptor.SectionName));
                }
            }

            candidates.Add(new KeyValuePair<string, string>(descriptor.SectionStandard, descriptor.SectionName));
            candidates.Add(new KeyValuePair<string, string>(descriptor.SectionClass, descriptor.SectionName));

            foreach (var candidate in candidates.Where(x => !string.IsNullOrEmpty(x.Key) && !string.IsNullOrEmpty(x.Value)))
            {
                FamilySymbol symbol = GetSymbol(doc, candidate.Key, candidate.Value);
                if (symbol == null && service != null)
                {
                    foreach (var file in service.Repository.Find(candidate.Key, candidate.Value))
                    {
                        symbol = LoadFamilySymbol(doc, file.Path, candidate.Value);
                        if (symbol != null)
                            break;
                    }
                }

                if (symbol != null && GetCategory(symbol.GetSyncObjectTypeFromSymbol()) == GetCategory(descriptor.ObjectType))
                {
                    AddType(new MappingElement(descriptor.ObjectType, descriptor.SectionStandard, descriptor.SectionName, symbol.Family.Name, symbol.Name, symbol.Id));
                    return true;
                }
            }
            return false;
        }
    }
}
