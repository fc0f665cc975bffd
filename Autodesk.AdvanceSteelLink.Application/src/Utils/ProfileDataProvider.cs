/*
 * Implements IProfileDataProvider by forwarding each call to Settings or MappingUtils, so these
 * lookups share MappingUtils' single mapping object and its false-on-failure results.
 */
using Autodesk.AdvanceSteelLink.Mapping;

using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ProfileDataProvider : IProfileDataProvider
    {

        public bool AllowFamilyMapping()
        {
            return Settings.AllowFamilyMapping;
        }

        /// <summary>
        /// SectionStandard and SectionName act as the ALDENOR class and section; the resulting Revit
        /// class becomes familyName and the Revit section becomes symbolName. The descriptor must
        /// not be null, since it is read outside MappingUtils' exception handling.
        /// </summary>
        public bool GetFamily(FamilyDescriptor descriptor, Country country,
            RevitVersion version, out string familyName, out string symbolName)
        {
            return MappingUtils.GetAppProfileForRevit(descriptor.SectionStandard, descriptor.SectionName,
                    descriptor.ObjectType, country, version, out familyName, out symbolName);
        }

        public IReadOnlyList<string> GetFamilyNames(string sectionClass)
        {
            return MappingUtils.GetRevitFamilyNamesForASProfile(sectionClass);
        }

        public bool GetProfile(FamilyDescriptor descriptor, out string sectionClass, out string sectionSize)
        {
            return MappingUtils.GetASProfileForALDENOR(descriptor.SectionStandard, descriptor.SectionName,
                out sectionClass, out sectionSize);
        }
    }
}
