/*
 * Builds a FamilyProfileData for an exchange-model column in one pass in the constructor, and
 * GetProfileData then returns it unchanged. The code folds the family angle, the column rotation
 * and a mirror correction into one angle, then corrects that angle for downward and non-vertical
 * columns. Cut-backs and physical end points are converted from meters to feet.
 */
using System;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ALDENORColumnProfileData : IFamilyProfileDataProvider
    {
        private FamilyProfileData _data;

        public ALDENORColumnProfileData(IGREXColumn column, IFamilyProfileInfo info)
        {


            if (column == null || info == null || column == null)
            {
                return;
            }
            _data = new FamilyProfileData();
            XYZ startPoint = column.CADStart.ToXYZ();
            XYZ endPoint = column.CADEnd.ToXYZ();
            bool isMirror = ((column.IsMirrored + Convert.ToInt32(info.IsMirror)) % 2 != 0);
            double correctionAngle = 0;
            // The half-turn correction applies only to a mirrored column whose start section is
            // not an IGREXSectionType.
            if (column.SectionStart is IGREXSectionType)
            {
                correctionAngle = 0;
            }
            else if (isMirror)
            {
                correctionAngle = Math.PI;
            }
            double rotAngle = column.GetRotation() - correctionAngle;
            double familyAngle = info.Angle.ToRadians() + rotAngle;

            // A column whose start lies above its end has its angle negated here, and its
            // cut-backs are swapped further down.
            if (startPoint.Z > endPoint.Z)
            {
                familyAngle *= -1;
            }

            // Any axis not parallel to Z loses a quarter turn.
            if (!startPoint.Subtract(endPoint).IsParallelTo(new XYZ(0, 0, 1)))
            {
                familyAngle -= Math.PI / 2;
            }
            familyAngle %= 2 * Math.PI;

            //correction for some iges projects.I case some angles float for very onsiderable dif.
            double back = Math.Abs(Math.Abs(familyAngle) - 2 * Math.PI);
            // After the remainder, the magnitude is below 2π; for example 6.28315 lies 0.000035
            // from 2π and snaps to 0.
            if (back <= 0.0001)
            {
                familyAngle = 0;
            }


            double startExtension = column.CutBackStart;
            double endExtension = column.CutBackEnd;
            if (startPoint.Z > endPoint.Z)
            {
                RevitLinkUtils.SwapValues(ref startExtension, ref endExtension);
            }

            var profileHelper = new ProfileHelper(column);

            _data.Angle = familyAngle;
            _data.IsMirrored = isMirror;
            _data.Normal = column.Normal.ToXYZ();
            _data.StartExtension = startExtension.MeterToFeet();
            _data.EndExtension = endExtension.MeterToFeet();
            // The stored points come from ProfileHelper's physical ends, not from the CAD points
            // tested above.
            _data.StartPoint = profileHelper.GetPhysStartPoint().ToXYZ().MeterToFeet();
            _data.EndPoint = profileHelper.GetPhysEndPoint().ToXYZ().MeterToFeet();
            _data.ReferenceAxis = (GeomRefAxis)column.ReferenceAxis;
        }

        public FamilyProfileData GetProfileData()
        {
            return _data;
        }
    }
}
