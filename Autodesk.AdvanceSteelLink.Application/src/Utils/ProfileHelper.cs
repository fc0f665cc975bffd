/*
 * Derives the physical start, end and, for curved members, mid points of an exchanged steel member
 * from its CAD end points and section data. The constructor reads the section's internal name, the
 * 2D offset, the reference axis and the mirror flag, then calls CalculateEndPoints once, so the
 * getters only return cached results. The profile-to-local matrix is built as a chain: move the
 * section's chosen reference point to the origin, rotate by the angle, add the offset, then swap
 * axes so the section plane stands across the member. That matrix is combined with a frame at each
 * end of a straight line or an arc.
 */
using System;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// This is a helper class for geometry calculation operations with profiles from AS
    /// </summary>
    public class ProfileHelper
    {
        #region Data members

        /// <summary>
        /// The profile offset from AS.
        /// </summary>
        private Vector3d _offset;

        /// <summary>
        /// The profile angle from AS.
        /// </summary>
        private double _angle;

        /// <summary>
        /// The profile internal name.
        /// </summary>
        private string _internalName;

        /// <summary>
        /// Flag if the profile is mirrored.
        /// </summary>
        private bool _isCrossSectionMirrored;

        /// <summary>
        /// The reference axis.
        /// </summary>
        private eReferenceAxis _referenceAxis;

        /// <summary>
        /// The start point
        /// </summary>
        private Point3d _startPoint;

        /// <summary>
        /// The end point
        /// </summary>
        private Point3d _endPoint;

        /// <summary>
        /// The mid point
        /// </summary>
        private Point3d _midPoint;

        /// <summary>
        /// The profile from AS.
        /// </summary>
        private IGREXLine _profile;
        #endregion Data members

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="profile">The AS profile</param>
        public ProfileHelper(IGREXLine profile)
        {
            // Every later step reads _profile, so a null profile is rejected before anything is
            // stored.
            if (null == profile)
            {
                throw new ArgumentNullException("profile", "The profile parameter is null!");
            }
            _profile = profile;

            // Without an internal name, the section is looked up by its standard and its name.
            // When the standard is empty, the class is used instead of the standard.
            if (String.IsNullOrEmpty(_profile.SectionStart.InternalName))
            {
                string standardClass = String.IsNullOrEmpty(_profile.SectionStart.Standard) ? _profile.SectionStart.Class : _profile.SectionStart.Standard;

                MappingUtils.GetSectionInternalName(standardClass, _profile.SectionStart.Name, out _internalName);
            }
            else
            {
                _internalName = _profile.SectionStart.InternalName;
            }

            // OffsetOnY fills the second component. The offset is kept as a 2D shift in the
            // section plane, and its z stays 0.
            double xOffset = ((IGREXObject4)_profile).OffsetOnX;
            double zOffset = ((IGREXObject4)_profile).OffsetOnY;
            _offset = new Vector3d(xOffset, zOffset, 0);
            _angle = 0.0;

            // Only columns and beams set the reference axis and the mirror flag. Any other line
            // keeps the field defaults, so it counts as not mirrored.
            if (_profile is GARRONOColumn)
            {
                _referenceAxis = ((IGREXColumn)_profile).ReferenceAxis;

                _isCrossSectionMirrored = Convert.ToBoolean(((IGREXColumn)_profile).IsMirrored);
            }
            else if (_profile is GARRONOBeam)
            {
                _referenceAxis = ((IGREXBeam)_profile).ReferenceAxis;

                _isCrossSectionMirrored = Convert.ToBoolean(((IGREXBeam)_profile).IsMirrored);
            }

            // Must run last, because it reads every field set above.
            CalculateEndPoints();
        }

        /// <summary>
        /// Calculate the transformation matrix from profile to physical system
        /// </summary>
        /// <returns></returns>
        public Matrix3d GetMatProf2Local()
        {
            // Matrices apply with the rightmost first. A section-plane point is placed relative to
            // the member system, and then the axes are swapped into the member frame.
            Matrix3d matSysAsXY2Sys = GetMatSysAsXY2Sys();
            Matrix3d matSys2Phys2D = GetMatSys2Phys2d();
            return matSysAsXY2Sys * matSys2Phys2D;
        }

        /// <summary>
        /// Return if the profile has the cross section mirrored
        /// </summary>
        /// <returns></returns>
        public bool GetCrossSectionMirrored()
        {
            return _isCrossSectionMirrored;
        }

        /// <summary>
        /// Return the physical start point
        /// </summary>
        /// <returns></returns>
        public Point3d GetPhysStartPoint()
        {
            return _startPoint;
        }

        /// <summary>
        /// Return the physical end point
        /// </summary>
        /// <returns></returns>
        public Point3d GetPhysEndPoint()
        {
            return _endPoint;
        }

        /// <summary>
        /// Return the physical mid point
        /// </summary>
        /// <returns></returns>
        public Point3d GetPhysMidPoint()
        {
            return _midPoint;
        }

        /// <summary>
        /// Get the transformation matrix between system and physical rod at system point
        /// </summary>
        /// <returns></returns>
        private Matrix3d GetMatSys2Phys2d()
        {
            Vector3d offset = new Vector3d(_offset.x, _offset.y, 0.0);
            // Mirroring flips the section across its local Y axis, so the horizontal offset
            // changes sign too. For example, an offset of (0.05, 0.02) becomes (-0.05, 0.02).
            if (_isCrossSectionMirrored)
            {
                offset.x *= (-1);
            }

            Matrix3d translationMatrix = new Matrix3d();
            translationMatrix.SetToTranslation(offset);

            Matrix3d matReferencePointToSystem = GetMatRef2Rod();

            Matrix3d matPointPhysicalToReferencePoint = GetMatPhys2Ref();

            // In order of application: move the reference point to the origin, rotate, then shift
            // by the offset.
            return translationMatrix * matReferencePointToSystem * matPointPhysicalToReferencePoint;
        }

        /// <summary>
        /// Get the transformation matrix between physical and reference point
        /// </summary>
        /// <returns></returns>
        private Matrix3d GetMatPhys2Ref()
        {
            double refXOffset = 0.0;
            double refYOffset = 0.0;

            // Section types supply the offset for the reference axis directly. Other sections are
            // looked up by internal name through the native call.
            if (_profile.SectionStart is IGREXSectionType)
            {
                GARRONOGeometryVector offset = (_profile.SectionStart as IGREXSectionType).getRefOffset(_referenceAxis);
                refXOffset = offset.X;
                refYOffset = offset.Y; 
            }
            else
            {
                NativeMethods.getRefOffsets(_internalName, RevitLinkUtils.ConvertRefAxis(_referenceAxis), ref refXOffset, ref refYOffset);
                // The native values are divided by 1000, so 150 becomes 0.15.
                refXOffset /= ExtensionMethods.METER_2_MILLIMETER;
                refYOffset /= ExtensionMethods.METER_2_MILLIMETER;
            }

            // Negated so the translation moves the reference point onto the origin. With a
            // reference offset of (0.1, 0.2), the section point (0.1, 0.2) maps to (0, 0).
            Vector3d refPoint = new Vector3d(-refXOffset, -refYOffset, 0);

            Matrix3d matPt2Ref = new Matrix3d();
            matPt2Ref.SetToTranslation(refPoint);

            return matPt2Ref;
        }

        /// <summary>
        /// Get the transformation matrix from reference point to rod
        /// </summary>
        /// <returns></returns>
        private Matrix3d GetMatRef2Rod()
        {
            // _angle is set to 0.0 in the constructor and is not changed here, so this yields the
            // identity rotation.
            return new Matrix3d().SetToRotation(_angle, Vector3d.kZAxis);
        }

        /// <summary>
        /// Get the transformation matrix from System as XY to ECS
        /// </summary>
        /// <returns></returns>
        private Matrix3d GetMatSysAsXY2Sys()
        {
            // Profile X maps to system Y, profile Y to system Z, and profile Z to system X. A
            // section point (a, b, 0) therefore becomes (0, a, b), with system X running along the
            // member.
            Vector3d vX = new Vector3d(0, 1, 0);
            Vector3d vY = new Vector3d(0, 0, 1);
            Vector3d vZ = new Vector3d(1, 0, 0);

            Point3d origin = Point3d.kOrigin;

            return new Matrix3d().SetCoordSystem(origin, vX, vY, vZ);
        }

        /// <summary>
        /// For circle arc element it returns the box in the system matrix given the point
        /// </summary>
        /// <param name="arc3d">The circle arc</param>
        /// <param name="point">The point for calculation</param>
        /// <param name="line">The AS line</param>
        /// <param name="matProf2Local">System as XY to System matrix</param>
        /// <returns></returns>
        private Matrix3d GetSysMatrixAtPoint(CircArc3d arc3d, Point3d point, IGREXLine line, Matrix3d matProf2Local)
        {
            // Any missing input gives an identity matrix instead of a frame.
            if (arc3d == null || point == null || line == null || matProf2Local == null)
            {
                return new Matrix3d();
            }

            // The frame's X follows the negated arc tangent at the point, its Y follows the arc
            // normal, and Z completes the set.
            Vector3d vX = arc3d.GetTangentVector(point).Negate().Normalize();
            Vector3d vY = arc3d.Normal.Normalize();
            Vector3d vZ = vX.CrossProduct(vY);
            if (_isCrossSectionMirrored)
            {
                vY.Negate();
            }

            return new Matrix3d().SetCoordSystem(point, vX, vY, vZ) * matProf2Local;
        }

        /// <summary>
        /// Calculate the physical start and end point.
        /// </summary>
        private void CalculateEndPoints()
        {
            // The CAD points lie on the member's system line. The physical points are found by
            // carrying the section offsets out from them.
            Point3d endPoint1AS = _profile.CADStart.ToPoint3d();

            Point3d endPoint2AS = _profile.CADEnd.ToPoint3d();

            // A non-null result marks a curved member and serves as the third point on the arc.
            XYZ radiusPoint = RevitLinkUtils.GetMidPoint(_profile);

            Matrix3d matProfToLocal = GetMatProf2Local();

            Matrix3d matSysEndPt1 = new Matrix3d();
            Matrix3d matSysEndPt2 = new Matrix3d();
            if (radiusPoint == null)
            {
                // For a straight member, X points from the end toward the start, Z is the profile
                // normal, and Y completes the frame, flipped when mirrored. The same axes apply at
                // both ends.
                Vector3d vX = endPoint1AS.Subtract(endPoint2AS).Normalize();
                Vector3d vZ = _profile.Normal.ToVector3d().Normalize();
                Vector3d vY = vZ.CrossProduct(vX);
                if (_isCrossSectionMirrored)
                {
                    vY.Negate();
                }
                matSysEndPt1.SetCoordSystem(endPoint1AS, vX, vY, vZ);
                // Appending the profile-to-local matrix places the section offsets in this end's
                // frame. If the offset and the reference offset are both zero, the physical point
                // equals the CAD point.
                matSysEndPt1 *= matProfToLocal;

                matSysEndPt2.SetCoordSystem(endPoint2AS, vX, vY, vZ);
                matSysEndPt2 *= matProfToLocal;
            }
            else
            {
                Point3d midPoint = radiusPoint.ToPoint3d();

                CircArc3d arc3d = new CircArc3d(endPoint1AS, midPoint, endPoint2AS);
                matSysEndPt1 = GetSysMatrixAtPoint(arc3d, endPoint1AS, _profile, matProfToLocal);
                matSysEndPt2 = GetSysMatrixAtPoint(arc3d, endPoint2AS, _profile, matProfToLocal);

                Matrix3d matSysMidPt = GetSysMatrixAtPoint(arc3d, midPoint, _profile, matProfToLocal);
                // Only curved members get a mid point; for straight members _midPoint keeps its
                // default value.
                _midPoint = new Point3d();
                // Transforming the origin gives the frame's origin shifted by the section offsets,
                // which is the physical point.
                _midPoint.TransformBy(matSysMidPt);
            }

            _startPoint = new Point3d();
            _endPoint = new Point3d();

            // For a column whose CAD start is higher than its end, the ends are swapped so the
            // physical start comes from the lower CAD end. For example, a CAD start at z 6 and an
            // end at z 0 put the start at the z 0 end.
            if (_profile is GARRONOColumn && endPoint1AS.z > endPoint2AS.z)
            {
                _startPoint.TransformBy(matSysEndPt2);
                _endPoint.TransformBy(matSysEndPt1);
            }
            else
            {
                _startPoint.TransformBy(matSysEndPt1);
                _endPoint.TransformBy(matSysEndPt2);
            }
        }
    }
}
