/*
 * Drives the settings dialog through its private handlers and controls by reflection, with a
 * random registry key and user folder so each run starts empty. Settings.Init reads the stored
 * values before the Load handler fills the dialog. The OK handler writes the options and folders,
 * and a second Init reads them back. The test then checks the registry and the family index, and
 * the finally block deletes the key and restores both static values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;
using Settings = Autodesk.AdvanceSteelLink.Application.Settings;

public class SettingsTests
{
    /// <summary>
    /// GetField returns null for an unknown name, and the GetValue call then throws, so a renamed
    /// control fails the test at once.
    /// </summary>
    static T Control<T>(SettingsDlg dlg, string name) =>
        (T)typeof(SettingsDlg).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);

    /// <summary>
    /// Handlers get the dialog itself as sender and EventArgs.Empty, as a WinForms event would pass
    /// them.
    /// </summary>
    static void Handle(SettingsDlg dlg, string handler) =>
        typeof(SettingsDlg).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { dlg, EventArgs.Empty });

    // The dialog shows what the last start stored; OK stores the options and the folders under
    // the user's registry key, drops the folders taken out of the list, and indexes the folders
    // into the index file of the user folder.
    [Fact]
    public void SettingsDialogStoresOptionsAndFoldersAndIndexesTheFolders()
    {
        // Original values are kept so the finally block can put them back for later tests.
        string key = HardcodedValues.RegSettings, userFolder = HardcodedValues.ReportLog;
        HardcodedValues.RegSettings = @"Software\SteelLinkTests" + Path.GetRandomFileName();
        HardcodedValues.ReportLog = Path.DirectorySeparatorChar + Path.GetRandomFileName();
        string families = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        // The type catalog sits next to the family file and lists HEA200, the type the index
        // lookup must find.
        File.WriteAllText(Path.Combine(families, "HEA.rfa"), "<Family Name='HEA'><Type Name='HEA200'/></Family>");
        File.WriteAllText(Path.Combine(families, "HEA.txt"), ",h##LENGTH##MILLIMETERS\nHEA200,190\n");
        try
        {
            var controlled = new UIControlledApplication(new RevitApplication()).ControlledApplication;
            // Init has to succeed before the dialog is built, since the Load handler reads
            // Settings.
            Assert.True(Settings.Init(controlled));
            ResourceManager.Init(LanguageType.English_US);
            using (var dlg = new SettingsDlg())
            {
                Handle(dlg, "SettingsDlg_Load");
                // Export grids is unticked because the fresh registry key holds no stored value.
                Assert.False(Control<CheckBox>(dlg, "ExportGrids_checkBox").Checked);
                Assert.Equal(Settings.Directories, Control<ListBox>(dlg, "Paths_listBox").Items.Cast<string>());
                Control<CheckBox>(dlg, "ExportGrids_checkBox").Checked = true;
                Control<CheckBox>(dlg, "DisableJoin_checkBox").Checked = false;
                // Clearing the list before adding one folder makes the earlier folders the ones OK
                // has to drop.
                Control<ListBox>(dlg, "Paths_listBox").Items.Clear();
                Control<ListBox>(dlg, "Paths_listBox").Items.Add(families);
                Handle(dlg, "Ok_Button_Click");
            }

            // A second Init rereads the registry, so the asserts below check what OK stored, not
            // the cached values.
            Assert.True(Settings.Init(controlled));
            Assert.True(Settings.ExportGrids);
            Assert.False(Settings.DisableJoin);
            Assert.Equal(new[] { families }, Settings.Directories);
            // Only one folder is stored now, so no value may remain under the name ending in 1.
            using (var settings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings))
                Assert.Null(settings.GetValue(HardcodedValues.RegPathToRfa + "1"));
            var index = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath()).Repository;
            Assert.True(File.Exists(index.GetIndexFileName()));
            Assert.NotEmpty(index.Find("HEA", "HEA200"));
        }
        finally
        {
            // Passing false means no exception is thrown if OK never created the key.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(HardcodedValues.RegSettings, false);
            HardcodedValues.RegSettings = key;
            HardcodedValues.ReportLog = userFolder;
        }
    }
}
