/*
 * Makes a new isolated foundation type by duplicating a default symbol under a new name and
 * setting its width, length and thickness. It returns null for a null document or symbol, an empty
 * name, or any dimension equal to zero. Exceptions are swallowed, so a duplicate whose parameters
 * were only partly set can still be returned.
 */
using System;

using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class IsolatedFootingCreator
    {
        public static FamilySymbol Create(Document doc, FamilySymbol defaultSymbol, string name, double width, double length, double height)
        {
            if (doc == null || defaultSymbol == null || string.IsNullOrEmpty(name) ||
                RevitLinkUtils.ISEQUAL(width, 0.0) || RevitLinkUtils.ISEQUAL(length, 0.0) || RevitLinkUtils.ISEQUAL(height, 0.0))
                return null;

            FamilySymbol result = null;
            try
            {
                result = (FamilySymbol)defaultSymbol.Duplicate(name);
                Parameter param = null;

                //width
                param = result.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
                ParameterUtils.SetParameterValue(ref param, width);

                //length
                param = result.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH);
                ParameterUtils.SetParameterValue(ref param, length);

                //height
                param = RevitLinkUtils.ParameterByName(result, "Thickness");
                // Thickness is found by parameter name, not through a built-in parameter.
                ParameterUtils.SetParameterValue(ref param, height);

            }
            catch (Exception)
            {

            }
            return result;
        }

    }
}
