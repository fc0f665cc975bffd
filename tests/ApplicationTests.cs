using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.Revit.ApplicationServices;
using Xunit;

public class ApplicationTests
{
    internal static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    // The import takes the objects lowest priority first, in the order read for equal priorities:
    // members, then footings, grids, bolts, welds and joints last; an empty queue gives null.
    [Fact]
    public void ImportQueueTakesMembersFirstAndJointsLast()
    {
        var joint = new GARRONOJointClass { ID = 1 };
        var weld = new GARRONOWeldClass { ID = 2 };
        var firstBeam = new GARRONOBeamClass { ID = 3 };
        var bolts = new GARRONOBoltPatternClass { ID = 4 };
        var secondBeam = new GARRONOBeamClass { ID = 5 };
        var footing = new GARRONOFootingCClass { ID = 6 };

        var queue = new PriorityQueue<double, IGREXObject>();
        var evaluator = new GARRONOObjectEvaluator();
        foreach (IGREXObject item in new IGREXObject[] { joint, weld, firstBeam, bolts, secondBeam, footing })
            queue.Enqueue(item, evaluator);

        var order = new List<int>();
        while (queue.HasItems)
            order.Add(queue.Dequeue().ID);

        Assert.Equal(new[] { 3, 5, 6, 4, 2, 1 }, order);
        Assert.Null(queue.Dequeue());
    }

    // Settings indexes each folder into the index file of the user folder; the file is read back
    // by the next service, and Update forgets the files of a folder no longer listed.
    [Fact]
    public void FamilyIndexFindsTypesOfIndexedFoldersOnly()
    {
        string userFolder = NewFolder(), kept = NewFolder(), dropped = NewFolder();
        Directory.CreateDirectory(Path.Combine(kept, "Steel"));
        File.WriteAllText(Path.Combine(kept, "Steel", "HEA.rfa"), "family");
        File.WriteAllText(Path.Combine(kept, "Steel", "HEA.txt"), ",h##LENGTH##MILLIMETERS\nHEA200,190\n\"HEA300\",290\n");
        File.WriteAllText(Path.Combine(dropped, "IPE.rfa"), "family");

        var service = new Service(userFolder);
        int started = 0, ended = 0;
        service.ProgressStarted += (s, e) => started++;
        service.ProgressEnded += (s, e) => ended++;
        service.IndexDirectory(kept, SearchOption.AllDirectories);
        service.IndexDirectory(dropped, SearchOption.AllDirectories);
        service.Update(new List<string> { kept });

        Assert.Equal(2, started);
        Assert.Equal(2, ended);
        var reread = new Service(userFolder);
        Assert.True(File.Exists(reread.Repository.GetIndexFileName()));
        Assert.Equal(Path.Combine(kept, "Steel", "HEA.rfa"), reread.Repository.Find("HEA", "HEA300").Single().Path);
        Assert.Empty(reread.Repository.Find("HEA", "HEA400"));
        Assert.Empty(reread.Repository.Find("IPE", "IPE200"));
    }

    // The texts and images of the dialogs come from the embedded resources, read back under Mono
    // as the add-in reads them: strings by key, icons and bitmaps as objects.
    [Fact]
    public void ResourcesGiveTextsAndImagesByKey()
    {
        ResourceManager.Init(LanguageType.English_US);

        Assert.Equal("OK", ResourceManager.GetString("R131"));
        Assert.Equal(string.Empty, ResourceManager.GetString("R999"));
        Assert.NotNull(ResourceManager.GetObject<Icon>("astsectype1").ToBitmap());
        Assert.NotNull(ResourceManager.GetObject<Bitmap>("24"));
        Assert.Null(ResourceManager.GetObject<Bitmap>("R131"));
    }
}
