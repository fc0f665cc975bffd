/*
 * Keeps the extension's user settings in static fields backed by values under one current-user
 * registry key, and exposes a Revit command that opens the settings dialog. Init must run first:
 * it opens or creates the key and reads each flag and the last family path, writing its default
 * when a value is missing. It then rebuilds the directory list and country library. Until then the
 * getters return the field initializers. Each property setter updates its field and writes
 * straight through to the registry, with failures swallowed so the two can differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.UI;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Autodesk.AdvanceSteelLink.Application
{
    public static class Settings
    {
        /// <summary>
        /// Stores the application first because the library path lookups here and in BuildCountry
        /// and BuildDirectories read it. Returns false only when the key can neither be opened nor
        /// created; a value that fails to read is taken as 0 or empty instead.
        /// </summary>
        public static bool Init(Autodesk.Revit.ApplicationServices.ControlledApplication controlledApp)
        {
            _controlledApp = controlledApp;

            // The key is opened writable because missing values get their defaults written back
            // during this call.
            Microsoft.Win32.RegistryKey rkSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
            if (rkSettings == null)
            {
                rkSettings = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(HardcodedValues.RegSettings);
            }

            if (rkSettings == null)
                return false;

            // Stored DWords convert to true when nonzero; since a failed read returns 0 rather
            // than the default, DisableJoin then becomes false even though its default is 1.
            _disableJoin = Convert.ToBoolean(GetOrSetIfMissingKeyValue(rkSettings, 1, HardcodedValues.RegDisableJoin));
            _exportBasedOnViewSettings = Convert.ToBoolean(GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegExportBasedOnViewSettings));
            // ExportGrids defaults to 0 here, so a missing value turns the field's initial true
            // into false once Init runs.
            _exportGrids = Convert.ToBoolean(GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegExportGrids));
            _allowFamilyMapping = Convert.ToBoolean(GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegAllowFamilyMapping));
            _ignoreBeamsCutbacks = Convert.ToBoolean(GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegIgnoreCutbacks));
            // The last family path defaults to the first Revit library path, or an empty string
            // when none can be found.
            _lastLoadFamilyPath = Convert.ToString(GetOrSetIfMissingKeyValue(rkSettings, GetLibraryPath(_controlledApp), HardcodedValues.RegLastLoadedFamilyPath));
            
            // Both builders reuse the open key, so they run before it is closed.
            BuildDirectories(rkSettings);
            BuildCountry(rkSettings);

            rkSettings.Close();
            return true;
        }

        public static bool ViewBasedExport
        {
            get { return _exportBasedOnViewSettings; }
            // Booleans are stored as DWord 0 or 1; the field changes even when the registry write
            // does not happen.
            set
            {
                _exportBasedOnViewSettings = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegExportBasedOnViewSettings, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static bool ExportGrids
        {
            get { return _exportGrids; }
            set
            {
                _exportGrids = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegExportGrids, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static bool AllowFamilyMapping
        {
            get { return _allowFamilyMapping; }
            set
            {
                _allowFamilyMapping = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegAllowFamilyMapping, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static bool DisableJoin
        {
            get { return _disableJoin; }
            set
            {
                _disableJoin = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegDisableJoin, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static bool IgnoreBeamCutbacksOnExport
        {
            get { return _ignoreBeamsCutbacks; }
            set
            {
                _ignoreBeamsCutbacks = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegIgnoreCutbacks, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static string LastLoadedFamilyPath
        {
            get { return _lastLoadFamilyPath; }
            set
            {
                _lastLoadFamilyPath = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegLastLoadedFamilyPath, value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        public static Autodesk.AdvanceSteelLink.Mapping.Country CountryLibrary
        {
            get { return _country; }
            set
            {
                // The enum is stored as its integer value, which BuildCountry reads back on the
                // next Init; storing 0 makes the next Init derive the country from the Revit
                // language again.
                _country = value;
                SetCurrentUserSubKeyValue(HardcodedValues.RegCountryLibrary, Convert.ToInt32(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public static List<string> Directories
        {
            get { return _directories; }
            set
            {
                // A null list is ignored; any other list replaces the field by reference, so later
                // edits to it show in Directories without reaching the registry until the setter
                // runs again.
                if (value == null)
                    return;

                _directories = value;

                // The field is already replaced when the key turns out to be missing, leaving the
                // change in memory only.
                Microsoft.Win32.RegistryKey rkSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
                if (rkSettings == null)
                    return;

                // delete the stored paths
                try
                {
                    // Deletes the entries of the old count; a missing count or entry throws and
                    // ends the deletion early, and entries at or beyond the new count are never
                    // read back. For example, an old count of 3 and a new list of 2 remove
                    // PathToRfa_0 to _2, then write a count of 2 and entries _0 and _1.
                    int numberOfDir = (int)rkSettings.GetValue(HardcodedValues.RegPathToRfaNumber);
                    for (int i = 0; i < numberOfDir; ++i)
                        rkSettings.DeleteValue(HardcodedValues.RegPathToRfa + i);
                }
                catch (Exception) { }

                // set the new ones
                rkSettings.SetValue(HardcodedValues.RegPathToRfaNumber, _directories.Count, Microsoft.Win32.RegistryValueKind.DWord);
                int numberPath = 0;
                foreach (string path in _directories)
                {
                    // Entries are numbered from 0 in list order, matching what BuildDirectories
                    // reads back.
                    rkSettings.SetValue(HardcodedValues.RegPathToRfa + numberPath, path, Microsoft.Win32.RegistryValueKind.String);
                    ++numberPath;
                }
                rkSettings.Close();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////
        private static void BuildCountry(Microsoft.Win32.RegistryKey rkSettings)
        {
            // First time the command runs, registry entries don't exist so go through the localization
            _country = (Autodesk.AdvanceSteelLink.Mapping.Country)GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegCountryLibrary);
            // A nonzero stored country wins; 0, whether stored or defaulted, falls through to the
            // Revit language.
            if (_country != 0)
                return;

            // Languages without a case leave the country at 0.
            switch(_controlledApp.Language)
            {
                case Autodesk.Revit.ApplicationServices.LanguageType.German:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Germany;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Czech:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.CzechRepublic;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.English_GB:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.UnitedKingdom;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.English_USA:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.America;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.French:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.France;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Italian:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Italy;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Russian:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Russia;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Japanese:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Japan;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Simplified:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.China;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Hungarian:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Hungary;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Spanish:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Spain;
                    break;
                case Autodesk.Revit.ApplicationServices.LanguageType.Polish:
                    _country = Autodesk.AdvanceSteelLink.Mapping.Country.Poland;
                    break;
                default:
                    break;
            }
            // The result is written back even when it is still 0, so such a value keeps being
            // re-derived from the language at every Init.
            SetCurrentUserSubKeyValue(HardcodedValues.RegCountryLibrary, Convert.ToInt32(_country), Microsoft.Win32.RegistryValueKind.DWord);
        }

        ///////////////////////////////////////////////////////////////////////////////////
        private static void BuildDirectories(Microsoft.Win32.RegistryKey rkSettings)
        {
            // Cleared first so that a repeated Init does not append the same paths twice.
            _directories.Clear();
            // To be sure, Make sure this key exists in registry
            if (rkSettings.GetValue(HardcodedValues.RegPathToRfaNumber) == null)
                rkSettings.SetValue(HardcodedValues.RegPathToRfaNumber, 0, Microsoft.Win32.RegistryValueKind.DWord);

            int nrPathsToRfa = (int)rkSettings.GetValue(HardcodedValues.RegPathToRfaNumber);

            // With no stored paths, the Revit library path is seeded as entry 0 with a count of 1;
            // if no library path is found the count stays 0 and the list ends up empty.
            if (nrPathsToRfa == 0)
            {
                // set default Libraries path
                string path = GetLibraryPath(_controlledApp);
                if (!string.IsNullOrEmpty(path))
                {
                    rkSettings.SetValue(HardcodedValues.RegPathToRfaNumber, 1, Microsoft.Win32.RegistryValueKind.DWord);
                    rkSettings.SetValue(HardcodedValues.RegPathToRfa + "0", path, Microsoft.Win32.RegistryValueKind.String);
                    nrPathsToRfa = 1;
                }
            }

            // Missing, empty or non-string entries are skipped, and an exception on one entry does
            // not stop the others, so the list can hold fewer paths than the count.
            for (int i = 0; i < nrPathsToRfa; ++i)
            {
                string pathToAdd = HardcodedValues.RegPathToRfa + i.ToString();
                try
                {
                    if (rkSettings.GetValue(pathToAdd) != null)
                    {
                        string dir = rkSettings.GetValue(pathToAdd) as string;
                        if (!string.IsNullOrEmpty(dir))
                        {
                            _directories.Add(dir);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes the default as a DWord when the value is absent, then returns the stored value as
        /// an int. Returns 0, not the default, for a null key, an empty name or any read, write or
        /// conversion failure, such as a stored string that is not a number.
        /// </summary>
        private static int GetOrSetIfMissingKeyValue(Microsoft.Win32.RegistryKey key, int defaultValue, string keyName)
        {
            if (key == null || string.IsNullOrEmpty(keyName))
                return 0;
            try
            {
                if (key.GetValue(keyName) == null)
                    key.SetValue(keyName, defaultValue, Microsoft.Win32.RegistryValueKind.DWord);

                return Convert.ToInt32(key.GetValue(keyName));
            }
            catch (Exception) { }
            
            return 0;
        }
        
        /// <summary>
        /// Same as the int overload but for string values, returning an empty string on failure.
        /// </summary>
        private static string GetOrSetIfMissingKeyValue(Microsoft.Win32.RegistryKey key, string defaultValue, string keyName)
        {
            if (key == null || string.IsNullOrEmpty(keyName))
                return string.Empty;

            try
            {
                if (key.GetValue(keyName) == null)
                    key.SetValue(keyName, defaultValue, Microsoft.Win32.RegistryValueKind.String);

                return Convert.ToString(key.GetValue(keyName));
            }
            catch (Exception) {}

            return string.Empty;
        }

        /// <summary>
        /// Opens the settings key afresh for each write and does not create it; a missing key or
        /// any exception leaves the registry unchanged and is not reported to the caller.
        /// </summary>
        private static void SetCurrentUserSubKeyValue<T>(string subKeyName, T value, Microsoft.Win32.RegistryValueKind valueKind)
        {
            if (string.IsNullOrEmpty(subKeyName))
                return;

            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
                if (key != null)
                {
                    key.SetValue(subKeyName, value, valueKind);
                    key.Close();
                }
            }
            catch (Exception)
            {
                if (key != null)
                    key.Close();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////
        public static string GetLibraryPath(Autodesk.Revit.UI.UIApplication app)
        {
            if (app == null)
                return string.Empty;
            return GetLibraryPath(app.Application.GetLibraryPaths().FirstOrDefault().Value, app.Application.VersionNumber);
        }

        public static string GetLibraryPath(Autodesk.Revit.ApplicationServices.ControlledApplication app)
        {
            if (app == null)
                return string.Empty;
            // FirstOrDefault on an empty library path collection yields a pair with a null value,
            // which the string overload turns into an empty string.
            return GetLibraryPath(app.GetLibraryPaths().FirstOrDefault().Value, app.VersionNumber);
        }

        /// <summary>
        /// Returns empty when either argument is empty, and otherwise falls back to defaultLibrary
        /// when no better folder is found.
        /// </summary>
        public static string GetLibraryPath(string defaultLibrary, string versionNumber)
        {
            if (string.IsNullOrEmpty(defaultLibrary) || string.IsNullOrEmpty(versionNumber))
                return string.Empty;
            
            string pathtoLibraries = string.Empty;

            // The match is case-sensitive and uses the first occurrence: a default of
            // D:\Content\Libraries\en-US is cut to D:\Content\ and becomes D:\Content\Libraries.
            if (defaultLibrary.Contains("Libraries"))
            {
                //Should be something like C:\Users\<user>\Documents\Autodesk\RVT20xx
                pathtoLibraries = System.IO.Path.Combine(defaultLibrary.Substring(0, defaultLibrary.IndexOf("Libraries")), "Libraries");
            }
            else
            {
                // 'default libraries' is something custom defined e.g. %USERSTAR%ProgramData\Autodesk\RVT 20xx\Libraries\en-US
                // custom default libraries path should have a RevitContent subkey.
                Microsoft.Win32.RegistryKey rkRevitContent = null;
                // The version number is placed into the machine-wide content key path, from which
                // the C_LIBRARIES string value is read when present.
                string keyPath = string.Format(HardcodedValues.RevitContent, versionNumber);
                try
                {
                    rkRevitContent = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                    if (rkRevitContent != null)
                    {
                        // try to get the C_LIBRARIES entry
                        object overallLibrariesPathEntry = rkRevitContent.GetValue("C_LIBRARIES");
                        if (overallLibrariesPathEntry != null && overallLibrariesPathEntry is string)
                            pathtoLibraries = (string)overallLibrariesPathEntry;
                        rkRevitContent.Close();
                    }
                }
                catch (Exception)
                {
                    if (rkRevitContent != null)
                        rkRevitContent.Close();
                }
            }

            if (string.IsNullOrEmpty(pathtoLibraries))
                pathtoLibraries = defaultLibrary;
            return pathtoLibraries;
        }

        ///////////////////////////////////////////////////////////////////////////////////
        private static bool _disableJoin = true;
        private static bool _exportBasedOnViewSettings = false;
        /// <summary>
        /// Initial values apply only until Init; _exportGrids starts true although Init's default
        /// for a missing value is 0.
        /// </summary>
        private static bool _exportGrids = true;
        private static bool _allowFamilyMapping = false;
        private static bool _ignoreBeamsCutbacks = false;
        private static List<string> _directories = new List<string>();
        private static Autodesk.AdvanceSteelLink.Mapping.Country _country = Autodesk.AdvanceSteelLink.Mapping.Country.Default;
        /// <summary>
        /// Null until Init; GetLibraryPath returns an empty string for a null application.
        /// </summary>
        private static Autodesk.Revit.ApplicationServices.ControlledApplication _controlledApp = null;
        private static string _lastLoadFamilyPath = string.Empty;
    }

    /// <summary>
    /// Registry value names under RegSettings plus fixed file, folder and key names used across the
    /// extension; the fields are static and not readonly, so assigning them changes every later
    /// lookup.
    /// </summary>
    public static class HardcodedValues
    {
        public static string RegSettings = @"Software\Autodesk\Advance Steel Extension\2024";
        public static string RegExportBasedOnViewSettings = "ExportBasedOnViewSettings";
        public static string RegDisableJoin = "DisableJoin";
        public static string RegIgnoreCutbacks = "IgnoreBeamCutbacksOnExport";
        public static string RegExportGrids = "ExportGrids";
        public static string RegAllowFamilyMapping = "AllowFamilyMapping";
        /// <summary>
        /// Directory entries are stored as this prefix followed by a 0-based index, with the count
        /// kept under RegPathToRfaNumber.
        /// </summary>
        public static string RegPathToRfa = "PathToRfa_";
        public static string RegPathToRfaNumber = "PathToRfa_Nb";
        public static string RegCountryLibrary = "CountryLibrary";
        public static string RegLastLoadedFamilyPath = "LastLoadedFamilyPath";
        ///////////////////////////////////////////////////////////////////////////
		public static string PathToHelpFile = "BIMConnect.chm";
        public static string ALDENORInstallationPath = @"Autodesk Shared\Advance\";
        public static string ReportLog = "\\Autodesk\\Advance Steel Extension\\2024";
        public static string Autodesk_SteelConnectionsDB = "Autodesk.SteelConnectionsDB";
        public static string ASSettings = "ASSettings";
        public static string ASSettingsHandler = "ASSettingsHandler";
        public static string ASRegistryPath_MachineEnvironment = @"HKEY_LOCAL_MACHINE\Environment";
        public static string SteelModelManager = "SteelModelManager";
        public static string FamilyTemplatesDir = "Family Templates";
        public static string EnglishImperialDir = "English Imperial";
        public static string EnglishMetricDir = "English Metric";
        public static string DependenciesDir = "ThirdParty";
        public static string HyperLink = "https://help.example/view/RVT/2024/ENU/?guid=GUID-C86164A0-C1B3-4F09-8C38-84C0B4A860FF ";
        /// <summary>
        /// Composite format string; GetLibraryPath fills the placeholder with the Revit version
        /// number.
        /// </summary>
        public static string RevitContent = @"SOFTWARE\Wow6432Node\Autodesk\RevitContent\{0}.0\RVT";
        public static string ALDENORDebugx64 = @"ALDENOR\Binaries";
        public static string ALDENORJetDriverDir = @"ALDENOR\JetRpcOdbcDriver";
        public static string AnalysisDir = @"ResultsBuilder\Autodesk.ResultsBuilder.DBApplication";
        public static string PARAMS_FILE = "bimconnect_params.txt";
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class SettingsCommand : Autodesk.Revit.UI.IExternalCommand
    {
        ///////////////////////////////////////////////////////////////////////////////////
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Any result other than Succeeded from initialization, including a cancellation, is
            // reported to Revit as Failed.
            Result ret = Autodesk.AdvanceSteelLink.Application.Utils.RevitLinkUtils.InitApplication(commandData.Application, true);
            if (ret != Result.Succeeded)
                return Result.Failed;

            SettingsDlg dlg = new SettingsDlg();
            // The dialog result is not checked, so the command succeeds however the dialog is
            // closed.
            dlg.ShowDialog();
            return Result.Succeeded;
        }
    }
}
