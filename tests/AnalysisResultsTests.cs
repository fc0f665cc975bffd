/*
 * Tests that StructuralAnalysisResults reads the linear results stored in the results package
 * named "Analysis results" and gives, for each steel member, one record per load combination: its
 * name, start and end values of MY, MZ, MX, FY, FZ and FX with the member's signs, and the
 * combination's id. StoreResults writes known values against the analytical element found by
 * Analytical, and BuildResultsAccess must succeed before the records are read from a hub (HubAt)
 * or from an analytical element.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteelLink.Analysis;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.Structure;
using Xunit;

public class AnalysisResultsTests
{
    /// <summary>
    /// The records list the value pairs in this order, so a type's index t fixes where its two
    /// values sit.
    /// </summary>
    static readonly LinearResultType[] Types = { LinearResultType.MY, LinearResultType.MZ, LinearResultType.MX, LinearResultType.FY, LinearResultType.FZ, LinearResultType.FX };

    // For each load, result type t (in the order above) runs from 2t+1 at the start of the member to 2t+2 at its end,
    // plus 100 for the second load; the MZ graph lists its points from the end.
    static void StoreResults(ResultsPackage package, Element member, double length, params LoadCombination[] loads)
    {
        for (int l = 0; l < loads.Length; l++)
            for (int t = 0; t < Types.Length; t++)
            {
                // Worked example: MX has t = 2, so for the second load (l = 1) it runs from 105 at
                // U = 0 to 106 at U = length.
                var points = new List<UV> { new UV(0, 2 * t + 1 + 100 * l), new UV(length, 2 * t + 2 + 100 * l) };
                // The expected records still give 3 at the start and 4 at the end, so the reader
                // must go by the position U and not by list order.
                if (Types[t] == LinearResultType.MZ) points.Reverse();
                package.SetLinearResults(member.Id, loads[l].Id, Types[t], points);
            }
    }

    /// <summary>
    /// Results are stored against the analytical element's id, while the records come back keyed by
    /// the physical member's id.
    /// </summary>
    static AnalyticalElement Analytical(Document doc, Element physical) =>
        (AnalyticalElement)doc.GetElement(AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).GetAssociatedElementId(physical.Id));

    /// <summary>
    /// Single throws unless exactly one hub lies at the point.
    /// </summary>
    static Hub HubAt(Document doc, XYZ point) =>
        new FilteredElementCollector(doc).OfClass(typeof(Hub)).Cast<Hub>().Single(h => h.GetOrigin().IsAlmostEqualTo(point));

    [Fact]
    public void HubGivesTheSteelMemberResultsForEachLoadCombinationWithTheirSigns()
    {
        Document doc = MappingTests.NewDocument(0, out Level level, out FamilySymbol steel);
        FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), steel, level, StructuralType.Beam);
        var loads = new[] { LoadCombination.Create(doc, "ULS"), LoadCombination.Create(doc, "SLS") };
        StoreResults(ResultsAccess.CreateResultsAccess(doc).CreateResultsPackage("Analysis results"), Analytical(doc, beam), 20, loads);

        var results = new StructuralAnalysisResults();
        Assert.True(results.BuildResultsAccess(doc));
        // The hub at (20, 0, 10) is the beam's end.
        results.GetResultsAccessFromHub(doc, HubAt(doc, new XYZ(20, 0, 10)), out Dictionary<ElementId, List<object[]>> byElement);

        List<object[]> records = byElement[beam.Id];
        // One record per load combination, in the order the loads were stored.
        Assert.Equal(2, records.Count);
        // a beam whose local z points up: MY, MX at its end and FZ change sign
        Assert.Equal(new object[] { "ULS", -1.0, -2.0, 3.0, 4.0, 5.0, -6.0, 7.0, 8.0, -9.0, -10.0, 11.0, 12.0, loads[0].Id.Value }, records[0]);
        Assert.Equal(new object[] { "SLS", -101.0, -102.0, 103.0, 104.0, 105.0, -106.0, 107.0, 108.0, -109.0, -110.0, 111.0, 112.0, loads[1].Id.Value }, records[1]);
    }

    [Fact]
    public void ColumnResultsChangeTheSignsOfMzAndFx()
    {
        Document doc = MappingTests.NewDocument(0, out Level level, out FamilySymbol steel);
        FamilyInstance column = doc.Create.NewFamilyInstance(new XYZ(0, 0, 0), steel, level, StructuralType.Column);
        var load = LoadCombination.Create(doc, "ULS");
        StoreResults(ResultsAccess.CreateResultsAccess(doc).CreateResultsPackage("Analysis results"), Analytical(doc, column), 10, load);

        var results = new StructuralAnalysisResults();
        Assert.True(results.BuildResultsAccess(doc));
        results.GetResultsAccessFromAnalyticalModel(doc, Analytical(doc, column), out Dictionary<ElementId, List<object[]>> byElement);

        // For a column, MZ 3, 4 and FX 11, 12 are negated, and MY, MX and FZ keep the values
        // stored.
        Assert.Equal(new object[] { "ULS", 1.0, 2.0, -3.0, -4.0, 5.0, 6.0, 7.0, 8.0, 9.0, 10.0, -11.0, -12.0, load.Id.Value }, byElement[column.Id].Single());
    }

    [Fact]
    public void OnlySteelMembersOfTheAnalysisResultsPackageAreRead()
    {
        Document doc = MappingTests.NewDocument(0, out Level level, out FamilySymbol steel);
        FamilySymbol concrete = MappingTests.LoadSection(doc, "Concrete");
        FamilyInstance steelBeam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), steel, level, StructuralType.Beam);
        // The concrete beam starts at the same hub as the steel beam's end.
        FamilyInstance concreteBeam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(20, 0, 10), new XYZ(20, 20, 10)), concrete, level, StructuralType.Beam);
        var load = LoadCombination.Create(doc, "ULS");
        ResultsAccess access = ResultsAccess.CreateResultsAccess(doc);
        StoreResults(access.CreateResultsPackage("Other analysis"), Analytical(doc, steelBeam), 20, load);

        var results = new StructuralAnalysisResults();
        // False: the only package so far is named "Other analysis".
        Assert.False(results.BuildResultsAccess(doc));

        ResultsPackage package = access.CreateResultsPackage("Analysis results");
        StoreResults(package, Analytical(doc, steelBeam), 20, load);
        StoreResults(package, Analytical(doc, concreteBeam), 20, load);
        Assert.True(results.BuildResultsAccess(doc));
        results.GetResultsAccessFromHub(doc, HubAt(doc, new XYZ(20, 0, 10)), out Dictionary<ElementId, List<object[]>> byElement);

        // The concrete beam is left out even though it has results and meets the hub.
        Assert.Equal(new[] { steelBeam.Id }, byElement.Keys);
    }
}
