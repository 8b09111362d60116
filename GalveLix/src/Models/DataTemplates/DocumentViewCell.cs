/*
 * Builds a fixed-height list row for a document, laid out like the category row: a background
 * image, a gradient view and a grid with an icon and a two-line title bound to Name, stacked in an
 * AbsoluteLayout. Styling comes from the category selected on the current page, captured once at
 * construction as a weak reference, with theme values as the fallback. The constructor resolves
 * that reference first because the icon, title and background builders all read it. Only the title
 * text follows the binding context; icon, fonts and background keep what was chosen when the cell
 * was built.
 */
using System;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Screens;
using Xamarin.Forms;

namespace GalveLix.Models.DataTemplates
{
    public class DocumentViewCell : ViewCell
    {
        AbsoluteLayout mainContainer;
        Grid cellLayout;
        MultiLineLabel title;
        CachedImage icon;
        CachedImage backgroundImage;
        GradientModel gradientBackgroundModel;
        GradientView backgroundGradient;
        /// <summary>
        /// Holds the theme-level underline so CreateTitleLabel can remove this exact effect when
        /// the category turns underline off.
        /// </summary>
        Effect documentUnderline;
        /// <summary>
        /// Weak, so the cell does not keep the category alive; once the category is collected,
        /// TryGetTarget fails and the theme styling is used.
        /// </summary>
        WeakReference<Category> categoryReference;

        int layoutHeight = 72;
        /// <summary>
        /// Horizontal margin passed to Utils.GetMarginForCellWidth on tablets; listMargin below
        /// uses the same 8 on its sides.
        /// </summary>
        const int STANDARD_MARGIN = 8;
        Thickness listMargin = new Thickness(8, 4, 8, 4);
        int hugeScreenTabletWidth = 880;
        int bigScreenTabletWidth = 644;
        int smallScreenTabletWidth = 560;

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentViewCell()
        {
            // Find parent category
            GetParentCategoryReference();

            // Create layout
            mainContainer = CreateMainContainerAbs();

            // categoryReference was set just above, so the builders below can read the parent
            // category.
            cellLayout = CreateDocumentCellLayout();
            title = CreateTitleLabel();
            title.SetBinding(Label.TextProperty, "Name");
            icon = CreateDocumentIconHolder();
            cellLayout.Children.Add(icon, 0, 0);
            cellLayout.Children.Add(title, 1, 0);
            CreateBackgroundImageHolder();
            backgroundGradient = new GradientView { BackgroundColor = Color.Transparent };

            // Same stacking as the category row: image at the bottom, gradient in the middle and
            // content grid on top, each filling the container.
            mainContainer.Children.Add(backgroundImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(backgroundGradient, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainContainer.Children.Add(cellLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            backgroundGradient.IsVisible = false;

            View = mainContainer;

            // Tablet widths grow by the 16-unit horizontal margin times App.DensityRatio; at a
            // ratio of 1.5 each gains 24, so 880 becomes 904.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                //add cell's margin to the cell specific DIP width
                hugeScreenTabletWidth = hugeScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);
                bigScreenTabletWidth = bigScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);
                smallScreenTabletWidth = smallScreenTabletWidth + (int)(listMargin.HorizontalThickness * App.DensityRatio);

                View.Margin = Utils.GetMarginForCellWidth(smallScreenTabletWidth, bigScreenTabletWidth, bigScreenTabletWidth, hugeScreenTabletWidth, STANDARD_MARGIN, 4);
            }

            // Height is set after the tablet margin. InitBackground runs last because it touches
            // the image, gradient and container created above.
            this.Height = this.layoutHeight;

            InitBackground();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Passes the grid's current size to the gradient model, only when a gradient
            // background was chosen.
            if (gradientBackgroundModel != null)
            {
                gradientBackgroundModel.ViewWidth = cellLayout.Width;
                gradientBackgroundModel.ViewHeight = cellLayout.Height;
            }
        }

        /// <summary>
        /// Customize a Layout for documents
        /// </summary>
        private AbsoluteLayout CreateMainContainerAbs()
        {
            // Starts with the theme document background color; InitBackground may replace it with
            // a category color, or make it transparent for an image.
            return new AbsoluteLayout
            {
                Margin = listMargin,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ThemeHelper.DocumentBackgroundColor
            };
        }

        private Grid CreateDocumentCellLayout()
        {
            Grid layout = new Grid();
            layout.VerticalOptions = LayoutOptions.Fill;
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            return layout;
        }

        private CachedImage CreateDocumentIconHolder()
        {
            // Uses the theme icon by default; it is replaced below by the parent category's
            // DocumentIconUrl when the category is still alive and sets one.
            var docIcon = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ThemeHelper.DocumentIconUrl,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CacheDuration = TimeSpan.FromDays(30),
                DownsampleWidth = 64,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                WidthRequest = 150,
                HeightRequest = 150,
                CacheType = CacheType.Disk,
                BackgroundColor = Color.Transparent
            };

            if (categoryReference != null)
            {
                Category category;
                if (categoryReference.TryGetTarget(out category))
                {
                    if (!string.IsNullOrEmpty(category.DocumentIconUrl))
                    {
                        docIcon.Source = category.DocumentIconUrl;
                    }
                }
            }

            return docIcon;
        }

