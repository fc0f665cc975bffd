/*
 * Represents a 4×4 homogeneous transform over Revit XYZ values, held in a double[4,4] indexed
 * [row, column] with the offset in column 3, so a product left * right applies right first to a
 * column vector. SetToIdentity, SetToTranslation, SetTranslation, TransposeIt, Invert and
 * SetToRotation change the receiver and return it for chaining. Transpose and Inverse copy the
 * array into a new instance and leave the receiver unchanged. Static factories build translations
 * and axis rotations, and Rotation with an origin wraps an axis rotation between two translations.
 * Each new instance starts as the identity, while the Identity property hands out one lazily
 * created shared instance.
 */
using System;
using Autodesk.Revit.DB;
namespace Autodesk.AdvanceSteelLink.Mapping.Utils
{
    public class GeomMatrix3d
    {
        /// <summary>
        /// Rows 0–2 hold the linear part in columns 0–2 and the offset in column 3; the factories
        /// and products here keep row 3 at 0,0,0,1, but TransposeIt moves the offset into row 3.
        /// </summary>
        private double[,] m_data;
        /// <summary>
        /// Backing store for Identity; it stays null until the property is first read.
        /// </summary>
        private static GeomMatrix3d m_Identity;
        
        /// <summary>
        /// Fills the new array with the identity, so a fresh instance is a no-op transform;
        /// Transpose and Inverse then replace this array through an object initializer.
        /// </summary>
        public GeomMatrix3d()
        {
            m_data = new double[4, 4];
            SetToIdentity();
        }

        /// <summary>
        /// Discards all earlier content by resetting to identity first, then writes vec into column
        /// 3; for vec (1,2,3) the matrix maps (0,0,0) to (1,2,3).
        /// </summary>
        public GeomMatrix3d SetToTranslation(XYZ vec)
        {
            SetToIdentity();
            m_data[0, 3] = vec[0];
            m_data[1, 3] = vec[1];
            m_data[2, 3] = vec[2];
            return this;
        }
 
        /// <summary>
        /// Unlike SetToTranslation, this leaves columns 0–2 as they are and overwrites only rows
        /// 0–2 of column 3, so an existing rotation keeps its place while its offset is replaced.
        /// </summary>
        public GeomMatrix3d SetTranslation(XYZ vec)
        {
            m_data[0, 3] = vec[0];
            m_data[1, 3] = vec[1];
            m_data[2, 3] = vec[2];
            return this;
        }

        /// <summary>
        /// Zeroes all 16 cells before setting the diagonal, so no earlier value survives.
        /// </summary>
        public GeomMatrix3d SetToIdentity()
        {
            for(int i = 0; i < 4 ; i++)
                for (int j = 0; j <4;j++)
                    m_data[i,j] = 0.0;
            m_data[0, 0] = 1.0;
            m_data[1, 1] = 1.0;
            m_data[2, 2] = 1.0;
            m_data[3, 3] = 1.0;
            return this;
        }

        public GeomMatrix3d TransposeIt()
        {
            // Reads from a clone because an in-place swap would read cells already overwritten;
            // without it, m_data[1,0] would receive the new m_data[0,1], which is its own old
            // value.
            var curMat = (double[,])m_data.Clone();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m_data[i, j] = curMat[j, i];
            return this;
        }

        public GeomMatrix3d Transpose()
        {
            // The initializer swaps in a cloned array after the constructor's identity fill, so
            // transposing temp leaves this matrix untouched.
            var temp = new GeomMatrix3d { m_data = (double[,])m_data.Clone() };
            temp.TransposeIt();
            return temp;
        }

