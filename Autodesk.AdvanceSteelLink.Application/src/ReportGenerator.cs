/*
 * Collects report lines in a thread-safe queue and writes them to a file as plain text or as RTF,
 * then can open that file. Callers set the base name and file type, add lines, and call DoReport.
 * DoReport appends a timestamp and extension to the name, then drains the queue into the file.
 * OpenReport runs last and uses the final name.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Autodesk.AdvanceSteel.Geometry;
using System;

namespace Autodesk.AdvanceSteelLink.Application
{
    public class ReportGenerator
    {     
        public ReportGenerator()
        { }

        public FileTypeReportGenerator FileType()
        {
            return _fileType;
        }

        public enum FileTypeReportGenerator
        {
            eText,
            eRtf,
        }

        public void setFileType(FileTypeReportGenerator ft)
        {
            _fileType = ft;
        }

        public void AddReportLine(string reportLine)
        {
            _queue.Enqueue(reportLine);
        }

        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        public void DecorateFileName()
        {
            // The stamp is day, full month name, year, 24-hour hour and minute, joined by
            // underscores, so it changes at most once a minute.
            string decorate = System.DateTime.Now.ToString("dd_MMMM_yyyy_HH_mm");
            if (FileType() == FileTypeReportGenerator.eRtf)
            {
                decorate = decorate + ".rtf";
            }
            else
            {
                decorate = decorate + ".txt";
            }

            // The stamp is appended straight onto the current name, so a base name such as
            // "Report_" becomes "Report_" plus the stamp plus ".rtf".
            _fileName += decorate;
        }

        public void OpenReport()
        {
            try
            {
                if ((null != _fileName) && (_fileName.Length > 0))
                {
                    // Starting a file path as a process opens the report in the program associated
                    // with its extension.
                    Process.Start(_fileName);
                }
            }
            catch (System.Exception ex)
            {
            }
        }
        public void DoReport()
        {
            try
            {
                DecorateFileName();
                // The second argument is false, so an existing file with the same name is
                // overwritten.
                StreamWriter sw = new StreamWriter(_fileName, false);
                if (FileType() == FileTypeReportGenerator.eRtf)
                {
                    // The RTF header defines font 0 as Courier New, so report columns line up.
                    sw.Write("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern\\fprq1\\fcharset0 Courier New;}}");
                    // In RTF, \fs16 sets the size in half-points, which gives 8-point text.
                    sw.Write("\\viewkind4\\uc1\\pard\\lang1033\\f0\\fs16\n");
                    string row = string.Empty;
                    // Dequeuing drains the queue, so each line is written once and a later report
                    // starts empty.
                    while (_queue.TryDequeue(out row))
                    {
                        // Each line is prefixed with \par, so it starts a new RTF paragraph.
                        sw.Write("\\par ");
                        sw.WriteLine(row);
                    }
                    // This brace closes the group that the header opened.
                    sw.Write("}");
                }
                else
                {
                    string row = string.Empty;
                    while (_queue.TryDequeue(out row))
                    {
                        sw.WriteLine(row);
                    }
                }
                sw.Flush();
                sw.Close();
            }
            catch (System.Exception ex)
            {
                Utils.ExceptionDumper.DumpException(ex);
            }
        }
        /// <summary>
        /// Left unset, this holds the enum's first member, eText, so reports default to plain text.
        /// </summary>
        private FileTypeReportGenerator _fileType;
        public string _fileName = "";
        private ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
    }
}
