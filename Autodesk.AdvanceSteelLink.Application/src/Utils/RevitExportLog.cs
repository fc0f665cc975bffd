/*
 * Records references that failed during export in two separate lists. Failing ids are posted as
 * Revit warnings, while error entries keep a category, name and id. DoReport writes those error
 * entries into a text report in the temporary folder. The two lists never mix, so failing ids
 * appear only in warnings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Entries order by category name, then by element name.
    /// </summary>
    public class LogElementEntry : IComparable
    {
        public string CategoryName { get; private set; }
        public string Name { get; private set; }
        public ElementId Id { get; private set; }

        public LogElementEntry(string strCategory, string name, ElementId elemId)
        {
            CategoryName = strCategory;
            Name = name;
            Id = elemId;
        }

        public int CompareTo(object obj)
        {
            // The argument must be a LogElementEntry, or the cast throws InvalidCastException.
            LogElementEntry item = (LogElementEntry)obj;
            int result = this.CategoryName.CompareTo(item.CategoryName);
            if (result == 0)
            {
                return this.Name.CompareTo(item.Name);
            }
            return result;
        }
    }

    public class RevitExportLog
    {
        /// <summary>
        /// Holds the error entries that DoReport writes, in the order they were added.
        /// </summary>
        private readonly List<LogElementEntry> _logEntries;
        /// <summary>
        /// Holds the failing element ids that ShowFailingEntries passes on.
        /// </summary>
        private readonly List<ElementId> _failedElementIds;
        private readonly Document _doc;

        public RevitExportLog(Document doc)
        {
            _doc = doc;
            _logEntries = new List<LogElementEntry>();
            _failedElementIds = new List<ElementId>();
        }

        public void AddFailingEntry(Reference reference)
        {
            if (reference == null)
                return;

            _failedElementIds.Add(reference.ElementId);
        }

        /// <summary>
        /// Passes every id collected so far to RevitWarnings.PostWarnings for the given document.
        /// </summary>
        public void ShowFailingEntries(Document doc)
        {
            RevitWarnings.PostWarnings(RevitWarnings.ElementCouldNotBeExportedWarning, doc, _failedElementIds);
        }

        /// <summary>
        /// Category and name default to "NA" when they cannot be read. A subelement always keeps
        /// the name "NA", because only whole elements are looked up.
        /// </summary>
        public void AddErrorEntry(Reference reference)
        {
            if (reference == null) return;

            string sCategory = "NA";
            string sName = "NA";
            var category = reference.GetCateogry(_doc);
            if (category != null && category.Name != null)
            {
                sCategory = category.Name;
            }

            if (!reference.IsSubelement())
            {
                var element = _doc.GetElement(reference);
                if (element.Name != null && element.Name.Length > 0)
                {
                    sName = element.Name;
                }
            }
            _logEntries.Add(new LogElementEntry(sCategory, sName, reference.ElementId));
        }

        /// <summary>
        /// The report begins with a title, the current date and time, the Revit path or its title
        /// when the path is empty, and the ALDENOR file name. A failure table follows only when
        /// error entries exist.
        /// </summary>
        public void DoReport(Document doc, Exporter exporter, string fileName)
        {
            var report = new ReportGenerator();

            // Each column is left-aligned and padded to 30 characters, with four tabs between
            // columns.
            var format = "{0,-30}\t\t\t\t{1,-30}\t\t\t\t{2,-30}";
            var titleLine = "Revit export log";
            report.AddReportLine(titleLine);

            titleLine = "Date : ";
            titleLine += DateTime.Now.ToString("dd MMMM yyyy ");
            titleLine += "Time : ";
            titleLine += DateTime.Now.ToString("HH:mm");
            report.AddReportLine(titleLine);

            string docInfo = "";

            docInfo += "Revit document : ";
            if (doc.PathName == null || doc.PathName.Length == 0)
            {
                docInfo += doc.Title;
            }
            else
            {
                docInfo += doc.PathName;
            }
            report.AddReportLine(docInfo);
            docInfo = "ALDENOR document: ";
            docInfo += fileName;
            report.AddReportLine(docInfo);

            string pathToLog;

            if (_logEntries.Count > 0)
            {

                report.AddReportLine("\n\n\nFollowing Revit elements failed to be exported:");

                string sHeaderLine = string.Format(format, "Category", "Name", "Id");
                report.AddReportLine(sHeaderLine);
                report.AddReportLine("\n");

                foreach (var entry in _logEntries)
                {
                    string sLine = string.Format(format, entry.CategoryName, entry.Name, entry.Id.ToString());
                    report.AddReportLine(sLine);
                }
            }
            // The report is written to a fixed name in the user's temporary folder.
            pathToLog = Path.Combine(Path.GetTempPath(), "ASAC_Export_log ");
            report.SetFileName(pathToLog);
            report.DoReport();
        }
    }
}
