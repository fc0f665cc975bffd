/*
 * Builds exchange-model section profiles from Revit structural sections, with one factory per
 * section subclass, for CreateDynamicProfType in the other part of this class to choose from. Each
 * factory casts the section to its subclass, converts lengths from Revit internal units to meters,
 * fills the profile fields and sets a class letter. Any exception, including a failed cast when
 * the section is not of the expected subclass, is swallowed and null is returned, which the caller
 * treats as no profile. AddDesignParameters then copies the design values named in _designMap
 * through reflection.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public partial class DynamicProfilesExporter
    {
        /// <summary>
        /// Serves both the WFlange shape and the general W shape. The cast throws for any other
        /// section subclass, and the catch turns that, like any other failure, into null.
        /// </summary>
        private static IGREXSectionTypeI CreateIProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralI)rvtSection;
                var profile = new GARRONOSectionTypeIClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.FlangeThickness, UnitTypeId.Meters);
                profile.Tw = UnitUtils.ConvertFromInternalUnits(col.WebThickness, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(col.WebFillet, UnitTypeId.Meters);
                profile.R2 = UnitUtils.ConvertFromInternalUnits(col.FlangeFillet, UnitTypeId.Meters);
                // H3 holds the sloped flange angle in degrees, unlike the other fields, which are
                // in meters.
                profile.H3 = UnitUtils.ConvertFromInternalUnits(col.SlopedFlangeAngle, UnitTypeId.Degrees);
                // The W fields have no Revit source and are set to 0.
                profile.W1 = 0;
                profile.W2 = 0;
                profile.W3 = 0;
                profile.Class = "I";
                return profile;
            }
            catch (Exception) { }
            // Reached only when the try block threw; the partly filled profile object is dropped.
            return null;
        }

        private static IGREXSectionTypeIAsym CreateIAsymProfile(StructuralSection rvtSection)
        {
            try
            {
                // For the welded asymmetric I, top flange values go to B1 and Tf1 and bottom
                // flange values go to B2 and Tf2; E takes the vertical centroid.
                var col = (StructuralSectionIWelded)rvtSection;
                var profile = new GARRONOSectionTypeIAsymClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B1 = UnitUtils.ConvertFromInternalUnits(col.TopFlangeWidth, UnitTypeId.Meters);
                profile.B2 = UnitUtils.ConvertFromInternalUnits(col.BottomFlangeWidth, UnitTypeId.Meters);
                profile.Tf1 = UnitUtils.ConvertFromInternalUnits(col.TopFlangeThickness, UnitTypeId.Meters);
                profile.Tf2 = UnitUtils.ConvertFromInternalUnits(col.BottomFlangeThickness, UnitTypeId.Meters);
                profile.Tw = UnitUtils.ConvertFromInternalUnits(col.WebThickness, UnitTypeId.Meters);
                profile.E = UnitUtils.ConvertFromInternalUnits(col.CentroidVertical, UnitTypeId.Meters);
                profile.Class = "I";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeT CreateTProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralT)rvtSection;
                var profile = new GARRONOSectionTypeTClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.FlangeThickness, UnitTypeId.Meters);
                profile.Tw = UnitUtils.ConvertFromInternalUnits(col.WebThickness, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(col.WebFillet, UnitTypeId.Meters);
                profile.R2 = UnitUtils.ConvertFromInternalUnits(col.FlangeFillet, UnitTypeId.Meters);
                profile.H3 = UnitUtils.ConvertFromInternalUnits(col.SlopedFlangeAngle, UnitTypeId.Degrees);
                // T sections take E from the vertical centroid, while U sections below take it
                // from the horizontal one.
                profile.E = UnitUtils.ConvertFromInternalUnits(col.CentroidVertical, UnitTypeId.Meters);
                profile.Class = "T";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeU CreateUProfile(StructuralSection rvtSection)
        {
            try
            {
                // Serves the general U shape; CreateCorUProfile builds its own U for lipless C
                // sections.
                var col = (StructuralSectionGeneralU)rvtSection;
                var profile = new GARRONOSectionTypeUClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.FlangeThickness, UnitTypeId.Meters);
                profile.Tw = UnitUtils.ConvertFromInternalUnits(col.WebThickness, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(col.WebFillet, UnitTypeId.Meters);
                profile.R2 = UnitUtils.ConvertFromInternalUnits(col.FlangeFillet, UnitTypeId.Meters);
                profile.H3 = UnitUtils.ConvertFromInternalUnits(col.SlopedFlangeAngle, UnitTypeId.Degrees);
                // H4 is derived, not read: an R1 of 0.01 m and a Tf of 0.012 m give an H4 of 0.022
                // m.
                profile.H4 = profile.R1 + profile.Tf;
                profile.W1 = 0;
                profile.E = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                profile.Class = "U";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeW CreateWProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralW)rvtSection;
                var profile = new GARRONOSectionTypeWClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.FlangeThickness, UnitTypeId.Meters);
                profile.Tw = UnitUtils.ConvertFromInternalUnits(col.WebThickness, UnitTypeId.Meters);
                profile.R1 = UnitUtils.ConvertFromInternalUnits(col.WebFillet, UnitTypeId.Meters);
                profile.R2 = UnitUtils.ConvertFromInternalUnits(col.FlangeFillet, UnitTypeId.Meters);
                // R3 and the W fields are zeroed, and eY and eZ carry the horizontal and vertical
                // centroids.
                profile.R3 = 0;
                profile.W1 = 0;
                profile.W2 = 0;
                profile.W3 = 0;
                profile.eY = UnitUtils.ConvertFromInternalUnits(col.CentroidHorizontal, UnitTypeId.Meters);
                profile.eZ = UnitUtils.ConvertFromInternalUnits(col.CentroidVertical, UnitTypeId.Meters);
                profile.Class = "W";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeR CreateRProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralR)rvtSection;
                var profile = new GARRONOSectionTypeRClass();
                // Only the diameter and the wall thickness are carried over.
                profile.D = UnitUtils.ConvertFromInternalUnits(col.Diameter, UnitTypeId.Meters);
                profile.T = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                profile.Class = "R";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeF CreateFProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralF)rvtSection;
                var profile = new GARRONOSectionTypeFClass();
                // Only height and width are carried over.
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                profile.B = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Class = "F";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeLZ CreateLZProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralLZ)rvtSection;
                var profile = new GARRONOSectionTypeLZClass();
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Height, UnitTypeId.Meters);
                // The single Revit width feeds both Bf1 and Bf2, and the wall thickness becomes
                // Tf, so both flanges come out equal; Dy is 0.
                profile.Bf1 = UnitUtils.ConvertFromInternalUnits(col.Width, UnitTypeId.Meters);
                profile.Bf2 = profile.Bf1;
                profile.Tf = UnitUtils.ConvertFromInternalUnits(col.WallNominalThickness, UnitTypeId.Meters);
                profile.R = UnitUtils.ConvertFromInternalUnits(col.InnerFillet, UnitTypeId.Meters);
                profile.Dy = 0;
                profile.Class = "Z";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        private static IGREXSectionTypeS CreateSProfile(StructuralSection rvtSection)
        {
            try
            {
                var col = (StructuralSectionGeneralS)rvtSection;
                var profile = new GARRONOSectionTypeSClass();
                // The section's diameter is written into H, the only size set here.
                profile.H = UnitUtils.ConvertFromInternalUnits(col.Diameter, UnitTypeId.Meters);
                profile.Class = "S";
                return profile;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Copies the section's design values, each named as in _designMap and given in the unit
        /// beside its name, to the profile's parameters of the same name.
        /// </summary>
        private static void AddDesignParameters(StructuralSection rvtSection, IGREXSectionType profile)
        {
            // Runs only for non-null profiles, after a factory has succeeded.
            foreach (var design in _designMap)
            {
                // Reflection looks up a public property with exactly this name on the runtime
                // section type, so every key in _designMap must match a Revit property name. A
                // missing or non-double property is skipped without error.
                var property = rvtSection.GetType().GetProperty(design.Key);
                if (property == null || property.PropertyType != typeof(double))
                    continue;

                // The type check above ensures the boxed value unboxes as a double.
                double value = (double)property.GetValue(rvtSection);
                // Revit keeps values in internal units; for example, a SectionArea of 0.1 square
                // feet is written as 9290.304 mm².
                profile.put_DoubleParameter(design.Key, UnitUtils.ConvertFromInternalUnits(value, design.Value));
            }
        }
    }
}
