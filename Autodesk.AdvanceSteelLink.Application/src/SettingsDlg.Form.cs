/*
 * Loads the stored link settings into the checkboxes and folder list, lets the user add, replace
 * or remove folders through a folder browser, and on OK writes everything back to Settings and
 * indexes every listed folder. The Load handler builds a Service for the per-user application path
 * only to learn whether its index file exists, and shows the warning panel when it does not.
 * Indexing reports through ProgressStarted and ProgressEnded, whose handlers show and hide the
 * marquee bar and its label, both hidden by the constructor until then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application
{
  public partial class SettingsDlg : Form
  {
    /// <summary>
    /// The localized texts must be set after InitializeComponent, because that call creates the
    /// controls and would also overwrite any text set before it with the designer defaults.
    /// </summary>
    public SettingsDlg()
    {
      InitializeComponent();

      Text = ResourceManager.GetString("R124");
      Add_Path_button.Text = ResourceManager.GetString("R165");
      Edit_Path_button.Text = ResourceManager.GetString("R166");
      Remove_Path_button.Text = ResourceManager.GetString("R167");
      DisableJoin_checkBox.Text = ResourceManager.GetString("R169");
      ViewBasedExport_checkBox.Text = ResourceManager.GetString("R170");
      ExportGrids_checkBox.Text = ResourceManager.GetString("R171");
      IgnoreCutbacks_checkBox.Text= ResourceManager.GetString("R220");
      lbIndex.Text = ResourceManager.GetString("R175");
      Ok_Button.Text = ResourceManager.GetString("R131");
      Cancel_Button.Text = ResourceManager.GetString("R130");
      Missing_Index_label.Text = ResourceManager.GetString("S129");
      Icon = ResourceManager.GetObject<Icon>("AsAcExtRvt");
      // PictureBox.Image takes an Image, so the icon resource is converted to a bitmap first.
      pictureBox1.Image = ResourceManager.GetObject<Icon>("astsectype1").ToBitmap();
      progressBar1.Visible = false;
      lbIndex.Visible = false;
    }

    private void SettingsDlg_Load(object sender, EventArgs e)
    {
      DisableJoin_checkBox.Checked = Settings.DisableJoin;
      ViewBasedExport_checkBox.Checked = Settings.ViewBasedExport;
      ExportGrids_checkBox.Checked = Settings.ExportGrids;
      IgnoreCutbacks_checkBox.Checked = Settings.IgnoreBeamCutbacksOnExport;
      // Folders appear in the same order as stored, and Ok_Button_Click later saves them back in
      // list order.
      Paths_listBox.Items.AddRange(Settings.Directories.ToArray());

      var serviceFileName = RevitLinkUtils.GetOrCreateUserApplicationPath();
      
      Service service = new Service(serviceFileName);
      // The panel is hidden when the index file is present; when it is missing, the user is
      // invited to press OK, which runs the indexing below.
      bool fileExists = System.IO.File.Exists(service.Repository.GetIndexFileName());
      Missing_Index_panel.Visible = !fileExists;
    }

    private void Ok_Button_Click(object sender, EventArgs e)
    {
      // Every item in the list box was added as a folder path string by this dialog, so the cast
      // keeps each one.
      var directories = new List<string>();
      foreach (var item in Paths_listBox.Items)
      {
        directories.Add(item as string);
      }

      Settings.IgnoreBeamCutbacksOnExport = IgnoreCutbacks_checkBox.Checked;
      Settings.DisableJoin = DisableJoin_checkBox.Checked;
      Settings.ViewBasedExport = ViewBasedExport_checkBox.Checked;
      Settings.ExportGrids = ExportGrids_checkBox.Checked;
      // All settings are assigned before indexing begins, so they are already stored even if
      // indexing fails.
      Settings.Directories = directories;

      // Indexing files. 

      Service service = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
      
      // The handlers are attached before the first IndexDirectory call so that the first progress
      // start is not missed.
      service.ProgressStarted += Service_ProgressStarted;
      service.ProgressEnded += Service_ProgressEnded;
      // Each folder is indexed together with all its subfolders, and only after the loop is Update
      // given the whole list.
      foreach (var path in directories)
      {
        service.IndexDirectory(path, SearchOption.AllDirectories);
      }

      service.Update(directories);
    }

    private void Service_ProgressStarted(object sender, EventArgs e)
    {
      lbIndex.Visible = true;
      // Marquee style with a non-zero speed animates the bar without a known total.
      progressBar1.Style = ProgressBarStyle.Marquee;
      progressBar1.MarqueeAnimationSpeed = 30;
      progressBar1.Show();
    }

    private void Service_ProgressEnded(object sender, EventArgs e)
    {
      // Speed 0 stops the marquee animation before the bar is hidden.
      progressBar1.Style = ProgressBarStyle.Continuous;
      progressBar1.MarqueeAnimationSpeed = 0;
      progressBar1.Hide();
      // Make the label to be hidden(indexing is finished).
      lbIndex.Visible = false;
    }

    /// <summary>
    /// Returns an empty string when the user cancels, which the add and edit handlers treat as no
    /// change.
    /// </summary>
    private string BrowseForRfaDir()
    {
      System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();
      folderDlg.Description = ResourceManager.GetString("R117");
      folderDlg.ShowNewFolderButton = false;
      folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;

      if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        return folderDlg.SelectedPath;
      return String.Empty;
    }

    private void Add_Path_button_Click(object sender, EventArgs e)
    {
      var dir = BrowseForRfaDir();
      if (!string.IsNullOrEmpty(dir))
        Paths_listBox.Items.Add(dir);
    }

    /// <summary>
    /// Without a selection there is nothing to replace; otherwise the new folder takes the old
    /// one's place in the list.
    /// </summary>
    private void Edit_Path_button_Click(object sender, EventArgs e)
    {
      int index = Paths_listBox.SelectedIndex;
      if (index < 0)
        return;

      var dir = BrowseForRfaDir();
      if (!string.IsNullOrEmpty(dir))
        Paths_listBox.Items[index] = dir;
    }

    private void Remove_Path_button_Click(object sender, EventArgs e)
    {
      int index = Paths_listBox.SelectedIndex;
      if (index < 0)
        return;

      Paths_listBox.Items.RemoveAt(index);
    }

    private void HelpButton_Click(object sender, EventArgs e)
    {
      RevitLinkUtils.ShowHelp(this);
    }
  }
}
