/*
 * Tests whether an existing Revit type (a wall foundation, wall, floor or footing family symbol)
 * matches target dimensions and, for all but the footing, a material. Each comparer stores its
 * target values in the constructor, and Equals reads the candidate's parameters and checks each
 * number with RevitLinkUtils.ISEQUAL. Material names are lower-cased on both sides, so the name
 * test ignores case. The comparers share no state: build one per target, then call Equals on each
 * candidate type.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Contours;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class WallFoundationTypeComparer
    {
        private double m_dThickness;
        private double m_dWidth;
        private string m_strMaterial;

        /// <summary>
        /// Thickness is later compared with parameter A1, and width with the sum of A2 and A3.
        /// </summary>
        public WallFoundationTypeComparer(double thickness, double width, string materialId)
        {
            m_dThickness = thickness;
            m_dWidth = width;
            // Starts empty and stays empty when the key has no Revit material.
            m_strMaterial = string.Empty;

            MaterialStructure material = RevitMaterials.GetByKey(materialId);
            if (material != null && material.RevitMaterial != null)
                m_strMaterial = material.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(WallFoundationType type)
        {
            if (type == null)
                return false;

            double thickness = 0.0;
            string strMaterial = string.Empty;

            // Properties.
            double a1 = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A1));
            double a2 = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A2));
            double a3 = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A3));

            // The total width is the sum of both side extensions. For example, A2 = 0.5 and A3 =
            // 0.25 give 0.75, which is compared with m_dWidth.
            thickness = a2 + a3;

            // Material.
            ElementId id = ParameterUtils.GetParameterValue<ElementId>(type.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM));

            Material revitMaterial= null;
            // An explicit material id on the type takes priority. Only a null or invalid id falls
            // back to RevitMaterials.GetMaterial on a reference to the type.
            if (id != null && id != ElementId.InvalidElementId)
                revitMaterial = type.Document.GetElement(id) as Material;
            else
                revitMaterial = RevitMaterials.GetMaterial(type.Document, new Reference(type));

            // If no material is found, the lower-cased type name stands in for the material name
            // in the comparison.
            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = type.Name.ToLowerInvariant();
            
            // All three tests must pass. A1 must equal the stored thickness, A2 + A3 the stored
            // width, and the material names must match exactly after lower-casing.
            if (RevitLinkUtils.ISEQUAL(a1, m_dThickness) && 
                RevitLinkUtils.ISEQUAL(thickness, m_dWidth) &&
                strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Matches a WallType on its width parameter and material name. Unlike the foundation comparer,
    /// it reads no material id parameter.
    /// </summary>
    public class WallTypeComparer
    {
        private double m_dThickness;
        private string m_strMaterial;

        public WallTypeComparer(double thickness, string materialId)
        {
            m_dThickness = thickness;
            m_strMaterial = string.Empty;

            MaterialStructure material = RevitMaterials.GetByKey(materialId);
            if (material != null && material.RevitMaterial != null)
                m_strMaterial = material.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(WallType type)
        {
            if (type == null)
                return false;

            string strMaterial = string.Empty;

            // Properties.
            double dWidth = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM));

            // Without a material, the lower-cased type name is used, as in the foundation
            // comparer.
            Material revitMaterial = RevitMaterials.GetMaterial(type.Document, new Reference(type));
            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = type.Name.ToLowerInvariant();

            if (RevitLinkUtils.ISEQUAL(dWidth, m_dThickness) && strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Same pattern as WallTypeComparer, but it reads the floor's default thickness parameter.
    /// </summary>
    public class FloorTypeComparer
    {
        private double m_dThickness;
        private string m_strMaterial;

        public FloorTypeComparer(double thickness, string materialId)
        {
            m_dThickness = thickness;
            m_strMaterial = string.Empty;

            MaterialStructure material = RevitMaterials.GetByKey(materialId);
            if (material != null && material.RevitMaterial != null)
                m_strMaterial = material.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(FloorType type)
        {
            if (type == null)
                return false;

            string strMaterial = string.Empty;

            // Properties.
            double dWidth = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM));

            Material revitMaterial = RevitMaterials.GetMaterial(type.Document, new Reference(type));
            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = type.Name.ToLowerInvariant();

            // Both the thickness and the lower-cased material name must match.
            if (RevitLinkUtils.ISEQUAL(dWidth, m_dThickness) && strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Compares footing family symbols on three dimensions only; material plays no part.
    /// </summary>
    public class IsolatedFootingComparer
    {
        private double m_dLength;
        private double m_dWidth;
        private double m_dHeight;

        public IsolatedFootingComparer(double length, double width, double height)
        {
            m_dLength = length;
            m_dWidth = width;
            m_dHeight = height;
        }

        public bool Equals(FamilySymbol type)
        {
            if (type == null)
                return false;

            double l = 0.0;
            double w = 0.0;
            double h = 0.0;

            // The value read from the width parameter is compared with m_dLength, and the value
            // from the length parameter with m_dWidth.
            l = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH));    // Not understandable (in Revit).
            w = ParameterUtils.GetParameterValue<double>(type.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH)); // Not understandable (in Revit).
            // Height comes from a parameter looked up by the name "Thickness" rather than a
            // built-in parameter.
            h = ParameterUtils.GetParameterValue<double>(RevitLinkUtils.ParameterByName(type, "Thickness"));

            // All three dimensions must be equal within ISEQUAL for the symbol to match.
            if (RevitLinkUtils.ISEQUAL(m_dLength, l) &&
                RevitLinkUtils.ISEQUAL(m_dWidth, w) &&
                RevitLinkUtils.ISEQUAL(m_dHeight, h))
                return true;

            return false;
        }
    }
}
