/*
 * Loads the assembly's embedded resources for a Revit language into one static dictionary and
 * serves string or typed lookups from it. Init must run before GetString or GetObject; until then,
 * or if loading fails, lookups return an empty string or null. Only English (US) is mapped, so
 * every other language loads the en-US resources.
 */
using Autodesk.Revit.ApplicationServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace Autodesk.AdvanceSteelLink.Application
{
    public class ResourceManager
    {
        /// <summary>
        /// Shared by all lookups; null until Init runs, and replaced wholesale by each later Init
        /// call.
        /// </summary>
        private static Dictionary<string, object> _resourceDict = null;

        public static void Init(LanguageType language)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
                _resourceDict = GetResources(GetCulture(language), "Autodesk.AdvanceSteelLink.Application.res.LocalRes", assembly);
        }

        public static string GetString(string id)
        {
            if (_resourceDict == null || string.IsNullOrEmpty(id))
                return string.Empty;

            object obj = null;
            // A value of another type under this id gives an empty string rather than throwing.
            if (_resourceDict.TryGetValue(id, out obj) && obj != null && obj is string)
                return Convert.ToString(obj);

            return string.Empty;
        }

        public static T GetObject<T>(string id) where T : class
        {
            if (_resourceDict == null || string.IsNullOrEmpty(id))
                return null;

            object obj = null;
            // The type test means a mismatched T yields null, not a cast exception.
            if (_resourceDict.TryGetValue(id, out obj) && obj != null && obj is T)
                return obj as T;

            return null;
        }

        private static CultureInfo GetCulture(LanguageType country)
        {
            Dictionary<LanguageType, string> dcLanguage = new Dictionary<LanguageType, string>()
            {
                {LanguageType.English_US, "en-US"}
            };

            // Default is EN-US
            if (dcLanguage.ContainsKey(country))
                return new CultureInfo(dcLanguage[country]);

            // Unmapped languages land here, so the returned culture is always en-US.
            return new CultureInfo("en-US");
        }

        /// <summary>
        /// Get resource
        /// </summary>
        private static Dictionary<string, object> GetResources(System.Globalization.CultureInfo cultureInfo, string baseName, Assembly assembly)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (cultureInfo == null
                || string.IsNullOrEmpty(baseName)
                || assembly == null)
                return dict;

            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(baseName, assembly);
            if (resourceManager != null)
            {
                try
                {
                    // With tryParents set, missing culture-specific resources fall back through
                    // parent cultures to the neutral ones.
                    using (ResourceSet resourceSet = resourceManager.GetResourceSet(cultureInfo, true, true))
                    {
                        // The entries are copied into the dictionary before the using block
                        // disposes the set.
                        return resourceSet.OfType<DictionaryEntry>().ToDictionary(r => r.Key.ToString(), r => r.Value);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Any exception or missing set ends here with an empty dictionary, so later lookups
            // just miss.
            return new Dictionary<string, object>();
        }
    }
}
