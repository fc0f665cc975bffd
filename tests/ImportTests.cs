// An exchange model imported into the host document through Importer.Import (no dialog), and
// the rules the import rests on: a section that no family maps, and the exchange ids the document
// keeps. (The order the kinds are imported in: ApplicationTests.ImportQueueTakesMembersFirstAndJointsLast.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

public class ImportTests
{
    const double Foot = 0.3048;

    internal static GARRONOGeometryPoint Point(double x, double y, double z)
    {
        return new GARRONOGeometryPointClass { X = x, Y = y, Z = z };
    }

    static T Member<T>(T line, IGREXSection section, GARRONOLevel level, GARRONOMaterial material, GARRONOGeometryPoint start, GARRONOGeometryPoint end) where T : IGREXLine
    {
        line.SectionStart = section;
        line.SectionEnd = section;
        line.Level = level;
        line.Material = material;
        line.CADStart = start;
        line.CADEnd = end;
        line.Normal = new GARRONOGeometryVectorClass { Z = 1 };
        return line;
    }

    // Two levels, two materials, two beams and a column of library sections, a base plate and a
    // grid of two axes (one grid object each, as the export writes them), in meters.
    static GARRONOModel NewModel()
    {
        var model = new GARRONOModelClass();
        var ground = new GARRONOLevelClass { Name = "Ground", AltSup = 0 };
        var first = new GARRONOLevelClass { Name = "First floor", AltSup = 3.5 };
        var s235 = new GARRONOMaterialClass { Name = "S235", MaterialType = eMaterialType.eMaterialSteel };
        var s355 = new GARRONOMaterialClass { Name = "S355", MaterialType = eMaterialType.eMaterialSteel };
        var hea = new GARRONOSectionClass { Name = "HEA200", Class = "HEA", Standard = "HEA", Family = eSectionFamily.eLibrary };
        var ipe = new GARRONOSectionClass { Name = "IPE300", Class = "IPE", Standard = "IPE", Family = eSectionFamily.eLibrary };
        foreach (object o in new object[] { ground, first, s235, s355, hea, ipe })
            model.AddObject(o);
        model.AddObject(Member(new GARRONOBeamClass(), ipe, first, s355, Point(0, 0, 3.5), Point(6, 0, 3.5)));
        model.AddObject(Member(new GARRONOBeamClass(), ipe, first, s355, Point(0, 5, 3.5), Point(6, 5, 3.5)));
        model.AddObject(Member(new GARRONOColumnClass(), hea, ground, s235, Point(0, 0, 0), Point(0, 0, 3.5)));
        var plate = new GARRONOPlateClass { Level = ground, Material = s235, Thickness = 0.02, Normal = new GARRONOGeometryVectorClass { Z = 1 } };
        foreach (var p in new[] { Point(-0.2, -0.2, 0), Point(0.2, -0.2, 0), Point(0.2, 0.2, 0), Point(-0.2, 0.2, 0) })
        {
            plate.AddPoint(p);
            plate.AddBulge(0);
        }
        model.AddObject(plate);
        foreach (var axis in new[] { "A", "B" })
        {
            var grid = new GARRONOGridClass();
            double x = axis == "A" ? 0 : 6;
            grid.AddGridLineX(new GARRONOGridLineClass { Name = axis, Start = Point(x, -1, 0), End = Point(x, 6, 0) });
            model.AddObject(grid);
        }
        return model;
    }

