// The export of a host document into an exchange model, through Exporter.Export as the
// export command and the synchronization call it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Xunit;
using Settings = Autodesk.AdvanceSteelLink.Application.Settings;

public class ExportTests
{
    static UIApplication Start(Document doc)
    {
        var app = new UIApplication(doc.Application);
        RevitLinkUtils.InitApplication(app, true);
        return app;
    }

    static void AssertPoint(double x, double y, double z, GARRONOGeometryPoint p)
    {
        Assert.True(new XYZ(p.X, p.Y, p.Z).IsAlmostEqualTo(new XYZ(x, y, z), 1e-9), $"expected ({x}, {y}, {z}), got ({p.X}, {p.Y}, {p.Z})");
    }

    // Each member is written at its place in metres with its section, material and level; the
    // beam keeps the exchange id the document holds for it (an earlier import), so that the
    // synchronization pairs them; the levels and the grid go with them, and the document keeps
    // the ids given to the rest.
    [Fact]
    public void ExportWritesMembersLevelsAndGridsWithTheIdsTheDocumentKeeps()
    {
        string key = HardcodedValues.RegSettings;
        HardcodedValues.RegSettings = @"Software\SteelLinkTests" + Path.GetRandomFileName();
        try
        {
            Document doc = MappingTests.NewDocument(0, out Level ground, out FamilySymbol steel);
            ground.Name = "Ground";
            Level upper = Level.Create(doc, 10);
            upper.Name = "Upper";
            steel.Family.StructuralSectionShape = Autodesk.Revit.DB.Structure.StructuralSections.StructuralSectionShape.WideFlanges;
            FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), steel, upper, StructuralType.Beam);
            beam.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).Set(Material.Create(doc, "S355"));
            FamilyInstance column = doc.Create.NewFamilyInstance(new XYZ(20, 0, 0), steel, ground, StructuralType.Column);
            Grid.Create(doc, Line.CreateBound(new XYZ(0, -5, 0), new XYZ(0, 15, 0))).Name = "A";
            var floorType = (FloorType)new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>().First().Duplicate("Slab 250");
            floorType.SetCompoundStructure(CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, 0.25.MeterToFeet(), Material.Create(doc, "C25/30")));
            Floor.Create(doc, new List<CurveLoop> { CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)) }) }, floorType.Id, upper.Id, true, null, 0);
            StorageTableUtils.Create(doc);
            StorageTableUtils.Insert(beam, new GARRONOBeamClass { ID = 42 });
            StorageTableUtils.Save();
            UIApplication app = Start(doc);
            Settings.Init(new UIControlledApplication(doc.Application).ControlledApplication);
            Settings.ExportGrids = true;

            var model = new GARRONOModelClass();
            Assert.True(new Exporter(false).Export(app, model, ""));

            var objects = ((object[])model.Objects).Cast<IGREXObject>().ToList();
            var exportedBeam = objects.OfType<GARRONOBeam>().Single();
            Assert.Equal(42, exportedBeam.ID);
            AssertPoint(0, 0, 3.048, exportedBeam.CADStart);
            AssertPoint(6.096, 0, 3.048, exportedBeam.CADEnd);
            Assert.Equal(new[] { "HEA200", "I" }, new[] { exportedBeam.SectionStart.Name, exportedBeam.SectionStart.Class });
            Assert.Equal("S355", exportedBeam.Material.Name);
            Assert.Equal("Upper", exportedBeam.Level.Name);
            Assert.Contains(exportedBeam.Material, objects);
            Assert.Contains(exportedBeam.SectionStart, objects);

            var exportedColumn = objects.OfType<GARRONOColumn>().Single();
            AssertPoint(6.096, 0, 0, exportedColumn.CADStart);
            Assert.Equal("Ground", exportedColumn.Level.Name);
            Assert.Equal(StorageTableUtils.GetValue(column.UniqueId), exportedColumn.ID);

            var levels = objects.OfType<GARRONOLevel>().OrderBy(x => x.AltSup).ToList();
            Assert.Equal(new[] { "Ground", "Upper" }, levels.Select(x => x.Name));
            Assert.Equal(3.048, levels[1].AltSup, 9);
            Assert.Equal(StorageTableUtils.GetValue(upper.UniqueId), levels[1].ID);

            // the slab keeps its type's thickness and name
            var slab = objects.OfType<GARRONOSlab>().Single();
            Assert.Equal(new object[] { 0.25, "Slab 250" }, new object[] { System.Math.Round(slab.Thickness, 9), slab.Name });

            var line = objects.OfType<GARRONOGrid>().Single().get_GridLineX(0);
            Assert.Equal("A", line.Name);
            AssertPoint(0, -1.524, 0, line.Start);
            Assert.Equal(objects.Count, objects.Select(x => x.ID).Distinct().Count());
        }
        finally
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(HardcodedValues.RegSettings, false);
            HardcodedValues.RegSettings = key;
        }
    }

    // A point support at a beam's end, fixed in translation and free in rotation, and a line
    // support along the beam with a spring in Z are written at their points, in metres, with how
    // each direction is restrained.
    [Fact]
    public void SupportsAreWrittenAtTheirPointsWithTheirRestraints()
    {
        Document doc = MappingTests.NewDocument(0, out Level level, out FamilySymbol steel);
        FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), steel, level, StructuralType.Beam);
        Element member = doc.GetElement(AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).GetAssociatedElementId(beam.Id));
        Hub start = new FilteredElementCollector(doc).OfClass(typeof(Hub)).Cast<Hub>().Single(x => x.GetOrigin().X == 0);
        TranslationRotationValue fix = TranslationRotationValue.Fixed, free = TranslationRotationValue.Release;
        doc.Create.NewPointBoundaryConditions(new Reference(start), fix, 0, fix, 0, fix, 0, free, 0, free, 0, free, 0);
        doc.Create.NewLineBoundaryConditions(new Reference(member), free, 0, free, 0, TranslationRotationValue.Spring, 5000, free, 0);

        var model = new GARRONOModelClass();
        Assert.True(new Exporter(false).Export(Start(doc), model, ""));

        var supports = model.Objects.OfType<GARRONOSupportClass>().OrderBy(x => x.NbOfPoints).ToList();
        Assert.Equal(new[] { 1, 2 }, supports.Select(x => x.NbOfPoints));
        AssertPoint(0, 0, 3.048, supports[0].get_Point(0));
        AssertPoint(6.096, 0, 3.048, supports[1].get_Point(1));
        GARRONOGeometryTorsor point = supports[0].Release, line = supports[1].Release;
        Assert.Equal(new double[] { float.MaxValue, float.MaxValue, float.MaxValue, 0, 0, 0 }, new[] { point.Fx, point.Fy, point.Fz, point.Mx, point.My, point.Mz });
        Assert.Equal(new double[] { 0, 0, 5000, 0 }, new[] { line.Fx, line.Fy, line.Fz, line.Mx });
    }

    // A node where a steel beam ends carries, for each load combination, the forces and moments
    // that the analysis results give at that end of the beam (Autodesk.AdvanceSteelLink.Analysis, with its signs), linked to
    // the exported beam; the exchange file keeps them.
    [Fact]
    public void NodeCarriesTheEffortsAtItsEndOfTheBeam()
    {
        Document doc = MappingTests.NewDocument(0, out Level level, out FamilySymbol steel);
        FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), steel, level, StructuralType.Beam);
        LoadCombination load = LoadCombination.Create(doc, "ULS");
        ResultsPackage package = ResultsAccess.CreateResultsAccess(doc).CreateResultsPackage("Analysis results");
        ElementId analytical = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).GetAssociatedElementId(beam.Id);
        var types = new[] { LinearResultType.MY, LinearResultType.MZ, LinearResultType.MX, LinearResultType.FY, LinearResultType.FZ, LinearResultType.FX };
        for (int t = 0; t < types.Length; t++)
            package.SetLinearResults(analytical, load.Id, types[t], new List<UV> { new UV(0, 2 * t + 1), new UV(20, 2 * t + 2) });

        // the same with family mapping allowed (a settings key that is not there keeps it from the registry)
        string key = HardcodedValues.RegSettings;
        HardcodedValues.RegSettings = @"Software\SteelLinkTests" + Path.GetRandomFileName();
        foreach (bool familyMapping in new[] { false, true })
        {
            Settings.AllowFamilyMapping = familyMapping;
            var model = new GARRONOModelClass();
            Assert.True(new Exporter(false).Export(Start(doc), model, ""));
            Settings.AllowFamilyMapping = false;
            string file = Path.GetTempFileName();
            model.SaveToFile(file);

            List<XElement> objects = XDocument.Load(file).Root.Elements("o").ToList();
            XElement node = objects.Single(o => (string)o.Attribute("t") == "GARRONONode"
                && (double)o.Elements("v").Single(v => (string)v.Attribute("n") == "Origin").Elements().First() > 6);
            XElement effort = node.Elements("v").Single(v => (string)v.Attribute("n") == "Effort[]").Elements().Single();
            Assert.Equal("ULS", (string)effort.Elements().Single(v => (string)v.Attribute("n") == "LoadCase"));
            Assert.Equal("GARRONOBeam", (string)objects[(int)effort.Elements().Single(v => (string)v.Attribute("n") == "Link").Attribute("ref")].Attribute("t"));
            var torsor = effort.Elements().Single(v => (string)v.Attribute("n") == "Torsor").Elements().ToDictionary(v => (string)v.Attribute("n"), v => (double)v);
            // at the end: FX, FY, FZ, MX, MY, MZ as written, the beam's signs turn FZ, MX and MY
            Assert.Equal(new Dictionary<string, double> { { "Fx", 12 }, { "Fy", 8 }, { "Fz", -10 }, { "Mx", -6 }, { "My", -2 }, { "Mz", 4 } }, torsor);
            File.Delete(file);
        }
        HardcodedValues.RegSettings = key;
    }
}
