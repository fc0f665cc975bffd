/*
 * Applies profile data to Revit structural column family instances: base and top levels with
 * offsets, cross-section rotation, end extensions and analytical end releases. Each public method
 * returns without doing anything unless the instance passes IsColumn, so calling them on other
 * instances is harmless. SetOptions runs SetLevels and then SetRotation. In the vertical case
 * SetExtensions adds to the base and top offsets already on the element, so it has to run after
 * SetLevels; otherwise SetLevels would overwrite the adjusted offsets.
 */
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class ColumnUtils
    {
        /// <summary>
        /// Set options
        /// </summary>
        public static void SetOptions(this FamilyInstance element, UIApplication app, FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsColumn())
                return; // Just work with Steel Columns

            // SetRotation reads the column's end points back from the element to build its
            // rotation axis, so levels are applied first.
            SetLevels(element, app, data.StartPoint, data.EndPoint);
            SetRotation(element, data.Angle);
        }

        /// <summary>
        /// Slanted columns take the angle directly in the cross-section bend parameter.
        /// Point-located columns are instead turned about their own axis by the difference between
        /// the wanted and current rotation. Any other location type is left unchanged.
        /// </summary>
        public static void SetRotation(FamilyInstance element, double angle)
        {
            if (element == null || !element.IsColumn())
                return; // Just work with Steel Columns

            if (element.IsSlantedColumn)
            {
                Parameter rotation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
                ParameterUtils.SetParameterValue(ref rotation, angle);
            }
            else if (element.Location is LocationPoint)
            {
                LocationPoint location;
                XYZ startPoint;
                XYZ endPoint;
                location = element.Location as LocationPoint;
                Utilities.GetEndPoints(element, element.Document, out startPoint, out endPoint);
                // A bound line cannot be built from coincident points, so a zero-length column is
                // not rotated.
                if (!startPoint.IsAlmostEqualTo(endPoint))
                {
                    Line axis = Line.CreateBound(startPoint, endPoint);
                    // rad is the turn that takes location.Rotation to -angle, reduced by a full
                    // turn. For example, angle π/2 and current rotation π/4 give -π/2 - π/4 =
                    // -3π/4. C# % keeps the dividend's sign, so rad stays within (-2π, 2π).
                    double rad = (angle * -1 - location.Rotation) % (2 * Math.PI);
                    location.Rotate(axis, rad);
                }
            }
        }

        /// <summary>
        /// For each end, RevitLevels.GetRevitLevel supplies a level for that end's elevation. The
        /// level is set on the element and the height left over above it becomes the offset. If no
        /// level is found for an end, that end's level and offset are left as they were.
        /// </summary>
        public static void SetLevels(FamilyInstance element, UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (element == null || app == null || startPoint == null || endPoint == null || !element.IsColumn())
                return; // Just work with Steel Columns

            // z is reused for the base offset and then the top offset.
            double z = 0;
            Parameter param = null;

            // Base Level
            Element level = RevitLevels.GetRevitLevel(app, startPoint.Z, 0);

            if (level != null)
            {
                // Base Level
                param = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                if (param != null)
                {
                    ParameterUtils.SetParameterValue(ref param, level.Id);
                    // The offset is the point's height above the level's project elevation. For
                    // example, start Z 12.0 with a level at 10.0 gives a base offset of 2.0 in
                    // Revit internal units.
                    z = startPoint.Z - (level as Level).ProjectElevation;

                    // Base Level Offset
                    param = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                    ParameterUtils.SetParameterValue(ref param, z);
                }
            }

            // Top Level
            level = RevitLevels.GetRevitLevel(app, endPoint.Z, 0);

            if (level != null)
            {
                // Top Level
                param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                if (param != null)
                {
                    ParameterUtils.SetParameterValue(ref param, level.Id);
                    z = endPoint.Z - (level as Level).ProjectElevation;
                    // Top Level Offset
                    param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    ParameterUtils.SetParameterValue(ref param, z);
                }
            } 
        }

        /// <summary>
        /// Releases go onto the analytical counterpart, not the physical instance. Nothing happens
        /// if no counterpart is found. A null torsor leaves that end untouched.
        /// </summary>
        public static void SetReleases(this FamilyInstance element, ADVANCEEXCHANGEMODELLib21.GARRONOGeometryTorsor releaseStart, ADVANCEEXCHANGEMODELLib21.GARRONOGeometryTorsor releaseEnd)
        {
            if (element == null || !element.IsColumn())
                return; // Just work with Steel Columns

            // Find the element in Revit
            AnalyticalElement column = Utilities.GetCounterPart<AnalyticalElement>(element, element.Document);

            if (column != null)
            {
                Parameter parAll = null;
                if (releaseStart != null)
                {
                    parAll = column.get_Parameter(BuiltInParameter.STRUCTURAL_BEHAVIOR_AT_START);
                    // The end behavior parameter is set to 0x03 before the individual release
                    // values are written by RevitReleases.
                    if (parAll != null)
                        parAll.Set(0x03);
                    RevitReleases.SetReleasesToRevit(column, releaseStart, RevitReleases.ReleaseStart);
                }
                if (releaseEnd != null)
                {
                    parAll = column.get_Parameter(BuiltInParameter.STRUCTURAL_BEHAVIOR_AT_END);
                    if (parAll != null)
                        parAll.Set(0x03);
                    RevitReleases.SetReleasesToRevit(column, releaseEnd, RevitReleases.ReleaseEnd);
                }
            }
        }

        /// <summary>
        /// Extensions within 1e-9 of zero are skipped, so those parameters keep their current
        /// values. For slanted columns, the extension replaces the cut-off offset, written with its
        /// sign flipped.
        /// </summary>
        public static void SetExtensions(this FamilyInstance element, FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsColumn())
                return; // Just work with Steel Columns

            Parameter param = null;
            if (element.IsSlantedColumn)
            {
                if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0, 1e-9))
                {
                    param = element.get_Parameter(BuiltInParameter.STRUCTURAL_COLUMN_CUT_OFFSET_BOTTOM);
                    ParameterUtils.SetParameterValue(ref param, -data.StartExtension);
                }

                if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0, 1e-9))
                {
                    param = element.get_Parameter(BuiltInParameter.STRUCTURAL_COLUMN_CUT_OFFSET_TOP);
                    ParameterUtils.SetParameterValue(ref param, -data.EndExtension);
                }
            }
            else
            {
                if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0, 1e-9))
                {
                    param = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                    // This builds on the base offset that SetLevels wrote. For example, an offset
                    // of 2.0 with StartExtension 0.5 becomes 2.5.
                    ParameterUtils.SetParameterValue(ref param, param.AsDouble() + data.StartExtension);
                }

                if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0, 1e-9))
                {
                    param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    // The end extension is subtracted from the existing top offset. For example, a
                    // top offset of 1.0 with EndExtension 0.5 becomes 0.5.
                    ParameterUtils.SetParameterValue(ref param, param.AsDouble() - data.EndExtension);
                }
            }
        }
    }
}
