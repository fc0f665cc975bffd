// Working replacement for the mapping COM library (AdvanceALDENORMappingLib21), which cannot be had
// here: it keeps the profile mappings added to it and answers the lookups from them. A lookup that
// finds nothing fails with an exception, as the library's COM calls do; the add-in's MappingUtils
// turns that into false. Only the members that the add-in calls are here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdvanceALDENORMappingLib21
{
    /// <summary>
    /// Pairs of (class, section) in the exchange model and (class, section) in an application (1 is the
    /// steel-detailing application, 10 the host), for an object type, optionally for a country and version.
    /// </summary>
    public class GrProfileMapping
    {
        class Entry { public int App, Type; public int? Country, Version; public string Class, Section, AppClass, AppSection; }
        readonly List<Entry> _entries = new List<Entry>();

        void Add(int app, string cls, string section, string appClass, string appSection, int type, int? country = null, int? version = null) =>
            _entries.Add(new Entry { App = app, Class = cls, Section = section, AppClass = appClass, AppSection = appSection, Type = type, Country = country, Version = version });

        static T Found<T>(T value) where T : class => value ?? throw new KeyNotFoundException("No profile mapping.");

        Entry ToApp(int app, string cls, string section, int? type, int? country = null, int? version = null) =>
            Found(_entries.FirstOrDefault(e => e.App == app && e.Class == cls && e.Section == section && (type == null || e.Type == type) && Fits(e, country, version)));

        Entry ToExchange(int app, string appClass, string appSection, int? type, int? country = null, int? version = null) =>
            Found(_entries.FirstOrDefault(e => e.App == app && e.AppClass == appClass && e.AppSection == appSection && (type == null || e.Type == type) && Fits(e, country, version)));

        static bool Fits(Entry e, int? country, int? version) =>
            (country == null || e.Country == null || e.Country == country) && (version == null || e.Version == null || e.Version == version);

        public void AddAppMapping(int app, string cls, string section, string appClass, string appSection, int type) =>
            Add(app, cls, section, appClass, appSection, type);

        public void AddALDENORMapping(int app, string appClass, string appSection, string cls, string section, int type) =>
            Add(app, cls, section, appClass, appSection, type);

        public void AddAppMappingForRevit(int app, string cls, string section, string appClass, string appSection, int type, int country, int version) =>
            Add(app, cls, section, appClass, appSection, type, country, version);

        public void GetAppProfile(int app, string cls, string section, int type, out string appClass, out string appSection)
        {
            var e = ToApp(app, cls, section, type);
            appClass = e.AppClass; appSection = e.AppSection;
        }

        public void GetALDENORProfile(int app, string appClass, string appSection, int type, out string cls, out string section)
        {
            var e = ToExchange(app, appClass, appSection, type);
            cls = e.Class; section = e.Section;
        }

        public void GetAppProfileForRevit(int app, string cls, string section, int type, int country, int version, out string appClass, out string appSection)
        {
            var e = ToApp(app, cls, section, type, country, version);
            appClass = e.AppClass; appSection = e.AppSection;
        }

        public void GetALDENORProfileForRevit(int app, string appClass, string appSection, int type, int country, int version, out string cls, out string section)
        {
            var e = ToExchange(app, appClass, appSection, type, country, version);
            cls = e.Class; section = e.Section;
        }

        /// <summary>The steel-detailing profile of a host profile, through the exchange profile they both map to.</summary>
        public void GetASProfileForRevit(string hostClass, string hostSection, out string asClass, out string asSection)
        {
            var exchange = ToExchange(10, hostClass, hostSection, null);
            var e = ToApp(1, exchange.Class, exchange.Section, null);
            asClass = e.AppClass; asSection = e.AppSection;
        }

        /// <summary>The host family names mapped to the exchange classes that map to this steel-detailing class.</summary>
        public void GetRevitFamilyNamesForASProfile(string asClass, out Array families)
        {
            var classes = _entries.Where(e => e.App == 1 && e.AppClass == asClass).Select(e => e.Class).ToList();
            families = _entries.Where(e => e.App == 10 && classes.Contains(e.Class)).Select(e => e.AppClass).Distinct().ToArray();
        }

        /// <summary>The internal name of a section is that of the steel-detailing profile it maps to.</summary>
        public void GetSectionInternalName(string cls, string section, out string internalName)
        {
            var e = ToApp(1, cls, section, null);
            internalName = e.AppClass + "#" + e.AppSection;
        }

        /// <summary>No call adds a rotation record, so there is none to give.</summary>
        public void GetRotationAndMirror(string cls, int type, int app, out double rotation, out int isMirror) =>
            throw new KeyNotFoundException("No rotation record for " + cls + ".");
    }

    /// <summary>Material names between the exchange model and an application. No call adds one, so none is found.</summary>
    public class GrMaterialMapping
    {
        public void GetALDENORMaterial(int app, string appName, out string name) => throw new KeyNotFoundException("No material mapping for " + appName + ".");
        public void GetAppMaterial(int app, string name, out string appName) => throw new KeyNotFoundException("No material mapping for " + name + ".");
    }
}