        /// <summary>
        /// Expands along row 0: d1, d2, d3 and d4 are the 3×3 minors of rows 1–3 with column 0, 1,
        /// 2 or 3 removed, combined with alternating signs. For the identity, d1 is 1 and the other
        /// row-0 entries are 0, so the result is 1.
        /// </summary>
        public double Determinant()
        {
            double d1 = (m_data[1, 1] * m_data[2, 2] * m_data[3, 3] -
                         m_data[1, 1] * m_data[2, 3] * m_data[3, 2] +
                         m_data[1, 2] * m_data[2, 3] * m_data[3, 1] -
                         m_data[1, 2] * m_data[2, 1] * m_data[3, 3] +
                         m_data[1, 3] * m_data[2, 1] * m_data[3, 2] -
                         m_data[1, 3] * m_data[2, 2] * m_data[3, 1]);

            double d2 = (m_data[1, 2] * m_data[2, 3] * m_data[3, 0] -
                         m_data[1, 2] * m_data[2, 0] * m_data[3, 3] +
                         m_data[1, 3] * m_data[2, 0] * m_data[3, 2] -
                         m_data[1, 3] * m_data[2, 2] * m_data[3, 0] +
                         m_data[1, 0] * m_data[2, 2] * m_data[3, 3] -
                         m_data[1, 0] * m_data[2, 3] * m_data[3, 2]);

            double d3 = (m_data[1, 3] * m_data[2, 0] * m_data[3, 1] -
                         m_data[1, 3] * m_data[2, 1] * m_data[3, 0] +
                         m_data[1, 0] * m_data[2, 1] * m_data[3, 3] -
                         m_data[1, 0] * m_data[2, 3] * m_data[3, 1] +
                         m_data[1, 1] * m_data[2, 3] * m_data[3, 0] -
                         m_data[1, 1] * m_data[2, 0] * m_data[3, 3]);

            double d4 = (m_data[1, 0] * m_data[2, 1] * m_data[3, 2] -
                         m_data[1, 0] * m_data[2, 2] * m_data[3, 1] +
                         m_data[1, 1] * m_data[2, 2] * m_data[3, 0] -
                         m_data[1, 1] * m_data[2, 0] * m_data[3, 2] +
                         m_data[1, 2] * m_data[2, 0] * m_data[3, 1] -
                         m_data[1, 2] * m_data[2, 1] * m_data[3, 0]);


            return (m_data[0, 0] * d1 - m_data[0, 1] * d2 + m_data[0, 2] * d3 - m_data[0, 3] * d4);
        }

        /// <summary>
        /// Reads rows 0–2 of column 3, the same cells SetTranslation and SetToTranslation write.
        /// </summary>
        public XYZ GetTranslation()
        {
            return new XYZ(m_data[0, 3], m_data[1, 3], m_data[2, 3]);
        }

