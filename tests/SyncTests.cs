// The Synchronize command as the program joins it (the host link, the manager, the idle
// handler), with the window's calls made in the order the window makes them: the window is WPF
// and does not run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ADVANCEEXCHANGEMODELLib21;
using AdvanceSyncALDENORLib21;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Synchronization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Xunit;
using static ImportTests;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

public class SyncTests
{
    static GARRONOBeam Beam(int id, GARRONOLevel level, GARRONOMaterial material, IGREXSection section, double y)
    {
        return new GARRONOBeamClass { ID = id, Level = level, Material = material, SectionStart = section, SectionEnd = section,
            CADStart = Point(0, y, 3), CADEnd = Point(5, y, 3), Normal = new GARRONOGeometryVectorClass { Z = 1 }, ReferenceAxis = eReferenceAxis.eMiddleRow_Center };
    }

    static object Field(SyncCommand command, string name)
    {
        return typeof(SyncCommand).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
    }

    static FamilyInstance BeamOf(Document doc, int exchangeId)
    {
        return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
            .SingleOrDefault(x => StorageTableUtils.GetReferences(exchangeId).Any(r => r.ElementId == x.Id));
    }

    // The window's fill (FillGridData): types, attributes, each type's attributes, the elements
    // and both formatted values of each attribute (not the bitmaps: they come from native
    // resources); the elements by id.
    static Dictionary<int, TALLAVANSyncALDENORElement> Fill(IGRTCSyncALDENORManager manager, out Dictionary<string, string> runNames)
    {
        manager.getAllTypesData(out Array types, out Array typesDisplayed);
        Assert.Equal(types.Length, typesDisplayed.Length);
        manager.getAllAttributesData(out Array internalNames, out Array attributeRunNames, out Array hasBitmap);
        foreach (object type in types)
            manager.getConfigDataFor((string)type, out Array knownAttributes);
        runNames = internalNames.Cast<string>().Zip(attributeRunNames.Cast<string>(), (i, r) => new { i, r }).ToDictionary(x => x.i, x => x.r);
        var elements = manager.getElementsFor(attributeRunNames);
        foreach (TALLAVANSyncALDENORElement element in elements)
        {
            foreach (string runName in attributeRunNames)
            {
                manager.getFormattedAttributeValue(runName, eAttributeSource.eFromHostApp, element, FormatFor.ffGrid);
                manager.getFormattedAttributeValue(runName, eAttributeSource.eFromFile, element, FormatFor.ffGrid);
            }
        }
        return elements.ToDictionary(x => x.ElementID.ObjectID);
    }

    // A document filled by the import; an exchange file where one beam moved, one changed its
    // section, one is new and one is gone. The manager compares them with the statuses the
    // window shows; the changes ticked and applied reach the document on the next idle time, and
    // the comparison then finds no difference.
    [Fact]
    public void SynchronizeAppliesTheChangesOfTheExchangeFileToTheDocument()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        var uiApp = new UIApplication(new RevitApplication());
        Document doc = uiApp.Application.NewProjectDocument(string.Empty);
        ResourceManager.Init(LanguageType.English_US);
        RevitLinkUtils.InitApplication(uiApp, true);
        string familyFile = Path.Combine(folder, "IPE.rfa");
        File.WriteAllText(familyFile, "<Family Name='IPE' Category='OST_StructuralFraming' MaterialType='Steel'><Type Name='IPE200'/><Type Name='IPE240'/></Family>");
        doc.LoadFamily(familyFile, out _);

        var model = new GARRONOModelClass();
        var level = new GARRONOLevelClass { ID = 1, Name = "Level 1", AltSup = 3 };
        var steel = new GARRONOMaterialClass { ID = 2, Name = "S235", MaterialType = eMaterialType.eMT_Steel };
        var ipe200 = new GARRONOSectionClass { ID = 3, Name = "IPE200", Class = "IPE", Standard = "IPE", Family = eSectionFamily.eLibrary };
        var ipe240 = new GARRONOSectionClass { ID = 4, Name = "IPE240", Class = "IPE", Standard = "IPE", Family = eSectionFamily.eLibrary };
        var plate = new GARRONOPlateClass { ID = 14, Level = level, Material = steel, Thickness = 0.02, Normal = new GARRONOGeometryVectorClass { Z = 1 } };
        foreach (var p in new[] { Point(-0.2, -0.2, 0), Point(0.2, -0.2, 0), Point(0.2, 0.2, 0), Point(-0.2, 0.2, 0) })
        {
            plate.AddPoint(p);
            plate.AddBulge(0);
        }
        foreach (object item in new object[] { level, steel, ipe200, ipe240, Beam(10, level, steel, ipe200, 0), Beam(11, level, steel, ipe200, 4), Beam(12, level, steel, ipe200, 8), plate })
            model.AddObject(item);
        string file = Path.Combine(folder, "model.smlx");
        model.SaveToFile(file);
        RevitCache.ClearAll(); // as the import command does
        Assert.True(new Importer(false).Import(model, file));
        ElementId deletedId = BeamOf(doc, 12).Id;

