/*
 * Implements one grid cell's content: an optional checkbox, a 16-unit icon and trimmed text, each
 * bound by ElementName to this control's own dependency properties. The checkbox binding is
 * two-way, so clicks write back to CheckBoxChecked. On Loaded, the control shows either the text
 * or the icon, never both. Empty text shows the icon, and any other text shows the text.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace AdvanceSyncGTCUI21
{
    /// <summary>
    /// New control for the ListView Item that is used for the grid
    /// </summary>
    public partial class ALDENORSyncListViewItem : System.Windows.Controls.UserControl
    {
        //*********************************************
        #region Dependency Property Definitions to make binding possible!

        /// <summary>
        /// Defines the ListItemText dependency property.
        /// </summary>
        public static readonly DependencyProperty ListItemTextProperty = DependencyProperty.Register("ListItemText", typeof(string), typeof(ALDENORSyncListViewItem), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the ListItemText dependency property (The String that will be displayed by a control)
        /// </summary>
        public string ListItemText
        {
            // Defaults to "", which on Loaded makes the control show the icon instead of the text.
            get { return (string)GetValue(ListItemTextProperty); }
            set { SetValue(ListItemTextProperty, value); }
        }

        /// <summary>
        /// Defines the ListItemCbVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty ListItemCbVisibilityProperty = DependencyProperty.Register("ListItemCbVisibility", typeof(Visibility), typeof(ALDENORSyncListViewItem));

        /// <summary>
        /// Gets or sets the ListItemCbVisibility dependency property (The Visibility state of the Check Box). 
        /// </summary>
        public Visibility CheckBoxVisibility
        {
            // The wrapper name differs from the registered name "ListItemCbVisibility", which the
            // markup binds to. With no metadata, the default is Visible.
            get { return (Visibility)GetValue(ListItemCbVisibilityProperty); }
            set { SetValue(ListItemCbVisibilityProperty, value); }
        }

        /// <summary>
        /// Defines the ListItemCbChecked dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxCheckedProperty = DependencyProperty.Register("ListItemCbChecked", typeof(bool), typeof(ALDENORSyncListViewItem), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the ListItemCbChecked dependency property (If the check box is checked or not).
        /// </summary>
        public bool CheckBoxChecked
        {
            // The checkbox writes here when clicked, because of the two-way binding. The default
            // is false.
            get { return (bool)GetValue(CheckBoxCheckedProperty); }
            set { SetValue(CheckBoxCheckedProperty, value); }
        }


        /// <summary>
        /// Defines the ListItemIconSource dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("ListItemIconSource", typeof(ImageSource), typeof(ALDENORSyncListViewItem));

        /// <summary>
        /// Gets or sets the ListItemIconSource dependency property (The icon that will be displayed in the control, here, arrow to define model or file).
        /// </summary>
        public ImageSource ListItemIconSource
        {
            // Shown only when ListItemText is "" at load time; otherwise the image is hidden.
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Defines the ColumnTag dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnTagProperty = DependencyProperty.Register("ColumnTag", typeof(string), typeof(ALDENORSyncListViewItem), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the ColumnTag dependency property. THE TAG OF THE COLUMN !
        /// </summary>
        public string ColumnTag
        {
            // Defaults to ""; nothing in this control's layout depends on it.
            get { return (string)GetValue(ColumnTagProperty); }
            set { SetValue(ColumnTagProperty, value); }
        }
        #endregion

        //*********************************************
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ALDENORSyncListViewItem()
        {
            // InitializeComponent builds the markup, whose bindings target this instance by its
            // root name, so each item reads its own properties.
            this.InitializeComponent();
        }
        #endregion

        //*********************************************
        private void ListViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            //if there is no text we have to show a image ...

            if (ListItemText == "")
            {
                // The choice is made once, on Loaded; changing ListItemText later does not swap
                // text and image. Hidden keeps the element's layout space, so the columns do not
                // shift.
                LVC_TEXT.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Any non-empty text, and also null, comes here, because only the exact empty
                // string selects the icon.
                LVC_IMAGE.Visibility = System.Windows.Visibility.Hidden;
            }

        }
    }
}
