/*
 * Contract for profile lookups: whether family mapping is allowed, the family names for a section
 * class, and conversions from a FamilyDescriptor to a section class and size, or to a family and
 * symbol for a given country and Revit version.
 */
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Mapping
{
  public interface IProfileDataProvider
  {
    bool AllowFamilyMapping();
    IReadOnlyList<string> GetFamilyNames(string sectionClass);
    bool GetProfile(FamilyDescriptor descriptor, out string sectionClass, out string sectionSize);
    bool GetFamily(FamilyDescriptor descriptor, Country country, RevitVersion version, out string familyName, out string symbolName);

  }
}
