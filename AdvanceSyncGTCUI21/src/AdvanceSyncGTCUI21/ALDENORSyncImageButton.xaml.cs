/*
 * Implements an image-and-text button whose icon and title cross-fade to hover versions on mouse
 * over, through the storyboards in its markup. Its size and font size are kept as strings.
 * InitControls parses them, hides the icon column when either icon is missing, and aligns the
 * title to match. It runs in the constructor and again on Loaded, so values set in markup take
 * effect. A disabled button is shown at reduced opacity.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using System.CodeDom;

namespace AdvanceSyncGTCUI21
{
    /// <summary>
    /// Nouveau control pour représenter le bouton Icon
    /// </summary>
    public partial class ALDENORSyncImageButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The registered names differ from the wrapper names; the markup binds to the registered
        /// names, and the wrappers read and write the same properties.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("SyncBnIconSource", typeof(ImageSource), typeof(ALDENORSyncImageButton));

        public static readonly DependencyProperty IconHoverProperty = DependencyProperty.Register("SyncBnHoverIconSource", typeof(ImageSource), typeof(ALDENORSyncImageButton));

        public ImageSource ButtonIconSource
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public ImageSource ButtonHoverIconSource
        {
            get { return (ImageSource)GetValue(IconHoverProperty); }
            set { SetValue(IconHoverProperty, value); }
        }

        /// <summary>
        /// Used as the title until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("SyncBnTextTitle", typeof(string), typeof(ALDENORSyncImageButton), new PropertyMetadata("Title Text"));

        public string ButtonTextTitle
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        /// <summary>
        /// Kept as text and parsed in InitControls; the default is "32".
        /// </summary>
        public static readonly DependencyProperty ImageButtonSizeProperty = DependencyProperty.Register("SyncBnImgSize", typeof(string), typeof(ALDENORSyncImageButton), new PropertyMetadata("32"));

        public string ImageButtonSize
        {
            get { return (string)GetValue(ImageButtonSizeProperty); }
            set { SetValue(ImageButtonSizeProperty, value); }
        }

        public static readonly DependencyProperty ButtonFontSizeProperty = DependencyProperty.Register("SyncBnFontSize", typeof(string), typeof(ALDENORSyncImageButton), new PropertyMetadata("14"));

        public string ButtonFontSize
        {
            get { return (string)GetValue(ButtonFontSizeProperty); }
            set { SetValue(ButtonFontSizeProperty, value); }
        }

        public ALDENORSyncImageButton()
        {
            this.InitializeComponent();
            // During construction, markup-assigned values are not yet applied, so this pass sees
            // only defaults. ImageButton_Loaded repeats it.
            this.InitControls();
        }

        // This function initializes our buttons depending on our param(size, text, shadows...)
        private void InitControls()
        {
            // Check if we have an user defined Image Button Size and set it if it's the case
            int ibSize = 32;
            // A value of "0" or one that does not parse resets the property to "32" and uses 32. A
            // valid value such as "48" is used as it is.
            if ((ImageButtonSize == "0") || (!int.TryParse(ImageButtonSize, out ibSize)))
            { // If our image button size is not defined, set a default size
                ImageButtonSize = "32";
                ibSize = 32;
                // The shadow direction is only adjusted on this default path. Example: a size of
                // 32 gives a direction of -30.
                ShadowEffect.Direction = -(ibSize - 2);// Readjust our shadow depending on the size
            }

            int bFontSize = 14;
            // Check if we have an user defined Button Font Size and set it if it's the case
            if ((ButtonFontSize == "0") || (!int.TryParse(ButtonFontSize, out bFontSize)))
            { // If our Button Font size is not defined, set a default Size
                ButtonFontSize = "14";
                bFontSize = 14;
            }

            // Check if we have defined an icon for our image button, if not, hide the default area
            if ((ButtonIconSource == null) || (ButtonHoverIconSource == null))
            {
                TXT_TITLE.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                TXT_TITLE_OVER.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                TXT_TITLE.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                TXT_TITLE_OVER.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                GRID_LEFT.Width = 0;
            }
            else
            {
                TXT_TITLE.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                TXT_TITLE_OVER.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                TXT_TITLE.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                TXT_TITLE_OVER.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // The icon column takes the parsed size, so "48" gives a 48-unit column.
                GRID_LEFT.Width = ibSize;
            }
            TXT_TITLE.FontSize = bFontSize;
            TXT_TITLE_OVER.FontSize = bFontSize;
        }



        private void EnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Opacity 0.3 greys the whole control while disabled; enabling it again restores full
            // opacity.
            if (!IsEnabled)
                this.Opacity = 0.3;
            else
                this.Opacity = 1;
        }

        private void ImageButton_Loaded(object sender, RoutedEventArgs e)
        {
            InitControls();
        }



    }
}
