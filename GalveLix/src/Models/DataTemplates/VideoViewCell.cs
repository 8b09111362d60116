/*
 * Builds a list cell for a video document from the theme and, when the current page is a
 * CategoryPage, from that page's selected category. The constructor looks the category up once and
 * passes it to CreateTitleLabel for the title's font and to InitBackground, which picks an image,
 * a plain colour or a gradient. An AbsoluteLayout stacks the background image, the gradient and
 * the icon-and-title grid, each stretched over the whole cell. OnAppearing passes the grid's size
 * to the gradient model, which exists only when a gradient was chosen.
 */
using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Screens;
using Xamarin.Forms;

namespace GalveLix.Models.DataTemplates
{
    /// <summary>
    /// List cell for a video Document, laid out as DocumentViewCell: an icon and a two-line title
    /// over a background image, colour or gradient. The theme's document styling (with its video
    /// font flags) applies, overridden by the Video* styling of the category selected on the
    /// current CategoryPage.
    /// </summary>
    public class VideoViewCell : ViewCell
    {
        readonly AbsoluteLayout mainContainer;
        readonly Grid cellLayout;
        readonly MultiLineLabel title;
        readonly CachedImage icon;
        readonly CachedImage backgroundImage;
        readonly GradientView backgroundGradient;
        /// <summary>
        /// Null unless SetBackgroundColors received more than one colour; OnAppearing checks for
        /// that before using it.
        /// </summary>
        GradientModel gradientBackgroundModel;

        /// <summary>
        /// The cell's margin in dp: 8 at each side, 4 above and below. On tablets its horizontal
        /// total also enters the width calculation.
        /// </summary>
        Thickness listMargin = new Thickness(8, 4, 8, 4);

        public VideoViewCell()
        {
            // Read when the cell is built, from the page current at that moment.
            Category category = Utils.GetCurrentPage() is CategoryPage categoryPage ? categoryPage.SelectedItem : null;

            // The theme's document colour is the starting background; SetBackgroundImage and
            // SetBackgroundColors replace it, and it stays when InitBackground finds no image or
            // colour at all.
            mainContainer = new AbsoluteLayout
            {
                Margin = listMargin,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ThemeHelper.DocumentBackgroundColor
            };

            cellLayout = new Grid { VerticalOptions = LayoutOptions.Fill };
            // Ratio 1:4, so the icon gets a fifth of the width and the title the other four
            // fifths.
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            // A non-empty category video icon replaces the theme's document icon. The image is
            // cached on disk for 30 days and downsampled to the view size.
            icon = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = !string.IsNullOrEmpty(category?.VideoIconUrl) ? category.VideoIconUrl : ThemeHelper.DocumentIconUrl,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150,
                HeightRequest = 150,
                CacheType = CacheType.Disk,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleWidth = 64,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                BackgroundColor = Color.Transparent
            };

            title = CreateTitleLabel(category);
            // Binds to Name on the cell's BindingContext, the item the list shows in this cell.
            title.SetBinding(Label.TextProperty, "Name");

            cellLayout.Children.Add(icon, 0, 0);
            cellLayout.Children.Add(title, 1, 0);

            // Starts with an empty source; only SetBackgroundImage gives it a URL.
            backgroundImage = new CachedImage
            {
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                CacheType = CacheType.Disk,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleWidth = App.DisplayWidth,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                Source = "",
                BackgroundColor = Color.Transparent
            };
            // Hidden until SetBackgroundColors finds more than one colour.
            backgroundGradient = new GradientView { BackgroundColor = Color.Transparent, IsVisible = false };