        // Under Mono the host's main window handle is zero: the command builds the host model and
        // sets the manager up, but opens no window and attaches no idle handler; the window's
        // calls and the host's idle time are made here.
        var command = new SyncCommand();
        string message = "";
        Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
        var manager = (IGRTCSyncALDENORManager)Field(command, "_syncManager");

        GARRONOModel changed = new GARRONOModel();
        changed.LoadFromFile(file);
        var moved = (IGREXBeam)changed.GetObjectFromId(10);
        moved.CADStart = Point(0, 1, 3);
        moved.CADEnd = Point(5, 1, 3);
        ((IGREXBeam)changed.GetObjectFromId(11)).SectionStart = (IGREXSection)changed.GetObjectFromId(4);
        ((IGREXBeam)changed.GetObjectFromId(11)).SectionEnd = (IGREXSection)changed.GetObjectFromId(4);
        changed.AddObject(Beam(13, (GARRONOLevel)changed.GetObjectFromId(1), (GARRONOMaterial)changed.GetObjectFromId(2), (IGREXSection)changed.GetObjectFromId(3), 12));
        var kept = new GARRONOModel();
        foreach (IGREXObject item in changed.Objects)
            if (item.ID != 12)
                kept.AddObject(item);
        string changedFile = Path.Combine(folder, "changed.smlx");
        kept.SaveToFile(changedFile);

        // Load (btnLoad): the file, init, the accepted attributes of an earlier run, the grid.
        manager.setALDENORFilePath(changedFile);
        Assert.Equal(ManagerState.msOk, manager.init(false, true));
        manager.restoreSettingsOnLoad();
        var elements = Fill(manager, out Dictionary<string, string> runNames);

        Assert.Equal(new[] { 10, 11, 12, 13, 14 }, elements.Keys.OrderBy(x => x));
        Assert.Equal(eElementStatus.esModified, elements[10].ElementStatus);
        Assert.Equal(eAttributeStatus.attModified, elements[10][runNames["Position"]]);
        Assert.Equal(eAttributeStatus.attIdentical, elements[10][runNames["Type"]]);
        Assert.Equal(eElementStatus.esModified, elements[11].ElementStatus);
        Assert.Equal(eAttributeStatus.attModified, elements[11][runNames["Type"]]);
        Assert.Equal(eAttributeStatus.attIdentical, elements[11][runNames["Position"]]);
        Assert.Equal(eElementStatus.esFileOnly, elements[13].ElementStatus);
        Assert.Equal(eElementStatus.esHostAppOnly, elements[12].ElementStatus);
        // the plate's corners (±0.2 m) read in the document's millimetres on both sides
        foreach (eAttributeSource source in new[] { eAttributeSource.eFromHostApp, eAttributeSource.eFromFile })
            Assert.Equal("-200,-200,0-->-200,200,0-->200,-200,0-->200,200,0", manager.getFormattedAttributeValue(runNames["Position"], source, elements[14], FormatFor.ffGrid));

        // Apply (btnApply): the ticked cells become accepted; a ticked row ticks all its cells.
        elements[10][runNames["Position"]] = eAttributeStatus.attAccepted;
        elements[11][runNames["Type"]] = eAttributeStatus.attAccepted;
        foreach (string runName in runNames.Values)
        {
            elements[12][runName] = eAttributeStatus.attAccepted;
            elements[13][runName] = eAttributeStatus.attAccepted;
        }
        manager.applyChanges();
        MethodInfo onIdling = typeof(SyncCommand).GetMethod("OnIdling", BindingFlags.NonPublic | BindingFlags.Instance);
        onIdling.Invoke(command, new object[] { uiApp, new IdlingEventArgs() });

        var curve = (LocationCurve)BeamOf(doc, 10).Location;
        Assert.True(curve.Curve.GetEndPoint(0).IsAlmostEqualTo(new XYZ(0, 1, 3).MeterToFeet()));
        Assert.True(curve.Curve.GetEndPoint(1).IsAlmostEqualTo(new XYZ(5, 1, 3).MeterToFeet()));
        Assert.Equal("IPE240", BeamOf(doc, 11).Symbol.Name);
        Assert.Equal("IPE200", BeamOf(doc, 13).Symbol.Name);
        Assert.Null(doc.GetElement(deletedId));

        // Refresh (btnRefresh, used from the host): the host rebuilds its model on its next idle
        // time and updates the window, which compares again (Update): no difference is left.
        Assert.True(manager.isUsedFromRevit());
        manager.RefreshHostAppModel();
        onIdling.Invoke(command, new object[] { uiApp, new IdlingEventArgs() });
        Assert.Equal(ManagerState.msOk, manager.init(false, false));
        elements = Fill(manager, out runNames);
        Assert.Equal(new[] { 10, 11, 13, 14 }, elements.Keys.OrderBy(x => x));
        Assert.All(elements.Values, x => Assert.Equal(eElementStatus.esIdentical, x.ElementStatus));
    }
}
