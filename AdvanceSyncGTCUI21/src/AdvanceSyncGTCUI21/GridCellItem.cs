/*
 * Holds one grid cell: one attribute's model and file values, its status, its icon and its
 * checkbox state. The status drives both whether the checkbox is shown and whether it can be
 * toggled, and toggling the checkbox rewrites the status. The display properties fall back to the
 * other side's value, so a value present on only one side appears in both columns.
 */
using AdvanceSyncALDENORLib21;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AdvanceSyncGTCUI21
{
    public class GridCellItem
    {
        private string _ModelValue;
        private string _FileValue;
        private bool _IsChecked;

        private Visibility _CbVisibility;

        public Visibility CheckBoxVisible
        {
            get
            {
                // Only Collapsed survives a read. Example: if status is attModified, the getter
                // returns Visible; if status then becomes attIdentical, the getter stores
                // Collapsed and keeps returning it even if status later changes back. A Hidden
                // value set through the setter is replaced on the next read.
                if (_CbVisibility != Visibility.Collapsed) // If the rule has been overriden
                {
                    _CbVisibility = ((AttributeStatus == eAttributeStatus.attIdentical) || (AttributeStatus == eAttributeStatus.attIncompatible)) ? Visibility.Collapsed : Visibility.Visible;
                }
                return _CbVisibility;
            }
            set
            {
                _CbVisibility = value;
            }
        }

        public bool CheckStatus
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                // Identical attributes ignore checkbox changes. Any other status, including
                // attIncompatible, becomes attModified when checked and attUnchecked when
                // unchecked.
                if (AttributeStatus != eAttributeStatus.attIdentical)
                {
                    _IsChecked = value;
                    AttributeStatus = _IsChecked ? eAttributeStatus.attModified : eAttributeStatus.attUnchecked;
                }
            }
        }

        // Cell Data
        public string RunName { get; set; }
        public string InternalName { get; set; }
        public ImageSource Image { get; set; }
        public eAttributeStatus AttributeStatus { get; set; }
        public string ModelValue
        {
            get{ return _ModelValue;}
            set{ _ModelValue = value; }
        }


        public string FileValue
        {

            get{ return _FileValue; }

            set{ _FileValue = value; }

        }

        // Display the model value, and if it is empty it will display the file value
        public string ModelValueForGridDisplay
        {
            get
            {
                // Null and empty string count alike. Example: model "" and file "A" make both
                // display properties return "A".
                if (_ModelValue != null && _ModelValue != "")
                    return _ModelValue;
                else
                    return _FileValue;
            }
        }
        
        // Display the file value, and if it is empty it will display the model value
        public string FileValueForGridDisplay
        {
            get
            {
                // If both values are null or empty, this returns the model value, which may be
                // null.
                if (_FileValue != null && _FileValue != "")
                    return _FileValue;
                else
                    return _ModelValue;
            }
        }


        public GridCellItem()
        { }

    }
}
