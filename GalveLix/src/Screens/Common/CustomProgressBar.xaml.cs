/*
 * Draws a rounded progress bar from a two-column grid. Progress is clamped to 0–100 and split
 * between the columns as star widths. The corner radii are recomputed from the height on each
 * layout pass.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Common
{
    public partial class CustomProgressBar : ContentView
    {
        private int _progress;

        public int Progress
        {
            get => _progress;
            set
            {
                // Out-of-range values are clamped, so 150 becomes 100 and -5 becomes 0.
                _progress = value < 0 ? 0 : value > 100 ? 100 : value;
                progressGrid.ColumnDefinitions[0].Width = new GridLength(_progress, GridUnitType.Star);
                // The star widths always sum to 100, so Progress 30 gives 30% filled and 70%
                // empty.
                progressGrid.ColumnDefinitions[1].Width = new GridLength(100 - _progress, GridUnitType.Star);
            }
        }
        public CustomProgressBar()
        {
            InitializeComponent();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Casts Content to Grid. Half the inner height rounds the ends fully: height 20 with
            // padding 2 top and bottom gives 16, so radius 8.
            var usableHeight = height - ((Grid)Content).Padding.VerticalThickness;
            if (usableHeight > 0)
            {
                var rad = (float)usableHeight / 2f;
                backgroundFrame.CornerRadius = rad;
                progressFrame.CornerRadius = rad;
                outlineFrame.CornerRadius = rad;
            }
        }
    }
}
