using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Analysis;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application
{
    /// <summary>
    /// Writes the host document to an exchange model (the counterpart of Importer).
    /// </summary>
    public class Exporter
    {
        public Exporter(bool buildLog)
        {
            _buildLog = buildLog;
        }

        /// <summary>
        /// The structural analysis results of the document being exported: an object with
        /// GetResultsAccessFromHub (Autodesk.AdvanceSteelLink.Analysis), which RevitNode calls by reflection; null when the
        /// document has no results.
        /// </summary>
        public static object Analyser { get; private set; }

        /// <summary>
        /// Exports each exportable element of the active document (of its active view, with
        /// Settings.ViewBasedExport), its grids (with Settings.ExportGrids), levels, materials and
        /// sections into the model. Each object takes the exchange id the document keeps for its
        /// element, so that the synchronization pairs them; the elements that fail are posted as a
        /// warning and, with the log on, reported for fileName.
        /// </summary>
        public bool Export(UIApplication app, GARRONOModel model, string fileName)
        {
            Document document = RevitLinkUtils.getActiveDocument(app);
            if (model == null || document == null)
                return false;

            StorageTableUtils.Create(document, true);
            RevitCache.ClearAll();
            RevitGrid.Clear();
            RevitLinkUtils.ExportProjectInfo(model);
            _exportLog = new RevitExportLog(document);

            StructuralAnalysisResults analyser = new StructuralAnalysisResults();
            Analyser = analyser.BuildResultsAccess(document) ? analyser : null;

            // members first, then nodes (which read the members' results), grids and connections
            RevitElementEvaluator evaluator = new RevitElementEvaluator(document);
            PriorityQueue<double, Element> queue = new PriorityQueue<double, Element>();
            foreach (Element element in GetExportableElements(document))
                queue.Enqueue(element, evaluator);

            while (queue.HasItems)
                ExportElement(queue.Dequeue(), document, model);

            if (Settings.ExportGrids)
            {
                RevitGrid.RearrangeLostAxes(model, document);
                RevitGrid.get_ALDENORObjects(model);
            }

            RevitLevels.SaveToALDENOR(model);
            RevitMaterials.SaveToALDENOR(model);
            RevitSections.SaveToALDENOR(model);
            StorageTableUtils.Save();

            _exportLog.ShowFailingEntries(document);
            if (_buildLog)
                _exportLog.DoReport(document, this, fileName);
            return true;
        }

        private void ExportElement(Element element, Document document, GARRONOModel model)
        {
            if (element is Grid)
            {
                // the grids of one exchange grid are gathered and written together
                new RevitGrid(element as Grid).Validate();
                return;
            }

            Reference reference = new Reference(element);
            try
            {
                RevitObject revitObject = RevitFactoryObject.GetObject(document, reference);
                if (revitObject != null)
                {
                    StorageTableUtils.SetALDENORId(reference, revitObject.GetALDENORObject(model), model);
                    return;
                }
            }
            catch (Exception)
            {
            }
            _exportLog.AddFailingEntry(reference);
            _exportLog.AddErrorEntry(reference);
        }

        private static IEnumerable<Element> GetExportableElements(Document document)
        {
            List<BuiltInCategory> categories = new List<BuiltInCategory>(ExportedCategories);
            if (Settings.ExportGrids)
                categories.Add(BuiltInCategory.OST_Grids);

            FilteredElementCollector collector = Settings.ViewBasedExport && document.ActiveView != null
                ? new FilteredElementCollector(document, document.ActiveView.Id)
                : new FilteredElementCollector(document);
            return collector.WhereElementIsNotElementType()
                .WherePasses(new LogicalOrFilter(new List<ElementFilter>() { new ElementMulticategoryFilter(categories), new ElementClassFilter(typeof(LoadBase)) }))
                .ToList();
        }

        /// <summary>
        /// The categories of the elements that RevitFactoryObject reads (loads go by their class).
        /// </summary>
        private static readonly BuiltInCategory[] ExportedCategories =
        {
            BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_AnalyticalNodes,
            BuiltInCategory.OST_StructConnections, BuiltInCategory.OST_StructConnectionPlates, BuiltInCategory.OST_StructConnectionBolts,
            BuiltInCategory.OST_StructConnectionAnchors, BuiltInCategory.OST_StructConnectionWelds, BuiltInCategory.OST_StructConnectionModifiers,
            BuiltInCategory.OST_StructConnectionProfiles, BuiltInCategory.OST_BoundaryConditions
        };

        private bool _buildLog;
        private RevitExportLog _exportLog;
    }
}
