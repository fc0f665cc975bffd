/*
 * Builds the placement data for a beam family instance: reference axis, Y and Z offsets, end
 * extensions, rotation angle, mirroring, normal and end points. RevitBeamProfileData fills one
 * FamilyProfileData in its constructor, and GetProfileData returns that same object. When
 * isDynamic is set, it first reads the structural element definition data. If that read fails or
 * has no curve, or isDynamic is off, it reads the instance's justification, offset and extension
 * parameters instead and derives the axis, normal and points through the Utilities helpers.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.DB.Steel;
using Autodesk.AdvanceSteelLink.Mapping.Utils;

namespace Autodesk.AdvanceSteelLink.Mapping.FamilyProfile
{
  /// <summary>
  /// Mutable holder for one beam's placement; the defaults describe a centred, unrotated,
  /// unmirrored profile with zero offsets and extensions.
  /// </summary>
  public class FamilyProfileData
  {
    public FamilyProfileData()
    {
      JustificationOnY = YJustification.Center;
      JustificationOnZ = ZJustification.Origin;
      JustificationOnYZ = YZJustificationOption.Uniform;
      ReferenceAxis = GeomRefAxis.eCenter;
      OffsetOnY = 0;
      OffsetOnZ = 0;
      StartExtension = 0;
      EndExtension = 0;
      Angle = 0;
      IsMirrored = false;
      // Normal, start and end begin as zero vectors rather than null; MidPoint stays null unless
      // the beam follows an arc.
      Normal = new XYZ();
      StartPoint = new XYZ();
      EndPoint = new XYZ();
      MidPoint = null;
    }

    public YZJustificationOption JustificationOnYZ
    {
      get;
      set;
    }

    public YJustification JustificationOnY
    {
      get;
      set;
    }

    public ZJustification JustificationOnZ
    {
      get;
      set;
    }

    public GeomRefAxis ReferenceAxis
    {
      get;
      set;
    }

    public double OffsetOnY
    {
      get;
      set;
    }

    public double OffsetOnZ
    {
      get;
      set;
    }

    public double StartExtension
    {
      get;
      set;
    }

    public double EndExtension
    {
      get;
      set;
    }

    public double Angle
    {
      get;
      set;
    }

    public bool IsMirrored
    {
      get;
      set;
    }

    public XYZ? Normal
    {
      get;
      set;
    }

    public XYZ StartPoint
    {
      get;
      set;
    }

    public XYZ? EndPoint
    {
      get;
      set;
    }
    public XYZ? MidPoint
    {
      get;
      set;
    }
  }

  public class RevitBeamProfileData : IFamilyProfileDataProvider
  {
    /// <summary>
    /// Created in the constructor and handed out as the same instance by GetProfileData, so every
    /// caller of GetProfileData sees the same settable object.
    /// </summary>
    private FamilyProfileData _data;
    public RevitBeamProfileData(Autodesk.Revit.DB.Element element, 
      Document doc, 
      IFamilyProfileInfo info, 
      bool isDynamic, bool bIgoneCutbacks)
    {
      _data = new FamilyProfileData();

      // A null element, a null info, or an element that is not a FamilyInstance keeps the defaults
      // set above.
      if (element == null || info == null || !(element is FamilyInstance))
        return;
      // Set to true only when definition data with a curve was obtained; while false, control goes
      // to the parameter-based path below even if isDynamic is true.
      bool ready = false;
      if (isDynamic)
      {
        StructuralElementDefinitionData? defData = null;
        if (StructuralSectionUtils.GetStructuralElementDefinitionData(doc, element.Id, out defData) ==
          StructuralSectionErrorCode.Success && defData != null && defData.Curve != null)
        {
          ready = true;
          SteelElementProperties? steelProp = SteelElementProperties.GetSteelElementProperties(element as Autodesk.Revit.DB.FamilyInstance);
          // Equals -1 only when the definition is mirrored and the element has steel properties;
          // it then flips the normal and the Z offset, so a ZOffset of 0.5 becomes -0.5.
          int nShift = (defData.IsMirrored && (null != steelProp)) ? -1 : 1;
          _data.IsMirrored = defData.IsMirrored;
          _data.Normal = defData.Normal * nShift;
          _data.StartPoint = defData.Curve.GetEndPoint(0);
          _data.EndPoint = defData.Curve.GetEndPoint(1);
          // Only arc-based definitions get a mid point, taken at half the normalized parameter of
          // the curve.
          if (defData.CenterCurve is Arc)
          {
            _data.MidPoint = defData.Curve.Evaluate(0.5, normalized: true); ;
          }
          GeomRefAxis refAxis =
          Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities.ConvertToGeomRefAxis
            (defData.IsMirrored, defData.YJust, defData.ZJust);

          // ISEQUAL accepts a difference under 0.01 here, so only near-exact quarter turns remap
          // the axis; any other angle keeps the axis derived from justification.
          if (
            Utils.Utilities.ISEQUAL(info.Angle, 90.0)
            || Utils.Utilities.ISEQUAL(info.Angle, 180.0)
            || Utils.Utilities.ISEQUAL(info.Angle, 270.0))
          {
            Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities.RotateReferenceAxis(info.Angle, ref refAxis);
          }

          _data.ReferenceAxis = refAxis;
          _data.OffsetOnY = defData.YOffset;
          _data.OffsetOnZ = defData.ZOffset * nShift;
          // Shortening values become extensions only for elements without steel properties;
          // otherwise the zero defaults remain.
          if (steelProp == null)
          {
            _data.StartExtension = defData.StartShortening;
            _data.EndExtension = defData.EndShortening;
          }
        }
      }

      if (!ready || !isDynamic)
      {
        var familyInstance = element as FamilyInstance;
        // Non-beam instances return here with only the defaults, including when the dynamic path
        // fell through.
        if (familyInstance == null || !familyInstance.IsBeam())
          return;

        // The remainder keeps the sign of the negated value, so the angle is not wrapped into a
        // positive range here.
        _data.Angle = -ExtensionMethods.ToRadians(info.Angle) % (2 * Math.PI);

        Parameter param = null;
        // Extensions are the negated cutback parameters. They stay zero when cutbacks are ignored
        // or the beam is concrete, and a missing parameter reads as 0.
        if (!bIgoneCutbacks && !familyInstance.IsConcreteBeam())
        {
          param = familyInstance.get_Parameter(BuiltInParameter.START_EXTENSION);
          _data.StartExtension = - ParameterUtils.GetParameterValue<double>(param);
          param = familyInstance.get_Parameter(BuiltInParameter.END_EXTENSION);
          _data.EndExtension = - ParameterUtils.GetParameterValue<double>(param);
        }
        param = familyInstance.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION);
        _data.JustificationOnYZ = (YZJustificationOption)ParameterUtils.GetParameterValue<int>(param);
        // Independent justification reads the start-specific Y/Z parameters; any other option
        // reads the shared ones.
        if (_data.JustificationOnYZ == YZJustificationOption.Independent)
        {
          param = familyInstance.get_Parameter(BuiltInParameter.START_Y_JUSTIFICATION);
          _data.JustificationOnY = (YJustification)ParameterUtils.GetParameterValue<int>(param);

          param = familyInstance.get_Parameter(BuiltInParameter.START_Z_JUSTIFICATION);
          _data.JustificationOnZ = (ZJustification)ParameterUtils.GetParameterValue<int>(param);

          param = familyInstance.get_Parameter(BuiltInParameter.START_Y_OFFSET_VALUE);
          _data.OffsetOnY = ParameterUtils.GetParameterValue<double>(param);
          param = familyInstance.get_Parameter(BuiltInParameter.START_Z_OFFSET_VALUE);
          _data.OffsetOnZ = ParameterUtils.GetParameterValue<double>(param);
        }
        else
        {
          param = familyInstance.get_Parameter(BuiltInParameter.Y_JUSTIFICATION);
          _data.JustificationOnY = (YJustification)ParameterUtils.GetParameterValue<int>(param);
          param = familyInstance.get_Parameter(BuiltInParameter.Z_JUSTIFICATION);
          _data.JustificationOnZ = (ZJustification)ParameterUtils.GetParameterValue<int>(param);

          param = familyInstance.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE);
          _data.OffsetOnY = ParameterUtils.GetParameterValue<double>(param);

          param = familyInstance.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE);
          _data.OffsetOnZ = ParameterUtils.GetParameterValue<double>(param);
        }
        // change, set -(minus) to z - axe
        if (!info.HasRecord)
        {
          // Without a record only the Y offset is negated. With a record, the Z offset is negated
          // instead when either the instance or the info is mirrored.
          _data.OffsetOnY *= -1;
        }
        else if (familyInstance.Mirrored || info.IsMirror)
        {
          _data.OffsetOnZ *= -1;
        }

        // Origin on Y shifts Y by the info's centre-origin offset, subtracted when mirrored.
        // Otherwise, Center on Z adds the Z centre-origin offset. When Y is Origin and Z is
        // Center, neither branch applies.
        if (_data.JustificationOnY == YJustification.Origin && _data.JustificationOnZ != ZJustification.Center)
        {
          if (familyInstance.Mirrored || info.IsMirror)
          {
            _data.OffsetOnY -= info.OffsetYCenterOrigin;
          }
          else
          {
            _data.OffsetOnY += info.OffsetYCenterOrigin;
          }
        }
        else if (_data.JustificationOnZ == ZJustification.Center && _data.JustificationOnY != YJustification.Origin)
        {
          _data.OffsetOnZ += info.OffsetZCenterOrigin;
        }

        GeomRefAxis refAxis =
          Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities.ConvertToGeomRefAxis
            (familyInstance.Mirrored, _data.JustificationOnY, _data.JustificationOnZ);

        if (Utils.Utilities.ISEQUAL(info.Angle, 90.0)
          || Utils.Utilities.ISEQUAL(info.Angle, 180.0)
          || Utils.Utilities.ISEQUAL(info.Angle, 270.0))
        {
          Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities.RotateReferenceAxis(info.Angle, ref refAxis);
        }

        _data.ReferenceAxis = refAxis;

        // Acts as an exclusive or: one mirror flag gives 1 % 2, which is true, while both give 2 %
        // 2 = 0, which is false.
        _data.IsMirrored = (Convert.ToInt32(familyInstance.Mirrored) + Convert.ToInt32(info.IsMirror)) % 2 != 0;

        // The normal is rotated by the _data.Angle computed above, so this call must follow that
        // assignment.
        _data.Normal = Utils.Utilities.GetNormalFromAngle(familyInstance, doc, _data.Angle);
        Utils.Utilities.GetEndPoints(familyInstance, familyInstance.Document, out var start, out var end);
        _data.StartPoint = start;
        _data.EndPoint = end;
        _data.MidPoint = Utils.Utilities.GetMidPoint(familyInstance);
      }
    }
    public FamilyProfileData GetProfileData()
    {
      return _data;
    }

  }

}
