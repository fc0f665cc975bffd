/*
 * Wraps one StructuralAnalysisResultsBuilder and forwards each call to it unchanged, so callers
 * can get results access for a document, a hub or one analytical element through a single object.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RvtResultsBuilder;

namespace Autodesk.AdvanceSteelLink.Analysis
{
    public class StructuralAnalysisResults
    {
        StructuralAnalysisResultsBuilder _resultBuilder = null;
        public StructuralAnalysisResults()
        {
            _resultBuilder = new StructuralAnalysisResultsBuilder();
        }

        /// <summary>
        /// Returns false for a null document or any setup failure, and the two result queries below
        /// depend on this having returned true.
        /// </summary>
        public bool BuildResultsAccess(Document doc)
        {
            return _resultBuilder.BuildResultsAccess(doc);
        }

        public void GetResultsAccessFromHub(Document doc, Hub hub, out Dictionary<ElementId, List<object[]>> connObjResults)
        {
            _resultBuilder.GetResultsAccessFromHub(doc, hub, out connObjResults);
        }

        public void GetResultsAccessFromAnalyticalModel(Document doc, AnalyticalElement analyticalElement, out Dictionary<ElementId, List<object[]>> results)
        {
            _resultBuilder.GetResultsAccessFromAnalyticalModel(doc, analyticalElement, out results);
        }
    }
}
