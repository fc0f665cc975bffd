/*
 * Finds or creates Revit element types (family symbols and wall, floor and wall-foundation types)
 * that match objects taken from an exchange model. GetOrCreateSymbol first dispatches on the
 * object's SyncType to a GetElementType overload that searches the active document. Only when that
 * search yields null does it fall through to CreateSymbol and the matching CreateElementType
 * overload. Wall, slab and footing lookups read a static cache of collected types, and the
 * creators append new types to that same cache, so creating those kinds relies on the lookup
 * having filled the cache first. Beam and column types come from a family mapping: a default
 * symbol of a template family is duplicated and given the section's dimensions, or, for dynamic
 * sections, a new extrusion family is generated from the section outline and loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib21;
using Utilities = Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Static class with process-wide state: the type cache below is shared by every caller and
    /// lives until Clear is called. Being static and non-generic also lets it host the IsPSDynamic
    /// extension method at the end.
    /// </summary>
    public static class RevitSymbols
    {
        #region Fields

        /// <summary>
        /// Cache of collected element types, keyed by the element class (System.Type) and holding a
        /// List of that class. GetHostObjects fills it on the first request for a class, and the
        /// AddNewType overloads append created types to the stored list, so later lookups see them
        /// without collecting again.
        /// </summary>
        private static GenericDictionary GenericTypes = new GenericDictionary();

        /// <summary>
        /// All four prefixes hold the same text, so the names of created wall, floor and both
        /// footing types start alike and differ only by the values appended after the prefix.
        /// </summary>
        private const string WALL_TYPE_PREFIX = "ASAC - ";
        private const string FLOOR_TYPE_PREFIX = "ASAC - ";
        private const string FOOTING_C_TYPE_PREFIX = "ASAC - ";
        private const string FOOTING_I_TYPE_PREFIX = "ASAC - ";
        #endregion

        #region Public methods
        /// <summary>
        /// Empties the type cache. Cached lists are never refreshed otherwise, so without this call
        /// lists collected from one document keep being served for any later document.
        /// </summary>
        public static void Clear()
        {
            GenericTypes.Clear();
        }

        /// <summary>
        /// Public entry point: returns an existing type that matches obj, or creates one, cast to
        /// T. A null app or obj yields null. A null result also covers an unknown SyncType, a
        /// material that cannot be resolved, and a failed creation.
        /// </summary>
        public static T GetOrCreateSymbol<T>(UIApplication app, RevitObject obj) where T : class
        {
            if (app == null || obj == null)
            {
                return null;
            }

            // Both lookup and creation work on the active document of the UI application, not on a
            // document chosen by the caller.
            Document doc = RevitLinkUtils.getActiveDocument(app);

            ElementType symbol = null;

            // Each branch casts with 'as'. If SyncType disagrees with the runtime class, the cast
            // gives null, the overload returns null, and control goes on to creation, which fails
            // the same way. SyncType values not listed leave symbol null.
            switch (obj.SyncType)
            {
                case SyncObjectType.Beam:
                    symbol = GetElementType(doc, obj as RevitBeam);
                    break;

                case SyncObjectType.Column:
                    symbol = GetElementType(doc, obj as RevitColumn);
                    break;

                case SyncObjectType.Wall:
                    symbol = GetElementType(doc, obj as RevitWall);
                    break;

                case SyncObjectType.Slab:
                    symbol = GetElementType(doc, obj as RevitSlab);
                    break;
                case SyncObjectType.FootingC:
                    symbol = GetElementType(doc, obj as RevitFootingC);
                    break;
                case SyncObjectType.FootingI:
                    symbol = GetElementType(doc, obj as RevitFootingI);
                    break;
            }

            // Null here means either that nothing matched or that a mapped beam or column type was
            // rejected because its profile differs. Both cases lead to a new type being built.
            if (symbol == null)
            {
                symbol = CreateSymbol(app, obj);
            }

            // The 'as' cast returns null whenever the found or created type is not a T, for
            // example when WallType is requested for a beam's FamilySymbol.
            return symbol as T;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Same dispatch as GetOrCreateSymbol, but to the creating overloads. It is reached only
        /// after the lookup returned null, and that order matters because the wall, slab and
        /// continuous-footing creators read cache lists filled during the lookup.
        /// </summary>
        private static ElementType CreateSymbol(UIApplication app, RevitObject obj)
        {
            if (app == null || obj == null)
            {
                return null;
            }

            Document doc = RevitLinkUtils.getActiveDocument(app);
            ElementType symbol = null;
            switch (obj.SyncType)
            {
                case SyncObjectType.Beam:
                    symbol = CreateElementType(doc, obj as RevitBeam);
                    break;

                case SyncObjectType.Column:
                    symbol = CreateElementType(doc, obj as RevitColumn);
                    break;

                case SyncObjectType.Wall:
                    symbol = CreateElementType(doc, obj as RevitWall);
                    break;

                case SyncObjectType.Slab:
                    symbol = CreateElementType(doc, obj as RevitSlab);
                    break;

                case SyncObjectType.FootingC:
                    symbol = CreateElementType(doc, obj as RevitFootingC);
                    break;
                case SyncObjectType.FootingI:
                    symbol = CreateElementType(doc, obj as RevitFootingI);
                    break;
            }

            return symbol;
        }

        /// <summary>
        /// Returns every element of class T in doc, collected once and then served from the cache.
        /// A null doc returns a fresh empty list that is not cached.
        /// </summary>
        private static List<T> GetHostObjects<T>(Document doc) where T : class
        {
            if (doc == null)
            {
                return new List<T>();
            }

            var itemType = typeof(T);
            var list = new List<T>();

            // On a cache hit the stored list is returned as is, even if doc is not the document it
            // was collected from.
            if (GenericTypes.ConstainsKey(itemType))
            {
                list = GenericTypes.GetValue<List<T>>(itemType);
            }
            else
            {
                list = new FilteredElementCollector(doc).OfClass(itemType).Cast<T>().ToList();
                // The very list instance is stored, so AddNewType can append to it later and
                // callers holding this list see those additions.
                GenericTypes.Add(itemType, list);
            }

            return list;
        }

        /// <summary>
        /// Like the overload above, but the first collection keeps only elements of class T in
        /// category cat. A null doc or INVALID category returns an uncached empty list.
        /// </summary>
        private static List<T> GetHostObjects<T>(Document doc, BuiltInCategory cat) where T : class
        {
            if (doc == null || cat == BuiltInCategory.INVALID)
            {
                return new List<T>();
            }

            var itemType = typeof(T);

            var list = new List<T>();

            // The cache key is the class alone, so the category filter applies only on the first
            // collection for T. Any later call for T returns that first list whatever category it
            // passes, and a list first collected by the other overload is returned unfiltered.
            if (GenericTypes.ConstainsKey(itemType))
            {
                list = GenericTypes.GetValue<List<T>>(itemType);
            }
            else
            {
                var catFilter = new ElementCategoryFilter(cat);
                list = new FilteredElementCollector(doc).OfClass(itemType).WherePasses(catFilter).Cast<T>().ToList();
                GenericTypes.Add(itemType, list);
            }

            return list;
        }

        /// <summary>
        /// Appends a created wall type to the cached WallType list. It expects that list to exist,
        /// which holds when GetElementType for a wall ran earlier through GetOrCreateSymbol. A null
        /// type, from a failed creation, is skipped.
        /// </summary>
        private static void AddNewType(WallType wallType)
        {
            if (wallType != null)
            {
                var list = GenericTypes.GetValue<List<WallType>>(typeof(WallType));
                list.Add(wallType);
            }
        }

        /// <summary>
        /// Appends a created floor type to the cached FloorType list, which the slab lookup fills.
        /// A null type is skipped.
        /// </summary>
        private static void AddNewType(FloorType floorType)
        {
            if (floorType != null)
            {
                var list = GenericTypes.GetValue<List<FloorType>>(typeof(FloorType));
                list.Add(floorType);
            }
        }

        /// <summary>
        /// Appends a created wall-foundation type to the list filled by the continuous-footing
        /// lookup. A null type is skipped.
        /// </summary>
        private static void AddNewType(WallFoundationType foundationType)
        {
            if (foundationType != null)
            {
                var list = GenericTypes.GetValue<List<WallFoundationType>>(typeof(WallFoundationType));
                list.Add(foundationType);
            }
        }

        /// <summary>
        /// Appends a created isolated-footing symbol to the cached FamilySymbol list. That list
        /// comes from the structural-foundation collection in the isolated-footing lookup. A null
        /// symbol is skipped.
        /// </summary>
        private static void AddNewType(FamilySymbol symbol)
        {
            if (symbol != null)
            {
                var list = GenericTypes.GetValue<List<FamilySymbol>>(typeof(FamilySymbol));
                list.Add(symbol);
            }
        }
        #endregion


        #region Element Types
        /// <summary>
        /// Finds the type that the family mapping assigns to this beam. A null doc or beam, no
        /// mapping, a mapped id that is not a type, or a mapped profile that differs from the
        /// beam's section all give null.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitBeam beam)
        {
            if (doc == null || beam == null)
            {
                return null;
            }

            ElementType elemType = null;

            // First the mapping is queried with the beam's standard. If that yields nothing, it is
            // queried again with the beam's class, each time with the same name and sync type.
            ElementId symId = FamilyMappingUtils.Instance.GetSymbolId(beam.Standard, beam.Name, beam.SyncType);

            if (symId == null || symId == ElementId.InvalidElementId)
            {
                symId = FamilyMappingUtils.Instance.GetSymbolId(beam.Class, beam.Name, beam.SyncType);
            }

            if (symId != null && symId != ElementId.InvalidElementId)
            {
                // For sections described by a profile type, the profile stored for the mapped
                // symbol is exported and compared with the incoming section at a tolerance of 0.1.
                // When IsEqual returns 0, the mapped type is discarded and null is returned, which
                // sends GetOrCreateSymbol on to create a new type. When the export yields null,
                // the comparison is skipped and the mapped type is kept.
                if (beam.Section is IGREXSectionType)
                {
                    var curGarronoType = beam.Section as IGREXSectionType;
                    var newGarronoType = DynamicProfilesExporter.ExportProfile(symId);

                    if (newGarronoType != null)
                    {
                        if (curGarronoType.IsEqual(newGarronoType, 0.1) == 0)
                        {
                            return null;
                        }
                    }
                }

                // The id may resolve to nothing or to an element that is not an ElementType, and
                // either case leaves the result null.
                var elem = RevitLinkUtils.GetElement(symId, doc);
                if (elem != null && elem is ElementType)
                {
                    elemType = elem as ElementType;
                }
            }

            return elemType;
        }

        /// <summary>
        /// Same lookup as the beam overload, applied to a column: mapping by standard, then by
        /// class, then a profile comparison that can reject the mapped type.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitColumn column)
        {
            if (doc == null || column == null)
            {
                return null;
            }

            ElementType elemType = null;

            ElementId symId = FamilyMappingUtils.Instance.GetSymbolId(column.Standard, column.Name, column.SyncType);

            if (symId == null || symId == ElementId.InvalidElementId)
            {
                symId = FamilyMappingUtils.Instance.GetSymbolId(column.Class, column.Name, column.SyncType);
            }

            if (symId != null && symId != ElementId.InvalidElementId)
            {
                if (column.Section is IGREXSectionType)
                {
                    var curGarronoType = column.Section as IGREXSectionType;
                    var newGarronoType = DynamicProfilesExporter.ExportProfile(symId);

                    if (newGarronoType != null)
                    {
                        if (curGarronoType.IsEqual(newGarronoType, 0.1) == 0)
                        {
                            return null;
                        }
                    }
                }

                var elem = RevitLinkUtils.GetElement(symId, doc);
                if (elem != null && elem is ElementType)
                {
                    elemType = elem as ElementType;
                }
            }

            return elemType;
        }

        /// <summary>
        /// Matches continuous footings against the cached wall-foundation types by thickness, base
        /// width and material, and returns the first match. The call also fills the
        /// WallFoundationType cache that the continuous-footing creator reads.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitFootingC footing)
        {
            if (doc == null || footing == null)
            {
                return null;
            }

            var comparer = new WallFoundationTypeComparer(footing.Thickness, footing.BaseWidth, footing.MaterialId);

            return GetHostObjects<WallFoundationType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault<WallFoundationType>();
        }

        /// <summary>
        /// Matches walls against all cached wall types by thickness and material, and returns the
        /// first match. It also fills the WallType cache that the wall creator filters.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitWall wall)
        {
            if (doc == null || wall == null)
            {
                return null;
            }

            var comparer = new WallTypeComparer(wall.Thickness, wall.MaterialId);

            return GetHostObjects<WallType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault<WallType>();
        }

        /// <summary>
        /// Matches slabs against cached floor types by thickness and material, and returns the
        /// first match. It also fills the FloorType cache that the slab creator reads.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitSlab slab)
        {
            if (doc == null || slab == null)
            {
                return null;
            }

            var comparer = new FloorTypeComparer(slab.Thickness, slab.MaterialId);

            return GetHostObjects<FloorType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault<FloorType>();
        }

        /// <summary>
        /// Matches isolated footings by length, width and height among family symbols of the
        /// structural foundation category. Because the FamilySymbol cache is keyed by class only,
        /// the category limits the list only when this is the first collection of FamilySymbol.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitFootingI footing)
        {
            if (doc == null || footing == null)
            {
                return null;
            }

            var comparer = new IsolatedFootingComparer(footing.Length, footing.Width, footing.Height);

            return GetHostObjects<FamilySymbol>(doc, BuiltInCategory.OST_StructuralFoundation).Where(x => comparer.Equals(x)).FirstOrDefault<FamilySymbol>();
        }


        /// <summary>
        /// Builds a new beam symbol from the beam's section. If a symbol is created, it is recorded
        /// in the family mapping under the beam's standard and name, which is what the GetSymbolId
        /// lookup in GetElementType reads next time. A beam without a section yields null.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitBeam beam)
        {
            if (doc == null || beam == null)
            {
                return null;
            }

            FamilySymbol symbol = null;

            if (beam.Section != null)
            {
                // The last descriptor argument flags whether the section is described by a profile
                // type, as opposed to a generic section.
                var familyDesc = new FamilyDescriptor(beam.Name, beam.Class, beam.Standard, beam.SyncType, beam.IsConcrete, (beam.Section is IGREXSectionType));

                symbol = CreateSymbolUsingTemplate(doc, familyDesc, beam.Section);

                if (symbol != null)
                {
                    //Add element to family mapper
                    FamilyMappingUtils.Instance.AddType(new MappingElement(beam.SyncType, beam.Standard, beam.Name, symbol.Family.Name, symbol.Name, symbol.Id));
                }
            }

            return symbol;
        }

        /// <summary>
        /// Same as the beam creator, for a column: a new symbol is built from the section and
        /// registered in the family mapping, and a missing section gives null.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitColumn column)
        {
            if (doc == null || column == null)
            {
                return null;
            }

            FamilySymbol symbol = null;

            if (column.Section != null)
            {
                var familyDesc = new FamilyDescriptor(column.Name, column.Class, column.Standard, column.SyncType, column.IsConcrete, (column.Section is IGREXSectionType));

                symbol = CreateSymbolUsingTemplate(doc, familyDesc, column.Section);
                if (symbol != null)
                {
                    //Add element to family mapper
                    FamilyMappingUtils.Instance.AddType(new MappingElement(column.SyncType, column.Standard, column.Name, symbol.Family.Name, symbol.Name, symbol.Id));
                }
            }

            return symbol;
        }

        /// <summary>
        /// Creates a basic wall type with the wall's thickness and material. The material id must
        /// resolve to a Revit Material, otherwise no type is created and null is returned.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitWall wall)
        {
            if (doc == null || wall == null)
            {
                return null;
            }

            //Get material
            Material material = null;
            MaterialStructure info = RevitMaterials.GetByKey(wall.MaterialId);

            if (info != null && info.RevitMaterial != null)
            {
                material = info.RevitMaterial as Material;
            }

            if (material == null)
            {
                return null;
            }

            // Name from the prefix, the thickness with up to three decimals and the material id.
            // For example, a thickness of 0.25 gives "ASAC - 0.25 " followed by the material id,
            // and 0.2 gives "0.2", because the '#' digits drop trailing zeros.
            string newWallType = WALL_TYPE_PREFIX + wall.Thickness.ToString("0.###") + " " + wall.MaterialId;
            // Reads the list cached by the wall lookup and keeps only Basic walls, so curtain and
            // stacked types are never used as the base. If no basic type exists, the creator
            // receives null as its base.
            var list = (from x in GenericTypes.GetValue<List<WallType>>(typeof(WallType)) where x.Kind == WallKind.Basic select x).ToList();

            // WallTypeCreator receives the base type, the new name, the thickness and the
            // material's element id. The result is cached by AddNewType so the next wall with the
            // same thickness and material finds it during lookup.
            WallType wType = WallTypeCreator.Create(doc, list.FirstOrDefault(), newWallType, wall.Thickness, material.Id);

            AddNewType(wType);

            return wType;
        }

        /// <summary>
        /// Creates a floor type with the slab's thickness and material. An unresolved material
        /// returns null without creating anything.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitSlab slab)
        {
            if (doc == null || slab == null)
            {
                return null;
            }

            //Get material
            Material material = null;
            MaterialStructure info = RevitMaterials.GetByKey(slab.MaterialId);

            if (info != null && info.RevitMaterial != null)
            {
                material = info.RevitMaterial as Material;
            }

            if (material == null)
            {
                return null;
            }

            // Built like the wall name; a thickness of 0.3 gives "ASAC - 0.3 " followed by the
            // material id.
            string newFloorType = FLOOR_TYPE_PREFIX + slab.Thickness.ToString("0.###") + " " + slab.MaterialId;
            // The first cached floor type, of any kind, serves as the base. The list must already
            // be cached by the slab lookup.
            var list = GenericTypes.GetValue<List<FloorType>>(typeof(FloorType));

            FloorType fType = FloorTypeCreator.Create(doc, list.FirstOrDefault<FloorType>(), newFloorType, slab.Thickness, material.Id);

            AddNewType(fType);

            return fType;
        }

        /// <summary>
        /// Creates a wall-foundation type for a continuous footing from its thickness, base width
        /// and material. An unresolved material returns null.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitFootingC contFooting)
        {
            if (doc == null || contFooting == null)
            {
                return null;
            }

            //Get material
            Material material = null;
            MaterialStructure info = RevitMaterials.GetByKey(contFooting.MaterialId);

            if (info != null && info.RevitMaterial != null)
            {
                material = info.RevitMaterial as Material;
            }

            if (material == null)
            {
                return null;
            }

            // The name carries Width and Thickness, each with up to three decimals, then the
            // material id; Width 0.6 and Thickness 0.3 give "ASAC - 0.6 0.3 " followed by the
            // material id.
            string newType = FOOTING_C_TYPE_PREFIX + contFooting.Width.ToString("0.###") + " " + contFooting.Thickness.ToString("0.###") + " " + contFooting.MaterialId;
            var list = GenericTypes.GetValue<List<WallFoundationType>>(typeof(WallFoundationType));

            // The first cached wall-foundation type is the base, from the list filled by the
            // continuous-footing lookup.
            WallFoundationType fType = WallFoundationTypeCreator.Create(doc, list.FirstOrDefault<WallFoundationType>(), newType, contFooting.Thickness, contFooting.BaseWidth, material.Id);

            AddNewType(fType);

            return fType;
        }

        /// <summary>
        /// Creates an isolated-footing symbol by loading the default foundation family and passing
        /// its first symbol as the base to IsolatedFootingCreator. No material is involved here,
        /// unlike the other footing kind.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitFootingI isoFooting)
        {
            if (doc == null || isoFooting == null)
            {
                return null;
            }

            // "N2" gives two decimals and group separators in the current culture; with '.' as the
            // decimal separator, Length 1.5, Width 1.2 and Height 0.5 give "ASAC -
            // 1.50x1.20x0.50".
            string newType = FOOTING_I_TYPE_PREFIX + isoFooting.Length.ToString("N2") + "x" + isoFooting.Width.ToString("N2") + "x" + isoFooting.Height.ToString("N2");

            // Only the object type and section class are set, which is all the default family file
            // name is resolved from here.
            var desc = new FamilyDescriptor()
            {
                ObjectType = isoFooting.SyncType,
                SectionClass = "R"
            };

            // The file name is appended directly to the directory string. The category name is
            // that file name without its extension, so "Name.rfa" gives "Name".
            var templatePath = FamilyTemplates.GetDirectory(new UIApplication(doc.Application)) + FamilyMappingUtils.Instance.GetDefaultFamilyFileName(desc);
            var categoryName = Path.GetFileNameWithoutExtension(templatePath);

            FamilySymbol symbol = null;

            var symbolIds = RevitFamily.LoadEntireFamily(doc, templatePath, categoryName, FamilyMappingUtils.Instance.GetCategory(isoFooting.SyncType));

            // Only the first loaded id is considered. If nothing loads or that element is not a
            // FamilySymbol, symbol stays null and the creator is called with a null base.
            if (symbolIds.Count > 0)
            {
                var element = doc.GetElement(symbolIds.First());

                if (element is FamilySymbol)
                {
                    symbol = element as FamilySymbol;
                }
            }

            // The new symbol is added to the FamilySymbol cache, so a later isolated footing with
            // the same dimensions is found by the lookup instead of creating another.
            FamilySymbol newSymbol = IsolatedFootingCreator.Create(doc, symbol, newType, isoFooting.Width, isoFooting.Length, isoFooting.Height);
            AddNewType(newSymbol);

            return newSymbol;
        }


        /// <summary>
        /// Produces a symbol for a beam or column section. Dynamic sections get a generated family.
        /// Other sections reuse a symbol named after the section if one exists; otherwise a base
        /// symbol from the template family is duplicated and sized. A null section, an unsupported
        /// section or a missing base returns null.
        /// </summary>
        private static FamilySymbol CreateSymbolUsingTemplate(Document doc, FamilyDescriptor desc, IGREXSection section)
        {
            if (section == null)
            {
                return null;
            }

            FamilySymbol defaultSymbol = null;

            // The dynamic check comes first, so a section that counts as dynamic always takes the
            // generated-family path, even if it is also a concrete or profile-type section.
            if (IsPSDynamic(section))
            {
                defaultSymbol = CreateDynamic(doc, desc, section);
            }
            else
            {
                // Outside the dynamic path, only concrete descriptors or profile-type sections are
                // handled. Anything else yields null without touching the document.
                if (!(desc.IsConcrete || section is IGREXSectionType))
                {
                    return null;
                }

                // The template family file lives in the document's library path. Its file name
                // without extension doubles as the category name used to look up symbols.
                var templatePath = Path.Combine(RevitLinkUtils.GetLibraryPath(doc), FamilyMappingUtils.Instance.GetDefaultFamilyFileName(desc));
                var categoryName = Path.GetFileNameWithoutExtension(templatePath);

                // A symbol in that category already named after the section is returned directly,
                // and section properties are not rewritten on it.
                defaultSymbol = FamilyMappingUtils.Instance.GetSymbol(doc, categoryName, desc.SectionName);

                if (defaultSymbol != null)
                {
                    return defaultSymbol;
                }

                // Otherwise the category's default symbol is the base, and only when there is none
                // is the template family loaded. The first id that resolves to a FamilySymbol then
                // becomes the base, and ids that do not resolve are skipped.
                var defaultType = FamilyMappingUtils.Instance.GetDefaultSymbol(doc, categoryName);

                if (defaultType == null)
                {
                    //Load the template and get first type from it
                    var symbolIds = RevitFamily.LoadEntireFamily(doc, templatePath, categoryName, FamilyMappingUtils.Instance.GetCategory(desc.ObjectType));

                    if (symbolIds.Count > 0)
                    {
                        foreach (var symId in symbolIds)
                        {
                            var element = doc.GetElement(symId);

                            if (element != null && element is FamilySymbol)
                            {
                                defaultType = element as FamilySymbol;

                                break;
                            }
                        }
                    }
                }

                if (defaultType == null)
                {
                    return null;
                }

                if (section is IGREXSectionType)
                {
                    var garronoSection = section as IGREXSectionType;

                    //If template already contains required type, just return it
                    if (defaultType.Name.Equals(desc.SectionName) && defaultType.Family.Name.Equals(desc.SectionStandard))
                    {
                        defaultSymbol = defaultType;
                    }
                    else
                    {
                        // Profile types in the concrete range are sized through the generic b/h
                        // creator; all other profile types dispatch by shape in CreateSymbolType.
                        if (IsConcrete(garronoSection))
                        {
                            defaultSymbol = CreateConcreteSymbol(doc, defaultType, desc.SectionName, section);
                        }
                        else
                        {
                            defaultSymbol = CreateSymbolType(garronoSection, doc, defaultType, desc);
                        }
                    }

                    // Section properties are written to whichever symbol came out of the branch
                    // above, including a reused base type.
                    if (defaultSymbol != null)
                    {
                        SetParameters(defaultSymbol, garronoSection);
                    }
                }
                else
                {
                    // Sections that are not profile types reach this line only for concrete
                    // descriptors, and they get the b/h creator without SetParameters.
                    defaultSymbol = CreateConcreteSymbol(doc, defaultType, desc.SectionName, section);
                }
            }

            return defaultSymbol;
        }

        /// <summary>
        /// Dispatches a profile-type section to the creator for its shape, each of which duplicates
        /// the base symbol under the section name. An empty section name returns null before
        /// anything is duplicated.
        /// </summary>
        private static FamilySymbol CreateSymbolType(IGREXSectionType sectionType, Document doc, FamilySymbol defaultSymbol, FamilyDescriptor familyDesc)
        {
            if (string.IsNullOrEmpty(familyDesc.SectionName))
            {
                return null;
            }

            FamilySymbol symbol = null;

            // Profile types without a case here leave symbol null, so the caller gets no symbol
            // for them.
            switch (sectionType.Type)
            {
                case eProfType.eProfTypeC:
                    symbol = CreateC(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeCEx:
                    symbol = CreateCEx(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeF:
                    symbol = CreateF(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeH:
                    symbol = CreateH(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeI:
                    symbol = CreateI(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeIAsym:
                    symbol = CreateIAsym(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeLA:
                    symbol = CreateLA(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeLZ:
                    symbol = CreateLZ(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeR:
                    symbol = CreateR(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeS:
                    symbol = CreateS(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeT:
                    symbol = CreateT(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeU:
                    symbol = CreateU(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;

                case eProfType.eProfTypeW:
                    symbol = CreateW(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
            }

            return symbol;
        }

        /// <summary>
        /// Creates an I-shaped symbol. The pattern here repeats in every shape creator below:
        /// duplicate the base under the new name, then write section dimensions into built-in
        /// parameters. Any exception is swallowed, so the result may be null or only partly set.
        /// </summary>
        private static FamilySymbol CreateI(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var iBeam = section as IGREXSectionTypeI;

            FamilySymbol symbol = null;
            try
            {
                // Duplicate makes a new type in the base symbol's family. If it throws, for
                // example because the name is already used in that family, symbol stays null. If a
                // later line throws, the duplicate is returned with only the earlier parameters
                // set.
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                // Dimensions arrive in meters and are converted to feet, Revit's internal length
                // unit; 0.3 m becomes about 0.984 ft. Setting a parameter that the family does not
                // have is left to ParameterUtils.
                ParameterUtils.SetParameterValue(ref param, iBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, iBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, iBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, iBeam.Tw.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_ROOT_RADIUS);
                ParameterUtils.SetParameterValue(ref param, iBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOE_RADIUS);
                ParameterUtils.SetParameterValue(ref param, iBeam.R2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOP_FILLET_WEB);
                ParameterUtils.SetParameterValue(ref param, iBeam.W1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOP_FILLET_FLANGE);
                ParameterUtils.SetParameterValue(ref param, iBeam.W2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_BOTTOM_FILLET_WEB);
                ParameterUtils.SetParameterValue(ref param, iBeam.W3.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_SLOPE);
                // The flange slope is an angle given in degrees and converted to internal angle
                // units, not to feet like the lengths above.
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(iBeam.H3, UnitTypeId.Degrees));
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        private static FamilySymbol CreateIAsym(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var iAsymBeam = section as IGREXSectionTypeIAsym;

            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.Tw.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOP_FLANGE_WIDTH);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.B1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_BOTTOM_FLANGE_WIDTH);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.B2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOP_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.Tf1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_BOTTOM_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.Tf2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_BOTTOM);
                ParameterUtils.SetParameterValue(ref param, iAsymBeam.E.MeterToFeet());

            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a U-channel symbol with flange and web thicknesses, radii, the top fillet, the
        /// centroid offset from the center, and two slope parameters.
        /// </summary>
        private static FamilySymbol CreateU(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var chanelBeam = section as IGREXSectionTypeU;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.Tw.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_ROOT_RADIUS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOE_RADIUS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.R2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOP_FILLET_WEB);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.W1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_CENTER);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.E.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_SLOPE);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(chanelBeam.H3, UnitTypeId.Degrees));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_INSIDE_FACE_SLOPE);
                // This inside-face slope is a fixed value written for every U section; it is not
                // read from the section.
                ParameterUtils.SetParameterValue(ref param, 0.11083333333);
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a C-section symbol. Note the mapping: STEEL_THICKNESS takes Tf, and the channel
        /// web thickness takes H1.
        /// </summary>
        private static FamilySymbol CreateC(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var chanelBeam = section as IGREXSectionTypeC;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.CHANNEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.H1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FILLET_RADIUS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.R.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_CENTER);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.E.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates an extended C-section symbol. Like CreateC, it also writes the channel lip
        /// parameter from B1, and the fillet radius from R1.
        /// </summary>
        private static FamilySymbol CreateCEx(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var chanelBeam = section as IGREXSectionTypeCEx;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.CHANNEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.H1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.CHANNEL_LIP_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.B1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FILLET_RADIUS);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_CENTER);
                ParameterUtils.SetParameterValue(ref param, chanelBeam.E.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates an F-section symbol with only width and height set; every other parameter keeps
        /// the base symbol's value.
        /// </summary>
        private static FamilySymbol CreateF(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var tBeam = section as IGREXSectionTypeF;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, tBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, tBeam.H.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates an H-section symbol. The thickness comes from S, the edge radius from R1 and the
        /// fillet radius from R2.
        /// </summary>
        private static FamilySymbol CreateH(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var tBeam = section as IGREXSectionTypeH;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, tBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, tBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, tBeam.S.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_EDGE_RADIUS);
                ParameterUtils.SetParameterValue(ref param, tBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FILLET_RADIUS);
                ParameterUtils.SetParameterValue(ref param, tBeam.R2.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a W-section symbol with the most parameters of any shape, including the two
        /// centroid offsets: eY from the center and eZ from the bottom.
        /// </summary>
        private static FamilySymbol CreateW(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var wBeam = section as IGREXSectionTypeW;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, wBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, wBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, wBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, wBeam.Tw.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_ROOT_RADIUS);
                ParameterUtils.SetParameterValue(ref param, wBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOE_RADIUS);
                ParameterUtils.SetParameterValue(ref param, wBeam.R2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_K1);
                ParameterUtils.SetParameterValue(ref param, wBeam.R3.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_W1);
                ParameterUtils.SetParameterValue(ref param, wBeam.W1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_W2);
                ParameterUtils.SetParameterValue(ref param, wBeam.W2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_W3);
                ParameterUtils.SetParameterValue(ref param, wBeam.W3.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_CENTER);
                ParameterUtils.SetParameterValue(ref param, wBeam.eY.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_BOTTOM);
                ParameterUtils.SetParameterValue(ref param, wBeam.eZ.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates an L-angle symbol. The centroid offsets are eX from the center and eY from the
        /// bottom, and the web thickness comes from H1.
        /// </summary>
        private static FamilySymbol CreateLA(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var laBeam = section as IGREXSectionTypeLA;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, laBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, laBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, laBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.CHANNEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, laBeam.H1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FILLET_RADIUS);
                ParameterUtils.SetParameterValue(ref param, laBeam.R.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_CENTER);
                ParameterUtils.SetParameterValue(ref param, laBeam.eX.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_BOTTOM);
                ParameterUtils.SetParameterValue(ref param, laBeam.eY.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a Z-section symbol. Width and web thickness are derived from several section
        /// fields instead of being copied.
        /// </summary>
        private static FamilySymbol CreateLZ(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeLZ zBeam = section as IGREXSectionTypeLZ;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                // Total width is both flange widths minus one thickness; Bf1 0.06, Bf2 0.05 and Tf
                // 0.005 give 0.105 m before conversion to feet.
                var width = zBeam.Bf1 + zBeam.Bf2 - zBeam.Tf;
                ParameterUtils.SetParameterValue(ref param, width.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, zBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FILLET_RADIUS);
                ParameterUtils.SetParameterValue(ref param, zBeam.R.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, zBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_LOWER_FLANGE_WIDTH);
                ParameterUtils.SetParameterValue(ref param, zBeam.Bf2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.CHANNEL_WEB_THICKNESS);
                // Web thickness here is Dy plus Tf; Dy 0.1 and Tf 0.005 give 0.105 m.
                var webThickness = zBeam.Dy + zBeam.Tf;
                ParameterUtils.SetParameterValue(ref param, webThickness.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a T-section symbol with flange and web thicknesses, two radii, the flange slope
        /// in degrees and the centroid offset from the bottom.
        /// </summary>
        private static FamilySymbol CreateT(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var tBeam = section as IGREXSectionTypeT;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_B);
                ParameterUtils.SetParameterValue(ref param, tBeam.B.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_WEB_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, tBeam.Tw.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_ROOT_RADIUS);
                ParameterUtils.SetParameterValue(ref param, tBeam.R1.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_SLOPE);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(tBeam.H3, UnitTypeId.Degrees));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_H);
                ParameterUtils.SetParameterValue(ref param, tBeam.H.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_FLANGE_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, tBeam.Tf.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_TOE_RADIUS);
                ParameterUtils.SetParameterValue(ref param, tBeam.R2.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_CENTROID_OFFSET_FROM_BOTTOM);
                ParameterUtils.SetParameterValue(ref param, tBeam.E.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a round tube symbol from the outer diameter D and the wall thickness T.
        /// </summary>
        private static FamilySymbol CreateR(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var pipeBeam = section as IGREXSectionTypeR;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_OUTER_DIAMETER);
                ParameterUtils.SetParameterValue(ref param, pipeBeam.D.MeterToFeet());

                param = symbol.get_Parameter(BuiltInParameter.STEEL_THICKNESS);
                ParameterUtils.SetParameterValue(ref param, pipeBeam.T.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a solid round symbol: only the outer diameter is set, taken from H.
        /// </summary>
        private static FamilySymbol CreateS(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            var pipeBeam = section as IGREXSectionTypeS;
            FamilySymbol symbol = null;
            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                param = symbol.get_Parameter(BuiltInParameter.STEEL_OUTER_DIAMETER);
                ParameterUtils.SetParameterValue(ref param, pipeBeam.H.MeterToFeet());
            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Creates a symbol sized by the section's WebWidth and WebHeight, written to family
        /// parameters named "b" and "h". An empty name returns null.
        /// </summary>
        private static FamilySymbol CreateConcreteSymbol(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            double width = 0;
            double height = 0;

            // get_HasParameter returns non-zero when the parameter exists. A missing WebWidth or
            // WebHeight leaves 0, which is still written as that size.
            if (section.get_HasParameter("WebWidth") != 0)
            {
                width = section.get_DoubleParameter("WebWidth").MeterToFeet();
            }

            if (section.get_HasParameter("WebHeight") != 0)
            {
                height = section.get_DoubleParameter("WebHeight").MeterToFeet();
            }

            FamilySymbol symbol = null;

            try
            {
                symbol = (FamilySymbol)defaultSymbol.Duplicate(name);

                Parameter param;
                // Parameters are found by name rather than as built-in parameters, so only
                // families that define "b" and "h" get sized.
                param = symbol.LookupParameter("b");
                ParameterUtils.SetParameterValue(ref param, width);

                param = symbol.LookupParameter("h");
                ParameterUtils.SetParameterValue(ref param, height);

            }
            catch (System.Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Generates a new family for a dynamic section. It offsets the outline into a closed
        /// profile, extrudes it in a new family document built from the template, saves and loads
        /// that family, and returns its first symbol. Any failed step returns null.
        /// </summary>
        private static FamilySymbol CreateDynamic(Document doc, FamilyDescriptor desc, IGREXSection section)
        {
            string standardName = desc.SectionStandard;
            string symbolName = desc.SectionName;

            if (string.IsNullOrEmpty(standardName) || string.IsNullOrEmpty(symbolName))
            {
                return null;
            }

            // Geometry and thickness are taken into millimeters for the profile work and converted
            // to feet only when the extrusion is built.
            var sectionGeom = section.ToPolyline().MeterToMM();
            if (sectionGeom == null || !sectionGeom.IsValid)
            {
                return null;
            }

            // A portioning of 0 becomes 1, so the whole thickness is offset inward; 0.5 would
            // split it evenly between inward and outward.
            var portioning = section.Portioning == 0 ? 1 : section.Portioning;

            var profileOuter = CreateProfile(sectionGeom, section.Thickness.MeterToMM(), portioning);
            if (profileOuter == null)
            {
                return null;
            }


            // The alignment maps the X axis to -Y, Y to Z and Z to -X, which turns a profile drawn
            // in the XY plane into the YZ plane.
            var matrix = new Matrix3d().SetToAlignCoordSys(Point3d.kOrigin, Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis, Point3d.kOrigin, -Vector3d.kYAxis, Vector3d.kZAxis, -Vector3d.kXAxis);
            profileOuter.TransformBy(matrix);

            // The template file name is chosen by document and object type. If the file is
            // missing, the method returns before any family document is opened.
            var templatePath = Path.Combine(RevitLinkUtils.GetLibraryPath(doc), FamilyMappingUtils.Instance.GetDefaultFamilyTemplateName(doc, desc.ObjectType));
            if (!File.Exists(templatePath))
            {
                return null;
            }

            //Open template familyDocument
            Document familyDoc = doc.Application.NewFamilyDocument(templatePath);

            if (familyDoc == null)
            {
                return null;
            }

            // The extrusion is built inside a transaction on the family document, run with a
            // DynamicProfilePreprocessor. The profile is converted from millimeters to feet just
            // before it is passed in.
            bool res = TransactionManager.StartAndCommit<bool>(familyDoc, ResourceManager.GetString("R221"), 
                                                                () => { return CreateExtrusion(familyDoc, profileOuter.MMToFeet(), symbolName); }, new DynamicProfilePreprocessor());
            // On failure the family document is closed without saving. Errors while closing are
            // ignored, and null is returned.
            if (!res)
            {
                try
                {
                    familyDoc.Close(false);
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                //Save document as a family in AS-Temporary folder                      
                string familyFilePath = RevitFamily.SaveAsAndCloseFamily(familyDoc, standardName);

                //Load family into active document               
                var symbolIds = RevitFamily.LoadEntireFamily(doc, familyFilePath, symbolName, FamilyMappingUtils.Instance.GetCategory(desc.ObjectType));

                // The saved family file is deleted right after loading; the loaded family stays in
                // the active document.
                RevitFamily.DeleteFamilyFile(familyFilePath);

                // Only the first loaded id is used. Its "Is Unfolded" parameter, added by
                // CreateExtrusion, is set to 1 before the symbol is returned.
                if (symbolIds.Count > 0)
                {
                    var element = doc.GetElement(symbolIds.First());

                    if (element is FamilySymbol)
                    {
                        var param = element.LookupParameter("Is Unfolded");
                        ParameterUtils.SetParameterValue(ref param, 1);

                        return element as FamilySymbol;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the profile extrusion inside a family document opened from a template, and
        /// returns true only when the new extrusion was created. It must run in an open
        /// transaction, which CreateDynamic provides.
        /// </summary>
        private static bool CreateExtrusion(Document doc, Polyline3d polyline, string name)
        {
            if (doc == null || polyline == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            bool result = false;

            // A family type named after the section is created, and a numeric type parameter "Is
            // Unfolded" is added to the Structural group; the false argument makes it a type
            // parameter rather than an instance one.
            doc.FamilyManager.NewType(name);
            doc.FamilyManager.AddParameter("Is Unfolded", GroupTypeId.Structural, SpecTypeId.Number, false);

            var curveArr = polyline.ToCurveLoop().ToCurveArray();

            // An empty curve array, from a polyline that yields no curves, ends the method with
            // false.
            if (curveArr.IsEmpty)
            {
                return false;
            }

            var curveArrArray = new CurveArrArray();
            curveArrArray.Append(curveArr);

            // The template's first existing extrusion supplies the sketch plane and the start and
            // end offsets for the new one. Without it, nothing is created and false is returned.
            var refExtrusion = Utilities.GetElementsFromModel<Extrusion>(doc).FirstOrDefault();
            if (refExtrusion != null && refExtrusion.Sketch != null && refExtrusion.Sketch.SketchPlane != null)
            {
                Extrusion extrusion = null;
                // A solid extrusion on the reference sketch plane. Its end of 1 is overwritten
                // right after by the reference extrusion's offsets.
                extrusion = doc.FamilyCreate.NewExtrusion(true, curveArrArray, refExtrusion.Sketch.SketchPlane, 1);

                if (extrusion != null)
                {
                    result = true;

                    extrusion.StartOffset = refExtrusion.StartOffset;
                    extrusion.EndOffset = refExtrusion.EndOffset;
                    // Regeneration makes the new extrusion's geometry and face references
                    // available before FindFace reads them.
                    doc.Regenerate();

                    // The alignments are created in the view named "Ref. Level". If no such view
                    // exists, AddDimension does nothing and the extrusion stays unlocked.
                    var refView = Utilities.GetElementsFromModel<View>(doc).Where(x => x.Name.Equals("Ref. Level")).FirstOrDefault();
                    // The face whose normal points along -X is locked to "Member Left", and the
                    // one along +X to "Member Right".
                    AddDimension(doc, "Member Left", extrusion, refView, XYZ.BasisX.Negate());
                    AddDimension(doc, "Member Right", extrusion, refView, XYZ.BasisX);
                }


                //Delete not needed extrusion
                doc.Delete(refExtrusion.Id);
            }

            return result;
        }

        /// <summary>
        /// Returns a planar face of the extrusion's first solid whose normal matches the given one
        /// within 0.01, or null. The face must carry a reference so it can be aligned.
        /// </summary>
        private static PlanarFace FindFace(Autodesk.Revit.Creation.Application app, Extrusion extrusion, XYZ normal)
        {
            if (app == null || extrusion == null || normal == null)
            {
                return null;
            }

            // ComputeReferences must be true, or the faces' Reference would be null and
            // AddDimension could not align them.
            var geometryElement = extrusion.get_Geometry(new Options() { ComputeReferences = true });

            if (geometryElement == null)
            {
                return null;
            }

            foreach (var geomObj in geometryElement)
            {
                if (geomObj is Solid)
                {
                    var solid = geomObj as Solid;
                    // Only the first Solid in the geometry is searched, and its result is returned
                    // even when it is null.
                    return solid.GetPlanarFace(normal, 0.01);
                }
            }

            return null;
        }

        /// <summary>
        /// Locks the extrusion face with the given normal to the named reference plane in view. It
        /// quietly does nothing when any input, the plane, the face or a reference is missing.
        /// </summary>
        private static void AddDimension(Document doc, string refPlaneName, Extrusion extrusion, View view, XYZ normal)
        {
            if (doc == null || string.IsNullOrEmpty(refPlaneName) || extrusion == null || view == null)

            {
                return;
            }

            var refPlane = Utilities.GetElementsFromModel<ReferencePlane>(doc).Where(x => x.Name.Equals(refPlaneName)).FirstOrDefault();

            if (refPlane != null)
            {
                var planarFace = FindFace(doc.Application.Create, extrusion, normal);

                if (planarFace != null)
                {
                    var refPlaneRef = refPlane.GetReference();
                    var faceRef = planarFace.Reference;

                    if (refPlaneRef != null && faceRef != null)
                    {
                        try
                        {
                            // NewAlignment ties the reference plane and the face together. Any
                            // exception, for example when the two cannot be aligned, is swallowed
                            // and no alignment is left.
                            var newDim = doc.FamilyCreate.NewAlignment(view, refPlaneRef, faceRef);

                            // When this element should not be modified by the end user (for example, this is the case when 
                            // setting up symbolic lines, or similar), set the 'locked' property to true:
                            if (newDim != null && newDim.CanBeLocked())
                            {
                                newDim.IsLocked = true;
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Create cross-section using external cross-section and dims of some Revit profiles
        /// </summary>
        /// <param name="crossSection"> external cross-section</param>
        /// <param name="thickness"></param>
        /// <param name="portioning"> share of the thickness used to offset the cross-section inwards, the rest is offset outwards</param>
        /// <returns> Outer cross-section of element to be created</returns>
        private static Polyline3d CreateProfile(Polyline3d crossSection, double thickness, double portioning)
        {
            // A null or invalid outline returns null before any copies are made.
            if (crossSection == null || !crossSection.IsValid)
            {
                return null;
            }

            // Both offsets work on copies, so the caller's outline is left unchanged.
            var profileInner = new Polyline3d(crossSection);
            var profileOuter = new Polyline3d(crossSection);

            // Expand returning 0 is treated as failure, and either failure returns null. With
            // thickness 4 and portioning 0.5, the inner copy moves 2 inward and the outer copy 2
            // outward.
            if (profileInner.Expand(-thickness * portioning) == 0)
            {
                return null;
            }

            if (profileOuter.Expand(thickness * (1 - portioning)) == 0)
            {
                return null;
            }

            var verticesOuter = new List<Point3d>(profileOuter.Vertices);
            var vertInfoOuter = new List<VertexInfo>(profileOuter.VertexInformation);
            var verticesInner = new List<Point3d>(profileInner.Vertices);
            var vertInfoInner = new List<VertexInfo>(profileInner.VertexInformation);

            // The inner vertices are appended in reverse order after the outer ones, so the result
            // is a single closed loop that runs around the outer ring and back around the inner
            // ring.
            int vInnerCount = verticesInner.Count;
            for (int i = vInnerCount - 1; i > -1; i--)
            {
                verticesOuter.Add(verticesInner[i]);

                // Walking backwards, the segment that now ends at vertex i-1 was described at
                // index i-1 in the original order, hence the (i + n - 1) % n index. With n = 4, i
                // = 3 uses entry 2 and i = 0 wraps to entry 3.
                if (vertInfoInner[(i + vInnerCount - 1) % vInnerCount].Type == VertexInfo.VertexType.kLine)
                {
                    vertInfoOuter.Add(vertInfoInner[(i + vInnerCount - 1) % vInnerCount]);
                }
                else
                {
                    var vi = vertInfoInner[(i + vInnerCount - 1) % vInnerCount];
                    // Arcs are copied with the normal negated, because the reversed traversal runs
                    // each arc the other way. Straight segments are copied unchanged.
                    var vertInfo = new VertexInfo(vi.Radius, vi.Center, -vi.Normal);
                    vertInfo.AbsError = vi.AbsError;
                    vertInfoOuter.Add(vertInfo);
                }
            }

            // The result is a closed polyline with a deviation of 0.1. Each vertex is appended
            // with its matching segment information, so the two lists must stay the same length.
            var res = new Polyline3d(true);
            res.Deviation = 0.1;
            for (int i = 0; i < verticesOuter.Count; i++)
            {
                res.Append(verticesOuter[i], vertInfoOuter[i], false);
            }

            return res;
        }


        /// <summary>
        /// Writes calculated and static section properties to the symbol. Each group is skipped
        /// when the section does not supply it, leaving the symbol's existing values.
        /// </summary>
        private static void SetParameters(FamilySymbol symbol, IGREXSectionType sectionType)
        {
            Parameter param = null;

            var seCalcValues = sectionType.SectionCalcValues;
            if (seCalcValues != null)
            {
                param = symbol.get_Parameter(BuiltInParameter.STEEL_I_Y);
                // Moments of inertia are given in mm⁴, shear areas in mm², and elastic and plastic
                // moduli in mm³. Each is converted to Revit internal units before being set.
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Iy, UnitTypeId.MillimetersToTheFourthPower));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_I_Z);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Iz, UnitTypeId.MillimetersToTheFourthPower));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SHEAR_AREA_Y);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Avy, UnitTypeId.SquareMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SHEAR_AREA_Z);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Avz, UnitTypeId.SquareMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_MODULUS_ELASTIC_Y);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Wy, UnitTypeId.CubicMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_MODULUS_ELASTIC_Z);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Wz, UnitTypeId.CubicMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_MODULUS_PLASTIC_Y);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Wypl, UnitTypeId.CubicMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_MODULUS_PLASTIC_Z);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Wzpl, UnitTypeId.CubicMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_ANGLE);
                // The angle Alpha is taken as radians, so the conversion leaves it numerically
                // unchanged.
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seCalcValues.Alpha, UnitTypeId.Radians));
            }

            var seStaticValues = sectionType.SectionStaticValues;
            if (seStaticValues != null)
            {
                param = symbol.get_Parameter(BuiltInParameter.STEEL_AREA);
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seStaticValues.A, UnitTypeId.SquareMillimeters));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_C);
                // Weight per length G is converted from kilogram-force per meter.
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seStaticValues.G, UnitTypeId.KilogramsForcePerMeter));

                param = symbol.get_Parameter(BuiltInParameter.STEEL_U);
                // U is divided by 1000 before conversion from square meters per meter; a U of 1500
                // becomes 1.5.
                ParameterUtils.SetParameterValue(ref param, UnitUtils.ConvertToInternalUnits(seStaticValues.U / 1000, UnitTypeId.SquareMetersPerMeter));
            }
        }
        #endregion

        #region EXTENTION PART


        /// <summary>
        /// Extension method telling whether a section takes the generated-family path in
        /// CreateSymbolUsingTemplate. It is true for the dynamic section family or for any of the
        /// profile types listed below.
        /// </summary>
        public static bool IsPSDynamic(this IGREXSection section)
        {
            bool isPSDyanmic = false;

            if (section.Family == eSectionFamily.eSectionFamilyPSDynamic)
            {
                isPSDyanmic = true;
            }

            if (section is IGREXSectionType)
            {
                switch ((section as IGREXSectionType).Type)
                {
                    // These numeric profile types count as dynamic whatever the section's Family
                    // says. Profile types outside the list keep the result from the Family check.
                    case (eProfType)6:
                    case (eProfType)9:
                    case (eProfType)10:
                    case (eProfType)12:
                    case (eProfType)14:
                    case (eProfType)16:
                    case (eProfType)18:
                    case (eProfType)19:
                    case (eProfType)21:
                    case (eProfType)22:
                    case (eProfType)23:
                    case (eProfType)24:
                    case (eProfType)25:
                    case (eProfType)26:
                    case (eProfType)27:
                    case (eProfType)28:
                    case (eProfType)29:
                    case (eProfType)31:
                        isPSDyanmic = true;
                        break;
                }

            }

            return isPSDyanmic;
        }


        /// <summary>
        /// True only for profile-type sections whose type lies in the inclusive range 35 to 94. It
        /// decides whether a profile-type section gets the b/h creator instead of the shape
        /// dispatch.
        /// </summary>
        static bool IsConcrete(IGREXSection section)
        {
            if (!(section is IGREXSectionType))
            {
                return false;
            }

            var type = (section as IGREXSectionType).Type;
            if (type >= (eProfType)35 && type <= (eProfType)94)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