        /// <summary>
        /// Inverts in place by cofactors: it copies the matrix transposed into the flat array dM,
        /// builds the 16 cofactors in vL from the 2×2 products held in vD, and then divides them by
        /// the determinant.
        /// </summary>
        public GeomMatrix3d Invert()
        {
            double[] dM = new double[16];
            double[] vL = new Double[16];
            double[] vD = new double[12];

            // dM[4*i + j] takes m_data[j, i], so each run of four in dM is one column of the
            // matrix; the index patterns below rely on this layout.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    dM[4 * i + j] = m_data[j, i];

            //Calculate pairs of 12 elements
            vD[0] = dM[10] * dM[15];
            // These twelve products pair entries of dM[8..15], the matrix's last two columns, and
            // are shared across the first eight cofactors.
            vD[1] = dM[11] * dM[14];
            vD[2] = dM[9] * dM[15];
            vD[3] = dM[11] * dM[13];
            vD[4] = dM[9] * dM[14];
            vD[5] = dM[10] * dM[13];
            vD[6] = dM[8] * dM[15];
            vD[7] = dM[11] * dM[12];
            vD[8] = dM[8] * dM[14];
            vD[9] = dM[10] * dM[12];
            vD[10] = dM[8] * dM[13];
            vD[11] = dM[9] * dM[12];

            //calculate first 8 elements of transposed co-factors
            vL[0] = vD[0] * dM[5] + vD[3] * dM[6] + vD[4] * dM[7];
            // Each cofactor is a 3×3 minor formed as three pair terms minus three others; vL[0..3]
            // are later paired with dM[0..3] to get the determinant.
            vL[0] -= vD[1] * dM[5] + vD[2] * dM[6] + vD[5] * dM[7];

            vL[1] = vD[1] * dM[4] + vD[6] * dM[6] + vD[9] * dM[7];
            vL[1] -= vD[0] * dM[4] + vD[7] * dM[6] + vD[8] * dM[7];

            vL[2] = vD[2] * dM[4] + vD[7] * dM[5] + vD[10] * dM[7];
            vL[2] -= vD[3] * dM[4] + vD[6] * dM[5] + vD[11] * dM[7];

            vL[3] = vD[5] * dM[4] + vD[8] * dM[5] + vD[11] * dM[6];
            vL[3] -= vD[4] * dM[4] + vD[9] * dM[5] + vD[10] * dM[6];

            vL[4] = vD[1] * dM[1] + vD[2] * dM[2] + vD[5] * dM[3];
            vL[4] -= vD[0] * dM[1] + vD[3] * dM[2] + vD[4] * dM[3];

            vL[5] = vD[0] * dM[0] + vD[7] * dM[2] + vD[8] * dM[3];
            vL[5] -= vD[1] * dM[0] + vD[6] * dM[2] + vD[9] * dM[3];

            vL[6] = vD[3] * dM[0] + vD[6] * dM[1] + vD[11] * dM[3];
            vL[6] -= vD[2] * dM[0] + vD[7] * dM[1] + vD[10] * dM[3];

            vL[7] = vD[4] * dM[0] + vD[9] * dM[1] + vD[10] * dM[2];
            vL[7] -= vD[5] * dM[0] + vD[8] * dM[1] + vD[11] * dM[2];

            //calculate pairs for second 8 elements (transposed cofactors)
            vD[0] = dM[2] * dM[7];
            // vD is reused because the first-half products are no longer needed; these pairs come
            // from dM[0..7], the matrix's first two columns.
            vD[1] = dM[3] * dM[6];
            vD[2] = dM[1] * dM[7];
            vD[3] = dM[3] * dM[5];
            vD[4] = dM[1] * dM[6];
            vD[5] = dM[2] * dM[5];
            vD[6] = dM[0] * dM[7];
            vD[7] = dM[3] * dM[4];
            vD[8] = dM[0] * dM[6];
            vD[9] = dM[2] * dM[4];
            vD[10] = dM[0] * dM[5];
            vD[11] = dM[1] * dM[4];

            //calculate second 8 elements (transposed cofactors)
            vL[8] = vD[0] * dM[13] + vD[3] * dM[14] + vD[4] * dM[15];
            vL[8] -= vD[1] * dM[13] + vD[2] * dM[14] + vD[5] * dM[15];

            vL[9] = vD[1] * dM[12] + vD[6] * dM[14] + vD[9] * dM[15];
            vL[9] -= vD[0] * dM[12] + vD[7] * dM[14] + vD[8] * dM[15];

            vL[10] = vD[2] * dM[12] + vD[7] * dM[13] + vD[10] * dM[15];
            vL[10] -= vD[3] * dM[12] + vD[6] * dM[13] + vD[11] * dM[15];

            vL[11] = vD[5] * dM[12] + vD[8] * dM[13] + vD[11] * dM[14];
            vL[11] -= vD[4] * dM[12] + vD[9] * dM[13] + vD[10] * dM[14];

            vL[12] = vD[2] * dM[10] + vD[5] * dM[11] + vD[1] * dM[9];
            vL[12] -= vD[4] * dM[11] + vD[0] * dM[9] + vD[3] * dM[10];

            vL[13] = vD[8] * dM[11] + vD[0] * dM[8] + vD[7] * dM[10];
            vL[13] -= vD[6] * dM[10] + vD[9] * dM[11] + vD[1] * dM[8];

            vL[14] = vD[6] * dM[9] + vD[11] * dM[11] + vD[3] * dM[8];
            vL[14] -= vD[10] * dM[11] + vD[2] * dM[8] + vD[7] * dM[9];
            
            vL[15] = vD[10] * dM[10] + vD[4] * dM[8] + vD[9] * dM[9];
            vL[15] -= vD[8] * dM[9] + vD[11] * dM[10] + vD[5] * dM[8];

            // Expands along dM[0..3] with their cofactors vL[0..3], which gives mathematically the
            // same value as Determinant().
            double d = dM[0] * vL[0] + dM[1] * vL[1] + dM[2] * vL[2] + dM[3] * vL[3];

            //Check for zero
            if (!Utilities.ISEQUAL(d, 0.0, 0.0001))
            {
                // get inverse of matrix by division with determinant
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        m_data[i, j] = vL[4 * i + j] / d;
            }
            // When Utilities.ISEQUAL(d, 0.0, 0.0001) holds, no cell has been written, so the
            // matrix comes back unchanged and nothing reports that inversion was skipped.
            return this;
        }
 
