/*
 * Counts imported elements per exchange object type and collects a message for each object that
 * produced no element. It then writes both, with the document and source file names, to a text log
 * in the temp folder. The dictionary is filled once in the constructor with a localized label per
 * type, so LogImportedElement counts only the types listed there. LogImportedElement is called for
 * each object during the import. DoReport runs afterwards and writes the counts and messages as
 * they stand at that moment.
 */
using System.Collections.Generic;
using System.IO;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class RevitImportLog
    {
        #region Properties

        /// <summary>
        /// Dictionary containing types and count
        /// </summary>
        private Dictionary<SyncObjectType, SyncInfo> _dict;

        /// <summary>
        /// Error messages
        /// </summary>
        private List<string> _errorMessages;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RevitImportLog()
        {
            // Every type starts at zero, and its label comes from the resources by key.
            // Dictionary.Add throws on a repeated key, so each type must appear once.
            _dict = new Dictionary<SyncObjectType, SyncInfo>();
            _dict.Add(SyncObjectType.Assembly, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_Assembly")));
            _dict.Add(SyncObjectType.AssemblyPart, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_AssemblyPart")));
            _dict.Add(SyncObjectType.AssemblyBolted, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_AssemblyBolted")));
            _dict.Add(SyncObjectType.Beam, new SyncInfo(0, ResourceManager.GetString("S109")));
            _dict.Add(SyncObjectType.Column, new SyncInfo(0, ResourceManager.GetString("S108")));
            _dict.Add(SyncObjectType.FootingI, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_Footing")));
            _dict.Add(SyncObjectType.Purlin, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_Purlin")));
            _dict.Add(SyncObjectType.Brace, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_Brace")));
            _dict.Add(SyncObjectType.Rebar, new SyncInfo(0, ResourceManager.GetString("Application_ImportLog_Rebar")));
            _dict.Add(SyncObjectType.Plate, new SyncInfo(0, ResourceManager.GetString("S103")));
            _dict.Add(SyncObjectType.Bolt, new SyncInfo(0, ResourceManager.GetString("R196")));
            _dict.Add(SyncObjectType.Weld, new SyncInfo(0, ResourceManager.GetString("R197")));
            _dict.Add(SyncObjectType.Report, new SyncInfo(0, ResourceManager.GetString("R198")));
            _dict.Add(SyncObjectType.SteelConnection, new SyncInfo(0, ResourceManager.GetString("R199")));
            _dict.Add(SyncObjectType.BoltArray, new SyncInfo(0, ResourceManager.GetString("R200")));
            _dict.Add(SyncObjectType.Profile, new SyncInfo(0, ResourceManager.GetString("R201")));
            _errorMessages = new List<string>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Log the imported element. Increment with 1 the number of objects with the current type
        /// </summary>
        /// <param name="garronoObject">The garrono object</param>
        /// <param name="element">The imported element</param>
        /// <param name="syncType">The object type</param>
        public void LogImportedElement(IGREXObject garronoObject, Autodesk.Revit.DB.Element element, SyncObjectType syncType)
        {
            // Without the source object there is no ID to report, so nothing is logged.
            if (null == garronoObject)
            {
                return;
            }

            // The label defaults to the Assembly entry. It is replaced by the type's own label
            // only when the element is missing and the type is listed.
            string strName = _dict[SyncObjectType.Assembly].Name;
            if (_dict.ContainsKey(syncType))
            {
                if (null != element)
                {
                    // Only successful imports are counted. For example, three beams with one
                    // failure give "Beam : 2" plus one error line.
                    _dict[syncType].Count++;
                }
                else
                {
                    strName = _dict[syncType].Name;
                }
            }

            // Failures are logged whatever the type. A type missing from the dictionary is logged
            // with the Assembly label.
            if (null == element)
            {
                string errorMessage = "Name : ";
                errorMessage += strName;
                errorMessage += " ";
                errorMessage += "ALDENOR ID : ";
                errorMessage += garronoObject.ID;
                errorMessage += " ";
                _errorMessages.Add(errorMessage);
            }
        }

        /// <summary>
        /// Log the current document import and create a text file
        /// </summary>
        public void DoReport(Document doc, string smlxFile)
        {
            ReportGenerator report = new ReportGenerator();
            string reportText = "Revit import log";
            report.AddReportLine(reportText);
            reportText = "Date : ";
            reportText += System.DateTime.Now.ToString("dd MMMM yyyy ");
            reportText += "Time : ";
            reportText += System.DateTime.Now.ToString("HH:mm");
            report.AddReportLine(reportText);

            reportText = "";
            reportText += ResourceManager.GetString("R203");
            // An unsaved document has no path, so its title is written instead.
            if (doc.PathName == null || doc.PathName.Length == 0)
            {
                reportText += doc.Title;
            }
            else
            {
                reportText += doc.PathName;
            }
            report.AddReportLine(reportText);
            reportText = ResourceManager.GetString("R204");
            reportText += smlxFile;
            report.AddReportLine(reportText);

            // Writes one line per type with its label and count, including types whose count is
            // zero.
            foreach (var entry in _dict) { report.AddReportLine(entry.Value.Name + " : " + entry.Value.Count); }

            // The error heading and messages are written only when at least one import produced no
            // element.
            if (_errorMessages.Count > 0)
            {
                report.AddReportLine(ResourceManager.GetString("R202"));
                foreach (var entry in _errorMessages) { report.AddReportLine(entry); }
            }

            // The log file is placed in the system temp folder and written by the report
            // generator.
            string pathToLog = Path.Combine(Path.GetTempPath(),"ASAC_Import_log ");
            report.SetFileName(pathToLog);
            report.DoReport();   
        }

         #endregion

        #region Helper classes

        /// <summary>
        /// Holds the type count and the name
        /// </summary>
        public class SyncInfo
        {
            /// <summary>
            /// Count is settable so that LogImportedElement can increment it in place through the
            /// dictionary entry.
            /// </summary>
            public SyncInfo(int count, string name)
            {
                Count = count;
                Name = name;
            }
            public int Count { get; set; }
            public string Name { get; set; }

        }
        #endregion
 
    }
}
