/*
 * Builds one tab item's visual in code: a two-row grid whose top row overlays a default icon, a
 * tinted active icon and a badge in one cell, and whose bottom row holds the caption. Every
 * element binds to properties of the item's binding context (IsSelected, Icon, IconSelected,
 * BadgeText, BadgeCount, HasText, Text), so any context exposing those names works. Styles, sizes
 * and converters come through FindStaticResource.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using GalveLix.Helpers;
using GalveLix.Screens.Base;
using GalveLix.Screens.Common;
using UXDivers.Artina.Shared;
using Xamarin.Forms;

namespace GalveLix.Screens
{
    public partial class DashboardPage : BaseContentPage
    {
        internal object LoadDataTemplate()
        {
            var content = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            content.Style = (Style)FindStaticResource("iOSTabItemStyle");
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // The top row sizes itself to the icon, while the caption row stays a fixed 24 units
            // high.
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });

            var defaultImage = new Image
            {
                HeightRequest = (double)FindStaticResource("iOSTabItemIconHeightRequest"),
                Margin = new Thickness(0, 4, 0, 0),
                VerticalOptions = LayoutOptions.Start,
            };
            Grid.SetRow(defaultImage, 0);
            Grid.SetColumn(defaultImage, 0);

            // Through the inverting converter, the default icon shows while IsSelected is false;
            // the active icon binds IsSelected directly, so the two swap in the same cell.
            defaultImage.SetBinding(Image.IsVisibleProperty, new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("iOSInvertBoolConverter")));
            defaultImage.Style = (Style)FindStaticResource("iOSTabItemIconImageDefaultStateStyle");
            defaultImage.SetBinding(Image.SourceProperty, new Binding("Icon"));

            content.Children.Add(defaultImage);

            var activeImage = new CachedImage
            {
                HeightRequest = (double)FindStaticResource("iOSTabItemIconHeightRequest"),
                Margin = new Thickness(0, 4, 0, 0),
                VerticalOptions = LayoutOptions.Start,
            };
            Grid.SetRow(activeImage, 0);
            Grid.SetColumn(activeImage, 0);

            activeImage.SetBinding(CachedImage.IsVisibleProperty, new Binding("IsSelected"));
            activeImage.Style = (Style)FindStaticResource("iOSTabItemIconImageActiveStateStyle");
            activeImage.SetBinding(CachedImage.SourceProperty, new Binding("IconSelected"));

            // Make image shied to sepcific color
            activeImage.Transformations.Add(new TintTransformation { HexColor = ThemeHelper.AccentColorHex, EnableSolidColor = true });
            content.Children.Add(activeImage);

            // Tab item badge
            var badge = new Badge { BadgeTextColor = ThemeHelper.AppFontColor, BadgeBackgroundColor = ThemeHelper.AccentColor };
            Grid.SetRow(badge, 0);
            Grid.SetColumn(badge, 0);

            badge.SetBinding(Badge.BadgeTextProperty, new Binding("BadgeText"));

            badge.HorizontalOptions = LayoutOptions.Center;
            badge.VerticalOptions = LayoutOptions.Start;
            // From its top-centre placement, the badge is nudged 14 right and 4 down so it sits
            // over the icon rather than centred on it.
            badge.TranslationX = 14;
            badge.TranslationY = 4;

            // Visibility follows BadgeCount while the text follows BadgeText, so the context must
            // keep both in step.
            badge.SetBinding(Badge.IsVisibleProperty, new Binding("BadgeCount", converter: (IValueConverter)FindStaticResource("DashboardItemBadgeVisibleConverter")));

            content.Children.Add(badge);

            var label = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 4) };
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, 0);

            label.SetBinding(Label.IsVisibleProperty, new Binding("HasText"));
            // The caption's style switches with selection via the converter.
            label.SetBinding(Label.StyleProperty, new Binding("IsSelected", BindingMode.OneWay, (IValueConverter)FindStaticResource("iOSTabItemTextStateStyleConverter")));
            label.SetBinding(Label.TextProperty, new Binding("Text"));

            content.Children.Add(label);

            return content;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page can override a shared
        /// key; a key missing from both yields null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;

            return null;
        }
    }
}
