using System;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Family Information implementation.
    /// </summary>
    public class FamilyInfoImpl : IFamilyProfileInfo
    {
        /// <summary>
        /// Initializes a new instance of the FamilyInfoImpl class.
        /// </summary>
        /// <param name="type">Type of element</param>
        /// <param name="standard">SectionStandard</param>
        /// <param name="name">SectionName</param>
        /// <param name="sectionClass">SectionClass</param>
        /// <param name="hasSectionNameKey">HasSectionNameKey</param>
        /// <param name="isDynamic">Is Parametric Profile</param>
        public FamilyInfoImpl(SyncObjectType type, string standard, string name, string sectionClass, bool hasSectionNameKey,
            bool isDynamic = false)
        {
            // set default values
            _isMirror = 0;
            HasRecord = false;
            IsOldFamily = false;

            if (!isDynamic)
            {
                //if it is an old family, we use the rotation stored in the mapping
                if (!hasSectionNameKey || RevitLinkUtils.IsOldSectionMapping(standard, name))
                {
                    IsOldFamily = true;
                    HasRecord = MappingUtils.GetRotationAndMirror(standard, type, out _angle, out _isMirror);
                    // in case it's a stocklength and it doesn't exist in drccatalog.xml
                    if (!HasRecord && type == SyncObjectType.kBeam_Length)
                    {
                        _angle = -90.0;
                    }
                }
                else if (type == SyncObjectType.kBeam_Length)
                {
                    // If it is a W or T, the correct angle is +90
                    // otherwise it is -90
                    if (sectionClass == "W" || sectionClass == "T")
                    {
                        _angle = 90.0;
                    }
                    else
                    {
                        _angle = -90.0;
                    }
                }

                CalculateOffsets(standard, name);
            }
        }

        /// <summary>
        /// Calculate center to center offsets - Used for families not generated with the rotation factor.
        /// </summary>
        /// <param name="sectionStandard">Section Standard</param>
        /// <param name="sectionName">Section Name</param>
        private void CalculateOffsets(string sectionStandard, string sectionName)
        {
            string internalName = string.Empty;
            // get the section internal name
            MappingUtils.GetSectionInternalName(sectionStandard, sectionName, out internalName);

            if (!string.IsNullOrEmpty(internalName))
            {
                double length = 0, width = 0, ymin = 0, ymax = 0;
                NativeMethods.GetProfileInformation(internalName, ref ymin, ref ymax, ref length, ref width);
                ymin = ExtensionMethods.MeterToFeet(ymin / ExtensionMethods.METER_2_MILLIMETER);
                ymax = ExtensionMethods.MeterToFeet(ymax / ExtensionMethods.METER_2_MILLIMETER);
                length = ExtensionMethods.MeterToFeet(length / ExtensionMethods.METER_2_MILLIMETER);
                width = ExtensionMethods.MeterToFeet(width / ExtensionMethods.METER_2_MILLIMETER);

                OffsetYCenterOrigin = width / 2.0 - ymin;
                OffsetZCenterOrigin = length / 2.0 - ymax;
            }
        }

        #region IFamilyProfileInfo Members

        /// <summary>
        /// Angle
        /// </summary>
        public double Angle
        {
            get { return _angle; }
        }

        /// <summary>
        /// HasRecord
        /// </summary>
        public bool HasRecord { get; }

        /// <summary>
        /// IsMirror
        /// </summary>
        public bool IsMirror
        {
            get { return Convert.ToBoolean(_isMirror); }
        }

        /// <summary>
        /// IsOldFamily
        /// </summary>
        public bool IsOldFamily { get; }

        /// <summary>
        /// OffsetYCenterOrigin
        /// </summary>
        public double OffsetYCenterOrigin { get; private set; }

        /// <summary>
        /// OffsetZCenterOrigin
        /// </summary>
        public double OffsetZCenterOrigin { get; private set; }

        #endregion

        #region Class Members

        #region Private

        /// <summary>
        /// Holds the Mirror value
        /// </summary>
        private int _isMirror;

        /// <summary>
        /// Angle value
        /// </summary>
        private readonly double _angle;

        #endregion

        #endregion
    }
}
