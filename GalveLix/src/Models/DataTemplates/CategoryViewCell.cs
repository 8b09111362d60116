/*
 * Builds a fixed-height list row for a Category. An AbsoluteLayout stacks a disk-cached background
 * image, a gradient view and a two-column grid holding an icon and a two-line title bound to Name.
 * The constructor applies theme defaults through InitBackground. Then, each time the binding
 * context becomes a Category, CategoryBranding overlays that category's font, color, underline,
 * icon and background settings. OnAppearing passes the grid's current size to the gradient model,
 * if one was created, so the gradient can be drawn at the row's size.
 */
using System;
using System.Globalization;
using System.Linq;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using Xamarin.Forms;

namespace GalveLix.Models.DataTemplates
{
    public class CategoryViewCell : ViewCell
    {
        AbsoluteLayout mainContainer;
        Grid cellLayout;
        MultiLineLabel title;
        CachedImage icon;
        CachedImage backgroundImage;
        GradientModel gradientBackgroundModel;
        GradientView backgroundGradient;

        /// <summary>
        /// Row height in units, assigned to Height in the constructor; the three widths below are
        /// tablet width thresholds passed to Utils.GetMarginForCellWidth.
        /// </summary>
        int layoutHeight = 72;
        /// <summary>
        /// Left and right 8, top and bottom 4; this is also the container's margin, so
        /// HorizontalThickness is 16.
        /// </summary>
        Thickness listMargin = new Thickness(8, 4, 8, 4);
        int hugeScreenTabletWidth = 880;
        int bigScreenTabletWidth = 644;
        int smallScreenTabletWidth = 560;

        public CategoryViewCell()
        {
            mainContainer = CreateMainContainerAbs();

            cellLayout = CreateCategoryCellLayout();
            title = CreateTitleLabel();
            title.SetBinding(Label.TextProperty, "Name");
            icon = CreateCategoryIconHolder();
            cellLayout.Children.Add(icon, 0, 0);
            cellLayout.Children.Add(title, 1, 0);
            CreateBackgroundImageHolder();
            backgroundGradient = new GradientView { BackgroundColor = Color.Transparent };

            // All three children cover the whole container through proportional bounds (0,0,1,1).
            // Added in this order, the image is at the bottom, the gradient above it and the
            // content grid on top.
            mainContainer.Children.Add(backgroundImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(backgroundGradient, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(cellLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // The gradient stays hidden until InitBackground or CategoryBranding finds more than
            // one background color.
            backgroundGradient.IsVisible = false;

            View = mainContainer;
            Height = layoutHeight;

            // On tablets each width grows by the 16-unit horizontal margin scaled by
            // App.DensityRatio; with a ratio of 2, 880, 644 and 560 become 912, 676 and 592 before
            // the margin is computed.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                //add cell's margin to the cell specific DIP width
                hugeScreenTabletWidth = hugeScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);
                bigScreenTabletWidth = bigScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);
                smallScreenTabletWidth = smallScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);

                View.Margin = Utils.GetMarginForCellWidth(smallScreenTabletWidth, bigScreenTabletWidth, bigScreenTabletWidth, hugeScreenTabletWidth, 8, 4);
            }

            // Runs after the view tree is built, since it writes to backgroundImage,
            // backgroundGradient and mainContainer.
            InitBackground();
        }

        protected override void OnBindingContextChanged()
        {
            // Null and non-Category contexts leave the current look untouched; the base call still
            // runs in every case.
            if (BindingContext != null)
            {
                if (BindingContext is Category)
                {
                    CategoryBranding((Category)BindingContext);
                }
            }

            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (gradientBackgroundModel != null)
            {
                // The gradient model receives whatever size the grid has at this moment; a model
                // created later by CategoryBranding only gets sizes here on the next appearance.
                gradientBackgroundModel.ViewWidth = cellLayout.Width;
                gradientBackgroundModel.ViewHeight = cellLayout.Height;
            }
        }

        private AbsoluteLayout CreateMainContainerAbs()
        {
            return new AbsoluteLayout
            {
                Margin = listMargin,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ThemeHelper.CategoryBackgroundColor
            };
        }

        private Grid CreateCategoryCellLayout()
        {
            Grid layout = new Grid();
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            // Star widths 1 and 4 give the icon about a fifth and the title about four fifths of
            // the row width, less column spacing.
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            return layout;
        }

