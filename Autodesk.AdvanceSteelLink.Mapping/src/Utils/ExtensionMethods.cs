/*
 * Sorts family instances into beams, columns and footings, and into concrete or steel, by their
 * structural type, structural material and type name. Also gives direction tests, rotation and
 * angle measures on XYZ, and degree and radian conversion. The classifiers are independent of one
 * another; in the name-based ones, a non-structural instance counts as a beam or column when its
 * type name holds BEAM or COLUMN in any case. RotateBy builds a matrix and hands it to
 * TransformBy, and IsVertical relies on IsParallelTo.
 */
using System;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Mapping.Utils
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Degrees per radian, about 57.2958; ToDegrees multiplies by it and ToRadians divides by
        /// it, so π becomes 180.
        /// </summary>
        public const double RTODCONVERSION = 180.0 / Math.PI;

        /// <summary>
        /// A beam or brace counts when its material is concrete, precast concrete or wood, so wood
        /// is grouped with concrete here. A non-structural instance counts by name alone, whatever
        /// its material; for example, a type named "Timber beam" gives true.
        /// </summary>
        public static bool IsConcreteBeam(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralType stType = family.StructuralType;
            bool isHorizBeam = stType == Autodesk.Revit.DB.Structure.StructuralType.Beam ||
                                    stType == Autodesk.Revit.DB.Structure.StructuralType.Brace;
            bool isConcrete = family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Concrete ||
                              family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.PrecastConcrete ||
                              family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Wood;
            return (stType == Autodesk.Revit.DB.Structure.StructuralType.NonStructural &&
                       family.Symbol != null &&
                       family.Symbol.Name.ToUpperInvariant().Contains("BEAM")) ||
                       (isHorizBeam && isConcrete);
        }

        /// <summary>
        /// A Column of concrete, precast concrete or wood material counts, or a non-structural
        /// instance whose type name holds COLUMN, whatever its material.
        /// </summary>
        public static bool IsConcreteColumn(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralType stType = family.StructuralType;
            bool isColumn = stType == Autodesk.Revit.DB.Structure.StructuralType.Column;

            bool isConcrete = family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Concrete ||
                       family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.PrecastConcrete ||
                       family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Wood;

            return (stType == Autodesk.Revit.DB.Structure.StructuralType.NonStructural &&
                  family.Symbol != null &&
                  family.Symbol.Name.ToUpperInvariant().Contains("COLUMN")) ||
                  (isColumn && isConcrete);
        }

        /// <summary>
        /// Every beam or brace whose material is not concrete, precast concrete or wood counts, so
        /// an undefined or other material is treated as steel. Unlike IsConcreteBeam, the type name
        /// is never consulted.
        /// </summary>
        public static bool IsSteelBeam(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralType st = family.StructuralType;
            bool isHorizBeam = st == Autodesk.Revit.DB.Structure.StructuralType.Beam ||
                                    st == Autodesk.Revit.DB.Structure.StructuralType.Brace;

            bool isConcrete = family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Concrete ||
                              family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.PrecastConcrete ||
                              family.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Wood;

            return isHorizBeam && !isConcrete;
        }

        /// <summary>
        /// Steel here also covers aluminum, generic, other and undefined material; only the Column
        /// structural type counts, and never the name.
        /// </summary>
        public static bool IsSteelColumn(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralMaterialType mat = family.StructuralMaterialType;
            bool isColumn;
            isColumn = family.StructuralType == Autodesk.Revit.DB.Structure.StructuralType.Column;

            bool isSteel = mat == Autodesk.Revit.DB.Structure.StructuralMaterialType.Aluminum ||
                       mat == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel ||
                       mat == Autodesk.Revit.DB.Structure.StructuralMaterialType.Generic ||
                       mat == Autodesk.Revit.DB.Structure.StructuralMaterialType.Other ||
                       mat == Autodesk.Revit.DB.Structure.StructuralMaterialType.Undefined;

            return isColumn && isSteel;
        }

        /// <summary>
        /// Any beam or brace counts, whatever its material, and so does a non-structural instance
        /// whose type name holds BEAM.
        /// </summary>
        public static bool IsBeam(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralType stType = family.StructuralType;
            bool isHorizBeam = stType == Autodesk.Revit.DB.Structure.StructuralType.Beam ||
                                    stType == Autodesk.Revit.DB.Structure.StructuralType.Brace;

            return (stType == Autodesk.Revit.DB.Structure.StructuralType.NonStructural &&
                family.Symbol != null &&
                family.Symbol.Name.ToUpperInvariant().Contains("BEAM")) || isHorizBeam;
        }

        /// <summary>
        /// The material is not looked at: a Column structural type, or a non-structural instance
        /// with COLUMN in its type name.
        /// </summary>
        public static bool IsColumn(this FamilyInstance family)
        {
            if (family == null)
                return false;

            Autodesk.Revit.DB.Structure.StructuralType stType = family.StructuralType;
            bool isColumn = stType == Autodesk.Revit.DB.Structure.StructuralType.Column;


            return (stType == Autodesk.Revit.DB.Structure.StructuralType.NonStructural &&
                       family.Symbol != null &&
                       family.Symbol.Name.ToUpperInvariant().Contains("COLUMN")) ||
                       isColumn;
        }

        public static bool IsFooting(this FamilyInstance family)
        {
            if (family == null)
                return false;

            return family.StructuralType == Autodesk.Revit.DB.Structure.StructuralType.Footing;
        }

        public static bool IsOldSteelPlate(this Element element)
        {
            if (element == null || !(element is FamilyInstance))
                return false;
            // The match is on the type name prefix plate_ and is case-sensitive.
            if ((element as FamilyInstance).Symbol.Name.StartsWith("plate_"))
                return true;

            return false;
        }

        public static bool IsVertical(this FamilyInstance element, Document doc)
        {
            if (element == null)
                return false;
            XYZ p1, p2;
            // The axis runs between the end points from Utilities.GetEndPoints and is compared
            // with world Z at tolerance 1e-8, so an axis pointing up or down both count as
            // vertical.
            Utilities.GetEndPoints(element, doc, out p1, out p2);
            XYZ dir = (p1 - p2).Normalize();
            XYZ XYZvec = new XYZ(0, 0, 1);
            return dir.IsParallelTo(XYZvec, 1.0e-8);
        }

        public static bool IsParallelTo(this XYZ thisVect, XYZ vec, double tol = 0.0001)
        {
            if (thisVect.IsZeroLength() || vec.IsZeroLength())
                return false;
            XYZ vecThis = thisVect.Normalize();
            XYZ vecTest = vec.Normalize();
            // Flips this vector when the dot product is negative, so opposite directions count as
            // parallel. Example: (0,0,-2) and (0,0,1) normalize to (0,0,-1) and (0,0,1); the dot
            // product is -1, the flip gives (0,0,1), and the result is true. Zero-length input
            // gives false.
            if (vecThis.DotProduct(vecTest) < 0)
                vecThis *= -1;
            return vecThis.IsAlmostEqualTo(vecTest, tol);
        }

        public static bool IsCodirectionalTo(this XYZ thisVect, XYZ vec, double tol = 0.0001)
        {
            if (thisVect.IsZeroLength() || vec.IsZeroLength())
                return false;
            XYZ vecThis = thisVect.Normalize();
            XYZ vecTest = vec.Normalize();
            // Same comparison without the flip, so (0,0,-2) against (0,0,1) gives false.
            return vecThis.IsAlmostEqualTo(vecTest, tol);
        }

        public static XYZ RotateBy(this XYZ thisVect, XYZ axis, double angle)
        {
            GeomMatrix3d mat = GeomMatrix3d.Rotation(angle, axis);
            // TransformBy uses only the upper-left 3 by 3 entries of the matrix.
            return thisVect.TransformBy(mat);
        }

        public static XYZ TransformBy(this XYZ thisVect, GeomMatrix3d matrix)
        {
            // Multiplies the matrix by the vector taken as a column: each output coordinate is one
            // matrix row dotted with (X, Y, Z).
            double x = matrix[0, 0] * thisVect.X + matrix[0, 1] * thisVect.Y + matrix[0, 2] * thisVect.Z;
            double y = matrix[1, 0] * thisVect.X + matrix[1, 1] * thisVect.Y + matrix[1, 2] * thisVect.Z;
            double z = matrix[2, 0] * thisVect.X + matrix[2, 1] * thisVect.Y + matrix[2, 2] * thisVect.Z;
            return new XYZ(x, y, z);
        }

        public static double GetAngleWithReference(this XYZ thisVect, XYZ vec, XYZ refVec)
        {
            // refVec × (v × refVec) projects each vector onto the plane normal to refVec before
            // the angle is measured, so any component along refVec is ignored.
            var v1 = refVec.CrossProduct(thisVect.CrossProduct(refVec)).Normalize();
            var v2 = refVec.CrossProduct(vec.CrossProduct(refVec)).Normalize();
            double ang = v1.AngleTo(v2);
            var crossRes = v1.CrossProduct(v2);
            // AngleTo gives 0 to π; when the turn from v1 to v2 is not counterclockwise about
            // refVec, the angle becomes 2π minus it, which gives 0 to below 2π. Example with
            // refVec Z: this X and vec Y give π/2; this Y and vec X give a cross of -Z, so the
            // result is 3π/2.
            if (!crossRes.IsZeroLength() && !(crossRes.DotProduct(refVec) > 0))
                ang = 2 * Math.PI - ang;
            return ang;
        }

        public static double ToDegrees(this double dfValue)
        {
            return dfValue * RTODCONVERSION;
        }

        public static double ToRadians(this double dfValue)
        {
            return dfValue / RTODCONVERSION;
        }
    }
}
