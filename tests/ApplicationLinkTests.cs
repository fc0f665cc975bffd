// The add-in (Autodesk.AdvanceSteelLink.Application) as the jobs join it: the link objects built for each exchange kind, the values every
// member keeps, the resolution of sections to family types.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Objects.Loads;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Xunit;
using static ApplicationTests;
using static ImportTests;

public class ApplicationLinkTests
{
    // A rectangle of 4 by 3 in the plane of the normal (z up, or x and z for a wall).
    internal static T Surface<T>(T surface, XYZ normal) where T : IGREXSurface
    {
        bool vertical = normal.Z == 0;
        foreach (var p in new[] { new XYZ(0, 0, 0), new XYZ(4, 0, 0), new XYZ(4, vertical ? 0 : 3, vertical ? 3 : 0), new XYZ(0, vertical ? 0 : 3, vertical ? 3 : 0) })
        {
            surface.AddPoint(Point(p.X, p.Y, p.Z));
            surface.AddBulge(0);
        }
        surface.Normal = new GARRONOGeometryVectorClass { X = normal.X, Y = normal.Y, Z = normal.Z };
        surface.Thickness = 0.2;
        if (surface is IGREXWall wall)
        {
            wall.CADStartPoint = Point(0, 0, 0);
            wall.CADEndPoint = Point(4, 0, 0);
            wall.AxeOrigin = Point(2, -1, 0);
            wall.AxeDirection = new GARRONOGeometryVectorClass { Z = 1 };
        }
        return surface;
    }