        private CachedImage CreateCategoryIconHolder()
        {
            // Starts from the theme's category icon; CategoryBranding swaps in a category's own
            // IconUrl when it has one. Images are kept in the disk cache for 30 days.
            return new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 150,
                HeightRequest = 150,
                Source = ThemeHelper.CategoryIconUrl,
                HorizontalOptions = LayoutOptions.Start,
                CacheType = CacheType.Disk,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleWidth = 64,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                BackgroundColor = Color.Transparent
            };
        }

        private void CreateBackgroundImageHolder()
        {
            // The source stays empty until a theme or category background URL is set; downsampling
            // is based on App.DisplayWidth.
            backgroundImage = new CachedImage
            {
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleWidth = App.DisplayWidth,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                CacheType = CacheType.Disk,
                Source = "",
                BackgroundColor = Color.Transparent
            };
        }

        private MultiLineLabel CreateTitleLabel()
        {
            // Theme values are the defaults, and CategoryBranding overrides them per category. The
            // title wraps to at most two lines, shortens in the middle, and keeps 8 units clear on
            // its right.
            MultiLineLabel label = new MultiLineLabel
            {
                FontSize = ThemeHelper.CategoryFontSize,
                Text = "",
                BackgroundColor = Color.Transparent,
                TextColor = ThemeHelper.CategoryFontColor,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontHelper.GetFontAttributes(ThemeHelper.CategoryFontBold, ThemeHelper.CategoryFontItalic),
                FontFamily = FontHelper.GetFont(ThemeHelper.CategoryFontFamily, ThemeHelper.CategoryFontBold, ThemeHelper.CategoryFontItalic),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Lines = 2,
                Margin = new Thickness(0, 0, 8, 0)
            };
            // Underline is applied as an effect rather than a font attribute, so it goes into the
            // label's Effects.
            if (ThemeHelper.CategoryFontUnderline)
            {
                label.Effects.Add(new UnderlineEffect());
            }
            return label;
        }

        private void InitBackground()
        {
            // Order of precedence is a theme background image URL first, then the theme color hex;
            // with neither, the container keeps the theme color set in CreateMainContainerAbs.
            if (!String.IsNullOrEmpty(ThemeHelper.CategoryBackgroundUrl))
            {
                backgroundImage.Source = ThemeHelper.CategoryBackgroundUrl;
                mainContainer.BackgroundColor = Color.Transparent;
            }
            else if (!String.IsNullOrEmpty(ThemeHelper.CategoryBackgroundColorHex))
            {
                mainContainer.BackgroundColor = ThemeHelper.CategoryBackgroundColor;
                // A gradient needs at least two colors; with one, only the solid color shows.
                // GetGradientModel may return null, in which case the gradient stays hidden.
                if (ThemeHelper.CategoryBackgroundColors != null && ThemeHelper.CategoryBackgroundColors.Length > 1)
                {
                    gradientBackgroundModel = ThemeHelper.GetGradientModel(ThemeHelper.CategoryBackgroundColors);
                    if (gradientBackgroundModel != null)
                    {
                        backgroundGradient.setBindings(gradientBackgroundModel);
                        backgroundGradient.IsVisible = true;
                    }
                }
                else
                {
                    backgroundGradient.IsVisible = false;
                }
            }
        }

        private void CategoryBranding(Category category)
        {
            // An empty IconUrl leaves the icon as it is.
            if (!string.IsNullOrEmpty(category.IconUrl))
                icon.Source = category.IconUrl;

            // The category's flags decide bold and italic; the font family falls back to the theme
            // family when the category names none.
            title.FontAttributes = FontHelper.GetFontAttributes(category.IsFontBold, category.IsFontItalic);
            title.FontFamily = !string.IsNullOrEmpty(category.FontFamily) ? FontHelper.GetFont(category.FontFamily, category.IsFontBold, category.IsFontItalic) : FontHelper.GetFont(ThemeHelper.CategoryFontFamily, category.IsFontBold, category.IsFontItalic);

            // The server writes sizes with a dot, whatever the device's culture. Text that is not
            // a number throws FormatException.
            if (!string.IsNullOrEmpty(category.FontSize)) {
                title.FontSize = Double.Parse(category.FontSize, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(category.FontColor))
            {
                // Hex colors from the category pass through ThemeHelper.FromRgbaToArgb before
                // Color.FromHex parses them.
                title.TextColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(category.FontColor));
            }
            // A recycled cell drops the last category's underline before this one's is applied.
            title.Effects.Remove(title.Effects.FirstOrDefault(effect => effect is UnderlineEffect));
            if (category.IsFontUnderline)
            {
                title.Effects.Add(new UnderlineEffect());
            }
            // A background URL wins over a background color. The image is shown, the gradient
            // hidden, and the container made transparent so the image shows through.
            if (!string.IsNullOrEmpty(category.BackgroundUrl))
            {
                backgroundImage.Source = category.BackgroundUrl;
                backgroundImage.IsVisible = true;
                backgroundGradient.IsVisible = false;
                mainContainer.BackgroundColor = Color.Transparent;
            }
            else if (!string.IsNullOrEmpty(category.BackgroundColor))
            {
                // The color path clears and hides the image and sets the solid color. It then
                // splits the same string into a color array stored on the category; two or more
                // colors turn on a gradient over the solid color.
                backgroundImage.Source = "";
                backgroundImage.IsVisible = false;
                mainContainer.BackgroundColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(category.BackgroundColor));

                category.BackgroundColors = ThemeHelper.FromStringToColorArray(category.BackgroundColor);
                if (category.BackgroundColors != null && category.BackgroundColors.Length > 1)
                {
                    gradientBackgroundModel = ThemeHelper.GetGradientModel(category.BackgroundColors);
                    if (gradientBackgroundModel != null)
                    {
                        backgroundGradient.setBindings(gradientBackgroundModel);
                        backgroundGradient.IsVisible = true;
                    }
                }
                else
                {
                    backgroundGradient.IsVisible = false;
                }
            }
        }

    }
}
