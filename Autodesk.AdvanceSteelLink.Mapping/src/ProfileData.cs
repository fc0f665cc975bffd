/*
 * Enumerations shared by the mapping: the reference-axis position on a profile, country codes and
 * Revit version codes.
 */
using System.Runtime;

namespace Autodesk.AdvanceSteelLink.Mapping
{
  public enum GeomRefAxis
  {
    /// <summary>
    /// Values 0–8 run across a 3×3 grid row by row, so value / 3 gives the row and value % 3 the
    /// column; for example, eMidRight = 5 gives row 1, column 2.
    /// </summary>
    eTopLeft = 0,
    eTop = 1,
    eTopRight = 2,
    eMidLeft = 3,
    eCenter = 4,
    eMidRight = 5,
    eBottomLeft = 6,
    eBottom = 7,
    eBottomRight = 8,
    eContourCenter = 9,
    // the same positions under the names the application part uses
    AtLeft_AtTop = eTopLeft,
    AtTop = eTop,
    AtRight_AtTop = eTopRight,
    AtLeft = eMidLeft,
    AtCenter = eCenter,
    AtRight = eMidRight,
    AtLeft_AtBottom = eBottomLeft,
    AtBottom = eBottom,
    AtRight_AtBottom = eBottomRight,
    AtContourCenter = eContourCenter
  }

  public enum Country
  {
    None = 0,
    UnitedKingdom = 1,
    Canada = 2,
    France = 3,
    Romania = 4,
    America = 5,
    Germany = 6,
    Australia = 7,
    CzechRepublic = 8,
    Poland = 9,
    Italy = 10,
    Russia = 11,
    Spain = 12,
    Benelux = 13,
    China = 14,
    Hungary = 15,
    Japan = 16,
    Default = 17,
    _UK = 18
  };

  public enum RevitVersion
  {
    /// <summary>
    /// Numbering starts at 1, so default(RevitVersion), which is 0, matches no named member.
    /// </summary>
    kUnknown = 1,
    k2009 = 2,
    k2010 = 3,
    k2011 = 4,
    k2012 = 5,
    k2013 = 6,
    /// <summary>
    /// These aliases share values with k2010 and kUnknown, so a switch cannot list an alias and its
    /// original as separate cases.
    /// </summary>
    Revit2010 = k2010,
    Revit_default = kUnknown
  }
}
