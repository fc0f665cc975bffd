/*
 * Builds one FamilyProfileData for a Revit element in the constructor, and GetProfileData returns
 * that same object. When dynamic mapping is requested, it first asks StructuralSectionUtils for
 * the element's structural definition. If that definition has a center curve, the curve's ends,
 * normal and mirroring fill the data. Otherwise, and only for instances that IsColumn accepts, it
 * takes the angle, end points, normal and mirroring from the instance and the IFamilyProfileInfo,
 * and slanted columns also get their extensions. A null element or info, or an element that is not
 * a FamilyInstance, leaves the data empty but still returned.
 */
using System;
using System.Runtime;

using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.DB.Steel;

namespace Autodesk.AdvanceSteelLink.Mapping.FamilyProfile
{
  public class RevitColumnProfileData : IFamilyProfileDataProvider
  {
    private FamilyProfileData _data;

    public RevitColumnProfileData(Element element, Document doc, IFamilyProfileInfo info, bool isDynamic, bool bIgoneCutbacks)
    {
      _data = new FamilyProfileData();
      // The data is created before these checks, so GetProfileData never returns null, even on
      // early exit.
      if (element == null || info == null)
        return;
      if (!(element is FamilyInstance))
        return;

      bool bSetDynamic = false;
      if (isDynamic)
      {
        StructuralElementDefinitionData structuralDefiBuildIn = null;
        if (StructuralSectionUtils.GetStructuralElementDefinitionData(doc, element.Id, out structuralDefiBuildIn) == StructuralSectionErrorCode.Success && structuralDefiBuildIn != null)
        {
          if (structuralDefiBuildIn.CenterCurve != null)
          {
            bSetDynamic = true;
            FamilyInstance fi = element as FamilyInstance;
            _data.IsMirrored = structuralDefiBuildIn.IsMirrored ;
            _data.Normal = structuralDefiBuildIn.Normal;
            // Only the dynamic path sets a reference axis; the column path leaves it at its
            // default.
            _data.ReferenceAxis = GeomRefAxis.eContourCenter;
            _data.StartPoint = structuralDefiBuildIn.CenterCurve.GetEndPoint(0);
            _data.EndPoint = structuralDefiBuildIn.CenterCurve.GetEndPoint(1);
            SteelElementProperties steelProps = SteelElementProperties.GetSteelElementProperties(fi);
            // The shortenings are used only when the instance has no steel properties; otherwise
            // both extensions keep their defaults.
            if (steelProps == null)
            {
              _data.StartExtension = structuralDefiBuildIn.StartShortening;
              _data.EndExtension = structuralDefiBuildIn.EndShortening;
            }
          }
        }
      }

      // bSetDynamic can only be true when isDynamic is true, so this branch runs whenever the
      // dynamic lookup failed or found no center curve.
      if (!bSetDynamic || isDynamic == false)
      {
        FamilyInstance fi = element as FamilyInstance;

        // we cannot use LocationCurve for RCC column
        if (fi.IsColumn() == false) return;
        double revitAngle = 0.0;
        // A mirrored instance starts from π and an unmirrored one from 0, before the info angle is
        // subtracted.
        if (fi.Mirrored)
          revitAngle = Math.PI;

        _data.Angle = Utils.Utilities.SetAngleRange(revitAngle - info.Angle.ToRadians());
        XYZ adsStart;
        XYZ adsEnd;

        // these slanted columns constrols extension directly from the family parameters
        // they should match with AS ones so we do not need to do anything for them
        if (!bIgoneCutbacks && fi.IsSlantedColumn)
        {
          Parameter p = element.get_Parameter(BuiltInParameter.SLANTED_COLUMN_BASE_EXTENSION);
          _data.StartExtension = p.GetParameterValue<double>();
          p = element.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TOP_EXTENSION);
          _data.EndExtension = p.GetParameterValue<double>();
        }

        Utilities.GetEndPoints(fi, element.Document, out adsStart, out adsEnd);

        // these computed start and end points does not take the IsMirror into account
        // so toggle the IsMirrored
        _data.IsMirrored = (Convert.ToInt32(fi.Mirrored) + Convert.ToInt32(info.IsMirror)) % 2 != 0; // exclusive or
        _data.Normal = Utilities.GetNormalFromAngle(fi, doc, _data.Angle);

        _data.StartPoint = adsStart;
        _data.EndPoint = adsEnd;
      }
    }

    public FamilyProfileData GetProfileData()
    {
      return _data;
    }
  }
}
