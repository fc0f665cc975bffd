/*
 * Shows a modal dialog where the user picks an import format and a country library, then exposes
 * the choice through getter methods once the dialog has closed. The OK handler turns the radio
 * buttons and the format combo into a format value plus a version number, and saves the country
 * choice to the shared Settings. While the dialog is open, a timer animates a picture box by
 * cycling numbered images. Callers should read the getters only after the dialog closes, because
 * the values are set only when OK is clicked.
 */
#region Using directives
using System;
using System.Text;
using System.Windows.Forms;
using Autodesk.AdvanceSteelLink.Application.Objects;
using System.Drawing;
using Autodesk.AdvanceSteelLink.Application.Utils;
#endregion


namespace Autodesk.AdvanceSteelLink.Application
{
    public class ImportDlg : System.Windows.Forms.Form
    {
        System.Windows.Forms.GroupBox FileFormatGroup;
        System.Windows.Forms.ComboBox OtherFormatsCombo;
        Button ProceedButton;
        Button CancelButton;
        bool bAutomaticLaunch = true;
        private RadioButton OtherFormats;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Holds 3 from the constructor; only the OK handler changes it, to 2 or 3, and it keeps
        /// its earlier value for kCIS2.
        /// </summary>
        private int exportSDNFVersion;
        private Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat exportFileFormat;
        private PictureBox pictureBox1;
        private RadioButton AdvanceImport;
        private Label CountryLabel;
        private ComboBox CountryCombo;
        private PictureBox pictureBox2;

        #region Object Designer Properties
        Timer _timer = new Timer();
        /// <summary>
        /// Number of the frame shown in pictureBox2; it starts at 1 because the Shown handler loads
        /// image "1" directly.
        /// </summary>
        int _counter = 1;
        #endregion //End: Object Designer Properties

        public ImportDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            //
            // Initialize some settings
            //
            InitializeControls();
            // Stays kUnknown when the dialog is closed by Cancel or Escape, since only
            // ProceedButton_Click sets it.
            exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kUnknown;
            exportSDNFVersion = 3;
        }

        public Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat GetExportFileFormat()
        {
            return exportFileFormat;
        }

        public int GetSDNFExportVersion()
        {
            return exportSDNFVersion;
        }

