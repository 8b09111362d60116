// Stand-in for the UXDivers.Artina.Shared library (Grial UI kit, not served here): only the members the app calls.
// A small rounded label showing a count or short text.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public class Badge : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(Badge), null,
                propertyChanged: (b, o, n) => ((Badge)b).label.Text = (string)n);

        public static readonly BindableProperty BadgeTextColorProperty =
            BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(Badge), Color.White,
                propertyChanged: (b, o, n) => ((Badge)b).label.TextColor = (Color)n);

        public static readonly BindableProperty BadgeBackgroundColorProperty =
            BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(Badge), Color.Red,
                propertyChanged: (b, o, n) => ((Badge)b).frame.BackgroundColor = (Color)n);

        private readonly Label label;
        private readonly Frame frame;

        public Badge()
        {
            label = new Label
            {
                FontSize = 10,
                TextColor = BadgeTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            frame = new Frame
            {
                Padding = new Thickness(5, 1),
                CornerRadius = 8,
                HasShadow = false,
                MinimumWidthRequest = 16,
                BackgroundColor = BadgeBackgroundColor,
                Content = label
            };
            Content = frame;
        }

        public string BadgeText
        {
            get { return (string)GetValue(BadgeTextProperty); }
            set { SetValue(BadgeTextProperty, value); }
        }

        public Color BadgeTextColor
        {
            get { return (Color)GetValue(BadgeTextColorProperty); }
            set { SetValue(BadgeTextColorProperty, value); }
        }

        public Color BadgeBackgroundColor
        {
            get { return (Color)GetValue(BadgeBackgroundColorProperty); }
            set { SetValue(BadgeBackgroundColorProperty, value); }
        }
    }
}