    // The import builds, for each kind of exchange object, the link object that creates its
    // element; parts that belong to another object give none, and an object already imported into
    // the document gives none unless asked for again (sync).
    [Fact]
    public void FactoryBuildsTheLinkObjectOfEachExchangeKind()
    {
        Document doc = NewDocument(out _);

        var flatWall = Surface(new GARRONOWallClass { ID = 11 }, new XYZ(0, 1, 0));
        var roundWall = Surface(new GARRONOWallClass { ID = 12, CylinderRadius = 2.0 }, new XYZ(0, 1, 0));
        Assert.Equal("RevitPolygonalWall", RevitFactoryObject.GetObject(flatWall).GetType().Name);
        Assert.Equal("RevitCylindricalWall", RevitFactoryObject.GetObject(roundWall).GetType().Name);
        Assert.IsType<RevitSlab>(RevitFactoryObject.GetObject(Surface(new GARRONOSlabClass { ID = 13 }, new XYZ(0, 0, 1))));
        Assert.IsType<RevitFootingI>(RevitFactoryObject.GetObject(new GARRONOFootingIClass { ID = 14, Origin = Point(0, 0, 0) }));
        Assert.Null(RevitFactoryObject.GetObject(new GARRONOPlateFoldClass { ID = 15 }));
        Assert.Null(RevitFactoryObject.GetObject(new GARRONOLevelClass { ID = 16, Name = "L1" }));

        var loads = new[] { 1, 2, 4 }.Select(n =>
        {
            var load = new GARRONOLoadClass { ID = 20 + n };
            for (int i = 0; i < n; i++)
                load.AddPoint(Point(i, i * i, 0));
            return RevitFactoryObject.GetObject(load);
        }).ToList();
        Assert.IsType<RevitPointLoad>(loads[0]);
        Assert.IsType<RevitLineLoad>(loads[1]);
        Assert.IsType<RevitAreaLoad>(loads[2]);

        var joint = new GARRONOJointClass { ID = 30, InternalName = "Base plate" };
        joint.StringParameter["CreatedObjects"] = "31,32";
        var revitJoint = Assert.IsType<RevitJoint>(RevitFactoryObject.GetObject(joint, false));
        Assert.Equal("Base plate", revitJoint.InternalName);
        Assert.Equal(new[] { 31, 32 }, revitJoint.CreatedObjectsIds);

        Grid grid = Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)));
        StorageTableUtils.Insert(grid, new GARRONOGridClass { ID = 40 });
        var imported = Surface(new GARRONOSlabClass { ID = 40 }, new XYZ(0, 0, 1));
        Assert.Null(RevitFactoryObject.GetObject(imported));
        Assert.NotNull(RevitFactoryObject.GetObject(imported, false));
    }

    // A member keeps its level, material, coating, phase, note and role from the exchange model
    // through the link object and back to the exchange object written for the export.
    [Fact]
    public void MemberKeepsItsCommonValuesBothWays()
    {
        NewDocument(out _);
        var level = new GARRONOLevelClass { Name = "Level 2", AltSup = 3.5 };
        var material = new GARRONOMaterialClass { Name = "S355" };
        RevitLevels.SetFromALDENOR(new IGREXObject[] { level });
        RevitMaterials.SetFromALDENOR(new IGREXObject[] { material });

        var footing = new GARRONOFootingIClass { ID = 5, Level = level, Material = material, Origin = Point(1, 2, 3.5),
            Coating = "Galvanized", Phase = "New Construction", PostIt = "checked", Role = "Footing" };
        footing.put_Volume(1.0, 1.2, 0.5);

        RevitObject revitObject = RevitFactoryObject.GetObject(footing);
        Assert.Equal("Level 2", revitObject.LevelId);
        Assert.Equal("S355", revitObject.MaterialId);

        var exported = (IGREXMember)revitObject.GetALDENORObject(new GARRONOModelClass());
        Assert.Same(level, exported.Level);
        Assert.Same(material, exported.Material);
        Assert.Equal("Galvanized", exported.Coating);
        Assert.Equal("New Construction", exported.Phase);
        Assert.Equal("checked", exported.PostIt);
        Assert.Equal("Footing", exported.Role);
    }

    // Before an import, each section is matched to a family type: through a mapping saved by
    // the mapping dialog, or by its standard and name in the document or in the indexed family
    // files (the type is then loaded). Concrete sections are made from templates; the rest are
    // handed to the mapping dialog.
    [Fact]
    public void SectionsResolveThroughMappingDocumentAndIndex()
    {
        Document doc = NewDocument(out _);
        string userFolder = NewFolder(), library = NewFolder();
        File.WriteAllText(Path.Combine(library, "HEA.rfa"),
            "<Family Name='HEA' Category='OST_StructuralFraming'><Type Name='HEA200'/><Type Name='HEA300'/></Family>");
        File.WriteAllText(Path.Combine(library, "HEA.txt"), ",h##LENGTH##MILLIMETERS\nHEA200,190\nHEA300,290\n");
        var service = new Service(userFolder);
        service.IndexDirectory(library, SearchOption.AllDirectories);
        MappingUtils.AddAppMapping("EURO", "HE 300 A", "HEA", "HEA300", SyncObjectType.Beam);

        var descriptors = new FamilyDescriptorArray();
        descriptors.Add(new FamilyDescriptor("HEA200", "HEA", "HEA", SyncObjectType.Beam, false));
        descriptors.Add(new FamilyDescriptor("HE 300 A", "HEA", "EURO", SyncObjectType.Beam, false));
        descriptors.Add(new FamilyDescriptor("UB 203", "UB", "BS", SyncObjectType.Beam, false));
        descriptors.Add(new FamilyDescriptor("R 30x60", "R", "Concrete", SyncObjectType.Beam, true));

        FamilyDescriptorArray unresolved = FamilyMappingUtils.Instance.ResolveDescriptors(service, new ProfileDataProvider(), doc, descriptors);

        Assert.Equal(new[] { "UB 203" }, unresolved.Select(x => x.SectionName));
        var hea200 = FamilyMappingUtils.Instance.GetSymbol(doc, "HEA", "HEA200");
        var hea300 = FamilyMappingUtils.Instance.GetSymbol(doc, "HEA", "HEA300");
        Assert.Equal(hea200.Id, FamilyMappingUtils.Instance.GetSymbolId("HEA", "HEA200", SyncObjectType.Beam));
        Assert.Equal(hea300.Id, FamilyMappingUtils.Instance.GetSymbolId("EURO", "HE 300 A", SyncObjectType.Beam));
        Assert.Equal(ElementId.InvalidElementId, FamilyMappingUtils.Instance.GetSymbolId("HEA", "HEA200", SyncObjectType.Column));
        FamilyMappingUtils.Instance.GetFamiliesAndSymbols(SyncObjectType.Beam, out List<string> families, out List<string> symbols);
        Assert.Contains("HEA", families);
        Assert.Equal(new[] { "HEA200", "HEA300" }, FamilyMappingUtils.Instance.GetSymbols(SyncObjectType.Beam, "HEA").OrderBy(x => x));
    }
}