        private void CreateBackgroundImageHolder()
        {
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
            // Theme values come first, and the parent category's settings below override them.
            MultiLineLabel label = new MultiLineLabel
            {
                FontSize = ThemeHelper.DocumentFontSize,
                Text = "",
                BackgroundColor = Color.Transparent,
                TextColor = ThemeHelper.DocumentFontColor,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontHelper.GetFontAttributes(
                ThemeHelper.DocumentFontBold,
                ThemeHelper.DocumentFontItalic),
                FontFamily = FontHelper.GetFont(
                ThemeHelper.DocumentFontFamily,
                ThemeHelper.DocumentFontBold,
                ThemeHelper.DocumentFontItalic),
                Margin = new Thickness(0, 0, 16, 0),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Lines = 2
            };

            // The effect is kept in documentUnderline so the category branch can remove it.
            if (ThemeHelper.DocumentFontUnderline)
            {
                documentUnderline = new UnderlineEffect();
                label.Effects.Add(documentUnderline);
            }

            if (categoryReference == null)
            {
                GetParentCategoryReference();
            }
            else
            {
                Category category;
                // If the category is gone, the theme styling above stands.
                if (categoryReference.TryGetTarget(out category))
                {
                    // The raw strings only gate each override; the values applied come from the
                    // category's DocumentDefault properties.
                    if (!string.IsNullOrEmpty(category.DocumentFontSize))
                    {
                        label.FontSize = category.DocumentDefaultFontSize;
                    }
                    if (!string.IsNullOrEmpty(category.DocumentFontColor))
                    {
                        label.TextColor = category.DocumentDefaultFontColor;
                    }

                    // Uses the category's default family, or the theme family when it has none,
                    // together with the category's bold and italic flags.
                    label.FontFamily = FontHelper.GetFont(
                        string.IsNullOrEmpty(category.DocumentDefaultFontFamily) ? ThemeHelper.DocumentFontFamily : category.DocumentDefaultFontFamily,
                        category.IsDocumentFontBold, category.IsDocumentFontItalic);

                    // Bold and italic are on when either the theme or the category sets them;
                    // theme bold false and category bold true gives bold.
                    label.FontAttributes = FontHelper.GetFontAttributes(
                        ThemeHelper.DocumentFontBold || category.IsDocumentFontBold,
                        ThemeHelper.DocumentFontItalic || category.IsDocumentFontItalic);

                    // When the category's underline differs from the theme's, the category wins.
                    // Theme off and category on adds an effect; theme on and category off removes
                    // the stored one. When both agree, nothing changes.
                    if (!ThemeHelper.DocumentFontUnderline && category.IsDocumentFontUnderline)
                    {
                        label.Effects.Add(new UnderlineEffect());
                    }
                    else if (ThemeHelper.DocumentFontUnderline && !category.IsDocumentFontUnderline)
                    {
                        label.Effects.Remove(documentUnderline);
                    }
                }
            }

            return label;
        }

        private void InitBackground()
        {
            // Set when the category supplied a background, so the theme settings are skipped.
            bool useCategoryBackground = false;

            Category category;
            // The constructor sets categoryReference before this runs; an absent target falls
            // through to the theme.
            if (categoryReference.TryGetTarget(out category))
            {
                // A category background image wins over a category color; the gradient is hidden
                // and the container made transparent.
                if (!String.IsNullOrEmpty(category.DocumentBackgroundUrl))
                {
                    backgroundImage.Source = category.DocumentBackgroundUrl;
                    backgroundGradient.IsVisible = false;
                    mainContainer.BackgroundColor = Color.Transparent;
                    useCategoryBackground = true;
                }
                else if (!String.IsNullOrEmpty(category.DocumentBackgroundColor))
                {
                    backgroundImage.Source = "";
                    backgroundImage.IsVisible = false;
                    mainContainer.BackgroundColor = category.DocumentDefaultBackgroundColor;
                    // A gradient needs at least two colors and a non-null model from
                    // GetGradientModel; otherwise only the solid color shows.
                    if (category.DocumentDefaultBackgroundColors != null && category.DocumentDefaultBackgroundColors.Length > 1)
                    {
                        gradientBackgroundModel = ThemeHelper.GetGradientModel(category.DocumentDefaultBackgroundColors);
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
                    useCategoryBackground = true;
                }
            }

            if (!useCategoryBackground)
            {
                // The theme fallback follows the same order, image URL first and then color hex;
                // with neither, the container keeps the theme color from CreateMainContainerAbs.
                if (!String.IsNullOrEmpty(ThemeHelper.DocumentBackgroundUrl))
                {
                    backgroundImage.Source = ThemeHelper.DocumentBackgroundUrl;
                    backgroundGradient.IsVisible = false;
                    mainContainer.BackgroundColor = Color.Transparent;
                }
                else if (!String.IsNullOrEmpty(ThemeHelper.DocumentBackgroundColorHex))
                {
                    mainContainer.BackgroundColor = ThemeHelper.DocumentBackgroundColor;
                    if (ThemeHelper.DocumentBackgroundColors != null && ThemeHelper.DocumentBackgroundColors.Length > 1)
                    {
                        gradientBackgroundModel = ThemeHelper.GetGradientModel(ThemeHelper.DocumentBackgroundColors);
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

        private void GetParentCategoryReference()
        {
            // Only a CategoryPage as the current page yields a category, namely its SelectedItem.
            // Any other page yields a reference to null, so every TryGetTarget call fails and
            // theme styling applies.
            categoryReference = new WeakReference<Category>(
                    Utils.GetCurrentPage() is CategoryPage ?
                    ((CategoryPage)Utils.GetCurrentPage()).SelectedItem :
                    null);
        }
    }
}
