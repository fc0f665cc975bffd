// Stand-in for the host CAD application's API: analysis results kept with a document in named
// packages, each holding line graphs (values along a member) per member, load and result type.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ResultsBuilder
{
  public enum UnitsSystem { US }

  public enum LinearResultType { FX, FY, FZ, MX, MY, MZ }

  public class LineGraphParameters
  {
    public LineGraphParameters(UnitsSystem unitsSystem) { }
  }

  public class LineGraph
  {
    internal LineGraph(ElementId elementId, ElementId loadId, LinearResultType resultType, IList<UV> points)
    {
      ElementId = elementId; LoadId = loadId; ResultType = resultType; Points = points;
    }
    public ElementId ElementId { get; }
    public ElementId LoadId { get; }
    public LinearResultType ResultType { get; }
    /// <summary>U is the position along the member, V the value there.</summary>
    public IList<UV> Points { get; }
  }

  public class ResultsPackage
  {
    private readonly List<LineGraph> _graphs = new List<LineGraph>();
    internal ResultsPackage(string analysisName) { AnalysisName = analysisName; }
    public string AnalysisName { get; }

    /// <summary>Keeps the values of one result type along a member for a load, replacing earlier ones.</summary>
    public void SetLinearResults(ElementId elementId, ElementId loadId, LinearResultType resultType, IList<UV> points)
    {
      _graphs.RemoveAll(g => g.ElementId == elementId && g.LoadId == loadId && g.ResultType == resultType);
      _graphs.Add(new LineGraph(elementId, loadId, resultType, points.ToList()));
    }

    /// <summary>The graphs held for the given members, loads and result types.</summary>
    public IList<LineGraph> GetLineGraphs(IList<ElementId> elementIds, ICollection<ElementId> loadIds, IList<LinearResultType> resultTypes, LineGraphParameters parameters) =>
      _graphs.Where(g => elementIds.Contains(g.ElementId) && loadIds.Contains(g.LoadId) && resultTypes.Contains(g.ResultType)).ToList();
  }

  public class ResultsAccess
  {
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, ResultsAccess> Accesses =
      new System.Runtime.CompilerServices.ConditionalWeakTable<Document, ResultsAccess>();
    private readonly List<ResultsPackage> _packages = new List<ResultsPackage>();

    public static ResultsAccess CreateResultsAccess(Document document) => Accesses.GetValue(document, d => new ResultsAccess());

    public IEnumerable<ResultsPackage> ResultsPackages => _packages;

    public ResultsPackage CreateResultsPackage(string analysisName)
    {
      var package = new ResultsPackage(analysisName);
      _packages.Add(package);
      return package;
    }
  }
}