        /// <summary>
        /// Copies the array into a new instance and inverts that copy, so this matrix keeps its
        /// values; near-zero determinants behave as in Invert.
        /// </summary>
        public GeomMatrix3d Inverse()
        {
            var temp = new GeomMatrix3d { m_data = (double[,])m_data.Clone() };
            temp.Invert();
            return temp;
        }

        /// <summary>
        /// Created on the first read, after which every call returns the same instance;
        /// Rotation(angle, axis) also returns this instance for a zero angle or a zero-length axis.
        /// </summary>
        public static GeomMatrix3d Identity
        {
            get 
            {
                if (m_Identity == null)
                    m_Identity = new GeomMatrix3d();
                return m_Identity;
            }
        }
        /// <summary>
        /// Returns a fresh instance rather than a shared one, so changing it affects no other
        /// caller.
        /// </summary>
        public static GeomMatrix3d Translation(XYZ vec)
        {
            var trans = new GeomMatrix3d();
            trans.SetToTranslation(vec);
            return trans;
        }

        /// <summary>
        /// The angle is in radians, as Math.Cos and Math.Sin expect; row and column 0 keep their
        /// identity values, so X stays fixed, and for π/2 the point (0,1,0) maps to (0,0,1).
        /// </summary>
        public static GeomMatrix3d RotationX(double angle)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[1, 1] = Math.Cos(angle);
            trans.m_data[1, 2] = -Math.Sin(angle);
            trans.m_data[2, 1] = Math.Sin(angle);
            trans.m_data[2, 2] = Math.Cos(angle);
            return trans;
        }

