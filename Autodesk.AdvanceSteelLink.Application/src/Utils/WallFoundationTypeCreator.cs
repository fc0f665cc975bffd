/*
 * Makes a new wall foundation type by duplicating a default type under a new name. It sets the
 * thickness and splits the width equally between two offset parameters, so a width of 2 sets each
 * one to 1. It also sets the structural material. It returns null for missing inputs, a zero
 * thickness or an invalid material id; the width itself is not checked. Exceptions are swallowed,
 * so a partly set duplicate can be returned.
 */
using System;

using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class WallFoundationTypeCreator
    {
        public static WallFoundationType Create(Document doc, WallFoundationType defaultType, string name, double thickness, double width, ElementId materialId)
        {
            if (doc == null || defaultType == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(thickness, 0.0) || materialId == null || materialId == ElementId.InvalidElementId)
                return null;

            WallFoundationType result = null;
            try
            {
                result = (WallFoundationType)defaultType.Duplicate(name);
                Parameter param = null;

                //depth
                param = result.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                ParameterUtils.SetParameterValue(ref param, thickness);

                //width up
                param = result.get_Parameter(BuiltInParameter.RBS_WALL_LEFT_OFFSET_PARAM);
                ParameterUtils.SetParameterValue(ref param, width / 2);

                //width down
                param = result.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                ParameterUtils.SetParameterValue(ref param, width / 2);

                //material
                param = result.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
                ParameterUtils.SetParameterValue(ref param, materialId);

            }
            catch (Exception)
            {

            }
            return result;
        }

    }
}
