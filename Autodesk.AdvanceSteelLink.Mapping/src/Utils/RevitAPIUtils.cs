/*
 * Static helpers that read and write Revit parameters by value type and derive beam placement
 * geometry. ParameterUtils dispatches on the requested type through two dictionaries keyed by int,
 * double, string and ElementId, and swallows failures so that reads fall back to the type's
 * default. Utilities finds an element's end points, arc mid point and normal, and locates sketch
 * planes. It also compares doubles within a tolerance and maps Y/Z justification to a GeomRefAxis,
 * which can then be remapped for quarter-turn profile rotations. RevitBeamProfileData uses them in
 * that order: justification to axis, then rotation, then normal and points.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure.StructuralSections;

using Application = Autodesk.Revit.ApplicationServices.Application;
using static Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils;

namespace Autodesk.AdvanceSteelLink.Mapping.Utils
{
  public static class ParameterUtils
  {
    #region private members
    delegate void RefAction(object value, ref Parameter parameter);
    /// <summary>
    /// Setter per supported type; any other type throws KeyNotFoundException inside
    /// SetParameterValue, whose catch absorbs it, so nothing is written.
    /// </summary>
    private static Dictionary<Type, RefAction> m_ParameterSet
      = new Dictionary<Type, RefAction>()
      {
        {typeof(int), SetInt},
        {typeof(double), SetDouble},
        {typeof(string), SetString},
        {typeof(ElementId), SetElementId}
      };

    /// <summary>
    /// Getter per supported type, each returning a boxed value that GetParameterValue then casts to
    /// T.
    /// </summary>
    private static Dictionary<Type, Func<Parameter, object>> m_ParameterMapGet
     = new Dictionary<Type, Func<Parameter, object>>()
     {
        {typeof(int), AsInteger},
        {typeof(double), AsDouble},
        {typeof(string),AsString},
        {typeof(ElementId), AsElementId}
     };

    private static void SetInt(object value, ref Parameter parameter)
    {
      parameter.Set(Convert.ToInt32(value));
    }

    private static void SetDouble(object value, ref Parameter parameter)
    {
      // NaN is skipped, leaving the parameter as it was.
      double val2Set = Convert.ToDouble(value);
      if(!double.IsNaN(val2Set))
        parameter.Set(val2Set);
    }

    private static void SetString(object value, ref Parameter parameter)
    {
      // Null or empty strings are not written, so this setter never clears a text parameter.
      string val2Set = Convert.ToString(value);
      if (!string.IsNullOrEmpty(val2Set))
#pragma warning disable CS8604 // Possible null reference argument.
        parameter.Set(val2Set);
#pragma warning restore CS8604 // Possible null reference argument.
    }

    private static void SetElementId(object value, ref Parameter parameter)
    {
#pragma warning disable CS8604 // Possible null reference argument.
      parameter.Set((ElementId)value);
#pragma warning restore CS8604 // Possible null reference argument.
    }

    public static object AsInteger(Autodesk.Revit.DB.Parameter parameter)
    {
      return parameter.AsInteger();
    }

    public static object AsDouble(Autodesk.Revit.DB.Parameter parameter)
    {
      return parameter.AsDouble();
    }

    public static object AsString(Autodesk.Revit.DB.Parameter parameter)
    {
      return parameter.AsString();
    }

    public static object AsElementId(Autodesk.Revit.DB.Parameter parameter)
    {
      return parameter.AsElementId();
    }


    #endregion
    /// <summary>
    /// Writes only to a non-null, writable parameter with a valid id, and only for a non-null
    /// value. Any exception, including one for an unsupported T, is caught and ignored, so a failed
    /// write leaves no trace.
    /// </summary>
    public static void SetParameterValue<T>(ref Parameter parameter, T value)
    {
      try
      {
        if (parameter != null && !parameter.IsReadOnly
          && parameter.Id != ElementId.InvalidElementId
          && value != null)
        {
          m_ParameterSet[typeof(T)](value, ref parameter);
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// Returns default(T) (0, 0.0 or null) when the parameter is null, T is unsupported, the getter
    /// yields null, or the getter throws. Callers therefore read a missing parameter as zero, which
    /// the beam code relies on for extensions and offsets.
    /// </summary>
    public static T GetParameterValue<T>(this Parameter parameter)
    {
      T value = default(T);
      if (parameter != null)
      {
        try
        {
          if (m_ParameterMapGet.ContainsKey(typeof(T)))
          {
            object gettedvalue = m_ParameterMapGet[typeof(T)](parameter);
            if (gettedvalue != null)
            {
              value = (T)gettedvalue;
            }
          }
        }
        catch (System.Exception)
        {
        }
      }
      return value;
    }
  }

  public static partial class Utilities
  {
    /// <summary>
    /// Both points begin as zero vectors and stay so when there is no location, no curve, or
    /// incomplete level data. A curve location gives the curve ends. A point location gives a
    /// vertical segment at the point, running from base level elevation plus base offset to top
    /// level elevation plus top offset, each added to the point's Z. Example: Z 0, base level 0
    /// with offset 1, and top level 10 with offset 0 give Z 1 and Z 10.
    /// </summary>
    public static void GetEndPoints(this FamilyInstance element, Document doc, out XYZ startPoint, out XYZ endPoint)
    {
      startPoint = new XYZ();
      endPoint = new XYZ();
      if (element == null || element.Location == null)
        return;

      var location = element.Location;

      if (location is LocationCurve)
      {
        Curve curve = (location as LocationCurve).Curve;
        if (curve != null)
        {
          startPoint = curve.GetEndPoint(0);
          endPoint = curve.GetEndPoint(1);
          return;
        }
      }
      else if (location is LocationPoint)
      {
        XYZ pt = (location as LocationPoint).Point;
        var bottomLevelParam = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
        var topLevelParam = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);

        if (bottomLevelParam != null && topLevelParam != null)
        {
#pragma warning disable CS8604 // Possible null reference argument.
          Element bottomLevelElem = doc.GetElement(bottomLevelParam.AsElementId());
          Element topLevelElem = doc.GetElement(topLevelParam.AsElementId());
#pragma warning restore CS8604 // Possible null reference argument.
          if (bottomLevelElem != null && topLevelElem != null)
          {
            var bottomOffsetParam = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
            var topOffsetParam = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
            double bottomOffset = ParameterUtils.GetParameterValue<double>(bottomOffsetParam);
            double topOffset = ParameterUtils.GetParameterValue<double>(topOffsetParam);

            startPoint = new XYZ(pt.X, pt.Y, pt.Z + ((Level)bottomLevelElem).ProjectElevation + bottomOffset);
            endPoint = new XYZ(pt.X, pt.Y, pt.Z + ((Level)topLevelElem).ProjectElevation + topOffset);
          }
        }
      }
    }


    /// <summary>
    /// The middle of the element's location when it is an arc; null for a straight element.
    /// </summary>
    public static XYZ? GetMidPoint(FamilyInstance element)
    {
      if (element?.Location is LocationCurve location && location.Curve is Arc arc)
        return arc.Evaluate(0.5, true);
      return null;
    }

    /// <summary>
    /// The same angle brought into [0, 2 pi).
    /// </summary>
    public static double SetAngleRange(double angle)
    {
      angle %= 2 * Math.PI;
      // Example: -π/2 % 2π stays -π/2, and adding 2π gives 3π/2.
      return angle < 0 ? angle + 2 * Math.PI : angle;
    }

    /// <summary>
    /// The analytical element of a physical one, or the physical element of an analytical one;
    /// null when it has none or it is of another type.
    /// </summary>
    public static T GetCounterPart<T>(this Element element, Document doc) where T : Element
    {
      if (element == null || doc == null)
        return null;
      var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
      // The associated id comes from the association manager, and the cast yields null when the
      // element found is not a T.
      return manager == null ? null : doc.GetElement(manager.GetAssociatedElementId(element.Id)) as T;
    }

    /// <summary>
    /// The base normal comes from the instance transform. For arc beams with an associated
    /// analytical element, that element's transform is used instead. The normal is then rotated
    /// about the beam direction by angle and normalized.
    /// </summary>
    public static XYZ? GetNormalFromAngle(this FamilyInstance familyInstance, Document doc, double angle)
    {
      GetEndPoints(familyInstance, doc, out var start, out var end);
      var mid = GetMidPoint(familyInstance);
      XYZ? normal;

      // Direction runs from the end point toward the start point.
      var dir = start.Subtract(end).Normalize(); //its beam direction
      var trans = familyInstance.GetTransform();

      if (mid != null)
      {
        var analyticalElement = GetCounterPart<AnalyticalElement>(familyInstance, doc);
        if (analyticalElement != null)
        {
          trans = analyticalElement.GetTransform();
        }
      }

      // A direction along the transform's Z axis cannot use that axis as its normal, so BasisX is
      // taken; arcs take BasisZ directly.
      if (dir.IsParallelTo(trans.BasisZ))
      {
        normal = trans.BasisX;
      }
      else if (mid != null) // arcs and splines183
      {
        normal = trans.BasisZ;
      }
      else
      {
        // Keeps the part of BasisZ perpendicular to the axis. For dir (1,0,0) and BasisZ (0,0,1),
        // dir × Z = (0,-1,0), and (0,-1,0) × dir = (0,0,1).
        normal = dir.CrossProduct(trans.BasisZ).CrossProduct(dir);
      }
      normal = normal.RotateBy(dir, angle);

      return normal.Normalize();
    }

    /// <summary>
    /// Returns true with (0,0,1) for always-vertical families, or true with a matching sketch
    /// plane's normal. It returns false with a zero vector when the element, the host or a matching
    /// plane is missing.
    /// </summary>
    public static bool GetNormalFromWorkPlane(FamilyInstance element,
      Document doc, out XYZ? normal)
    {
      bool ok = false;
      normal = new XYZ();
      if (element == null)
        return ok;
      var param = element.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
      if (ParameterUtils.GetParameterValue<int>(param) == 1)
      {
        normal = new XYZ(0, 0, 1);
        return true;
      }

      var host = element.Host;
      if (host == null)
        return ok;

      string strHostName = host.Name;
      string strWorkPlaneName = string.Empty;
      // For beam systems, the sketch plane text is cut to what follows the first space after the
      // first colon. With 'Level : Level 1', the colon cut gives ': Level 1' and the space cut
      // gives 'Level 1'.
      if (host is BeamSystem)
      {
        param = host.get_Parameter(BuiltInParameter.SKETCH_PLANE_PARAM);
        strWorkPlaneName = ParameterUtils.GetParameterValue<string>(param);
#pragma warning disable CS8602 // Dereference of a possibly null reference.
        int nIndex = strWorkPlaneName.IndexOf(':');
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        if (nIndex != -1)
        {
          strWorkPlaneName = strWorkPlaneName.Substring(nIndex);
          nIndex = strWorkPlaneName.IndexOf(' ');
          if (nIndex != -1)
          {
            strWorkPlaneName = strWorkPlaneName.Substring(nIndex + 1);
          }
        }
      }
      // Takes the first named sketch plane whose name equals the host's name or the derived work
      // plane name.
      SketchPlane skPlane = GetElementsFromModel<SketchPlane>(doc)
        .Where(x => (false == string.IsNullOrEmpty(x.Name)) &&
        (x.Name == strHostName || x.Name == strWorkPlaneName)).FirstOrDefault();
      if (skPlane != null)
      {
        normal = skPlane.GetPlane().Normal;
        // A normal pointing below horizontal is negated, so a returned plane normal never has a Z
        // component clearly below zero.
        if (ISSMALLER(new XYZ(0, 0, 1).DotProduct(normal), 0))
        {
          normal = normal.Negate();
        }
        ok = true;
      }
      return ok;
    }

    public static IEnumerable<T> GetElementsFromModel<T>(this Document doc) where T : class
    {
      FilteredElementCollector collector = new FilteredElementCollector(doc);
      collector.OfClass(typeof(T));

      // Counting runs the collector once. An empty result returns a new empty list; otherwise the
      // result is a lazy cast over the collector.
      if (collector.Count<Element>() == 0)
        return new List<T>() { };
      return collector.Cast<T>();
    }

    public static IEnumerable<T> GetElementsFromModel<T>(this UIApplication app) where T : class
    {
      return GetElementsFromModel<T>(app.ActiveUIDocument.Document);
    }

    /// <summary>
    /// True only when first is below second by more than a margin scaled by the magnitude of
    /// second. With second 0 the margin is 1e-8, so -1e-9 does not count as smaller.
    /// </summary>
    public static bool ISSMALLER(double first, double second, double tol = 1e-08)
    {
      return first < second - (tol + tol * Math.Abs(second));
    }

    /// <summary>
    /// Compares the squared difference with tol, so the effective absolute tolerance is √0.0001 =
    /// 0.01. For 90.005 against 90 the square is 2.5e-5, which counts as equal; for 90.02 it is
    /// 4e-4, which does not.
    /// </summary>
    public static bool ISEQUAL(double first, double second, double tol = 0.0001)
    {
      return (first - second) * (first - second) < tol;
    }

    /// <summary>
    /// Mirroring swaps left and right. Y Origin behaves like Center except with Z Center, where it
    /// gives eContourCenter, and Z Origin and Z Center share the mid axes. Unlisted combinations
    /// fall back to eCenter. Example: Top with Left and isMirror true gives eTopRight.
    /// </summary>
    public static GeomRefAxis ConvertToGeomRefAxis(
      bool isMirror,
      YJustification yjust,
      ZJustification zjust)
    {
      GeomRefAxis iAxis =
        GeomRefAxis.eCenter;

      switch (zjust)
      {
      case ZJustification.Bottom:
        switch (yjust)
        {
        case YJustification.Left:
          if (isMirror)
            iAxis = GeomRefAxis.eBottomRight;
          else
            iAxis = GeomRefAxis.eBottomLeft;
          break;

        case YJustification.Center:
          iAxis = GeomRefAxis.eBottom;
          break;

        case YJustification.Right:
          if (isMirror)
            iAxis = GeomRefAxis.eBottomLeft;
          else
            iAxis = GeomRefAxis.eBottomRight;
          break;

        case YJustification.Origin:
          iAxis = GeomRefAxis.eBottom;
          break;

        default:
          break;
        }
        break;

      case ZJustification.Origin:
        switch (yjust)
        {
        case YJustification.Left:
          if (isMirror)
            iAxis = GeomRefAxis.eMidRight;
          else
            iAxis = GeomRefAxis.eMidLeft;
          break;

        case YJustification.Center:
          iAxis = GeomRefAxis.eCenter;
          break;

        case YJustification.Right:
          if (isMirror)
            iAxis = GeomRefAxis.eMidLeft;
          else
            iAxis = GeomRefAxis.eMidRight;
          break;

        case YJustification.Origin:
          iAxis = GeomRefAxis.eCenter;
          break;

        default:
          break;
        }
        break;

      case ZJustification.Center:
        switch (yjust)
        {
        case YJustification.Left:
          if (isMirror)
            iAxis = GeomRefAxis.eMidRight;
          else
            iAxis = GeomRefAxis.eMidLeft;
          break;

        case YJustification.Center:
          iAxis = GeomRefAxis.eCenter;
          break;

        case YJustification.Origin:
          iAxis = GeomRefAxis.eContourCenter;
          break;

        case YJustification.Right:
          if (isMirror)
            iAxis = GeomRefAxis.eMidLeft;
          else
            iAxis = GeomRefAxis.eMidRight;
          break;

        default:
          break;
        }
        break;

      case ZJustification.Top:
        switch (yjust)
        {
        case YJustification.Left:
          if (isMirror)
            iAxis = GeomRefAxis.eTopRight;
          else
            iAxis = GeomRefAxis.eTopLeft;
          break;

        case YJustification.Center:
          iAxis = GeomRefAxis.eTop;
          break;

        case YJustification.Right:
          if (isMirror)
            iAxis = GeomRefAxis.eTopLeft;
          else
            iAxis = GeomRefAxis.eTopRight;
          break;

        case YJustification.Origin:
          iAxis = GeomRefAxis.eTop;
          break;

        default:
          break;
        }
        break;

      default:
        break;
      }

      return iAxis;


    }

    /// <summary>
    /// At 180, top and bottom swap while the side is kept. The 90 branch and the remaining branch,
    /// which RevitBeamProfileData reaches only for 270, each apply their own quarter-turn table.
    /// Axes absent from a branch, such as eCenter, are left unchanged. Example at 90: eBottom
    /// becomes eMidLeft; at 270 it becomes eMidRight.
    /// </summary>
    public static void RotateReferenceAxis(double angle, ref GeomRefAxis refAxis)
    {
      if (ISEQUAL(angle, 180))
      {
        if (refAxis == GeomRefAxis.eTopLeft)
        {
          refAxis = GeomRefAxis.eBottomLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eTopRight)
        {
          refAxis = GeomRefAxis.eBottomRight;
          return;
        }
        if (refAxis == GeomRefAxis.eTop)
        {
          refAxis = GeomRefAxis.eBottom;
          return;
        }
        if (refAxis == GeomRefAxis.eBottomLeft)
        {
          refAxis = GeomRefAxis.eTopLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eBottomRight)
        {
          refAxis = GeomRefAxis.eTopRight;
          return;
        }
        if (refAxis == GeomRefAxis.eBottom)
        {
          refAxis = GeomRefAxis.eTop;
          return;
        }
      }
      else if (ISEQUAL(angle, 90))
      {
        if (refAxis == GeomRefAxis.eBottomRight)
        {
          refAxis = GeomRefAxis.eTopLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eBottom)
        {
          refAxis = GeomRefAxis.eMidLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eTopLeft)
        {
          refAxis = GeomRefAxis.eBottomRight;
          return;
        }
        if (refAxis == GeomRefAxis.eTop)
        {
          refAxis = GeomRefAxis.eMidRight;
          return;
        }
        if (refAxis == GeomRefAxis.eMidLeft)
        {
          refAxis = GeomRefAxis.eBottom;
          return;
        }
        if (refAxis == GeomRefAxis.eMidRight)
        {
          refAxis = GeomRefAxis.eTop;
          return;
        }
      }
      else
      {
        if (refAxis == GeomRefAxis.eBottomRight)
        {
          refAxis = GeomRefAxis.eTopRight;
          return;
        }
        if (refAxis == GeomRefAxis.eBottom)
        {
          refAxis = GeomRefAxis.eMidRight;
          return;
        }
        if (refAxis == GeomRefAxis.eTopLeft)
        {
          refAxis = GeomRefAxis.eBottomLeft;
          return;
        }

        if (refAxis == GeomRefAxis.eBottomLeft)
        {
          refAxis = GeomRefAxis.eBottomRight;
          return;
        }
        if (refAxis == GeomRefAxis.eTop)
        {
          refAxis = GeomRefAxis.eMidLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eTopRight)
        {
          refAxis = GeomRefAxis.eTopLeft;
          return;
        }
        if (refAxis == GeomRefAxis.eMidLeft)
        {
          refAxis = GeomRefAxis.eBottom;
          return;
        }
        if (refAxis == GeomRefAxis.eMidRight)
        {
          refAxis = GeomRefAxis.eTop;
          return;
        }
      }
    }

  }
}