        public bool GetAutomaticLaunch()
        {
            return bAutomaticLaunch;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.FileFormatGroup = new System.Windows.Forms.GroupBox();
            this.CountryLabel = new System.Windows.Forms.Label();
            this.CountryCombo = new System.Windows.Forms.ComboBox();
            this.AdvanceImport = new System.Windows.Forms.RadioButton();
            this.OtherFormatsCombo = new System.Windows.Forms.ComboBox();
            this.OtherFormats = new System.Windows.Forms.RadioButton();
            this.ProceedButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.FileFormatGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // FileFormatGroup
            // 
            this.FileFormatGroup.AccessibleName = "";
            this.FileFormatGroup.Controls.Add(this.CountryLabel);
            this.FileFormatGroup.Controls.Add(this.CountryCombo);
            this.FileFormatGroup.Controls.Add(this.AdvanceImport);
            this.FileFormatGroup.Controls.Add(this.OtherFormatsCombo);
            this.FileFormatGroup.Controls.Add(this.OtherFormats);
            this.FileFormatGroup.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FileFormatGroup.Location = new System.Drawing.Point(255, 80);
            this.FileFormatGroup.Name = "FileFormatGroup";
            this.FileFormatGroup.Size = new System.Drawing.Size(368, 107);
            this.FileFormatGroup.TabIndex = 3;
            this.FileFormatGroup.TabStop = false;
            this.FileFormatGroup.Text = "Import file format";
            // 
            // CountryLabel
            //
            this.CountryLabel.AutoSize = true;
            this.CountryLabel.Location = new System.Drawing.Point(30, 79);
            this.CountryLabel.Name = "CountryLabel";
            this.CountryLabel.Size = new System.Drawing.Size(73, 13);
            this.CountryLabel.TabIndex = 14;
            this.CountryLabel.Text = "Country library";
            // 
            // CountryCombo
            // 
            this.CountryCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CountryCombo.DropDownWidth = 152;
            this.CountryCombo.Location = new System.Drawing.Point(177, 78);
            this.CountryCombo.Name = "CountryCombo";
            this.CountryCombo.Size = new System.Drawing.Size(168, 21);
            this.CountryCombo.TabIndex = 13;
            // 
            // AdvanceImport
            // 
            this.AdvanceImport.Checked = true;
            this.AdvanceImport.Location = new System.Drawing.Point(16, 18);
            this.AdvanceImport.Name = "AdvanceImport";
            this.AdvanceImport.Size = new System.Drawing.Size(256, 24);
            this.AdvanceImport.TabIndex = 12;
            this.AdvanceImport.TabStop = true;
            this.AdvanceImport.Text = "Advance import";
            this.AdvanceImport.CheckedChanged += new System.EventHandler(this.GTCformat_Click);
            // 
            // OtherFormatsCombo
            // 
            this.OtherFormatsCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OtherFormatsCombo.DropDownWidth = 152;
            this.OtherFormatsCombo.Enabled = false;
            this.OtherFormatsCombo.Location = new System.Drawing.Point(177, 47);
            this.OtherFormatsCombo.Name = "OtherFormatsCombo";
            this.OtherFormatsCombo.Size = new System.Drawing.Size(168, 21);
            this.OtherFormatsCombo.TabIndex = 7;
            this.OtherFormatsCombo.SelectedIndexChanged += new System.EventHandler(this.ComboOtherFormats_SelectionChanged);
            // 
            // OtherFormats
            // 
            this.OtherFormats.Location = new System.Drawing.Point(16, 47);
            this.OtherFormats.Name = "OtherFormats";
            this.OtherFormats.Size = new System.Drawing.Size(91, 24);
            this.OtherFormats.TabIndex = 6;
            this.OtherFormats.Text = "Other formats";
            this.OtherFormats.CheckedChanged += new System.EventHandler(this.RadioSDNF_CheckedChanged);
            // 
            // ProceedButton
            // 
            this.ProceedButton.Location = new System.Drawing.Point(447, 263);
            this.ProceedButton.Name = "ProceedButton";
            this.ProceedButton.Size = new System.Drawing.Size(85, 24);
            this.ProceedButton.TabIndex = 0;
            this.ProceedButton.Text = "OK";
            this.ProceedButton.Click += new System.EventHandler(this.ProceedButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(538, 263);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(85, 24);
            this.CancelButton.TabIndex = 9;
            this.CancelButton.Text = "Cancel";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = Cursors.Hand;
            this.pictureBox1.Location = new System.Drawing.Point(256, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(367, 68);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox2.Location = new System.Drawing.Point(1, 6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(250, 281);
            this.pictureBox2.TabIndex = 15;
            this.pictureBox2.TabStop = false;
            // 
            // ImportDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(630, 291);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.ProceedButton);
            this.Controls.Add(this.FileFormatGroup);
            this.Controls.Add(this.pictureBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import utilities";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImportDlg_FormClosed);
            this.Load += new System.EventHandler(this.ASACImportDlg_Load);
            this.Shown += new System.EventHandler(this.ASACImportDlg_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.FileFormatGroup.ResumeLayout(false);
            this.FileFormatGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        private void InitializeControls()
        {
            this.Text = ResourceManager.GetString("R132");
            AdvanceImport.Text = ResourceManager.GetString("R154");
            OtherFormats.Text = ResourceManager.GetString("R149");
            FileFormatGroup.Text = ResourceManager.GetString("R135");
            ProceedButton.Text = ResourceManager.GetString("R131");
            CancelButton.Text = ResourceManager.GetString("R130");
            CountryLabel.Text = ResourceManager.GetString("R142");
            OtherFormatsCombo.Items.Add(ResourceManager.GetString("R126"));
            OtherFormatsCombo.Items.Add(ResourceManager.GetString("R127"));
            OtherFormatsCombo.Items.Add(ResourceManager.GetString("R129"));
            // Preselects the second item, which the OK handler maps to version 3, matching the
            // constructor's default.
            OtherFormatsCombo.SelectedItem = OtherFormatsCombo.Items[1];
            CountryCombo.DataSource = RevitLinkUtils.GetCountries();
            // Throws if GetCountries returns an empty list, so at least one country is needed.
            CountryCombo.SelectedItem = CountryCombo.Items[0];
            if (Settings.CountryLibrary != Mapping.Country._UK)
                CountryCombo.SelectedItem = CountryCombo.Items[(int)Settings.CountryLibrary - 1];
            // Makes ShowDialog return OK when this button closes the form; Cancel gets its result
            // from the designer setting.
            ProceedButton.DialogResult = DialogResult.OK;
            this.Icon = ResourceManager.GetObject<System.Drawing.Icon>("AsAcExtRvt");
        }

        private void RadioSDNF_CheckedChanged(object sender, EventArgs e)
        {
            if (OtherFormats.Checked)
                OtherFormatsCombo.Enabled = true;
            else
            {
                OtherFormatsCombo.Enabled = false;
                // Resets the combo to the default second item, so switching back to other formats
                // starts again from version 3.
                OtherFormatsCombo.SelectedItem = OtherFormatsCombo.Items[1];
            }
        }

        private void ProceedButton_Click(object sender, EventArgs e)
        {
            if (AdvanceImport.Checked)
                exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kSMLX;
            else if (OtherFormats.Checked)
            {
                // Set before the index checks, so an index outside 0 to 2 still gives kSDNF with
                // the version unchanged.
                exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kSDNF;
                if (OtherFormatsCombo.SelectedIndex == 0)
                {
                    exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kSDNF;
                    exportSDNFVersion = 2;
                }
                else if (1 == OtherFormatsCombo.SelectedIndex)
                {
                    exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kSDNF;
                    exportSDNFVersion = 3;
                }
                else if (2 == OtherFormatsCombo.SelectedIndex)
                {
                    exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kCIS2;
                }
            }
            else
                exportFileFormat = Autodesk.AdvanceSteelLink.Application.Objects.ImportExportFormat.kUnknown;
            // Reverses the load-time mapping from value to index by adding one.
            Settings.CountryLibrary = (Mapping.Country)(CountryCombo.SelectedIndex + 1);
            Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Closes without running the OK handler, so the format stays at its previous value.
            if (Keys.Escape == e.KeyCode)
                Close();
        }

        private void LaunchCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the flag on each call instead of reading a checked state, so the result
            // depends on how many times the handler has run since the default of true.
            bAutomaticLaunch = !bAutomaticLaunch;
        }

        private void GTCformat_Click(object sender, EventArgs e)
        {
        }

        private void ComboOtherFormats_SelectionChanged(object sender, EventArgs e)
        {
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            RevitLinkUtils.ShowHelp(this);
        }

        private void ASACImportDlg_Shown(object sender, EventArgs e)
        {
            // Any failure while loading resources is swallowed, so the dialog still opens,
            // possibly without pictures or animation.
            try
            {
                pictureBox1.Image = ResourceManager.GetObject<Bitmap>("homepage");
                pictureBox2.Image = ResourceManager.GetObject<Bitmap>("1");
                // The first frame stays for 2000 ms; the tick handler then sets shorter intervals.
                _timer.Interval = 2000;

                _timer.Enabled = true;
                _timer.Tick += timer_thick;
                _timer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void timer_thick(object sender, EventArgs e)
        {
            try
            {
                _counter++;
                Bitmap nextImage = RevitLinkUtils.GetNextImage(_counter);
                // If no image comes back, the previous frame stays visible while the counter still
                // advances.
                if (nextImage != null)
                    pictureBox2.Image = nextImage;

                // After frame 9 is shown the counter wraps to 0, so the next tick loads frame 1
                // again. Frames run 2 through 9, then 1, 2, and so on.
                if (_counter == 9)
                    _counter = 0;


                Timer t = (Timer)sender;
                // Frames 1 and 5 stay for 1000 ms and every other frame for 500 ms. For example,
                // after the wrap the counter is 0, which is not 1 or 5, so frame 9 gets 500 ms.
                if (t != null)
                {
                    if (_counter == 1 || _counter == 5)
                        t.Interval = 1000;
                    else
                        t.Interval = 500;

                }


            }
            catch (Exception)
            {
            }

        }

        private void ASACImportDlg_Load(object sender, EventArgs e)
        {


        }

        private void ImportDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_timer != null)
            {
                // Stops the ticks once the form has closed, so the handler no longer writes to
                // pictureBox2.
                _timer.Stop();
                _timer.Enabled = false;
            }
        }
    }
}
