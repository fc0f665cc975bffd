/*
 * Shows a family's type names as a checkable list, pre-checking those that also appear in
 * symbols2Map, and lets the user narrow the list with a search box. Filtering only flips each
 * VisibleItem's Visible flag and asks CustomListView to rebuild its shown items, so hidden items
 * keep their check state. On OK the checked names go into SelectedSymbols for the caller to read
 * after the dialog closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application
{
  internal partial class SelectTypes : Form
  {
    public SelectTypes(string familyPath, IReadOnlyList<string> familySymbols, IReadOnlyList<string> symbols2Map)
    {
      InitializeComponent();

      _familyPath = familyPath;
      _symbols2Map = symbols2Map;
      _familySymbols = familySymbols;
      _familySelectedSymbols = new List<string>();

      Text = ResourceManager.GetString("R164");
      button_ok.Text = ResourceManager.GetString("R131");
      button_cancel.Text = ResourceManager.GetString("R130");
      label_search.Text = ResourceManager.GetString("R218");
      button_clear.Text = ResourceManager.GetString("R219");
      Icon = ResourceManager.GetObject<Icon>("AsAcExtRvt");
      textbox_search.TextChanged += textBox_search_TextChanged;
      // PopulateView runs last because it reads the fields assigned above.
      PopulateView();
    }

    public DialogResult ShowDialog(IntPtr handle)
    {
      // Wraps a raw window handle so that it can serve as the owner of this modal dialog.
      var moveDialog = new System.Windows.Forms.NativeWindow();
      moveDialog.AssignHandle(handle);

      try
      {
        return ShowDialog(moveDialog);
      }
      finally
      {
        moveDialog.ReleaseHandle();
      }
    }

    private void PopulateView()
    {
      listView1.Items.Clear();
      foreach (var symbolName in _familySymbols)
      {
        var i = new VisibleItem()
        {
          Checked = _symbols2Map.Any(x => x.Equals(symbolName, StringComparison.InvariantCultureIgnoreCase)),
          Text = symbolName
        };


        listView1.Add(i);
      }
    }
    public IReadOnlyList<string> SelectedSymbols => _familySelectedSymbols;

    private void button_ok_Click(object sender, EventArgs e)
    {
      // All items are read, hidden ones included, so a checked type hidden by the search is kept.
      _familySelectedSymbols.AddRange(listView1.VisibleItems
        .Where(x => x.Checked)
        .Select(x => x.Text)
        .OrderBy(x => x, StringComparer.CurrentCulture));
    }

    private void button_clear_Click(object sender, EventArgs e)
    {
      // Clearing the text fires TextChanged first, which makes every item shown again, and then
      // all items, hidden ones included, are unchecked.
      textbox_search.Text = "";
      foreach (var vi in listView1.VisibleItems)
        vi.Checked = false;
    }

    private void helpButton_Click(object sender, EventArgs e)
    {
      RevitLinkUtils.ShowHelp(this);
    }

    private void textBox_search_TextChanged(object sender, EventArgs e)
    {
      if (string.IsNullOrEmpty(textbox_search.Text))
      {
        foreach (var item in listView1.VisibleItems)
          item.Visible = true;
      }
      else
      {
        foreach (var item in listView1.VisibleItems)
        {
          // A case-insensitive substring test: the text "10" keeps "W10x12" shown and hides
          // "W8x31".
          if (item.Text.IndexOf(textbox_search.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
            item.Visible = true;
          else
            item.Visible = false;
        }
      }
      listView1.RefreshVisibleItems();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (keyData == Keys.Escape)
      {
        // Escape closes the modal dialog, so the caller sees DialogResult.Cancel.
        Close();
        return true;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }
  }
}
