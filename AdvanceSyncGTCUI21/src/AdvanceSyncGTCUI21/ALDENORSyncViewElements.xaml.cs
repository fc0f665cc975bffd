/*
 * Shows the sub-elements of a special attribute (efforts, releases, connection parameters): one
 * row per sub-element, one column per attribute. A cell shows the value of the given side; unless
 * the attribute is identical, its tooltip gives the host model's value after the host prefix.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using AdvanceSyncALDENORLib21;

namespace AdvanceSyncGTCUI21
{
    public partial class ALDENORSyncViewElements : Window
    {
        public ALDENORSyncViewElements(ALDENORSyncWindow parent, List<GridRowItem> items, List<AttributeData> attributes, eAttributeSource source, eAttributeStatus status)
        {
            InitializeComponent();

            Title = parent.GetPrompt(PromptsDefines.IDS_SYNC_ALDENOR_DLG_SHOW_ELEMENTS_C, "[T]Elements");
            gbValues.Header = parent.GetPrompt(PromptsDefines.IDS_SYNC_ALDENOR_DLGATT_GB_VALUES_C, "[T]Values");
            btnOk.Content = parent.GetPrompt(PromptsDefines.IDS_OK_C, "[T]OK");
            string hostPrefix = parent.GetPrompt(PromptsDefines.IDS_SYNCGTC_TOOLTIP_HOSTAPP_PREFIX, "[T]Model: ");
            string fldPath = source == eAttributeSource.eFromHostApp ? "ModelValueForGridDisplay" : "FileValueForGridDisplay";

            // Each row is a GridRowItem, so a cell binds to its attribute by index.
            for (int i = 0; i < attributes.Count; ++i)
            {
                FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
                factory.SetBinding(TextBlock.TextProperty, new Binding("[" + i + "]." + fldPath));
                if (status != eAttributeStatus.attIdentical)
                {
                    factory.SetBinding(FrameworkElement.ToolTipProperty, new Binding("[" + i + "].ModelValue") { StringFormat = hostPrefix + "{0}" });
                }

                gvElements.Columns.Add(new GridViewColumn { Header = attributes[i].RunName, CellTemplate = new DataTemplate { VisualTree = factory } });
            }

            lvElements.ItemsSource = items;
        }
    }
}
