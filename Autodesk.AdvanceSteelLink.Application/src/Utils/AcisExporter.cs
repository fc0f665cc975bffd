/*
 * Exports a single element as a SAT solid file. It temporarily hides every other hideable model
 * element in the active view, exports that view, and then ends the temporary hide. One shared
 * instance records each requested file path so that Clear can later delete the exported files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class AcisExporter
    {
        public const string SatExtension = ".sat";
        public const string SatFolderName = "SAT Files";

        private List<string> _expFullPath;

        private static AcisExporter instance;
        private AcisExporter()
        {
            SavePath = Path.GetTempPath();
            _expFullPath = new List<string>();
        }
        /// <summary>
        /// Created on first use and reused for all later calls.
        /// </summary>
        public static AcisExporter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AcisExporter();
                }
                return instance;
            }
        }
        public string SavePath { get; set; }
        public bool Export(Element element, string folder, string fileName)
        {
            if(element == null || element.Document == null)
                return false;

            bool ret = false;
            Document doc = element.Document;
            // Collects every categorized non-type element, except the target, that the active view
            // allows to be hidden.
            var elementIds = GetAllModelElements(doc)
                             .Where(x => x.Id.Value != element.Id.Value && x.CanBeHidden(doc.ActiveView))
                             .Select(x => x.Id).ToList();

            // Hiding runs in its own committed transaction before the export, so the exported view
            // shows only the target.
            TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R118"), () =>
            {
                doc.ActiveView.HideElementsTemporary(elementIds);
                return true;
            }, null);
            try
            {
                // The path is recorded before the export, so Clear also checks it when the export
                // fails.
                _expFullPath.Add(Path.Combine(folder, fileName));
               // Any exception leaves the result false, and the view is still restored below.
               ret = doc.Export(folder, fileName, new List<ElementId> { doc.ActiveView.Id }, new SATExportOptions());
            }
            catch (Exception)
            {

            }
            TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R119"), () =>
            {
                // Ends the temporary hide in the active view in a separate transaction.
                doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                return true;
            }, null);
            return ret;
        }

        public void Clear()
        {
            foreach (var path in _expFullPath)
            {
                if (File.Exists(path))
                {
                    // A failed delete is handled by Defines.TryCatch, and the remaining files are
                    // still tried. File.Exists skips paths that were never written.
                    Defines.TryCatch(() => { File.Delete(path); return true; });
                }
            }
        }

        private static List<Element> GetAllModelElements(Document doc)
        {
            List<Element> listElements = new List<Element>();

            foreach (Element e in new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                if (e.Category != null)
                {
                    listElements.Add(e);
                }
            }
            return listElements;
        }
    }
}
