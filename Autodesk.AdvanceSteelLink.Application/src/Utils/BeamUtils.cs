/*
 * Applies exchanged member data to a beam family instance in the host model: reference level and
 * end elevations, cross-section rotation, justification and offsets, facing flip, analytical end
 * releases and end extensions. Every setter returns at once for null input or a non-beam element,
 * so callers can pass any instance. SetOptions runs the level, rotation, justification and mirror
 * steps in that order. Releases and extensions are set through their own calls.
 */
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class BeamUtils
    {
        public static void SetOptions(FamilyInstance element, UIApplication app, FamilyProfileData data)
        {
            if (null == element || null == app || null == data || !element.IsBeam())
            {
                return;
            }

            // Order: level and end elevations, then rotation, then justification and offsets, then
            // the facing flip.
            SetLevels(element, app, data.StartPoint, data.EndPoint);
            SetRotation(element, data.Angle);
            SetJustifications(element, data);
            SetMirror(element, data);
        }

        public static void SetRotation(FamilyInstance element, double angle)
        {
            if (null == element || !element.IsBeam())
            {
                return;
            }

            Parameter angleParam = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            // The angle is written as given, with no conversion here.
            ParameterUtils.SetParameterValue(ref angleParam, angle);
        }

        public static void SetJustifications(FamilyInstance element, FamilyProfileData data)
        {
            if (null == element || null == data || !element.IsBeam())
            {
                return;
            }

            Parameter parameter = null;
            parameter = element.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION);
            // The three justifications are written as their integer enum codes; the two offsets
            // follow as plain numbers.
            ParameterUtils.SetParameterValue(ref parameter, (int)data.JustificationOnYZ);
            parameter = element.get_Parameter(BuiltInParameter.Y_JUSTIFICATION);
            ParameterUtils.SetParameterValue(ref parameter, (int)data.JustificationOnY);
            parameter = element.get_Parameter(BuiltInParameter.Z_JUSTIFICATION);
            ParameterUtils.SetParameterValue(ref parameter, (int)data.JustificationOnZ);
            parameter = element.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE);
            ParameterUtils.SetParameterValue(ref parameter, data.OffsetOnY);
            parameter = element.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE);
            ParameterUtils.SetParameterValue(ref parameter, data.OffsetOnZ);
        }

        public static void SetMirror(FamilyInstance element, FamilyProfileData options)
        {
            if (null == element || null == options || !element.IsBeam())
            {
                return;
            }

            // Flips only when the family allows it. Each call flips the facing again, so calling
            // this twice on a mirrored profile restores the original facing.
            if (options.IsMirrored && element.CanFlipFacing)
            {
                element.flipFacing();
            }
        }

        public static void SetElevation(FamilyInstance element, UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (null == element || null == app || null == startPoint || null == endPoint || !element.IsBeam())
            {
                return;
            }

            double elevation = 0;
            Parameter parameter = null;
            // The level is chosen from the start Z alone, passed as both arguments.
            Element levelStart = RevitLevels.GetRevitLevel(app, startPoint.Z, startPoint.Z);
            if (levelStart != null)
            {
                // Each end's elevation is measured from the level found for that end. For example,
                // an end Z of 15 with a level elevation of 12 gives 3.
                elevation = startPoint.Z - (levelStart as Level).ProjectElevation;
                parameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                ParameterUtils.SetParameterValue(ref parameter, elevation);
            }
            Element levelEnd = RevitLevels.GetRevitLevel(app, endPoint.Z, endPoint.Z);
            if (levelEnd != null)
            {
                elevation = endPoint.Z - (levelEnd as Level).ProjectElevation;
                parameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
                ParameterUtils.SetParameterValue(ref parameter, elevation);
            }
        }

        public static void SetLevels(FamilyInstance element, Autodesk.Revit.UI.UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (null == element || null == app || null == startPoint || null == endPoint || !element.IsBeam())
            {
                return;
            }

            // Unlike SetElevation, one level chosen from the start Z serves both ends. A start Z
            // of 12 and an end Z of 15 with a level at 10 give end elevations of 2 and 5.
            Element level = RevitLevels.GetRevitLevel(app, startPoint.Z, startPoint.Z);
            if (null != level)
            {
                Parameter levelParameter = element.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                // The level and both elevations are set only when the reference level parameter
                // exists.
                if (null != levelParameter)
                {
                    ParameterUtils.SetParameterValue(ref levelParameter, level.Id);

                    double elevation = 0;
                    elevation = startPoint.Z - (level as Level).ProjectElevation;
                    Parameter parameterStartElevation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                    ParameterUtils.SetParameterValue(ref parameterStartElevation, elevation);

                    elevation = endPoint.Z - (level as Level).ProjectElevation;
                    Parameter parameterEndElevation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
                    ParameterUtils.SetParameterValue(ref parameterEndElevation, elevation);
                }
            }
        }

        public static void SetReleases(FamilyInstance element, GARRONOGeometryTorsor releaseStart, GARRONOGeometryTorsor releaseEnd)
        {
            if (null == element || !element.IsBeam())
            {
                return;
            }

            Parameter parameter = null;
            // Releases are set on the analytical counterpart of the beam. Without a counterpart,
            // nothing is set.
            AnalyticalElement modelElement = element.GetCounterPart<AnalyticalElement>(element.Document);
            if (null != modelElement)
            {
                if (null != releaseStart)
                {
                    parameter = modelElement.get_Parameter(BuiltInParameter.STRUCTURAL_START_RELEASE_TYPE);
                    if (parameter != null)
                    {
                        // Sets this end's release type code before RevitReleases writes the
                        // individual release values. A null torsor leaves that end untouched.
                        parameter.Set(3);
                    }
                    RevitReleases.SetReleasesToRevit(modelElement, releaseStart, RevitReleases.ReleaseStart);
                }
                if (null != releaseEnd)
                {
                    parameter = modelElement.get_Parameter(BuiltInParameter.STRUCTURAL_END_RELEASE_TYPE);
                    if (parameter != null)
                    {
                        parameter.Set(3);
                    }
                    RevitReleases.SetReleasesToRevit(modelElement, releaseEnd, RevitReleases.ReleaseEnd);
                }
            }
        }

        public static void SetExtensions(FamilyInstance element, FamilyProfileData data)
        {
            // Concrete beams are skipped.
            if (null == element || null == data || !element.IsBeam() || element.IsConcreteBeam())
            {
                return;
            }

            Parameter parameter = null;
            // Extensions equal to zero within ISEQUAL's tolerance leave the parameter alone. Other
            // values are written with the sign reversed, so a start extension of 0.2 sets
            // START_EXTENSION to -0.2.
            if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0))
            {
                parameter = element.get_Parameter(BuiltInParameter.START_EXTENSION);
                ParameterUtils.SetParameterValue(ref parameter, -data.StartExtension);
            }
            if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0))
            {
                parameter = element.get_Parameter(BuiltInParameter.END_EXTENSION);
                ParameterUtils.SetParameterValue(ref parameter, -data.EndExtension);
            }
        }
    }
}