        /// <summary>
        /// Y stays fixed; sin sits at [0,2] and −sin at [2,0], so for π/2 the point (0,0,1) maps to
        /// (1,0,0).
        /// </summary>
        public static GeomMatrix3d RotationY(double angle)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[0, 0] = Math.Cos(angle);
            trans.m_data[0, 2] = Math.Sin(angle);
            trans.m_data[2, 0] = -Math.Sin(angle);
            trans.m_data[2, 2] = Math.Cos(angle);
            return trans;
        }

        /// <summary>
        /// Z stays fixed; for π/2 the point (1,0,0) maps to (0,1,0).
        /// </summary>
        public static GeomMatrix3d RotationZ(double angle)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[0, 0] = Math.Cos(angle);
            trans.m_data[0, 1] = -Math.Sin(angle);
            trans.m_data[1, 0] = Math.Sin(angle);
            trans.m_data[1, 1] = Math.Cos(angle);
            return trans;
        }

        /// <summary>
        /// Takes cosine and sine directly and puts them where RotationX(angle) puts Math.Cos and
        /// Math.Sin; nothing checks that cosA² + sinA² is 1.
        /// </summary>
        public static GeomMatrix3d RotationX(double cosA, double sinA)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[1, 1] = cosA;
            trans.m_data[1, 2] = -sinA;
            trans.m_data[2, 1] = sinA;
            trans.m_data[2, 2] = cosA;
            return trans;
        }

        /// <summary>
        /// Same cell layout as RotationY(angle), with the given cosine and sine used unchecked.
        /// </summary>
        public static GeomMatrix3d RotationY(double cosA, double sinA)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[0, 0] = cosA;
            trans.m_data[0, 2] = sinA;
            trans.m_data[2, 0] = -sinA;
            trans.m_data[2, 2] = cosA;
            return trans;
        }

        /// <summary>
        /// Same cell layout as RotationZ(angle), with the given cosine and sine used unchecked.
        /// </summary>
        public static GeomMatrix3d RotationZ(double cosA, double sinA)
        {
            GeomMatrix3d trans = new GeomMatrix3d();
            trans.m_data[0, 0] = cosA;
            trans.m_data[0, 1] = -sinA;
            trans.m_data[1, 0] = sinA;
            trans.m_data[1, 1] = cosA;
            return trans;
        }

        /// <summary>
        /// Returns the shared Identity for an angle of exactly 0.0 or a zero-length axis. A unit
        /// axis codirectional with ±X, ±Y or ±Z goes to the matching single-axis rotation, and a
        /// negative axis flips the sign of the angle.
        /// </summary>
        public static GeomMatrix3d Rotation(double angle, XYZ axis)
        {
            if (angle == 0.0 || axis.IsZeroLength())
                return Identity;
            var normAxis = axis.Normalize();
            if (normAxis.IsCodirectionalTo(XYZ.BasisX))
                return RotationX(angle);
            else if (normAxis.IsCodirectionalTo(-XYZ.BasisX))
                return RotationX(-angle);
            else if (normAxis.IsCodirectionalTo(XYZ.BasisY))
                return RotationY(angle);
            else if (normAxis.IsCodirectionalTo(-XYZ.BasisY))
                return RotationY(-angle);
            else if (normAxis.IsCodirectionalTo(XYZ.BasisZ))
                return RotationZ(angle);
            else if (normAxis.IsCodirectionalTo(-XYZ.BasisZ))
                return RotationZ(-angle);

            // The ±X cases have already returned, so the YZ length here is nonzero. sinA and cosA
            // are the Z and Y components divided by that length, sinB is the length itself and
            // cosB the X component; for axis (0, 0.6, 0.8) this gives sinA 0.8, cosA 0.6, sinB 1
            // and cosB 0.
            var sinA = normAxis.Z / Math.Sqrt(normAxis.Y * normAxis.Y + normAxis.Z * normAxis.Z);
            var cosA = normAxis.Y / Math.Sqrt(normAxis.Y * normAxis.Y + normAxis.Z * normAxis.Z);

            var sinB = Math.Sqrt(normAxis.Y * normAxis.Y + normAxis.Z * normAxis.Z);
            var cosB = normAxis.X;

            // Multiplies five matrices: X and Y rotations built from the ratios above surround the
            // Z rotation by angle, and the right-most factor is applied to a point first.
            return RotationX(sinA, -cosA) * RotationY(sinB, cosB) * RotationZ(angle) * RotationY(sinB, -cosB) * RotationX(sinA, cosA);
        }

        /// <summary>
        /// Fills a fresh instance through SetToRotation, turning about the line that passes through
        /// origin along axis.
        /// </summary>
        public static GeomMatrix3d Rotation(double angle, XYZ axis, XYZ origin)
        {
            var rotMat = new GeomMatrix3d();
            rotMat.SetToRotation(angle, axis, origin);
            return rotMat;
        }

        public GeomMatrix3d SetToRotation(double angle, XYZ axis, XYZ center)
        {
            // Subtracting XYZ.Zero gives an offset vector with the same coordinates as the point.
            XYZ center3d = center - XYZ.Zero;
            // SetToTranslation overwrites this and returns it, so trans starts as this same object
            // holding T(center); each *= then creates a new instance and leaves this alone until
            // m_data is replaced.
            GeomMatrix3d trans = SetToTranslation(center3d);
            // The result is T(center) * R * T(-center): a point is shifted so that center sits at
            // the origin, rotated, then shifted back. With center (1,0,0) and π/2 about Z, (2,0,0)
            // becomes (1,0,0), then (0,1,0), then (1,1,0).
            trans *= Rotation(angle, axis);
            trans *= Translation(-center3d);
            // Takes over the product's array by reference instead of copying its cells.
            m_data = trans.m_data;
            return this;
        }
        /// <summary>
        /// Each product cell [i,j] is row i of left dotted with column j of right. A new instance
        /// is returned and neither operand changes, which lets SetToRotation apply *= to an alias
        /// of this.
        /// </summary>
        public static GeomMatrix3d operator *(GeomMatrix3d left, GeomMatrix3d right)
        {
            GeomMatrix3d product = new GeomMatrix3d();
            product.m_data[0, 0] = left.m_data[0, 0] * right.m_data[0, 0]
                                    + left.m_data[0, 1] * right.m_data[1, 0]
                                    + left.m_data[0, 2] * right.m_data[2, 0]
                                    + left.m_data[0, 3] * right.m_data[3, 0];
            
            product.m_data[0, 1] = left.m_data[0, 0] * right.m_data[0, 1]
                                    + left.m_data[0, 1] * right.m_data[1, 1]
                                    + left.m_data[0, 2] * right.m_data[2, 1]
                                    + left.m_data[0, 3] * right.m_data[3, 1];
           
            product.m_data[0, 2] = left.m_data[0, 0] * right.m_data[0, 2]
                                    + left.m_data[0, 1] * right.m_data[1, 2]
                                    + left.m_data[0, 2] * right.m_data[2, 2]
                                    + left.m_data[0, 3] * right.m_data[3, 2];
            
            product.m_data[0, 3] = left.m_data[0, 0] * right.m_data[0, 3]
                                    + left.m_data[0, 1] * right.m_data[1, 3]
                                    + left.m_data[0, 2] * right.m_data[2, 3]
                                    + left.m_data[0, 3] * right.m_data[3, 3];

            product.m_data[1, 0] = left.m_data[1, 0] * right.m_data[0, 0]
                                    + left.m_data[1, 1] * right.m_data[1, 0]
                                    + left.m_data[1, 2] * right.m_data[2, 0]
                                    + left.m_data[1, 3] * right.m_data[3, 0];

            product.m_data[1, 1] = left.m_data[1, 0] * right.m_data[0, 1]
                                    + left.m_data[1, 1] * right.m_data[1, 1]
                                    + left.m_data[1, 2] * right.m_data[2, 1]
                                    + left.m_data[1, 3] * right.m_data[3, 1];

            product.m_data[1, 2] = left.m_data[1, 0] * right.m_data[0, 2]
                                    + left.m_data[1, 1] * right.m_data[1, 2]
                                    + left.m_data[1, 2] * right.m_data[2, 2]
                                    + left.m_data[1, 3] * right.m_data[3, 2];

            product.m_data[1, 3] = left.m_data[1, 0] * right.m_data[0, 3]
                                    + left.m_data[1, 1] * right.m_data[1, 3]
                                    + left.m_data[1, 2] * right.m_data[2, 3]
                                    + left.m_data[1, 3] * right.m_data[3, 3];

            product.m_data[2, 0] = left.m_data[2, 0] * right.m_data[0, 0]
                                    + left.m_data[2, 1] * right.m_data[1, 0]
                                    + left.m_data[2, 2] * right.m_data[2, 0]
                                    + left.m_data[2, 3] * right.m_data[3, 0];

            product.m_data[2, 1] = left.m_data[2, 0] * right.m_data[0, 1]
                                    + left.m_data[2, 1] * right.m_data[1, 1]
                                    + left.m_data[2, 2] * right.m_data[2, 1]
                                    + left.m_data[2, 3] * right.m_data[3, 1];
            
            product.m_data[2, 2] = left.m_data[2, 0] * right.m_data[0, 2]
                                    + left.m_data[2, 1] * right.m_data[1, 2]
                                    + left.m_data[2, 2] * right.m_data[2, 2]
                                    + left.m_data[2, 3] * right.m_data[3, 2];
            
            product.m_data[2, 3] = left.m_data[2, 0] * right.m_data[0, 3]
                                    + left.m_data[2, 1] * right.m_data[1, 3]
                                    + left.m_data[2, 2] * right.m_data[2, 3]
                                    + left.m_data[2, 3] * right.m_data[3, 3];
            
            product.m_data[3, 0] = left.m_data[3, 0] * right.m_data[0, 0]
                                    + left.m_data[3, 1] * right.m_data[1, 0]
                                    + left.m_data[3, 2] * right.m_data[2, 0]
                                    + left.m_data[3, 3] * right.m_data[3, 0];
            
            product.m_data[3, 1] = left.m_data[3, 0] * right.m_data[0, 1]
                                    + left.m_data[3, 1] * right.m_data[1, 1]
                                    + left.m_data[3, 2] * right.m_data[2, 1]
                                    + left.m_data[3, 3] * right.m_data[3, 1];
            
            product.m_data[3, 2] = left.m_data[3, 0] * right.m_data[0, 2]
                                    + left.m_data[3, 1] * right.m_data[1, 2]
                                    + left.m_data[3, 2] * right.m_data[2, 2]
                                    + left.m_data[3, 3] * right.m_data[3, 2];
            
            product.m_data[3, 3] = left.m_data[3, 0] * right.m_data[0, 3]
                                    + left.m_data[3, 1] * right.m_data[1, 3]
                                    + left.m_data[3, 2] * right.m_data[2, 3]
                                    + left.m_data[3, 3] * right.m_data[3, 3];
            return product;
        }
        /// <summary>
        /// Read-only; any index outside 0–3 returns 0.0 instead of throwing.
        /// </summary>
        public double this[int i, int j]
        {
            get 
            {
                if (i < 4 && j < 4 && i > -1 && j > -1)
                    return m_data[i, j];
                return 0.0;
            }
        }
    }
}
