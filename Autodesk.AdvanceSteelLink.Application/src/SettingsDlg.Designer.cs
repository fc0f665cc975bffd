namespace Autodesk.AdvanceSteelLink.Application
{
  partial class SettingsDlg
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.Cancel_Button = new System.Windows.Forms.Button();
      this.Ok_Button = new System.Windows.Forms.Button();
      this.Paths_listBox = new System.Windows.Forms.ListBox();
      this.Add_Path_button = new System.Windows.Forms.Button();
      this.Edit_Path_button = new System.Windows.Forms.Button();
      this.Remove_Path_button = new System.Windows.Forms.Button();
      this.DisableJoin_checkBox = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.Missing_Index_panel = new System.Windows.Forms.Panel();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.Missing_Index_label = new System.Windows.Forms.Label();
      this.ViewBasedExport_checkBox = new System.Windows.Forms.CheckBox();
      this.ExportGrids_checkBox = new System.Windows.Forms.CheckBox();
      this.IgnoreCutbacks_checkBox = new System.Windows.Forms.CheckBox();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.lbIndex = new System.Windows.Forms.Label();
      this.groupBox1.SuspendLayout();
      this.Missing_Index_panel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // Cancel_Button
      // 
      this.Cancel_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.Cancel_Button.Location = new System.Drawing.Point(426, 200);
      this.Cancel_Button.Name = "Cancel_Button";
      this.Cancel_Button.Size = new System.Drawing.Size(83, 24);
      this.Cancel_Button.TabIndex = 4;
      this.Cancel_Button.Text = "Cancel";
      this.Cancel_Button.UseVisualStyleBackColor = true;
      // 
      // Ok_Button
      // 
      this.Ok_Button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.Ok_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.Ok_Button.Location = new System.Drawing.Point(339, 200);
      this.Ok_Button.Name = "Ok_Button";
      this.Ok_Button.Size = new System.Drawing.Size(85, 24);
      this.Ok_Button.TabIndex = 3;
      this.Ok_Button.Text = "Ok";
      this.Ok_Button.UseVisualStyleBackColor = true;
      this.Ok_Button.Click += new System.EventHandler(this.Ok_Button_Click);
      // 
      // Paths_listBox
      // 
      this.Paths_listBox.FormattingEnabled = true;
      this.Paths_listBox.HorizontalScrollbar = true;
      this.Paths_listBox.Location = new System.Drawing.Point(8, 3);
      this.Paths_listBox.Name = "Paths_listBox";
      this.Paths_listBox.Size = new System.Drawing.Size(501, 56);
      this.Paths_listBox.TabIndex = 9;
      // 
      // Add_Path_button
      // 
      this.Add_Path_button.Location = new System.Drawing.Point(8, 70);
      this.Add_Path_button.Name = "Add_Path_button";
      this.Add_Path_button.Size = new System.Drawing.Size(82, 22);
      this.Add_Path_button.TabIndex = 10;
      this.Add_Path_button.Text = "Add Path...";
      this.Add_Path_button.UseVisualStyleBackColor = true;
      this.Add_Path_button.Click += new System.EventHandler(this.Add_Path_button_Click);
      // 
      // Edit_Path_button
      // 
      this.Edit_Path_button.Location = new System.Drawing.Point(92, 70);
      this.Edit_Path_button.Name = "Edit_Path_button";
      this.Edit_Path_button.Size = new System.Drawing.Size(82, 22);
      this.Edit_Path_button.TabIndex = 11;
      this.Edit_Path_button.Text = "Edit Path...";
      this.Edit_Path_button.UseVisualStyleBackColor = true;
      this.Edit_Path_button.Click += new System.EventHandler(this.Edit_Path_button_Click);
      // 
      // Remove_Path_button
      // 
      this.Remove_Path_button.Location = new System.Drawing.Point(179, 70);
      this.Remove_Path_button.Name = "Remove_Path_button";
      this.Remove_Path_button.Size = new System.Drawing.Size(82, 22);
      this.Remove_Path_button.TabIndex = 12;
      this.Remove_Path_button.Text = "Remove Path";
      this.Remove_Path_button.UseVisualStyleBackColor = true;
      this.Remove_Path_button.Click += new System.EventHandler(this.Remove_Path_button_Click);
      // 
      // DisableJoin_checkBox
      // 
      this.DisableJoin_checkBox.AutoSize = true;
      this.DisableJoin_checkBox.Location = new System.Drawing.Point(320, 19);
      this.DisableJoin_checkBox.Name = "DisableJoin_checkBox";
      this.DisableJoin_checkBox.Size = new System.Drawing.Size(175, 17);
      this.DisableJoin_checkBox.TabIndex = 20;
      this.DisableJoin_checkBox.Text = "Disable join for beams on import";
      this.DisableJoin_checkBox.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
      this.groupBox1.Controls.Add(this.Missing_Index_panel);
      this.groupBox1.Controls.Add(this.ViewBasedExport_checkBox);
      this.groupBox1.Controls.Add(this.DisableJoin_checkBox);
      this.groupBox1.Controls.Add(this.ExportGrids_checkBox);
      this.groupBox1.Controls.Add(this.IgnoreCutbacks_checkBox);
      this.groupBox1.Location = new System.Drawing.Point(8, 100);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(501, 94);
      this.groupBox1.TabIndex = 21;
      this.groupBox1.TabStop = false;
      // 
      // Missing_Index_panel
      // 
      this.Missing_Index_panel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.Missing_Index_panel.AutoSize = true;
      this.Missing_Index_panel.Controls.Add(this.pictureBox1);
      this.Missing_Index_panel.Controls.Add(this.Missing_Index_label);
      this.Missing_Index_panel.Location = new System.Drawing.Point(355, 52);
      this.Missing_Index_panel.Name = "Missing_Index_panel";
      this.Missing_Index_panel.Size = new System.Drawing.Size(140, 30);
      this.Missing_Index_panel.TabIndex = 26;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
      this.pictureBox1.Location = new System.Drawing.Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(20, 30);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBox1.TabIndex = 27;
      this.pictureBox1.TabStop = false;
      // 
      // Missing_Index_label
      // 
      this.Missing_Index_label.AutoSize = true;
      this.Missing_Index_label.Dock = System.Windows.Forms.DockStyle.Right;
      this.Missing_Index_label.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
      this.Missing_Index_label.Location = new System.Drawing.Point(21, 0);
      this.Missing_Index_label.Name = "Missing_Index_label";
      this.Missing_Index_label.Size = new System.Drawing.Size(119, 26);
      this.Missing_Index_label.TabIndex = 24;
      this.Missing_Index_label.Text = "Missing index file! \r\nPress OK to generate it.";
      // 
      // ViewBasedExport_checkBox
      // 
      this.ViewBasedExport_checkBox.AutoSize = true;
      this.ViewBasedExport_checkBox.Location = new System.Drawing.Point(7, 19);
      this.ViewBasedExport_checkBox.Name = "ViewBasedExport_checkBox";
      this.ViewBasedExport_checkBox.Size = new System.Drawing.Size(171, 17);
      this.ViewBasedExport_checkBox.TabIndex = 22;
      this.ViewBasedExport_checkBox.Text = "Export Based on View Settings";
      this.ViewBasedExport_checkBox.UseVisualStyleBackColor = true;
      // 
      // ExportGrids_checkBox
      // 
      this.ExportGrids_checkBox.AutoSize = true;
      this.ExportGrids_checkBox.Location = new System.Drawing.Point(7, 42);
      this.ExportGrids_checkBox.Name = "ExportGrids_checkBox";
      this.ExportGrids_checkBox.Size = new System.Drawing.Size(81, 17);
      this.ExportGrids_checkBox.TabIndex = 18;
      this.ExportGrids_checkBox.Text = "Export grids";
      this.ExportGrids_checkBox.UseVisualStyleBackColor = true;
      // 
      // IgnoreCutbacks_checkBox
      // 
      this.IgnoreCutbacks_checkBox.AutoSize = true;
      this.IgnoreCutbacks_checkBox.Location = new System.Drawing.Point(7, 65);
      this.IgnoreCutbacks_checkBox.Name = "IgnoreCutbacks_checkBox";
      this.IgnoreCutbacks_checkBox.Size = new System.Drawing.Size(132, 17);
      this.IgnoreCutbacks_checkBox.TabIndex = 18;
      this.IgnoreCutbacks_checkBox.Text = "Ignore beam cutbacks";
      this.IgnoreCutbacks_checkBox.UseVisualStyleBackColor = true;
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.progressBar1.Location = new System.Drawing.Point(85, 211);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(248, 13);
      this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      this.progressBar1.TabIndex = 22;
      // 
      // lbIndex
      // 
      this.lbIndex.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.lbIndex.AutoSize = true;
      this.lbIndex.Location = new System.Drawing.Point(12, 211);
      this.lbIndex.Name = "lbIndex";
      this.lbIndex.Size = new System.Drawing.Size(70, 13);
      this.lbIndex.TabIndex = 23;
      this.lbIndex.Text = "Update index";
      // 
      // SettingsDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.Cancel_Button;
      this.ClientSize = new System.Drawing.Size(521, 236);
      this.Controls.Add(this.lbIndex);
      this.Controls.Add(this.progressBar1);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.Remove_Path_button);
      this.Controls.Add(this.Edit_Path_button);
      this.Controls.Add(this.Add_Path_button);
      this.Controls.Add(this.Paths_listBox);
      this.Controls.Add(this.Cancel_Button);
      this.Controls.Add(this.Ok_Button);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SettingsDlg";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Text = "Settings";
      this.Load += new System.EventHandler(this.SettingsDlg_Load);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.Missing_Index_panel.ResumeLayout(false);
      this.Missing_Index_panel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button Cancel_Button;
    private System.Windows.Forms.Button Ok_Button;
    private System.Windows.Forms.ListBox Paths_listBox;
    private System.Windows.Forms.Button Add_Path_button;
    private System.Windows.Forms.Button Edit_Path_button;
    private System.Windows.Forms.Button Remove_Path_button;
    private System.Windows.Forms.CheckBox DisableJoin_checkBox;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.Label lbIndex;
    private System.Windows.Forms.CheckBox ViewBasedExport_checkBox;
    private System.Windows.Forms.CheckBox ExportGrids_checkBox;
    private System.Windows.Forms.Label Missing_Index_label;
    private System.Windows.Forms.Panel Missing_Index_panel;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.CheckBox IgnoreCutbacks_checkBox;
  }
}
