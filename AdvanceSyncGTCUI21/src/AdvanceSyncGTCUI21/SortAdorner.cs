/*
 * Draws a small black sort arrow at the right end of the adorned element, pointing up for
 * ascending and down for descending order. Only the constructor sets Direction, so showing a
 * different order means creating a new adorner.
 */
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Media;

namespace AdvanceSyncGTCUI21
{
    public class SortAdorner : Adorner
    {
        // Static properties:
        private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        /// <summary>
        /// Is sorted/sorting?
        /// </summary>
        public ListSortDirection Direction
        {
            get;
            private set;
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dir"></param>
        public SortAdorner(System.Windows.UIElement element,
            ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }



        /// <summary>
        /// Draw the adorner (Sorting arrow.)
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Get the sort direction arrow rendering position.
            // (As usual, the size is relative to the DPI setting.)
            if (this.AdornedElement.RenderSize.Width < 20)
            {
                // Elements narrower than 20 units get no arrow, because the 10-unit triangle and
                // its 5-unit right margin would not fit.
                return;
            }

            // Example: on a 100 by 25 header the origin moves to (85, 10), so the arrow spans x 85
            // to 95 and y 10 to 15, centred vertically.
            drawingContext.PushTransform(new TranslateTransform(
                this.AdornedElement.RenderSize.Width - 15, // Arrow position x coordinate    
                (this.AdornedElement.RenderSize.Height - 5) / 2)); // Arrow position y coordinate
                                                                   // Render the sort direction arrow 
            drawingContext.DrawGeometry(Brushes.Black, null,
                (Direction == ListSortDirection.Ascending ? _AscGeometry : _DescGeometry));

            // Pop removes the translation pushed above, so nothing drawn after this is offset.
            drawingContext.Pop();
        }
    }
}