            // The order of adding sets the stacking: image at the bottom, gradient above it, icon
            // and title on top. Rectangle(0, 0, 1, 1) with AbsoluteLayoutFlags.All makes each
            // child fill the container proportionally.
            mainContainer.Children.Add(backgroundImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(backgroundGradient, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(cellLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            View = mainContainer;
            Height = 72;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // The horizontal margin (16 dp) in pixels, added to every candidate width.
                // Example: density 2 gives extra 32 and widths 592, 676, 676, 912; a display width
                // of 400 makes the screen 800 pixels, cell width 676, side margin max(8, (800 -
                // 676) / 2 / 2) = 31.
                int extra = (int)(listMargin.HorizontalThickness * App.DensityRatio);
                // Replaces listMargin, since View is mainContainer.
                View.Margin = Utils.GetMarginForCellWidth(560 + extra, 644 + extra, 644 + extra, 880 + extra, 8, 4);
            }

            // Runs last because it writes to backgroundImage and backgroundGradient, which must
            // already exist.
            InitBackground(category);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (gradientBackgroundModel != null)
            {
                // Sizes the gradient to the grid that holds the icon and title.
                gradientBackgroundModel.ViewWidth = cellLayout.Width;
                gradientBackgroundModel.ViewHeight = cellLayout.Height;
            }
        }

        /// <summary>
        /// The theme's document font with the video flags; a category's video size, colour and
        /// family replace the theme's when it sets them, and its flags replace the theme's.
        /// </summary>
        private static MultiLineLabel CreateTitleLabel(Category category)
        {
            // A null category, or a null flag on it, falls back to the theme's video flag.
            bool bold = category?.IsVideoFontBold ?? ThemeHelper.VideoFontBold;
            bool italic = category?.IsVideoFontItalic ?? ThemeHelper.VideoFontItalic;
            bool underline = category?.IsVideoFontUnderline ?? ThemeHelper.VideoFontUnderline;
            string family = !string.IsNullOrEmpty(category?.VideoDefaultFontFamily) ? category.VideoDefaultFontFamily : ThemeHelper.DocumentFontFamily;

            var label = new MultiLineLabel
            {
                FontSize = !string.IsNullOrEmpty(category?.VideoFontSize) ? category.VideoDefaultFontSize : ThemeHelper.DocumentFontSize,
                TextColor = !string.IsNullOrEmpty(category?.VideoFontColor) ? category.VideoDefaultFontColor : ThemeHelper.DocumentFontColor,
                FontAttributes = FontHelper.GetFontAttributes(bold, italic),
                FontFamily = FontHelper.GetFont(family, bold, italic),
                Text = "",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 16, 0),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Lines = 2
            };
            if (underline)
            {
                // Underline is an effect, added only when the flag is true.
                label.Effects.Add(new UnderlineEffect());
            }
            return label;
        }

        /// <summary>
        /// The category's video background (image before colour) wins; otherwise the theme's
        /// document background. More than one colour becomes a gradient.
        /// </summary>
        private void InitBackground(Category category)
        {
            if (!string.IsNullOrEmpty(category?.VideoBackgroundUrl))
            {
                SetBackgroundImage(category.VideoBackgroundUrl);
            }
            else if (!string.IsNullOrEmpty(category?.VideoBackgroundColor))
            {
                backgroundImage.IsVisible = false;
                // The single colour becomes the base; the array decides whether a gradient is
                // added. The empty image view is hidden in this branch.
                SetBackgroundColors(category.VideoDefaultBackgroundColor, category.VideoDefaultBackgroundColors);
            }
            else if (!string.IsNullOrEmpty(ThemeHelper.DocumentBackgroundUrl))
            {
                SetBackgroundImage(ThemeHelper.DocumentBackgroundUrl);
            }
            else if (!string.IsNullOrEmpty(ThemeHelper.DocumentBackgroundColorHex))
            {
                SetBackgroundColors(ThemeHelper.DocumentBackgroundColor, ThemeHelper.DocumentBackgroundColors);
            }
        }

        private void SetBackgroundImage(string url)
        {
            backgroundImage.Source = url;
            // Transparent so the theme's document colour does not show through transparent parts
            // of the image.
            mainContainer.BackgroundColor = Color.Transparent;
        }

        private void SetBackgroundColors(Color color, Color[] colors)
        {
            // The base colour is always set; with null or a single colour no gradient is made. Two
            // or more colours build a gradient model and show the gradient view above it.
            mainContainer.BackgroundColor = color;
            if (colors != null && colors.Length > 1)
            {
                gradientBackgroundModel = ThemeHelper.GetGradientModel(colors);
                backgroundGradient.setBindings(gradientBackgroundModel);
                backgroundGradient.IsVisible = true;
            }
        }
    }
}
