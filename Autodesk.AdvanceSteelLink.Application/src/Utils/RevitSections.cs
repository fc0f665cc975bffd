/*
 * Keeps a static table of converted sections, so each distinct profile is converted once and then
 * reused. Each entry pairs an exchange section with the names it is found by and an object type.
 * The ExportSection overloads search the table first and only build and append an entry on a miss.
 * They search either by Revit family and symbol names or by exchange standard and name, always
 * together with the type. SaveToALDENOR adds the stored sections to an exchange model, and
 * ImportSection maps an incoming section back to an entry that is already stored. The table lives
 * until Clear.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Profiles;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteelLink.Mapping.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary> This class containes utils to manage structure and profiles. 
    /// Class contain revit sections conversion to GARRONOSections. </summary>
    public static class RevitSections
    {
        /// <summary>
        /// Entries are only appended, never removed one by one. When two entries match, the lookups
        /// return the earliest one.
        /// </summary>
        private static System.Collections.Generic.List<SectionStructure> _sections = new System.Collections.Generic.List<SectionStructure>();

        /// <summary>Sections table</summary>
        public static System.Collections.Generic.IReadOnlyList<SectionStructure> SectionTable => _sections;

        /// <summary>Clear table</summary>
        public static void Clear()
        {
            _sections.Clear();
        }

        /// <summary>
        /// Save ALDENOR sections to model
        /// </summary>
        /// <param name="model">Model</param>
        public static void SaveToALDENOR(IGREXModel model)
        {
            if (model != null)
            {
                // Sections are added to the model in the order they were first converted.
                foreach (SectionStructure section in _sections)
                {
                    model.AddObject(section.Section);
                }
            }
        }
        /// <summary>
        /// Gets a revit section equivalent to a ALDENOR section based on names
        /// </summary>
        /// <param name="familyName">Revit section family name</param>
        /// <param name="symbolName">Revit section name</param>
        /// <returns>Revit section</returns>
        public static SectionStructure GetSectionFromRevitNames(string familyName, string symbolName, SyncObjectType type)
        {
            // string.Equals compares ordinally and is case sensitive, so "HEA100" and "hea100" are
            // different keys. The type must also match, so one family and symbol can hold a
            // separate entry for each object type.
            return _sections.FirstOrDefault(x => x.FamilyName.Equals(familyName) && x.SymbolName.Equals(symbolName) && x.SectionType == type);
        }
        /// <summary>
        /// Gets a section based on ALDENOR standard and name
        /// </summary>
        public static SectionStructure GetSectionFromGTCnames(string standard, string name, SyncObjectType type)
        {
            // Entries without an exchange section are skipped here, so they can only be found
            // through their Revit names.
            return _sections.FirstOrDefault(x => x.Section != null && x.Section.Standard.Equals(standard) && x.Section.Name.Equals(name) && x.SectionType == type);
        }

        /// <summary>
        /// Panel section convert and export
        /// </summary>
        /// <param name="famInst">Revit family instance</param>
        /// <param name="type">Panel type</param>
        /// <param name="isConcrete">Is object concrete flag</param>
        /// <returns>GRexsection section represented section</returns>
        public static SectionStructure ExportSection(FamilyInstance famInst, SyncObjectType type, bool isConcrete)
        {
            // The key is the instance's family and symbol names, so all instances of one Revit
            // type share a single entry.
            SectionStructure sectionStruct = GetSectionFromRevitNames(famInst.Symbol.FamilyName, famInst.Symbol.Name, type);
            if (sectionStruct == null)
            {
                // A null result still leads to an entry, with a null Section and a null
                // ProfileInfo. That entry is cached, so later instances of the type find it and
                // the conversion is not run again.
                IGREXSection garronoSection = SectionUtils.Create(famInst, type, Settings.CountryLibrary);
                IFamilyProfileInfo info = null;
                if (garronoSection != null)
                {
                    // Family mapping is flagged only when the symbol has a structural section
                    // shape parameter and the settings allow family mapping. The last flag is
                    // always false on this path.
                    info = new FamilyInfoImpl(
                        type,
                        garronoSection.Standard,
                        garronoSection.Name,
                        garronoSection.Class,
                        famInst.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_SHAPE) != null && Settings.AllowFamilyMapping,
                        false);
                }
                sectionStruct = new SectionStructure
                {
                    Section = garronoSection,
                    FamilyName = famInst.Symbol.FamilyName,
                    SymbolName = famInst.Symbol.Name,
                    SectionType = type,
                    ProfileInfo = info
                };
                _sections.Add(sectionStruct);
            }
            return sectionStruct;
        }

        /// <summary>
        /// Unfolded beam export section
        /// </summary>
        /// <param name="beam">Advance steel beam</param>
        /// <param name="type">Beam type</param>
        /// <returns>Gets beam section</returns>
        public static SectionStructure ExportSection(Autodesk.AdvanceSteel.Modelling.Beam beam, SyncObjectType type)
        {
            SectionStructure sectionStruct = null;
            var profileType = beam.GetProfType();

            // Beams without a profile type give null, and nothing is cached.
            if (profileType == null)
                return sectionStruct;

            // Unfolded profiles are specific to each beam, so their key is built from the beam's
            // handle and thickness instead of profile names.
            if (profileType.Type == Autodesk.AdvanceSteel.Profiles.ProfileType.eProfType.kUnfoldedProfile)
            {
                var unfoldedBeam = beam as UnfoldedStraightBeam;
                string standard = $"Unfolded {beam.Handle}";
                // N2 gives two decimals with the current culture's group separators. For example,
                // a thickness of 1234.5 becomes "1,234.50" under an en-US culture, and 8 becomes
                // "8.00".
                string grade = $"{unfoldedBeam.Thickness:N2}";

                sectionStruct = GetSectionFromGTCnames(standard, grade, type);

                if (sectionStruct == null)
                {
                    unfoldedBeam.GetCrossSection(out Polyline3d starndardPolyline);

                    IGREXSection garronoSecction = new GARRONOSectionClass();
                    // Each vertex adds its point and the bulge of the segment to the next vertex,
                    // so point i and bulge i describe the same edge. The modulo wraps the last
                    // vertex back to the first: with 4 vertices, i = 3 pairs with vertex 0, which
                    // closes the outline.
                    for (int i = 0; i < starndardPolyline.VertexCount; i++)
                    {
                        var vertex = starndardPolyline.Vertices[i];
                        var vertexEnd = starndardPolyline.Vertices[(i + 1) % starndardPolyline.VertexCount];
                        var bulge = starndardPolyline.VertexInformation[i].GetBulge(vertex, vertexEnd, starndardPolyline.Normal);

                        // Vertex coordinates are converted from millimetres to metres, and the
                        // thickness below is converted the same way.
                        garronoSecction.AddPoint(vertex.MMToMeter().ToGeometryPoint());
                        garronoSecction.AddBulge(bulge);
                    }
                    garronoSecction.Thickness = unfoldedBeam.Thickness.MMToMeter();
                    garronoSecction.Portioning = unfoldedBeam.Portioning;
                    garronoSecction.Standard = standard;
                    garronoSecction.Name = grade;
                    garronoSecction.Family = eSectionFamily.eUPRofiles;

                    IFamilyProfileInfo info = new FamilyInfoImpl(
                        type,
                        garronoSecction.Standard,
                        garronoSecction.Name,
                        garronoSecction.Class, true, garronoSecction is IGREXSectionType);
                    // There is no Revit type for these sections, so the family and symbol names
                    // take the exchange standard and name. That also makes the entry findable
                    // through GetSectionFromRevitNames.
                    sectionStruct = new SectionStructure
                    {
                        Section = garronoSecction,
                        FamilyName = garronoSecction.Standard,
                        SymbolName = garronoSecction.Name,
                        SectionType = type,
                        ProfileInfo = info
                    };
                    _sections.Add(sectionStruct);
                }
            }
            else
            {

                // The internal name must split on the literal marker into exactly two parts: a
                // grade or standard, then a profile name. Any other count gives null without
                // caching.
                string[] profNames = System.Text.RegularExpressions.Regex.Split(profileType.InternalName, "#@§@#");

                if (profNames.Length != 2)
                    return sectionStruct; // Profile not recognized

                string grade = profNames[0];
                string name = profNames[1];

                string clss = String.Empty;
                string gradeReal;
                // The class is always read here. For dynamic profiles, the real grade and the run
                // name then replace the split parts.
                profileType.GetSectionClass(out clss, out gradeReal);

                if (profileType.IsDynamic)
                {
                    grade = gradeReal;
                    name = profileType.RunName;
                }

                eSectionFamily factoryType = eSectionFamily.ePSections;

                string aldenorGrade;
                string aldenorName;
                // Names are resolved in priority order: first the Advance Steel mapping, then the
                // Revit mapping for the country library and default version. If both fail, the
                // original grade and name are used unchanged.
                if (!MappingUtils.GetALDENORProfileForAS(grade, name, out aldenorGrade, out aldenorName))
                {
                    if (!MappingUtils.GetALDENORProfileForRevit(grade, name, type, Settings.CountryLibrary, RevitVersion.Revit_default, out aldenorGrade, out aldenorName))
                    {
                        aldenorGrade = grade;
                        aldenorName = name;
                    }
                }

                // The lookup uses the mapped names, so different Advance Steel profiles that map
                // to the same exchange profile share one entry.
                sectionStruct = GetSectionFromGTCnames(aldenorGrade, aldenorName, type);

                if (sectionStruct == null)
                {
                    // This section carries only class, standard, name and family, with no outline
                    // points.
                    GARRONOSectionClass garronoSecction = new GARRONOSectionClass();
                    ((IGREXSection)garronoSecction).Class = clss;
                    ((IGREXSection)garronoSecction).Standard = aldenorGrade;
                    ((IGREXSection)garronoSecction).Name = aldenorName;
                    ((IGREXSection)garronoSecction).Family = factoryType;

                    IGREXSection section = garronoSecction;
                    IFamilyProfileInfo info = new FamilyInfoImpl(type, section.Standard, section.Name, section.Class, true, section is IGREXSectionType);
                    sectionStruct = new SectionStructure
                    {
                        Section = section,
                        FamilyName = section.Standard,
                        SymbolName = section.Name,
                        SectionType = type,
                        ProfileInfo = info
                    };
                    _sections.Add(sectionStruct);
                }
            }

            return sectionStruct;
        }

        /// <summary>
        /// Adding custom section to converted sections table
        /// </summary>
        /// <param name="sectionStruct">Section structure</param>
        public static void ExportSection(SectionStructure sectionStruct)
        {
            // The entry is added without checking for an existing match, so an earlier entry with
            // the same key still wins lookups.
            if (sectionStruct != null)
            {
                _sections.Add(sectionStruct);
            }
        }

        /// <summary>
        /// GARRONOSection getting as revit section
        /// </summary>
        /// <param name="section">GARRONOSection converted section</param>
        /// <param name="type">Revit type</param>
        /// <param name="isConcrete">Is object concrete flag</param>
        /// <returns> Revit sections structure</returns>
        public static SectionStructure ImportSection(IGREXSection section, SyncObjectType type, bool isConcrete)
        {

            // Importing never creates entries. It returns null unless a section with the same
            // standard, name and type was already exported or added.
            return GetSectionFromGTCnames(section.Standard, section.Name, type);
        }
    }
}