    // A project document active in the add-in's application, cleared of an earlier import's caches
    // as the import command does, holding a steel family for each "family|type|category" given.
    // The host's steel-connections settings are loaded as the host example loads them, naming the
    // data folder it ships.
    internal static Document NewDocument(out UIApplication uiApp, params string[] families)
    {
        Environment.SetEnvironmentVariable("SteelConnectionsDataPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SteelConnections"));
        Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASSettings.dll"));
        var app = new RevitApplication();
        Document doc = app.NewProjectDocument(string.Empty);
        uiApp = new UIApplication(app);
        RevitLinkUtils.InitApplication(uiApp, true);
        RevitCache.ClearAll();
        StorageTableUtils.Create(doc);
        foreach (string[] family in families.Select(x => x.Split('|')))
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rfa");
            File.WriteAllText(file, "<Family Name='" + family[0] + "' Category='" + family[2] + "' MaterialType='Steel'><Type Name='" + family[1] + "'/></Family>");
            doc.LoadFamilySymbol(file, family[1], out FamilySymbol symbol);
        }
        return doc;
    }

    static void AssertPoint(double x, double y, double z, XYZ p)
    {
        Assert.True(p.IsAlmostEqualTo(new XYZ(x, y, z) / Foot, 1e-6), $"expected ({x}, {y}, {z}) m, got {p * Foot} m");
    }

    // An import log written since the start names the file and holds the line.
    static void AssertImportLog(DateTime start, string fileName, string line)
    {
        Assert.Contains(Directory.GetFiles(Path.GetTempPath(), "ASAC_Import_log *.txt").Where(x => File.GetLastWriteTime(x) >= start),
            x => File.ReadAllText(x).Contains(fileName) && File.ReadAllLines(x).Contains(line));
    }

    static void AssertCurve(Element element, double x0, double y0, double z0, double x1, double y1, double z1)
    {
        Curve curve = element is Grid grid ? grid.Curve : ((LocationCurve)element.Location).Curve;
        AssertPoint(x0, y0, z0, curve.GetEndPoint(0));
        AssertPoint(x1, y1, z1, curve.GetEndPoint(1));
    }

    [Fact]
    public void ImportFillsTheDocumentWithTheLevelsMaterialsAndMembersOfTheFile()
    {
        Document doc = NewDocument(out _, "HEA|HEA200|OST_StructuralColumns", "IPE|IPE300|OST_StructuralFraming");
        ResourceManager.Init(Autodesk.Revit.ApplicationServices.LanguageType.English_US);
        GARRONOModel model = NewModel();
        var cutColumn = model.Objects.OfType<GARRONOColumn>().Single();
        cutColumn.CutBackStart = 0.1;
        cutColumn.CutBackEnd = 0.2;
        string fileName = Path.GetRandomFileName() + ".smlx";
        DateTime start = DateTime.Now.AddMinutes(-1);

        Assert.True(new Importer(true).Import(model, fileName));

        // each object of the file is kept with its exchange id in the document's storage, read back here
        StorageTableUtils.Create(doc);
        Func<int, Element> imported = id => doc.GetElement(StorageTableUtils.GetReferences(id).Single());
        var objects = model.Objects.Cast<IGREXObject>().ToList();

        var ground = (Level)imported(objects[0].ID);
        var first = (Level)imported(objects[1].ID);
        Assert.Equal(new[] { "Ground", "First floor" }, new[] { ground.Name, first.Name });
        Assert.Equal(3.5 / Foot, first.Elevation, 6);
        Assert.Equal(new[] { "S235", "S355" }, new[] { imported(objects[2].ID).Name, imported(objects[3].ID).Name });

        var beams = objects.OfType<GARRONOBeam>().Select(x => (FamilyInstance)imported(x.ID)).ToList();
        Assert.All(beams, x => Assert.Equal("IPE300", x.Symbol.Name));
        Assert.All(beams, x => Assert.Equal(first.Id, x.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).AsElementId()));
        AssertCurve(beams[0], 0, 0, 3.5, 6, 0, 3.5);
        AssertCurve(beams[1], 0, 5, 3.5, 6, 5, 3.5);
        var column = (FamilyInstance)imported(objects.OfType<GARRONOColumn>().Single().ID);
        Assert.Equal("HEA200", column.Symbol.Name);
        AssertCurve(column, 0, 0, 0, 0, 0, 3.5);
        // the column's start is its base: its cut-back there cuts the bottom
        Assert.Equal(-0.1 / Foot, column.get_Parameter(BuiltInParameter.STRUCTURAL_COLUMN_CUT_OFFSET_BOTTOM).AsDouble(), 6);
        Assert.Equal(-0.2 / Foot, column.get_Parameter(BuiltInParameter.STRUCTURAL_COLUMN_CUT_OFFSET_TOP).AsDouble(), 6);

        // the plate is the steel-detailing object behind its element, contour in millimeters
        Element plateElement = imported(objects.OfType<GARRONOPlate>().Single().ID);
        var plate = (Plate)doc.GetFilerObject(new Reference(plateElement));
        Assert.Equal(20, plate.Thickness, 6);
        Polyline3d contour = plate.GetOuterContour(new Matrix3d(), false);
        Assert.Equal(4, contour.VertexCount);
        contour.GetVertexAt(2, out Point3d corner);
        Assert.True(corner.IsEqualTo(new Point3d(200, 200, 0)), corner.ToString());

        var grids = objects.OfType<GARRONOGrid>().Select(x => (Grid)imported(x.ID)).ToList();
        Assert.Equal(new[] { "A", "B" }, grids.Select(x => x.Name));
        AssertCurve(grids[1], 6, -1, 0, 6, 6, 0);

        // with the log on, the import log names the file and counts the beams under their own label
        AssertImportLog(start, fileName, "Beam : 2");
    }

    // An isolated footing and a concrete member take types made from family templates: the
    // footing's beside the add-in, the member's in the host's steel-connections library; the
    // footing exports back with its size, a wall's continuous footing with its wall and section.
    [Fact]
    public void FootingAndConcreteMemberTakeTypesMadeFromTemplates()
    {
        Document doc = NewDocument(out UIApplication app);
        var model = new GARRONOModelClass();
        var ground = new GARRONOLevelClass { Name = "Ground", AltSup = 0 };
        var concrete = new GARRONOMaterialClass { Name = "C25/30", MaterialType = eMaterialType.eMaterialConcrete };
        var section = new GARRONOSectionClass { Name = "R300x500", Class = "R", Standard = "Concrete", Family = eSectionFamily.eLibrary };
        section.put_DoubleParameter("WebWidth", 0.3);
        section.put_DoubleParameter("WebHeight", 0.5);
        var footing = new GARRONOFootingIClass { Level = ground, Material = concrete, Origin = Point(2, 3, 0), Angle = 0.3 };
        footing.put_Volume(1.2, 1.0, 0.5);
        var beam = Member(new GARRONOBeamClass(), section, ground, concrete, Point(0, 0, 3), Point(5, 0, 3));
        var secondBeam = Member(new GARRONOBeamClass(), section, ground, concrete, Point(0, 2, 3), Point(5, 2, 3));
        var wall = ApplicationLinkTests.Surface(new GARRONOWallClass { Level = ground, Material = concrete }, new XYZ(0, 1, 0));
        var slab = ApplicationLinkTests.Surface(new GARRONOSlabClass { Level = ground, Material = concrete }, new XYZ(0, 0, 1));
        foreach (object o in new object[] { ground, concrete, section, footing, beam, secondBeam, wall, slab })
            model.AddObject(o);
        var strip = new GARRONOFootingCClass { Level = ground, Material = concrete, Section = section, WallID = wall.ID,
            CADStartPoint = wall.CADStartPoint, CADEndPoint = wall.CADEndPoint, CADBulge = new GARRONOGeometryVectorClass() };
        model.AddObject(strip);

        // a project with a single floor type
        doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Skip(1).Single().Id);
        // a section of concrete members alone asks for a concrete family alone
        Assert.True(RevitLinkUtils.GetDescriptors(model.Objects.Cast<IGREXObject>()).Single().IsConcrete);

        Assert.True(new Importer(false).Import(model, "concrete.smlx"));

        StorageTableUtils.Create(doc);
        Func<int, FamilyInstance> imported = id => (FamilyInstance)doc.GetElement(StorageTableUtils.GetReferences(id).Single());
        FamilyInstance pad = imported(footing.ID);
        Assert.Equal("Footing-Rectangular", pad.Symbol.Family.Name);
        Assert.Equal(1.2 / Foot, pad.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH).AsDouble(), 6);
        Assert.Equal(0.5 / Foot, pad.Symbol.LookupParameter("Thickness").AsDouble(), 6);
        AssertPoint(2, 3, 0, ((LocationPoint)pad.Location).Point);
        // turned by its angle, with the quarter turn that a footing facing Y takes
        Assert.Equal(Math.PI / 2 + 0.3, ((LocationPoint)pad.Location).Rotation, 6);
        Assert.IsType<Floor>(doc.GetElement(StorageTableUtils.GetReferences(slab.ID).Single()));
        FamilyInstance member = imported(beam.ID);
        Assert.Equal(new[] { "Concrete-Rectangular Beam", "R300x500" }, new[] { member.Symbol.Family.Name, member.Symbol.Name });
        Assert.Equal(0.3 / Foot, member.Symbol.LookupParameter("b").AsDouble(), 6);
        Assert.Equal(0.5 / Foot, member.Symbol.LookupParameter("h").AsDouble(), 6);
        AssertCurve(member, 0, 0, 3, 5, 0, 3);

        // the footing exports back with its width, length and thickness
        var exported = new GARRONOModelClass();
        Assert.True(new Exporter(false).Export(app, exported, ""));
        exported.Objects.OfType<GARRONOFootingI>().Single().get_Volume(out double width, out double length, out double height);
        Assert.Equal(new[] { 1.2, 1.0, 0.5 }, new[] { width, length, height }.Select(x => Math.Round(x, 6)));
        // the wall's continuous footing is made on the wall and exports back linked to it with its section
        var exportedStrip = exported.Objects.OfType<GARRONOFootingC>().Single();
        Assert.Equal(new[] { strip.ID, wall.ID }, new[] { exportedStrip.ID, exportedStrip.WallID });
        Assert.Equal(new[] { 0.3, 0.5 }, new[] { "WebWidth", "WebHeight" }.Select(x => Math.Round(exportedStrip.Section.get_DoubleParameter(x), 6)));
    }

    // A joint of a connection type that the host's steel-connections data names becomes a
    // connection of that type on the beams it joins, whose steel object keeps the rule and its
    // parameters, is counted in the import log and is exported back; a joint of another type is left out.
    [Fact]
    public void JointOfAKnownTypeMakesAConnectionThatExportsBack()
    {
        Document doc = NewDocument(out UIApplication app, "IPE|IPE300|OST_StructuralFraming");
        ResourceManager.Init(Autodesk.Revit.ApplicationServices.LanguageType.English_US);
        var model = new GARRONOModelClass();
        var level = new GARRONOLevelClass { Name = "First floor", AltSup = 3.5 };
        var steel = new GARRONOMaterialClass { Name = "S355", MaterialType = eMaterialType.eMaterialSteel };
        var ipe = new GARRONOSectionClass { Name = "IPE300", Class = "IPE", Standard = "IPE", Family = eSectionFamily.eLibrary };
        var beams = new[] { Point(0, 0, 3.5), Point(6, 5, 3.5) }.Select(p => Member(new GARRONOBeamClass(), ipe, level, steel, p, Point(6, 0, 3.5))).ToList();
        var endPlate = new GARRONOJointClass { InternalName = "EndPlate", Version = 3 };
        endPlate.AddParameter("Thickness", 20.0);
        endPlate.AddParameter("Bolts", 4);
        var gusset = new GARRONOJointClass { InternalName = "Gusset" };
        foreach (var joint in new[] { endPlate, gusset })
            beams.ForEach(joint.AddLink);
        foreach (object o in new object[] { level, steel, ipe, beams[0], beams[1], endPlate, gusset })
            model.AddObject(o);

        string fileName = Path.GetRandomFileName() + ".smlx";
        DateTime start = DateTime.Now.AddMinutes(-1);
        Assert.True(new Importer(true).Import(model, fileName));
        AssertImportLog(start, fileName, "Steel connection : 1");

        var connection = new FilteredElementCollector(doc).OfClass(typeof(StructuralConnectionHandler)).Cast<StructuralConnectionHandler>().Single();
        var type = (StructuralConnectionHandlerType)doc.GetElement(connection.GetTypeId());
        Assert.Equal(new Guid("2f0c8b4e-6a1d-4c3b-9e57-1d2a3b4c5d01"), type.ConnectionGuid);
        var rule = (UserAutoConstructionObject)doc.GetFilerObject(new Reference(connection));
        Assert.Equal("EndPlate", rule.NewRuleTypeRunName);
        Assert.Equal(beams.Select(x => StorageTableUtils.GetReferences(x.ID).Single().ElementId),
            rule.Drivers.Select(x => SteelElementProperties.GetReference(doc, DatabaseManager.Open(x).GetUniqueId()).ElementId));

        var exported = new GARRONOModelClass();
        Assert.True(new Exporter(false).Export(app, exported, ""));
        var written = exported.Objects.OfType<GARRONOJoint>().Single();
        Assert.Equal("EndPlate", written.InternalName);
        Assert.Equal(3, written.Version);
        Assert.Equal(new object[] { "Thickness", 20.0, "Bolts", 4 },
            Enumerable.Range(0, written.NbOfParameters).SelectMany(i => new[] { written.get_ParameterName(i), written.get_ParameterValue(i) }));
        Assert.Equal(beams.Select(x => x.ID), Enumerable.Range(0, written.NbOfLinks).Select(i => ((IGREXObject)written.get_Link(i)).ID));
    }

    // A section that no family maps is handed to the mapping dialog and gives no member until a
    // type is mapped to it, as the dialog's OK does; the member then takes that type.
    [Fact]
    public void UnmappedSectionTakesTheTypeMappedToIt()
    {
        Document doc = NewDocument(out UIApplication app, "UB|UB203x133x25|OST_StructuralFraming");
        Level.Create(doc, 0);
        var section = new GARRONOSectionClass { ID = 1, Name = "UB 203x133x25", Class = "UB", Standard = "BS", Family = eSectionFamily.eLibrary };
        var beam = Member(new GARRONOBeamClass { ID = 2 }, section, null, new GARRONOMaterialClass { Name = "S275" }, Point(0, 0, 3), Point(5, 0, 3));

        FamilyDescriptorArray unresolved = FamilyMappingUtils.Instance.ResolveDescriptors(null, new ProfileDataProvider(), doc,
            RevitLinkUtils.GetDescriptors(new IGREXObject[] { beam }));
        Assert.Equal(new[] { "UB 203x133x25" }, unresolved.Select(x => x.SectionName));

        var importer = new Importer(false);
        using (var transaction = new Transaction(doc, "import"))
        {
            transaction.Start();
            Assert.Null(importer.ImportElement(beam, app));

            FamilySymbol ub = FamilyMappingUtils.Instance.GetSymbol(doc, "UB", "UB203x133x25");
            SyncObjectType type = unresolved[0].ObjectType;
            MappingUtils.AddAppMapping("BS", "UB 203x133x25", "UB", "UB203x133x25", type);
            FamilyMappingUtils.Instance.AddType(new MappingElement(type, "BS", "UB 203x133x25", "UB", "UB203x133x25", ub.Id));

            var created = Assert.IsType<FamilyInstance>(importer.ImportElement(beam, app));
            Assert.Equal(ub.Id, created.Symbol.Id);
            AssertCurve(created, 0, 0, 3, 5, 0, 3);
            transaction.Commit();
        }
    }

    // A type serves only members of its family's category: an HEA200 column takes the column
    // family's type, while an HEA200 beam, which no framing family holds, goes to the mapping dialog.
    [Fact]
    public void SectionIsMappedOnlyToATypeOfTheMembersCategory()
    {
        Document doc = NewDocument(out UIApplication app, "HEA|HEA200|OST_StructuralColumns");
        Level.Create(doc, 0);
        var section = new GARRONOSectionClass { ID = 1, Name = "HEA200", Class = "HEA", Standard = "HEA", Family = eSectionFamily.eLibrary };
        var s235 = new GARRONOMaterialClass { Name = "S235", MaterialType = eMaterialType.eMaterialSteel };
        var beam = Member(new GARRONOBeamClass { ID = 2 }, section, null, s235, Point(0, 0, 3), Point(5, 0, 3));
        var column = Member(new GARRONOColumnClass { ID = 3 }, section, null, s235, Point(0, 0, 0), Point(0, 0, 3));

        FamilyDescriptorArray unresolved = FamilyMappingUtils.Instance.ResolveDescriptors(null, new ProfileDataProvider(), doc,
            RevitLinkUtils.GetDescriptors(new IGREXObject[] { beam, column }));
        Assert.Equal(BuiltInCategory.OST_StructuralFraming, FamilyMappingUtils.Instance.GetCategory(unresolved.Single().ObjectType));

        var importer = new Importer(false);
        using (var transaction = new Transaction(doc, "import"))
        {
            transaction.Start();
            Assert.Null(importer.ImportElement(beam, app));
            var created = Assert.IsType<FamilyInstance>(importer.ImportElement(column, app));
            Assert.Equal(FamilyMappingUtils.Instance.GetSymbol(doc, "HEA", "HEA200").Id, created.Symbol.Id);
            transaction.Commit();
        }
    }

    // What the import gives the steel object behind a beam (coating, phase, role, a hole and a cope)
    // comes back in the export after it, and so do the members' places and the turn of their
    // sections: a beam turned 30 degrees about its axis, a column facing X.
    [Fact]
    public void ExportAfterImportGivesBackFabricationDataAndSectionTurns()
    {
        NewDocument(out UIApplication app, "HEA|HEA200|OST_StructuralColumns", "IPE|IPE300|OST_StructuralFraming");
        var model = new GARRONOModelClass();
        var level = new GARRONOLevelClass { Name = "Ground", AltSup = 0 };
        var steel = new GARRONOMaterialClass { Name = "S355", MaterialType = eMaterialType.eMaterialSteel };
        var ipe = new GARRONOSectionClass { Name = "IPE300", Class = "IPE", Standard = "IPE", Family = eSectionFamily.eLibrary };
        var hea = new GARRONOSectionClass { Name = "HEA200", Class = "HEA", Standard = "HEA", Family = eSectionFamily.eLibrary };
        var beam = Member(new GARRONOBeamClass { Coating = "Galvanized", Phase = "Phase 2", Role = "Rafter" }, ipe, level, steel, Point(0, 0, 3), Point(6, 0, 3));
        Func<double, double, double, GARRONOGeometryPoint, GARRONOCoordinateSystem> system = (x, y, z, origin) => new GARRONOCoordinateSystemClass
            { Origin = origin, Xaxis = new GARRONOGeometryVectorClass { X = x, Y = y, Z = z }, Yaxis = new GARRONOGeometryVectorClass { Z = 1 } };
        var hole = new GARRONOHoleClass { Type = eHoleType.kHoleRound, Diameter = 0.022, Depth = 0.01, CoordinateSystem = system(1, 0, 0, Point(1.5, 0, 0)) };
        hole.AddLocation(Point(0, 0, 0));
        var cope = new GARRONOCopeClass { Radius = 0.01, CoordinateSystem = system(0, 1, 0, Point(0.2, 0, 0.1)) };
        beam.AddHole(hole);
        beam.AddCutOut(cope);
        var turned = Member(new GARRONOBeamClass(), ipe, level, steel, Point(0, 5, 3), Point(6, 5, 3));
        turned.Normal = new GARRONOGeometryVectorClass { Y = 0.5, Z = Math.Sqrt(3) / 2 };
        var column = Member(new GARRONOColumnClass(), hea, level, steel, Point(0, 0, 0), Point(0, 0, 3));
        column.Normal = new GARRONOGeometryVectorClass { X = 1 };
        foreach (object o in new object[] { level, steel, ipe, hea, hole, cope, beam, turned, column })
            model.AddObject(o);

        Assert.True(new Importer(false).Import(model, "members.smlx"));
        var exported = new GARRONOModelClass();
        Assert.True(new Exporter(false).Export(app, exported, ""));

        Func<IGREXLine, IGREXLine> back = x => ((object[])exported.Objects).OfType<IGREXLine>().Single(y => y.ID == x.ID);
        Action<GARRONOGeometryPoint, GARRONOGeometryPoint> samePoint = (x, y) =>
            Assert.True(new XYZ(x.X, x.Y, x.Z).IsAlmostEqualTo(new XYZ(y.X, y.Y, y.Z), 1e-6), $"expected ({x.X}, {x.Y}, {x.Z}), got ({y.X}, {y.Y}, {y.Z})");
        foreach (IGREXLine member in new IGREXLine[] { beam, turned, column })
        {
            samePoint(member.CADStart, back(member).CADStart);
            samePoint(member.CADEnd, back(member).CADEnd);
            samePoint(Point(member.Normal.X, member.Normal.Y, member.Normal.Z), Point(back(member).Normal.X, back(member).Normal.Y, back(member).Normal.Z));
        }
        var exportedBeam = back(beam);
        Assert.Equal(new[] { "Galvanized", "Phase 2", "Rafter" }, new[] { exportedBeam.Coating, exportedBeam.Phase, exportedBeam.Role });
        GARRONOHole exportedHole = exportedBeam.get_Hole(0);
        Assert.Equal(1, exportedBeam.NbOfHoles);
        Assert.Equal(0.022, exportedHole.Diameter, 9);
        samePoint(hole.CoordinateSystem.Origin, exportedHole.CoordinateSystem.Origin);
        var exportedCope = Assert.IsAssignableFrom<GARRONOCope>(exportedBeam.get_CutOut(0));
        Assert.Equal(1, exportedBeam.NbOfCutOuts);
        Assert.Equal(0.01, exportedCope.Radius, 9);
        samePoint(cope.CoordinateSystem.Origin, exportedCope.CoordinateSystem.Origin);
    }

    // The exchange ids kept in the document link the file's objects to their elements, so a
    // second import of the same file finds them all and adds nothing.
    [Fact]
    public void SecondImportOfTheSameFileAddsNothing()
    {
        Document doc = NewDocument(out _, "HEA|HEA200|OST_StructuralColumns", "IPE|IPE300|OST_StructuralFraming");
        GARRONOModel model = NewModel();
        Assert.True(new Importer(false).Import(model, "frame.smlx"));
        List<ElementId> elements = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElementIds().ToList();

        RevitCache.ClearAll();
        Assert.True(new Importer(false).Import(model, "frame.smlx"));

        Assert.Equal(elements, new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElementIds());
    }
}
