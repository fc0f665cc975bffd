/*
 * Converts between Revit analytical parameters and torsor objects, whose components are read and
 * written by name (Fx, Fy, Fz, Mx, My, Mz) through PropertyUtils. For the two release maps,
 * SetReleasesToRevit writes a torsor as 0/1 flags and GetTorsor reads the flags back. For boundary
 * conditions, each component's direction parameter chooses fixed, free or spring, and spring
 * values come from a second map keyed by component name.
 */
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ADVANCEEXCHANGEMODELLib21;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  public static class RevitReleases
  {
    #region Release Elements

    /// <summary>
    /// Keys are parameter ids cast from integers, and values are torsor property names. ReleaseEnd
    /// uses the same names, so one method serves either end.
    /// </summary>
    public static Dictionary<BuiltInParameter, string> ReleaseStart = new Dictionary<BuiltInParameter, string>()
    {
      {(BuiltInParameter)(-1001517), "Fx"},
      {(BuiltInParameter)(-1001518), "Fy"},
      {(BuiltInParameter)(-1001519), "Fz"},
      {(BuiltInParameter)(-1001520), "Mx"},
      {(BuiltInParameter)(-1001521), "My"},
      {(BuiltInParameter)(-1001522), "Mz"},
    };

    public static Dictionary<BuiltInParameter, string> ReleaseEnd = new Dictionary<BuiltInParameter, string>()
    {
      {(BuiltInParameter)(-1001523), "Fx"},
      {(BuiltInParameter)(-1001524), "Fy"},
      {(BuiltInParameter)(-1001525), "Fz"},
      {(BuiltInParameter)(-1001526), "Mx"},
      {(BuiltInParameter)(-1001527), "My"},
      {(BuiltInParameter)(-1001528), "Mz"},
    };

    /// <summary>
    /// Returns true once any parameter is written. It returns false for any null argument, or when
    /// every mapped parameter is missing or read-only.
    /// </summary>
    public static bool SetReleasesToRevit(AnalyticalElement analyticalElement, GARRONOGeometryTorsor torsor, Dictionary<BuiltInParameter, string> parametersMap)
    {
      bool ret = false;
      
      if (analyticalElement != null && torsor != null && parametersMap != null)
      {
        foreach (var item in parametersMap)
        {
          var param = analyticalElement.get_Parameter(item.Key);
          if (param == null || param.IsReadOnly)
            continue;

          double value = PropertyUtils.GetPropertyValue<double>(torsor, item.Value);
          // A value within 1e-9 of zero writes 0, and anything else, negatives included, writes 1:
          // Fx 0.0 gives 0 and My -2.5 gives 1.
          int valueToSet = RevitLinkUtils.ISEQUAL(value, 0, 1e-9) ? 0 : 1;

          param.Set(valueToSet);
          ret = true;
        }
      }

      return ret;
    }

    public static GARRONOGeometryTorsor GetTorsor(this AnalyticalElement analyticalElement, Dictionary<BuiltInParameter, string> parametersMap)
    {
      GARRONOGeometryTorsor torsor = new GARRONOGeometryTorsorClass();
      
      if (analyticalElement != null && parametersMap != null)
      {
        foreach (var item in parametersMap)
        {
          var param = analyticalElement.get_Parameter(item.Key);
          if (param == null)
            continue;

          // Any non-zero integer reads as 1.0, so a torsor value of 5 written and read back
          // becomes 1. Components without a parameter keep the newly created torsor's values.
          PropertyUtils.SetPropertyValue<double>(torsor, item.Value, param.AsInteger() == 0 ? 0 : 1);
        }
      }

      return torsor;
    }

    #endregion Release Elements

    #region Boundary Conditions

    public static Dictionary<BuiltInParameter, string> BoundaryDirectionMap = new Dictionary<BuiltInParameter, string>()
    {
      {(BuiltInParameter)(-1140502), "Fx"},
      {(BuiltInParameter)(-1140503), "Fy"},
      {(BuiltInParameter)(-1140504), "Fz"},
      {(BuiltInParameter)(-1140505), "Mx"},
      {(BuiltInParameter)(-1140506), "My"},
      {(BuiltInParameter)(-1140507), "Mz"},
    };

    /// <summary>
    /// Keyed by component name, so the direction map's value finds the matching spring-value
    /// parameter.
    /// </summary>
    public static Dictionary<string, BuiltInParameter> BoundaryRestraintMap = new Dictionary<string, BuiltInParameter>()
    {
      {"Fx", (BuiltInParameter)(-1140508)},
      {"Fy", (BuiltInParameter)(-1140509)},
      {"Fz", (BuiltInParameter)(-1140510)},
      {"Mx", (BuiltInParameter)(-1140511)},
      {"My", (BuiltInParameter)(-1140512)},
      {"Mz", (BuiltInParameter)(-1140513)},
    };

    public static GARRONOGeometryTorsor GetTorsor(BoundaryConditions boundary)
    {
      GARRONOGeometryTorsor torsor = new GARRONOGeometryTorsorClass();
      
      if (boundary == null)
        return torsor;

      foreach (var item in BoundaryDirectionMap)
      {
        int direction = ParameterUtils.GetParameterValue<int>(boundary.get_Parameter(item.Key));
        double restraint = 0.0;
        // Direction values other than 0, 1 and 2 leave restraint at 0.
        switch (direction)
        {
          case 0: // fixed
            // float.MaxValue, about 3.4e38, is stored as a double.
            restraint = float.MaxValue;
            break;
          case 1: // free
            restraint = 0.0;
            break;
          case 2: // spring
            BuiltInParameter bip = BuiltInParameter.INVALID;
            if (BoundaryRestraintMap.TryGetValue(item.Value, out bip))
              restraint = ParameterUtils.GetParameterValue<double>(boundary.get_Parameter(bip));
            break;
        }
        PropertyUtils.SetPropertyValue<double>(torsor, item.Value, restraint);
      }

      return torsor;
    }

    #endregion Boundary Conditions
  }
}
