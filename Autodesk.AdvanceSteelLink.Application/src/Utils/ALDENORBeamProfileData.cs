/*
 * Turns an exchange-model beam and its family profile info into a FamilyProfileData that
 * GetProfileData hands out. The constructor fills one shared m_Data through four setters in a
 * fixed order. The mirror flag and the reference axis must be set before
 * SetOffsetsAdJustifications, because it reads both. Lengths and points pass through MeterToFeet
 * before they are stored.
 */
using System;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ALDENORBeamProfileData : IFamilyProfileDataProvider
    {
        private FamilyProfileData m_Data;

        public ALDENORBeamProfileData(IGREXBeam beam, IFamilyProfileInfo info)
        {
            // With a null beam or info, m_Data stays null and GetProfileData returns null.
            if (beam == null || info == null)
            {
                return;
            }
            m_Data = new FamilyProfileData();
            // An odd sum of the two mirror flags means mirrored: 1+0 gives true and 1+1 gives
            // false.
            m_Data.IsMirrored = ((beam.IsMirrored + Convert.ToInt32(info.IsMirror)) % 2 != 0);
            m_Data.Normal = beam.Normal.ToXYZ();
            SetRefAxis(beam, info);
            SetAngle(beam, info);
            SetOffsetsAdJustifications(beam, info);
            SetExtensions(beam);
        }

        public FamilyProfileData GetProfileData()
        {
            return m_Data;
        }

        private void SetAngle(IGREXBeam beam, IFamilyProfileInfo info)
        {
            double rotAngle = beam.GetRotation() + info.Angle.ToRadians();
            XYZ startPoint = beam.CADStart.ToXYZ();
            XYZ endPoint = beam.CADEnd.ToXYZ();
            // A vertical beam whose start lies below its end is turned back by a half turn. The
            // test compares the points before any conversion to feet.
            if (beam.IsVertical() && startPoint.Z < endPoint.Z)
            {
                rotAngle -= Math.PI;
            }

            // The C# remainder keeps the sign of the dividend, so the angle ends in (-2π, 2π); for
            // example 5π/2 becomes π/2.
            rotAngle %= 2 * Math.PI;
            m_Data.Angle = rotAngle;
            m_Data.StartPoint = beam.CADStart.ToXYZ().MeterToFeet();
            m_Data.EndPoint = beam.CADEnd.ToXYZ().MeterToFeet();
            XYZ middlePoint = beam.GetMidPoint();
            if (middlePoint != null)
            {
                m_Data.MidPoint = middlePoint.MeterToFeet();
            }
        }

        private void SetOffsetsAdJustifications(IGREXBeam beam, IFamilyProfileInfo info)
        {
            // The cast throws if the beam does not implement IGREXObject4. Its X and Y offsets
            // become the profile's Y and Z offsets.
            var localIGREXBeam = (IGREXObject4)beam;
            m_Data.OffsetOnY = localIGREXBeam.OffsetOnX.MeterToFeet();
            m_Data.OffsetOnZ = localIGREXBeam.OffsetOnY.MeterToFeet();

            // Without a record, the Y offset flips sign. Otherwise Z flips when either mirror flag
            // is 1, with each flag tested on its own rather than through the parity above.
            if (!info.HasRecord)
            {
                m_Data.OffsetOnY *= -1;
            }
            else if (beam.IsMirrored == 1 || Convert.ToInt32(info.IsMirror) == 1)
            {
                m_Data.OffsetOnZ *= -1;
            }

            YJustification justYSL;
            ZJustification justZSL;
            RevitLinkUtils.ConvertRefAxis2Justification(m_Data.IsMirrored, m_Data.ReferenceAxis, out justYSL, out justZSL);
            m_Data.JustificationOnY = justYSL;
            m_Data.JustificationOnZ = justZSL;
        }

        private void SetRefAxis(IGREXBeam beam, IFamilyProfileInfo info)
        {
            GeomRefAxis refAxis = (GeomRefAxis)beam.ReferenceAxis;
            // Only quarter turns of 90, 180 or 270 degrees rotate the reference axis; any other
            // angle keeps the beam's own axis.
            if (RevitLinkUtils.ISEQUAL(info.Angle, 90) || RevitLinkUtils.ISEQUAL(info.Angle, 180) || RevitLinkUtils.ISEQUAL(info.Angle, 270))
            {
                Utilities.RotateReferenceAxis(info.Angle, ref refAxis);
            }
            m_Data.ReferenceAxis = refAxis;
        }

        private void SetExtensions(IGREXBeam beam)
        {
            m_Data.StartExtension = beam.CutBackStart.MeterToFeet();
            m_Data.EndExtension = beam.CutBackEnd.MeterToFeet();
        }
    }
}
