namespace Autodesk.AdvanceSteelLink.Application
{
  partial class SelectTypes
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.listView1 = new CustomListView();
      this.button_ok = new System.Windows.Forms.Button();
      this.button_cancel = new System.Windows.Forms.Button();
      this.label_search = new System.Windows.Forms.Label();
      this.textbox_search = new System.Windows.Forms.TextBox();
      this.button_clear = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // listView1
      // 
      this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listView1.CheckBoxes = true;
      this.listView1.Location = new System.Drawing.Point(12, 38);
      this.listView1.Name = "listView1";
      this.listView1.Size = new System.Drawing.Size(507, 223);
      this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.listView1.TabIndex = 0;
      this.listView1.UseCompatibleStateImageBehavior = false;
      this.listView1.View = System.Windows.Forms.View.List;
      // 
      // button_ok
      // 
      this.button_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.button_ok.Location = new System.Drawing.Point(525, 7);
      this.button_ok.Name = "button_ok";
      this.button_ok.Size = new System.Drawing.Size(75, 23);
      this.button_ok.TabIndex = 1;
      this.button_ok.Text = "OK";
      this.button_ok.UseVisualStyleBackColor = true;
      this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
      // 
      // button_cancel
      // 
      this.button_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_cancel.Location = new System.Drawing.Point(525, 36);
      this.button_cancel.Name = "button_cancel";
      this.button_cancel.Size = new System.Drawing.Size(75, 23);
      this.button_cancel.TabIndex = 2;
      this.button_cancel.Text = "Cancel";
      this.button_cancel.UseVisualStyleBackColor = true;
      // 
      // label_search
      // 
      this.label_search.AutoSize = true;
      this.label_search.Location = new System.Drawing.Point(12, 12);
      this.label_search.Name = "label_search";
      this.label_search.Size = new System.Drawing.Size(41, 13);
      this.label_search.TabIndex = 3;
      this.label_search.Text = "Search";
      // 
      // textbox_search
      // 
      this.textbox_search.Location = new System.Drawing.Point(60, 10);
      this.textbox_search.Name = "textbox_search";
      this.textbox_search.Size = new System.Drawing.Size(144, 20);
      this.textbox_search.TabIndex = 4;
      // 
      // button_clear
      // 
      this.button_clear.Location = new System.Drawing.Point(210, 9);
      this.button_clear.Name = "button_clear";
      this.button_clear.Size = new System.Drawing.Size(75, 23);
      this.button_clear.TabIndex = 5;
      this.button_clear.Text = "Clear";
      this.button_clear.UseVisualStyleBackColor = true;
      this.button_clear.Click += new System.EventHandler(this.button_clear_Click);
      // 
      // SelectTypes
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(607, 273);
      this.Controls.Add(this.button_clear);
      this.Controls.Add(this.textbox_search);
      this.Controls.Add(this.label_search);
      this.Controls.Add(this.button_cancel);
      this.Controls.Add(this.button_ok);
      this.Controls.Add(this.listView1);
      this.Name = "SelectTypes";
      this.Text = "Select types";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private CustomListView listView1;
    private System.Windows.Forms.Button button_ok;
    private System.Windows.Forms.Button button_cancel;
    private System.Windows.Forms.Label label_search;
    private System.Windows.Forms.TextBox textbox_search;
    private System.Windows.Forms.Button button_clear;
    private string _familyPath;
    private System.Collections.Generic.IReadOnlyList<string> _familySymbols;
    private System.Collections.Generic.IReadOnlyList<string> _symbols2Map;
    private System.Collections.Generic.List<string> _familySelectedSymbols;

  }
}
