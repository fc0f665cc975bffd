/*
 * Exports the structural section of a Revit family type as an exchange-model profile.
 * ExportProfile checks the mapping setting, reads the element's StructuralSection from the active
 * document and passes it to CreateDynamicProfType. That method picks a factory first by the
 * specific section shape and, if that gives nothing, by the general shape. A profile that gets
 * built receives its design values through AddDesignParameters and _designMap, then its name,
 * standard and family from the FamilySymbol. A disabled setting, a missing section, an unsupported
 * shape or a failed factory all end in null.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public partial class DynamicProfilesExporter
    {
        /// <summary>
        /// These names are looked up by reflection on StructuralSection subclasses, so each must
        /// spell an existing Revit property exactly; a misspelled name is skipped without error.
        /// </summary>
        private const string SECTION_AREA = "SectionArea";
        private const string SHEAR_AREA_STRONG_AXIS = "ShearAreaStrongAxis";
        private const string SHEAR_AREA_WEAK_AXIS = "ShearAreaWeakAxis";
        private const string ELASTIC_MODULUS_STRONG_AXIS = "ElasticModulusStrongAxis";
        private const string ELASTIC_MODULUS_WEAK_AXIS = "ElasticModulusWeakAxis";
        private const string PLASTIC_MODULUS_STRONG_AXIS = "PlasticModulusStrongAxis";
        private const string PLASTIC_MODULUS_WEAK_AXIS = "PlasticModulusWeakAxis";
        private const string MOMENT_OF_INERTIA_STRONG_AXIS = "MomentOfInertiaStrongAxis";
        private const string MOMENT_OF_INERTIA_WEAK_AXIS = "MomentOfInertiaWeakAxis";
        private const string CENTROID_HORIZONTAL = "CentroidHorizontal";
        private const string CENTROID_VERTICAL = "CentroidVertical";
        private const string PERIMETER = "Perimeter";
        private const string NOMINAL_WEIGHT = "NominalWeight";
        private const string PRINCIPAL_AXES_ANGLE = "PrincipalAxesAngle";
        /// <summary>
        /// Maps each design value name to the unit its value is converted to on export: areas to
        /// mm², section moduli to mm³, inertias to mm⁴, centroids to mm, perimeter as surface per
        /// length, weight as kilogram-force per meter and the principal axes angle to radians.
        /// </summary>
        static private Dictionary<string, ForgeTypeId> _designMap = new Dictionary<string, ForgeTypeId>()
        {
            { SECTION_AREA, UnitTypeId.SquareMillimeters },
            { SHEAR_AREA_STRONG_AXIS, UnitTypeId.SquareMillimeters },
            { SHEAR_AREA_WEAK_AXIS, UnitTypeId.SquareMillimeters},
            { ELASTIC_MODULUS_STRONG_AXIS, UnitTypeId.CubicMillimeters},
            { ELASTIC_MODULUS_WEAK_AXIS, UnitTypeId.CubicMillimeters},
            { PLASTIC_MODULUS_STRONG_AXIS, UnitTypeId.CubicMillimeters},
            { PLASTIC_MODULUS_WEAK_AXIS, UnitTypeId.CubicMillimeters},
            { MOMENT_OF_INERTIA_STRONG_AXIS, UnitTypeId.MillimetersToTheFourthPower},
            { MOMENT_OF_INERTIA_WEAK_AXIS, UnitTypeId.MillimetersToTheFourthPower},
            { CENTROID_HORIZONTAL, UnitTypeId.Millimeters},
            { CENTROID_VERTICAL, UnitTypeId.Millimeters},
            { PERIMETER, UnitTypeId.SquareMetersPerMeter},
            { NOMINAL_WEIGHT, UnitTypeId.KilogramsForcePerMeter},
            { PRINCIPAL_AXES_ANGLE, UnitTypeId.Radians}
        };

        public static IGREXSectionType ExportProfile(ElementId id)
        {
            // Returns null at once when family mapping is switched off in Settings or no id is
            // given.
            if (Settings.AllowFamilyMapping == false || id == null) return null;
            // creo un profilo dinamico
            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            // A null result means the element has no structural section, and the method returns
            // null.
            var structSect = Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionUtils.GetStructuralSection(document, id);

            if (structSect != null)
            {
                var profile = CreateDynamicProfType(structSect, document);
                if (profile != null)
                {
                    // The id is expected to name a FamilySymbol: the symbol's name becomes the
                    // profile name and its family's name becomes the profile standard.
                    var thisFamily = document.GetElement(id) as FamilySymbol;
                    // imposto le info
                    profile.Name = thisFamily.Name;
                    profile.Standard = thisFamily.Family.Name;
                    // Every profile returned from here is tagged eSTDProfile, whatever its shape.
                    profile.Family = eSectionFamily.eSTDProfile;
                    return profile;
                }
            }
            return null;
        }

        private static IGREXSectionType CreateDynamicProfType(Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection rvtSection, Document doc
            )
        {
            // An invalid section object yields null before its shape is read.
            if (rvtSection == null || !rvtSection.IsValidObject) return null;
            IGREXSectionType profile = null;
            var shape = rvtSection.StructuralSectionShape;
            // First pass on the specific shape: only WFlange and IAsymmetrical get a factory,
            // while ZShape, CShape, Other and any unlisted shape leave profile null.
            switch (shape)
            {
                case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.WFlange:
                    profile = CreateIProfile(rvtSection);
                    break;
                case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.IAsymmetrical:
                    profile = CreateIAsymProfile(rvtSection);
                    break;
                case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.ZShape:
                case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.CShape:
                case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.Other:
                    profile = null;
                    break;
            }

            // The second pass on the general shape runs whenever the first pass gave null,
            // including when the WFlange or IAsymmetrical factory threw and returned null.
            if (profile == null)
            {
                switch (rvtSection.StructuralSectionGeneralShape)
                {
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.W:
                        profile = CreateIProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.T:
                        profile = CreateTProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.U:
                        profile = CreateUProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.W1:
                        profile = CreateWProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.LA:
                        profile = CreateLAProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.HSS:
                        profile = CreateHProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.R:
                        profile = CreateRProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.F:
                        profile = CreateFProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.CorU:
                        profile = CreateCorUProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.CEx:
                        profile = CreateCExProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.LZ:
                        profile = CreateLZProfile(rvtSection);
                        break;
                    case Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralShape.S:
                        profile = CreateSProfile(rvtSection);
                        break;
                    // Unlisted general shapes leave profile null, and ExportProfile then returns
                    // null.
                    default:
                        break;
                }
            }

            if (profile != null)
            {
                // Design values are added only after a factory has succeeded.
                AddDesignParameters(rvtSection, profile);
            }

            return profile;
        }

        /// <summary>
        /// Builds a lipped C from the CEx general section. One wall thickness drives Tf, Tw and H2,
        /// one inner fillet drives R1, R2 and R3, and H3 is 0.
        /// </summary>
        private static IGREXSectionTypeCEx CreateCExProfile(Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection rvtSection)
        {
            try
            {
                var col = (Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralCEx)rvtSection;
                var profile = new GARRONOSectionTypeCExClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                profile.Tw = profile.Tf;
                profile.H1 = UnitUtils.ConvertFromInternalUnits(col.LipLength, UnitTypeId.Meters);
                profile.H2 = profile.Tf;
                profile.H3 = 0;
                profile.B1 = UnitUtils.ConvertFromInternalUnits(col.FoldLength, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(col.InnerFillet, UnitTypeId.Meters);
                profile.R2 = profile.R1;
                profile.R3 = profile.R1;
                // E takes the horizontal centroid in meters here, while _designMap exports the
                // same centroid in millimeters.
                profile.E = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                profile.Class = "C";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the base IGREXSectionType because it yields either a U or a C profile, chosen by
        /// lip length.
        /// </summary>
        private static IGREXSectionType CreateCorUProfile(Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection rvtSection)
        {
            try
            {
                var col = (Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralC)rvtSection;
                // A lip length below double.Epsilon counts as no lip and gives a U profile. For
                // example, a lip of 0.02 ft takes the C branch with H1 = 0.006096 m.
                if (Math.Abs(col.LipLength) < double.Epsilon)
                {
                    double h = 0; double b1 = 0; double tf = 0; double tw = 0; double R1 = 0; double R2 = 0; double H1 = 0; double H2 = 0; double H3 = 0;
                    double W1 = 0;
                    // Height and width are read from the general C section, and the single wall
                    // thickness fills both tf and tw.
                    h = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                    b1 = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                    tf = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                    tw = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                    R1 = UnitUtils.ConvertFromInternalUnits(col.InnerFillet, UnitTypeId.Meters);
                    R2 = 0;
                    // H2 is derived as fillet plus thickness, for example 0.008 + 0.006 = 0.014 m,
                    // and ends up in H4.
                    H2 = R1 + tf;
                    // H1 here holds the horizontal centroid and becomes E.
                    H1 = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                    H3 = 0;
                    W1 = 0;
                    var profile_U = new GARRONOSectionTypeUClass();
                    profile_U.H = h;
                    profile_U.B = b1;
                    profile_U.W1 = b1;
                    profile_U.Tw = tw;
                    profile_U.Tf = tf;
                    profile_U.R1 = R1;
                    profile_U.R2 = R2;
                    profile_U.E = H1;
                    profile_U.H3 = H3;
                    profile_U.H4 = H2;
                    profile_U.W1 = W1;
                    profile_U.Class = "U";
                    return profile_U;
                }
                else
                {
                    // With a lip, flange and web share the wall thickness, H2 repeats it and R
                    // takes the inner fillet.
                    var profile_C = new GARRONOSectionTypeCClass();
                    profile_C.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                    profile_C.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                    profile_C.Tf = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                    profile_C.Tw = profile_C.Tf;
                    profile_C.H1 = UnitUtils.ConvertFromInternalUnits(col.LipLength, UnitTypeId.Meters);
                    profile_C.H2 = profile_C.Tf;
                    profile_C.R = UnitUtils.ConvertFromInternalUnits(col.InnerFillet, UnitTypeId.Meters);
                    profile_C.E = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                    profile_C.Class = "C";
                    return profile_C;
                }
            }
            catch (Exception) { }
            // Any failed cast or failed property read ends here with null.
            return null;
        }

        /// <summary>
        /// Builds a profile from the LA general section. The wall thickness fills Tf, H2 and Tw,
        /// the lip length goes to H1, and eX and eY take the horizontal and vertical centroids.
        /// </summary>
        private static IGREXSectionTypeLA CreateLAProfile(Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection rvtSection)
        {
            try
            {
                var col = (Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralLA)rvtSection;
                var profile = new GARRONOSectionTypeLAClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                profile.H2 = profile.Tf;
                profile.Tw = profile.Tf;
                profile.R = UnitUtils.ConvertFromInternalUnits(col.InnerFillet, UnitTypeId.Meters);
                profile.H1 = UnitUtils.ConvertFromInternalUnits(col.LipLength, UnitTypeId.Meters);
                profile.eX = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                profile.eY = UnitUtils.ConvertFromInternalUnits(col.CentroidVertical, UnitTypeId.Meters);
                profile.Class = "W";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Serves the HSS general shape: the outer and inner fillets go to R1 and R2, and the wall
        /// thickness goes to S.
        /// </summary>
        private static IGREXSectionTypeH CreateHProfile(Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection rvtSection)
        {
            try
            {
                var hss = (Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionGeneralH)rvtSection;
                var profile = new GARRONOSectionTypeHClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(hss.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(hss.Width, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(hss.OuterFillet, UnitTypeId.Meters);
                profile.R2 = UnitUtils.ConvertFromInternalUnits(hss.InnerFillet, UnitTypeId.Meters);
                profile.S = UnitUtils.ConvertFromInternalUnits(hss.WallNominalThickness, UnitTypeId.Meters);
                profile.Class = "H";
                return profile;
            }
            catch (Exception) { }
            return null;
        }
    }
}
