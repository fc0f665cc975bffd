/*
 * Reads member-end forces and moments for steel framing from the "Analysis results" package stored
 * in a Revit document. BuildResultsAccess finds that package and collects every load combination
 * id, and the queries rely on both fields it fills, so it must run first.
 * GetResultsAccessFromAnalyticalModel fetches line graphs for one analytical element and groups
 * them by load combination. It turns each group into a fourteen-slot row of name, twelve end
 * values and load id, with signs set from GetAngle or the column role. GetResultsAccessFromHub
 * repeats this for each analytical element connected to a hub.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ResultsBuilder;

namespace RvtResultsBuilder
{
    public class StructuralAnalysisResultsBuilder
    {
        /// <summary>
        /// Ids of every LoadCombination in the document. This stays null until BuildResultsAccess
        /// reaches the collector, and a null or empty value makes GetResultsAccessFromHub return
        /// nothing.
        /// </summary>
        ICollection<ElementId> _loadCombinations = null;
        /// <summary>
        /// GetResultsAccessFromAnalyticalModel reads graphs from this package directly, so it must
        /// be set before that method runs.
        /// </summary>
        ResultsPackage m_ResultPackage = null;
        public StructuralAnalysisResultsBuilder()
        {
        }

        public bool BuildResultsAccess(Document doc)
        {
            try
            {
                if (doc == null)
                {
                    return false;
                }
                // First throws when no package has that name, and the catch below turns that, like
                // any other failure, into false.
                ResultsAccess results = ResultsAccess.CreateResultsAccess(doc);
                // Select the Analysis results results package.
                m_ResultPackage = results.ResultsPackages.First(s => s.AnalysisName == "Analysis results");

                if (m_ResultPackage == null)
                {
                    return false;
                }
                // All load combinations in the document are kept, so later graph requests cover
                // each of them.
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                _loadCombinations = collector.OfClass(typeof(LoadCombination)).ToElementIds();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void GetResultsAccessFromHub(Document doc, Hub hub, out Dictionary<ElementId, List<object[]>> connObjResults)
        {
            // The dictionary is assigned before any check, so callers get a non-null and possibly
            // empty result.
            connObjResults = new Dictionary<ElementId, List<object[]>>();
            if (doc == null || hub == null || _loadCombinations == null || _loadCombinations.Count == 0)
            {
                return;
            }
            try
            {
                var connectorManager = hub.GetHubConnectorManager();
                // Walks each hub connector and every connector it references, and only owners that
                // are analytical elements contribute rows.
                foreach (Connector connector in connectorManager.Connectors)
                {
                    ConnectorSet refs = connector.AllRefs;
                    foreach (Connector refConnector in refs)
                    {
                        var owner = doc.GetElement(refConnector.Owner.Id);
                        if (owner is AnalyticalElement)
                        {
                            Dictionary<ElementId, List<object[]>> resultCollection;
                            GetResultsAccessFromAnalyticalModel(doc, owner as AnalyticalElement, out resultCollection);
                            foreach (var kvp in resultCollection)
                            {
                                // Keys are physical element ids, so an element reached through
                                // several connectors is overwritten by its latest rows.
                                connObjResults[kvp.Key] = kvp.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Helper to change the signs of the values in the data list
        /// </summary>
        private void ChangeSigns(bool isColumn, double angle, ref List<object> dataList)
        {
            // Expects the row layout built by GetResultsAccessFromAnalyticalModel: the name in
            // slot 0, twelve end values in slots 1 to 12 and the load id in slot 13. A row of any
            // other length is left as it is.
            if (dataList == null || dataList.Count != 14)
            {
                return;
            }
            // All columns parallel to Z-axis have the same sign of local axes.
            // Therefore it is out of any logic that column has +z global up direction.
            // We will multiply all parameters which z-components of local end points are negative by -1
            if (isColumn)
            {
                // Columns ignore the angle, and only MZ (slots 3 and 4) and FX (slots 11 and 12)
                // are negated.
                dataList[3] = -1 * (double)dataList[3];
                dataList[4] = -1 * (double)dataList[4];

                dataList[11] = -1 * (double)dataList[11];
                dataList[12] = -1 * (double)dataList[12];
            }
            else
            {
                //geometric approach: -z axis of member could be a part of the 1-st or 4-th quarters of xz-plane perpendicular to z-plane.
                if (angle < Math.PI/2)
                {                    
                    // With localZ within 90 degrees of global up, for example at an angle of 0, MY
                    // at both ends, MX at the end and FZ at both ends are negated.
                    dataList[1] = -1 * (double)dataList[1];
                    dataList[2] = -1 * (double)dataList[2];
                    dataList[6] = -1 * (double)dataList[6];
                    dataList[9] = -1 * (double)dataList[9];
                    dataList[10] = -1 * (double)dataList[10];
                }
                else
                {
                    // With localZ at or below horizontal, for example at an angle of pi, the same
                    // slots plus MZ and FX at both ends are negated.
                    dataList[1] = -1 * (double)dataList[1];
                    dataList[2] = -1 * (double)dataList[2];
                    dataList[3] = -1 * (double)dataList[3];
                    dataList[4] = -1 * (double)dataList[4];
                    dataList[6] = -1 * (double)dataList[6];
                    dataList[9] = -1 * (double)dataList[9];
                    dataList[10] = -1 * (double)dataList[10];
                    dataList[11] = -1 * (double)dataList[11];
                    dataList[12] = -1 * (double)dataList[12];
                }
            }
        }

        /// <summary>
        /// These six result types are requested for each graph, and where each value lands in a row
        /// is set by dict, not by this order.
        /// </summary>
        private static IList<LinearResultType> LinearResultTypes = new List<LinearResultType>
        {
            LinearResultType.MY,
            LinearResultType.MZ,
            LinearResultType.MX,
            LinearResultType.FY,
            LinearResultType.FZ,
            LinearResultType.FX
        };

        /// <summary>
        /// Maps each result type to its start and end slot. Slot 0 holds the name and slot 13 the
        /// load id, so 2 * dict.Count = 12 value slots sit between them.
        /// </summary>
        private static Dictionary<LinearResultType, int[]> dict = new Dictionary<LinearResultType, int[]>()
        {
         {LinearResultType.MY, new int[]{1, 2}},
         {LinearResultType.MZ, new int[]{3, 4}},
         {LinearResultType.MX, new int[]{5, 6}},
         {LinearResultType.FY, new int[]{7, 8}},
         {LinearResultType.FZ, new int[]{9, 10}},
         {LinearResultType.FX, new int[]{11, 12}},
        };

        public void GetResultsAccessFromAnalyticalModel(Document doc, AnalyticalElement analyticalElement, out Dictionary<ElementId, List<object[]>> results)
        {
            results = new Dictionary<ElementId, List<object[]>>();
            if (doc == null || analyticalElement == null)
            {
                return;
            }
            // Rows are keyed by the FamilyInstance counterpart, so without one there is nothing to
            // report.
            var element = analyticalElement.GetCounterPart<FamilyInstance>(doc);
            if (element == null)
            {
                return;
            }
            // We will take graphs only for steel elements.
            if (element.StructuralMaterialType != StructuralMaterialType.Steel)
            {
                return;
            }

            // One request covers this element, all stored load combinations and all six result
            // types, using US unit parameters.
            IList<LineGraph> graphs = m_ResultPackage.GetLineGraphs(new List<ElementId>() { analyticalElement.Id }, _loadCombinations, LinearResultTypes, new LineGraphParameters(UnitsSystem.US));
            // Each group becomes one output row, so there is one row per load combination that
            // returned graphs.
            var grpGraphsByLoadCombinations = graphs.GroupBy(x => x.LoadId);

            double angle = analyticalElement.GetAngle(doc);
            // A member counts as a column if either the physical instance or the analytical role
            // says so.
            bool isColumn = (element.StructuralType == StructuralType.Column) || analyticalElement.StructuralRole == AnalyticalStructuralRole.StructuralRoleVerticalColumn;
            var resultList = new List<object[]>();

            foreach (var item in grpGraphsByLoadCombinations)
            {
                var dataList = new List<object>();
                var loadElement = doc.GetElement(item.Key);
                // The row gets the name first, then twelve 0.0 placeholders, then the load id, so
                // a result type with no graph keeps its zeros.
                dataList.Add(loadElement.Name);

                dataList.AddRange(System.Collections.ArrayList.Repeat(0.0, 2 * dict.Count).OfType<object>().ToList()); // We have 'two ends and six results' means we need 12 fields to assign data about results.

                dataList.Add(item.Key.Value);        // set LoadId as the last element

                foreach (var res in item)
                {
                    int[] indexes;
                    if (dict.TryGetValue(res.ResultType, out indexes))
                    {
                        // The first and last points are the two member ends, and the one with the
                        // smaller U fills the start slot. For example, points at U 3.0 then 0.0
                        // put the second point's V into the start slot.
                        var end0 = res.Points.First();
                        var end1 = res.Points.Last();
                        //we cannot guarantee that graph will have start point with U + endPoint with U. The points could go in opposite directions.
                        if (end0.U < end1.U) 
                        {
                            dataList[indexes[0]] = end0.V; // start point
                            dataList[indexes[1]] = end1.V; // end point
                        }
                        else 
                        {
                            dataList[indexes[0]] = end1.V; // start point
                            dataList[indexes[1]] = end0.V; // end point
                        }
                    }
                }
                // Signs are changed only after every slot is filled, because ChangeSigns casts
                // each slot it touches to double.
                ChangeSigns(isColumn, angle, ref dataList);
                resultList.Add(dataList.ToArray());
            }
            // The rows are added even when no graphs were found, in which case the list is empty.
            results.Add(element.Id, resultList);
        }
    }

    static partial class ExtensionMethods
    {
        /// <summary>
        /// Returns the angle in radians, from 0 to pi, between the member's local z axis and global
        /// up. It returns 0 when an input, the counterpart or the curve is missing.
        /// </summary>
        public static double GetAngle(this AnalyticalElement analyticalElement, Document doc)
        {
            if (analyticalElement == null || doc == null)
            {
                return 0;
            }
            var structuralModel = analyticalElement.GetCounterPart<FamilyInstance>(doc);
            if (structuralModel == null)
            {
                return 0;
            }
            XYZ globalUpDirection = new XYZ(0, 0, 1);
            // A flipped instance reverses its facing, which reverses localZ and turns an angle a
            // into pi minus a.
            XYZ facingDirection = structuralModel.FacingFlipped ? structuralModel.FacingOrientation.Negate() : structuralModel.FacingOrientation;

            if (analyticalElement.GetCurve() != null)
            {
                var startPoint = analyticalElement.GetCurve().GetEndPoint(0);
                // For a member running along +X and facing +Y, the cross product X × Y = +Z gives
                // an angle of 0.
                var localZ = analyticalElement.GetCurve().GetEndPoint(1).Subtract(startPoint).CrossProduct(facingDirection);

                // A facing parallel to the member axis gives a zero cross product, so 0 is
                // returned, the same as for missing geometry.
                if (!localZ.IsZeroLength())
                {
                    return localZ.AngleTo(globalUpDirection);
                }                
            }
            return 0;   //no geometry
        }
    }
}
