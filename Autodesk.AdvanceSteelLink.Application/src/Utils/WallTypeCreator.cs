/*
 * Creates a wall type as a renamed copy of an existing one whose layers become one structural
 * layer of the given thickness and material, or returns null on bad input or on failure.
 */
using System;

using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class WallTypeCreator
    {
        public static WallType Create(Document doc, WallType defaultType, string name, double thickness, ElementId materialId)
        {
            if (doc == null || defaultType == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(thickness, 0.0) || materialId == null || materialId == ElementId.InvalidElementId)
                return null;

            WallType result = null;
            try
            {
                result = (WallType)defaultType.Duplicate(name);
                CompoundStructure compStr = CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, thickness, materialId);
                compStr.EndCap = EndCapCondition.NoEndCap;
                result.SetCompoundStructure(compStr);
            }
            catch (Exception)
            {
                // A failure after Duplicate removes the copy, so the document keeps no half-built
                // wall type.
                if (result != null)
                    doc.Delete(result.Id);
                result = null;
            }
            return result;
        }
    }
}
