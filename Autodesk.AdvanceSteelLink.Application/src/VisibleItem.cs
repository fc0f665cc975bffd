/*
 * VisibleItem adds a Visible flag to a list item, and CustomListView keeps every item added
 * through Add in VisibleItems, while Items holds only those flagged visible after
 * RefreshVisibleItems. The filter changes the flags; the list view only reapplies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteelLink.Application
{
  public class VisibleItem : ListViewItem
  {
    public bool Visible { get; set; } = true;
  }

  public class CustomListView : ListView
  {
    public void Add(VisibleItem item)
    {
      Items.Add(item);
      VisibleItems.Add(item);
    }

    public void RefreshVisibleItems()
    {
      // Finds the old top item's new position by counting the visible items before it; if it sits
      // at index 5 with two hidden items before it, top becomes 3. If that item is now hidden, the
      // next visible item takes its place.
      VisibleItem TopItem = (VisibleItem)this.TopItem;
      Items.Clear();
      var top = 0;
      foreach (var item in VisibleItems)
      {
        if (item == TopItem)
          break;
        if (item.Visible)
          top++;
      }
      Items.AddRange(VisibleItems.FindAll(x => x.Visible).ToArray());
      // Focus on the item that was focused before filter
      if (top < Items.Count)
        this.TopItem = this.Items[top];
    }

    public List<VisibleItem> VisibleItems { get; } = new List<VisibleItem>();
  }

}
