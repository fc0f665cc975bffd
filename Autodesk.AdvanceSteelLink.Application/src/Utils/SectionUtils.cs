/*
 * Turns the section of a Revit family instance into an IGREXSection exchange object. Create tries
 * three sources in turn: the family mapping tables, the dynamic profile exporter, and the library
 * or user lookup. It then tags the result and fills in a missing Standard. For concrete beams and
 * columns, it also adds parametric dimensions. ExportParametricInfo picks a shape exporter from
 * the type and family names. Each shape exporter zeroes every dimension with PutSectionParameters
 * and then writes only its own lengths, converted from feet to metres. If nothing matches,
 * ExportSectionPoints traces the symbol's first contour into points and bulges in the member's
 * local frame.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Group = System.Text.RegularExpressions.Group;
using Parameter = Autodesk.Revit.DB.Parameter;
using Vector3d = Autodesk.AdvanceSteel.Geometry.Vector3d;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  public class SectionUtils
  {
    #region Private members

    /// <summary>
    /// Parameter key that Create uses to store the code of the application holding the geometry.
    /// </summary>
    public const string ApplicationPrefix = "ApplicationPrefix";
    public const string RevitId = "RevitId";

    #endregion

    #region Public static methods
    /// <summary>
    /// Returns null only when the element or its symbol is null. Otherwise the last fallback always
    /// builds a new section, so the tagging steps below never see null. The order of the sources
    /// sets priority: a family-mapping hit stops the dynamic profile and library lookups from
    /// running. The concrete parametric step runs last, after Standard has been defaulted. It may
    /// still overwrite Class, and for rectangles it also overwrites Standard.
    /// </summary>
    public static IGREXSection Create(FamilyInstance element, SyncObjectType objectType, Country countryLibrary)
    {
      if (element == null || element.Symbol == null)
        return null;

      IGREXSection section = ExportUsingFamilyMapping(element);

      if (section == null)
        section = DynamicProfilesExporter.ExportProfile(element.Symbol.Id);
      if (section == null)
        section = ExportUsingALDENORMapping(element, objectType, countryLibrary);

      //prefix is application holding geometries, REVIT
      section.put_IntParameter(ApplicationPrefix, 4);
      // A section with no Standard takes its Class as the Standard, so the field is never left
      // empty when it leaves here.
      if (string.IsNullOrEmpty(section.Standard))
        section.Standard = section.Class;
      if (element.IsConcreteBeam()
        || element.IsConcreteColumn())
        ExportParametricInfo(element, section);
      return section;
    }
    #endregion

    #region Private static methods

    /// <summary>
    /// Used only when Settings.AllowFamilyMapping is on. The family needs a non-empty REGION_NAME
    /// and the symbol a non-empty SECTION_NAME. Otherwise null is returned and Create moves on to
    /// the next source.
    /// </summary>
    private static IGREXSection ExportUsingFamilyMapping(FamilyInstance element)
    {
      if (!Settings.AllowFamilyMapping)
        return null;
      IGREXSection section = null;
      FamilySymbol symbol = element.Symbol;

      // get region name
      Parameter regionParam = symbol.Family.get_Parameter(BuiltInParameter.REGION_NAME);

      // get section name
      Parameter sectionParam = symbol.get_Parameter(BuiltInParameter.SECTION_NAME);
      if (regionParam != null && sectionParam != null &&
          !String.IsNullOrEmpty(regionParam.AsString()) && !String.IsNullOrEmpty(sectionParam.AsString()))
      {
        // get family name
        string value1 = ParameterUtils.GetParameterValue<string>(regionParam);
        // get type name
        string value2 = ParameterUtils.GetParameterValue<string>(sectionParam);
        string standard;
        string name;
        //do the mapping
        MappingUtils.GetASProfileForRevit(value1, value2, out standard, out name);
        string asStandard, asName;
        // Only a mapped standard leads to a section. If the first mapping yields nothing, null is
        // returned, even though both Revit parameters were present.
        if (!string.IsNullOrEmpty(standard) && !string.IsNullOrEmpty(value2))
        {
          MappingUtils.GetALDENORProfileForAS(standard, name, out asStandard, out asName);
          section = new GARRONOSectionClass();
          section.Name = asName;
          section.Standard = asStandard;
          section.Family = eSectionFamily.eLibrary;
          // InternalName keeps the intermediate mapped standard and name, joined by
          // Constants.SeparatorStr, next to the final library name.
          section.InternalName = standard + Constants.SeparatorStr + name;
          ExportSectionClass(element.Symbol, section);
        }
      }
      return section;
    }
    /// <summary>
    /// Always returns a new section. When the library lookup succeeds, it gives a library profile.
    /// Otherwise it gives a user profile named after the symbol and family. Non-concrete user
    /// profiles get their outline from the symbol's contour. Concrete beams and columns are left
    /// without points here, because Create runs ExportParametricInfo on them afterwards.
    /// </summary>
    private static IGREXSection ExportUsingALDENORMapping(FamilyInstance element, SyncObjectType objectType, Country countryLibrary)
    {
      String standard;
      String name;
      IGREXSection section = new GARRONOSectionClass();
      if (MappingUtils.GetALDENORProfileForRevit(element.Symbol.Family.Name, element.Symbol.Name, objectType,
                                              countryLibrary, RevitVersion.Revit2010, out standard, out name))
      {
        section.Name = name;
        section.Standard = standard;
        section.Family = eSectionFamily.eLibrary;
      }
      else
      {
        // On a failed lookup, the Revit type name becomes the section name and the family name
        // becomes the standard.
        section.Name = element.Symbol.Name;
        section.Standard = element.Symbol.Family.Name;
        section.Family = eSectionFamily.eUser;
        if (!element.IsConcreteBeam()
          && !element.IsConcreteColumn())
          ExportSectionPoints(element, section);
      }
      // Runs for both branches, so the structural shape can refine Class whether or not the
      // library lookup matched.
      ExportSectionClass(element.Symbol, section);
      return section;
    }

    private static bool ExportWSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter bf = RevitLinkUtils.ParameterByName(symbol, "bf");
      if (bf == null)
        return false;
      Parameter tw = RevitLinkUtils.ParameterByName(symbol, "tw");
      if (tw == null)
        return false;
      Parameter d = RevitLinkUtils.ParameterByName(symbol, "d");
      if (d == null)
        return false;
      Parameter tf = RevitLinkUtils.ParameterByName(symbol, "tf");
      if (tf == null)
        return false;

      // Zeroes every dimension first, so fields this shape doesn't set, such as the flange
      // distances, don't keep old values.
      PutSectionParameters(section);

      double flange_width = ExtensionMethods.FeetToMeter(bf.AsDouble());
      double web_width = ExtensionMethods.FeetToMeter(tw.AsDouble());
      double height = ExtensionMethods.FeetToMeter(d.AsDouble());
      double flange_height = ExtensionMethods.FeetToMeter(tf.AsDouble());

      double fl_wid = (flange_width - web_width)/2;

      section.put_DoubleParameter("TopLeftFlangeWidth", fl_wid);
      section.put_DoubleParameter("TopRightFlangeWidth", fl_wid);
      section.put_DoubleParameter("BottomLeftFlangeWidth", fl_wid);
      section.put_DoubleParameter("BottomRightFlangeWidth", fl_wid);
      section.put_DoubleParameter("WebWidth", web_width);
      section.put_DoubleParameter("WebHeight", height);
      section.put_DoubleParameter("TopLeftFlangeHeight", flange_height);
      section.put_DoubleParameter("TopRightFlangeHeight", flange_height);
      section.put_DoubleParameter("BottomLeftFlangeHeight", flange_height);
      section.put_DoubleParameter("BottomRightFlangeHeight", flange_height);
      section.Class = "I";
      return true;
    }

    private static bool ExportWRFSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter family_width_top = RevitLinkUtils.ParameterByName(symbol, "bf_t");
      if (family_width_top == null)
        return false;
      Parameter family_width_bottom = RevitLinkUtils.ParameterByName(symbol, "bf_b");
      if (family_width_bottom == null)
        return false;
      Parameter web_width = RevitLinkUtils.ParameterByName(symbol, "tw");
      if (web_width == null)
        return false;
      Parameter family_height = RevitLinkUtils.ParameterByName(symbol, "d");
      if (family_height == null)
        return false;
      Parameter flange_height = RevitLinkUtils.ParameterByName(symbol, "tf");
      if (flange_height == null)
        return false;

      PutSectionParameters(section);

      double fwb = ExtensionMethods.FeetToMeter(family_width_bottom.AsDouble());
      double fwt = ExtensionMethods.FeetToMeter(family_width_top.AsDouble());
      double ww = ExtensionMethods.FeetToMeter(web_width.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(family_height.AsDouble());
      double fl = ExtensionMethods.FeetToMeter(flange_height.AsDouble());
      double fwiTop = (fwt - ww) / 2;
      double fwiBottom = (fwb - ww) / 2;

      section.put_DoubleParameter("TopLeftFlangeWidth", fwiTop);
      section.put_DoubleParameter("TopRightFlangeWidth", fwiTop);
      section.put_DoubleParameter("BottomLeftFlangeWidth", fwiBottom);
      section.put_DoubleParameter("BottomRightFlangeWidth", fwiBottom);
      section.put_DoubleParameter("WebWidth", ww);
      section.put_DoubleParameter("WebHeight", fh);
      section.put_DoubleParameter("TopLeftFlangeHeight", fl);
      section.put_DoubleParameter("TopRightFlangeHeight", fl);
      section.put_DoubleParameter("BottomLeftFlangeHeight", fl);
      section.put_DoubleParameter("BottomRightFlangeHeight", fl);
      section.Class = "I";
      return true;
    }

    /// <summary>
    /// An angle, written as class W with a web of thickness t and height d plus a single top-right
    /// leg. The leg outstand is b minus t. Both top flange heights are set to the thickness t,
    /// while the top-left width stays at the zero left by PutSectionParameters.
    /// </summary>
    private static bool ExportLSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter family_width = RevitLinkUtils.ParameterByName(symbol, "b");
      if (family_width == null)
        return false;
      Parameter family_height = RevitLinkUtils.ParameterByName(symbol, "d");
      if (family_height == null)
        return false;
      Parameter thickness = RevitLinkUtils.ParameterByName(symbol, "t");
      if (thickness == null)
        return false;

      PutSectionParameters(section);

      double fw = ExtensionMethods.FeetToMeter(family_width.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(family_height.AsDouble());
      double ww = ExtensionMethods.FeetToMeter(thickness.AsDouble());

      section.put_DoubleParameter("WebWidth", ww);
      section.put_DoubleParameter("WebHeight", fh);

      section.put_DoubleParameter("TopRightFlangeWidth", fw - ww);
      section.put_DoubleParameter("TopRightFlangeHeight", ww);
      section.put_DoubleParameter("TopLeftFlangeHeight", ww);

      section.Class = "W";
      return true;
    }

    /// <summary>
    /// A tee: the web height comes from d, and equal top flanges are (bf - tw) / 2 each. The bottom
    /// flanges stay zero from the reset.
    /// </summary>
    private static bool ExportWTSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter family_width_top = RevitLinkUtils.ParameterByName(symbol, "bf");
      if (family_width_top == null)
        return false;
      Parameter web_width = RevitLinkUtils.ParameterByName(symbol, "tw");
      if (web_width == null)
        return false;
      Parameter family_height = RevitLinkUtils.ParameterByName(symbol, "d");
      if (family_height == null)
        return false;
      Parameter flange_height = RevitLinkUtils.ParameterByName(symbol, "tf");
      if (flange_height == null)
        return false;

      PutSectionParameters(section);

      double fwt = ExtensionMethods.FeetToMeter(family_width_top.AsDouble());
      double ww = ExtensionMethods.FeetToMeter(web_width.AsDouble());
      double fl = ExtensionMethods.FeetToMeter(flange_height.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(family_height.AsDouble());

      section.put_DoubleParameter("WebWidth", ww);
      section.put_DoubleParameter("WebHeight", fh);

      double fwi = (fwt - ww) / 2;
      section.put_DoubleParameter("TopLeftFlangeWidth", fwi);
      section.put_DoubleParameter("TopRightFlangeWidth", fwi);
      section.put_DoubleParameter("TopLeftFlangeHeight", fl);
      section.put_DoubleParameter("TopRightFlangeHeight", fl);
      section.Class = "T";
      return true;
    }

    /// <summary>
    /// Uses the same parameters and I-shape layout as a W section.
    /// </summary>
    private static bool ExportHPSection(FamilySymbol symbol, IGREXSection section)
    {
      return ExportWSection(symbol, section);
    }

    /// <summary>
    /// Prefers the d parameter and uses b only when d is missing. The single width fills both web
    /// dimensions. The name is built from the width in metres rounded to two places. For example,
    /// 0.0254 m gives "D0.03".
    /// </summary>
    private static bool ExportRoundBarSection(FamilySymbol symbol, IGREXSection section)
    {
      double width = 0;
      Parameter de = RevitLinkUtils.ParameterByName(symbol, "d");
      if (de == null)
      {
        Parameter b = RevitLinkUtils.ParameterByName(symbol, "b");
        if (b == null)
          return false;
        width = ExtensionMethods.FeetToMeter(b.AsDouble());
      }
      else
        width = ExtensionMethods.FeetToMeter(de.AsDouble());

      PutSectionParameters(section);
      section.put_DoubleParameter("WebWidth", width);
      section.put_DoubleParameter("WebHeight", width);
      section.Class = "D";
      section.Name = "D" + Math.Round(width, 2);
      return true;
    }

    /// <summary>
    /// A solid rectangle: b becomes the web width and d the web height. No flange values are
    /// written beyond the reset.
    /// </summary>
    private static bool ExportPlateSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter family_width = RevitLinkUtils.ParameterByName(symbol, "b");
      if (family_width == null)
        return false;
      Parameter family_height = RevitLinkUtils.ParameterByName(symbol, "d");
      if (family_height == null)
        return false;

      PutSectionParameters(section);

      double fh = ExtensionMethods.FeetToMeter(family_height.AsDouble());
      double fw = ExtensionMethods.FeetToMeter(family_width.AsDouble());

      section.put_DoubleParameter("WebWidth", fw);
      section.put_DoubleParameter("WebHeight", fh);

      section.Class = "R";
      return true;
    }

    /// <summary>
    /// A hollow rectangle. Width comes from b, height from Ht, and the wall thickness t is stored
    /// as HollowWidth.
    /// </summary>
    private static bool ExportHSSSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter b = RevitLinkUtils.ParameterByName(symbol, "b");
      if (b == null)
        return false;
      Parameter t = RevitLinkUtils.ParameterByName(symbol, "t");
      if (t == null)
        return false;
      Parameter height = RevitLinkUtils.ParameterByName(symbol, "Ht");
      if (height == null)
        return false;

      PutSectionParameters(section);

      double fb = ExtensionMethods.FeetToMeter(b.AsDouble());
      double ft = ExtensionMethods.FeetToMeter(t.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(height.AsDouble());

      section.put_DoubleParameter("WebWidth", fb);
      section.put_DoubleParameter("WebHeight", fh);
      section.put_DoubleParameter("HollowWidth", ft);
      section.Class = "R";
      return true;
    }

    /// <summary>
    /// A tee whose two equal seats stick out from a web. The web width is b minus both seats, and
    /// the flange height is h minus h1. For example, b 0.5 m, seat 0.1 m, h 0.6 m and h1 0.4 m give
    /// a 0.3 m web and 0.2 m flanges.
    /// </summary>
    private static bool ExportITSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter b = RevitLinkUtils.ParameterByName(symbol, "b");
      if (b == null)
        return false;
      Parameter h = RevitLinkUtils.ParameterByName(symbol, "h");
      if (h == null)
        return false;
      Parameter seat = RevitLinkUtils.ParameterByName(symbol, "Seat");
      if (seat == null)
        return false;
      Parameter h1 = RevitLinkUtils.ParameterByName(symbol, "h1");
      if (h1 == null)
        return false;

      PutSectionParameters(section);

      double fb = ExtensionMethods.FeetToMeter(b.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(h.AsDouble());
      double fseat = ExtensionMethods.FeetToMeter(seat.AsDouble());
      double fh1 = ExtensionMethods.FeetToMeter(h1.AsDouble());

      section.put_DoubleParameter("WebWidth", fb - (2 * fseat));
      section.put_DoubleParameter("WebHeight", fh);

      section.put_DoubleParameter("TopLeftFlangeWidth", fseat);
      section.put_DoubleParameter("TopRightFlangeWidth", fseat);

      section.put_DoubleParameter("TopLeftFlangeHeight", fh - fh1);
      section.put_DoubleParameter("TopRightFlangeHeight", fh - fh1);

      section.Class = "T";
      return true;
    }

    /// <summary>
    /// Same measurements as ExportITSection, but only the left seat is kept. The right flange width
    /// and height are written as zero explicitly.
    /// </summary>
    private static bool ExportLBSection(FamilySymbol symbol, IGREXSection section)
    {
      Parameter b = RevitLinkUtils.ParameterByName(symbol, "b");
      if (b == null)
        return false;
      Parameter h = RevitLinkUtils.ParameterByName(symbol, "h");
      if (h == null)
        return false;
      Parameter seat = RevitLinkUtils.ParameterByName(symbol, "Seat");
      if (seat == null)
        return false;
      Parameter h1 = RevitLinkUtils.ParameterByName(symbol, "h1");
      if (h1 == null)
        return false;

      PutSectionParameters(section);

      double fb = ExtensionMethods.FeetToMeter(b.AsDouble());
      double fh = ExtensionMethods.FeetToMeter(h.AsDouble());
      double fseat = ExtensionMethods.FeetToMeter(seat.AsDouble());
      double fh1 = ExtensionMethods.FeetToMeter(h1.AsDouble());

      section.put_DoubleParameter("WebWidth", fb - (2 * fseat));
      section.put_DoubleParameter("WebHeight", fh);

      section.put_DoubleParameter("TopLeftFlangeWidth", fseat);
      section.put_DoubleParameter("TopRightFlangeWidth", 0);

      section.put_DoubleParameter("TopLeftFlangeHeight", fh - fh1);
      section.put_DoubleParameter("TopRightFlangeHeight", 0);

      section.Class = "T";
      return true;
    }

    /// <summary>
    /// First looks for dimension parameters: width from b, else from Beam Width. Height from h,
    /// else d, else Beam Depth. When both are found, those values in feet are used. Otherwise it
    /// tries to read leading WIDTHxHEIGHT digits from the upper-cased type name. Returns false if
    /// neither source gives both sizes.
    /// </summary>
    private static bool ExportRectangularSection(FamilySymbol symbol, IGREXSection section)
    {
      bool bWidth = false;
      bool bHeight = false;

      // These starting values matter only when parsing falls through. Width and height are
      // overwritten by TryParse, and a failed parse yields zero, which the checks below treat as
      // not found.
      double width = 0.2;
      double height = 0;

      Parameter b = RevitLinkUtils.ParameterByName(symbol, "b");
      if (b != null)
      {
        width = ExtensionMethods.FeetToMeter(b.AsDouble());
        bWidth = true;
      }
      else
      {
        b = RevitLinkUtils.ParameterByName(symbol, "Beam Width");
        if (b != null)
        {
          width = ExtensionMethods.FeetToMeter(b.AsDouble());
          bWidth = true;
        }
      }

      Parameter h = RevitLinkUtils.ParameterByName(symbol, "h");
      if (h != null)
      {
        height = ExtensionMethods.FeetToMeter(h.AsDouble());
        bHeight = true;
      }
      else
      {
        h = RevitLinkUtils.ParameterByName(symbol, "d");
        if (h != null)
        {
          height = ExtensionMethods.FeetToMeter(h.AsDouble());
          bHeight = true;
        }
        else
        {
          h = RevitLinkUtils.ParameterByName(symbol, "Beam Depth");
          if (h != null)
          {
            height = ExtensionMethods.FeetToMeter(h.AsDouble());
            bHeight = true;
          }
        }
      }

      if (bHeight && bWidth)
      {
        ExportRectangularSectionParams(symbol, width, height, section);
        return true;
      }

      bool bWidthStr = false;
      bool bHeightStr = false;

      string family_name = symbol.Name.ToUpperInvariant();
      // Matches one or more digits, optional spaces, an x, and more digits at the start of the
      // name. For example, "300X600 BEAM" gives groups 300 and 600.
      var rex = new Regex(@"^(\d\d*)\s*[xX]\s*(\d\d*)\s*\w*");
      Match m = rex.Match(family_name);
      if (m.Success)
      {
        if (m.Groups.Count < 3)
          return false;
        Group g1 = m.Groups[1];
        Group g2 = m.Groups[2];
        if (!bWidthStr)
        {
          double.TryParse(g1.ToString(), out width);
          if (!RevitLinkUtils.ISEQUAL(width, 0.0))
            bWidthStr = true;
        }
        if (!bHeightStr)
        {
          double.TryParse(g2.ToString(), out height);
          if (!RevitLinkUtils.ISEQUAL(height, 0.0))
            bHeightStr = true;
        }
      }

      if (bHeightStr && bWidthStr)
      {
        // Name-derived sizes are ordered so the smaller value is the width. For example, "600X300"
        // ends up as width 300 and height 600. They are then divided by METER_2_MILLIMETER.
        if (width > height)
        {
          double tmp = width;
          width = height;
          height = tmp;
        }
        ExportRectangularSectionParams(symbol, width / ExtensionMethods.METER_2_MILLIMETER, height / ExtensionMethods.METER_2_MILLIMETER, section);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reached from ExportParametricInfo only after IsRectangular has failed. So b exists, but none
    /// of the height parameters do. Without b, the diameter would stay at 0.2 m. The outline is two
    /// points on the Y axis at plus and minus the radius, each followed by a bulge equal to the
    /// radius.
    /// </summary>
    private static bool ExportCircularSection(FamilySymbol symbol, IGREXSection section)
    {
      double diameter = 0.2;
      Parameter d = RevitLinkUtils.ParameterByName(symbol, "b");
      if (d != null)
      {
        diameter = ExtensionMethods.FeetToMeter(d.AsDouble());
      }

      double radius = 0.5 * diameter;
      section.Class = "D";
      section.put_DoubleParameter("WebWidth", diameter);
      section.AddPoint((new XYZ(0, -radius, 0)).ToGeometryPoint());
      section.AddPoint((new XYZ(0, radius, 0)).ToGeometryPoint());
      section.AddBulge(radius);
      section.AddBulge(radius);
      return true;
    }

    /// <summary>
    /// Non-positive sizes are replaced by 0.2 m width and 0.5 m height. It overwrites Standard with
    /// the family name and sets class R.
    /// </summary>
    private static void ExportRectangularSectionParams(FamilySymbol symbol, double width, double height, IGREXSection section)
    {
      width = width <= 0 ? 0.2 : width;
      height = height <= 0 ? 0.5 : height;

      double half_width = 0.5 * width;
      double half_height = 0.5 * height;

      section.Standard = symbol.Family.Name;
      section.Class = "R";
      section.put_DoubleParameter("WebWidth", width);
      section.put_DoubleParameter("WebHeight", height);

      // The corners lie in the X = 0 plane and run top-left, bottom-left, bottom-right, top-right.
      // One zero bulge per point keeps all four edges straight.
      section.AddPoint((new XYZ(0, -half_width, half_height)).ToGeometryPoint());
      section.AddPoint((new XYZ(0, -half_width, -half_height)).ToGeometryPoint());
      section.AddPoint((new XYZ(0, half_width, -half_height)).ToGeometryPoint());
      section.AddPoint((new XYZ(0, half_width, half_height)).ToGeometryPoint());

      section.AddBulge(0);
      section.AddBulge(0);
      section.AddBulge(0);
      section.AddBulge(0);
    }

    /// <summary>
    /// Sets every known dimension key to zero, so each shape exporter only has to write its own
    /// values. Does nothing for a null section.
    /// </summary>
    private static void PutSectionParameters(IGREXSection section)
    {
      if (section == null)
        return;

      section.put_DoubleParameter("WebHeight", 0);
      section.put_DoubleParameter("WebWidth", 0);
      section.put_DoubleParameter("TopLeftFlangeWidth", 0);
      section.put_DoubleParameter("TopRightFlangeWidth", 0);
      section.put_DoubleParameter("TopLeftFlangeHeight", 0);
      section.put_DoubleParameter("TopRightFlangeHeight", 0);
      section.put_DoubleParameter("TopLeftFlangeDist", 0);
      section.put_DoubleParameter("TopRightFlangeDist", 0);
      section.put_DoubleParameter("BottomLeftFlangeWidth", 0);
      section.put_DoubleParameter("BottomRightFlangeWidth", 0);
      section.put_DoubleParameter("BottomLeftFlangeHeight", 0);
      section.put_DoubleParameter("BottomRightFlangeHeight", 0);
      section.put_DoubleParameter("BottomLeftFlangeDist", 0);
      section.put_DoubleParameter("BottomRightFlangeDist", 0);
      section.put_DoubleParameter("WebChamferRadius", 0);
      section.put_DoubleParameter("FlangeChamferRadius", 0);
      section.put_DoubleParameter("HollowWidth", 0);
    }

    /// <summary>
    /// Called only for concrete beams and columns. The type-name tests are ordered so longer
    /// prefixes win: WRF and WT are checked before the plain W test, which would also match them.
    /// Most tests also need an X in the name. IT and LB are matched anywhere in the name. Family is
    /// set to parametric only when an exporter returns true.
    /// </summary>
    private static void ExportParametricInfo(FamilyInstance element, IGREXSection section)
    {
      bool bExported = false;
      FamilySymbol symbol = element.Symbol;

      string family_name = symbol.Name.ToUpperInvariant();

      // Example: "WT6X20" fails the WRF test, is not an L, and passes the WT test, so it is
      // exported as a tee and never reaches the W branch.
      if (family_name.Length > 2 && family_name.IndexOf("WRF") == 0 && family_name.Contains("X"))
        bExported = ExportWRFSection(symbol, section);
      else if (family_name.Length > 2 && family_name[0] == 'L' && family_name.Contains("X"))
        bExported = ExportLSection(symbol, section);
      else if (family_name.Length > 2 && family_name.IndexOf("WT") == 0 && family_name.Contains("X"))
        bExported = ExportWTSection(symbol, section);
      else if (family_name.Length > 2 && family_name.IndexOf("HP") == 0 && family_name.Contains("X"))
        bExported = ExportHPSection(symbol, section);
      else if (family_name.Length > 2 && family_name.IndexOf("HSS") == 0 && family_name.Contains("X"))
        bExported = ExportHSSSection(symbol, section);
      else if (family_name.Length >= 2 && family_name[0] == 'W' && family_name.Contains("X"))
        bExported = ExportWSection(symbol, section);
      else if (family_name.Contains("IT"))
        bExported = ExportITSection(symbol, section);
      else if (family_name.Contains("LB"))
        bExported = ExportLBSection(symbol, section);
      else
      {
        // Family-name tests for plates and round bars come before the parameter-based rectangle
        // and circle checks. So a plate family with b and d is exported as a plate rather than as
        // a rectangle.
        String fam_name = symbol.Family.Name.ToUpperInvariant();
        if (fam_name.Contains("PLATE"))
          bExported = ExportPlateSection(symbol, section);
        else if (fam_name.Contains("ROUND"))
          bExported = ExportRoundBarSection(symbol, section);
        else if (IsRectangular(symbol))
          bExported = ExportRectangularSection(symbol, section);
        else if (IsCircular(symbol))
          bExported = ExportCircularSection(symbol, section);

        // The contour fallback runs only in this branch. If one of the type-name branches above
        // picks an exporter that returns false, the section gets no points and keeps its earlier
        // Family.
        if (!bExported)
        {
          ExportSectionPoints(element, section);
        }
      }
      if (bExported)
      {
        section.Family = eSectionFamily.eParametric;
      }
    }

    /// <summary>
    /// Skips the work when the section already has points, for example from a rectangle or circle
    /// exporter, so outlines are never appended twice. Only the first contour of the symbol is
    /// used, and an invalid or missing contour adds nothing.
    /// </summary>
    private static void ExportSectionPoints(FamilyInstance element, IGREXSection section)
    {
      var symbol = element.Symbol;
      if (section == null || symbol == null || section.NbOfPoints > 0)
        return;
      Vector3d beta = element.GetNormalFromAngle(element.Document, 0.0).ToVector3d();

      XYZ pnt1;
      XYZ pnt2;
      element.GetEndPoints(element.Document, out pnt1, out pnt2);
      // The local frame uses the member axis from the second end point to the first as X, and the
      // normal at angle zero as Z. Their cross product forms the third axis. Inverting this frame
      // brings contour vertices from model coordinates into section coordinates.
      Vector3d alpha = (pnt1.ToPoint3d() - pnt2.ToPoint3d()).Normalize();
      Vector3d gamma = beta.CrossProduct(alpha);
      var orig = new Point3d();
      Matrix3d convert = (new Matrix3d()).SetCoordSystem(orig, alpha, gamma, beta);

      Polyline3d shape = symbol.GetSectionContours().FirstOrDefault();
      if ((shape != null) && shape.IsValid)
      {
        for (int it = 0; it < shape.VertexCount; ++it)
        {
          var pn1 = shape.Vertices[it];
          // The modulo wraps the last vertex back to the first. With four vertices, index 3 pairs
          // with index 0, so the closing edge's bulge is also recorded. Each point gets exactly
          // one bulge.
          var pn2 = shape.Vertices[((it + 1) % shape.VertexCount)];
          var bulge = shape.VertexInformation[it].GetBulge(pn1, pn2, shape.Normal);
          var pnt = pn1.TransformBy(convert.GetInverse());
          // Only the vertex positions are converted from feet to metres; the bulge is added as
          // GetBulge returns it.
          section.AddPoint(pnt.FeetToMeter().ToGeometryPoint());
          section.AddBulge(bulge);
        }
      }
    }

    /// <summary>
    /// Changes Class only for families that can carry a structural section and whose shape is wide
    /// flange, tapered or plain (I), or built-up C, tapered or plain (T). Every other shape leaves
    /// Class as it was.
    /// </summary>
    private static void ExportSectionClass(FamilySymbol symbol, IGREXSection section)
    {
      if (symbol.CanHaveStructuralSection())
      {
        StructuralSectionShape tp = symbol.Family.StructuralSectionShape;
        switch (tp)
        {
          case StructuralSectionShape.WideFlangeTapered:
            section.Class = "I";
            break;
          case StructuralSectionShape.WideFlanges:
            section.Class = "I";
            break;
          case StructuralSectionShape.BuildUpCTaper:
          case StructuralSectionShape.BuildUpC:
            section.Class = "T";
            break;
        }
      }
    }


    /// <summary>
    /// Needs at least one width parameter (b or Beam Width) and one height parameter (h, d or Beam
    /// Depth). These are the same names ExportRectangularSection reads.
    /// </summary>
    private static bool IsRectangular(FamilySymbol symbol)
    {
      if (symbol == null || symbol.Family == null)
        return false;

      bool width = (RevitLinkUtils.ParameterByName(symbol, "b") != null)
          || (RevitLinkUtils.ParameterByName(symbol, "Beam Width") != null);

      bool height = (RevitLinkUtils.ParameterByName(symbol, "h") != null)
          || (RevitLinkUtils.ParameterByName(symbol, "d") != null)
          || (RevitLinkUtils.ParameterByName(symbol, "Beam Depth") != null);

      return width && height;
    }

    /// <summary>
    /// Only checks for b. Because ExportParametricInfo tests IsRectangular first, a symbol reaches
    /// the circle exporter only when it has b and no height parameter.
    /// </summary>
    private static bool IsCircular(FamilySymbol symbol)
    {
      if (symbol == null || symbol.Family == null)
        return false;
      return (RevitLinkUtils.ParameterByName(symbol, "b") != null);
    }
    #endregion
  }
}
