/*
 * Captures an Advance Steel beam's placement into a FamilyProfileData once, in the constructor,
 * and GetProfileData hands that same object back. The mirror flag is resolved first, then
 * converted together with the beam's reference axis into Y and Z justifications. Points,
 * extensions and offsets are passed through MMToFeet before being stored.
 */
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Profiles;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Reflection;
using ASPoint3d = Autodesk.AdvanceSteel.Geometry.Point3d;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ASBeamProfileData : IFamilyProfileDataProvider
    {
        /// <summary>
        /// Built only in the constructor and never replaced, so every GetProfileData call returns
        /// this same instance.
        /// </summary>
        FamilyProfileData _data;

        public ASBeamProfileData(Autodesk.AdvanceSteel.Modelling.Beam beam)
        {
            _data = new FamilyProfileData();

            // A null beam leaves _data as a default FamilyProfileData rather than null.
            if (beam == null)
            {
                return;
            }

            var isColumn = beam.Role.Contains("Column");
            bool isMirrored = false;
            // The mirror flag is read by reflection, trying "CrossSectionMirrored" and then
            // "IsCrossSectionMirrored"; if neither property exists the beam is treated as not
            // mirrored.
            var crossSectionMirroredProp = beam.GetType().GetProperty("CrossSectionMirrored");

            if (crossSectionMirroredProp == null)
            {
                crossSectionMirroredProp = beam.GetType().GetProperty("IsCrossSectionMirrored");
            }

            if (crossSectionMirroredProp != null)
            {
                isMirrored = (bool)crossSectionMirroredProp.GetValue(beam, null);
            }
            ASPoint3d startPoint = beam.GetPointAtStart();
            ASPoint3d endPoint = beam.GetPointAtEnd();
            double startOffset;
            double endOffset;
            beam.GetLengthOffset(out startOffset, out endOffset);

            YJustification justY;
            ZJustification justZ;

            // The justification depends on isMirrored, so the flag has to be known before this
            // call.
            RevitLinkUtils.ConvertRefAxis2Justification(isMirrored, beam.RefAxis, out justY, out justZ);
            _data.IsMirrored = isMirrored;
            _data.StartPoint = startPoint.MMToFeet().ToXYZ();
            _data.EndPoint = endPoint.MMToFeet().ToXYZ();

            _data.StartExtension = startOffset.MMToFeet();
            _data.EndExtension = endOffset.MMToFeet();

            // The x component of the beam offsets feeds OffsetOnY and its y component feeds
            // OffsetOnZ.
            _data.OffsetOnY = beam.Offsets.x.MMToFeet();
            _data.OffsetOnZ = beam.Offsets.y.MMToFeet();
            _data.JustificationOnY = justY;
            _data.JustificationOnZ = justZ;
            _data.ReferenceAxis = beam.RefAxis;
            // The normal is the Z axis of the beam's physical coordinate system at its start.
            _data.Normal = beam.PhysCSStart.GetZ().ToXYZ();
        }

        public FamilyProfileData GetProfileData()
        {
            return _data;
        }
    }
}
