// Stand-in for the UXDivers.Artina.Shared library (Grial UI kit, not served here): only the members the app calls.
// One tab of a TabControl: what its strip item shows (Text, Icon, IconSelected, BadgeText) and the page
// part shown while it is selected (Content). The strip item built from TabControl.TabTemplate binds to it.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public class TabItem : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabItem), null,
                propertyChanged: (b, o, n) => b.SetValue(HasTextPropertyKey, !string.IsNullOrEmpty((string)n)));

        private static readonly BindablePropertyKey HasTextPropertyKey =
            BindableProperty.CreateReadOnly(nameof(HasText), typeof(bool), typeof(TabItem), false);

        public static readonly BindableProperty HasTextProperty = HasTextPropertyKey.BindableProperty;

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(TabItem), null);

        public static readonly BindableProperty IconSelectedProperty =
            BindableProperty.Create(nameof(IconSelected), typeof(ImageSource), typeof(TabItem), null);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabItem), null);

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false);

        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(TabItem), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>true when Text is not empty.</summary>
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public ImageSource IconSelected
        {
            get { return (ImageSource)GetValue(IconSelectedProperty); }
            set { SetValue(IconSelectedProperty, value); }
        }

        public View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>Set by the owning TabControl.</summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string BadgeText
        {
            get { return (string)GetValue(BadgeTextProperty); }
            set { SetValue(BadgeTextProperty, value); }
        }

        public override string ToString()
        {
            return Text ?? base.ToString();
        }
    }
}
