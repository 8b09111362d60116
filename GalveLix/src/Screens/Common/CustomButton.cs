/*
 * Builds the quiz button from a label inside a frame and keeps the frame's height, corner radius
 * and colour in step with three bindable properties. Changing BtnHeight, EnabledColor or
 * PressedColor calls UpdateHeight or UpdateColor through the property-changed callbacks. The
 * constructor calls both once so the defaults show. Enabling and disabling should go through
 * SetBtnEnabled, which also refreshes the colour.
 */
using System;
using GalveLix.Helpers;
using Xamarin.Forms;

namespace GalveLix.Screens.Common
{
    /// <summary>
    /// The quiz's rounded button: a frame of BtnHeight with ButtonText in it, coloured
    /// EnabledColor while enabled and PressedColor while not (a tab button that is the chosen one
    /// is disabled). A tap runs the action set with SetBtnAction while the button is enabled;
    /// tap recognizers may also be added to it.
    /// </summary>
    public class CustomButton : ContentView
    {
        /// <summary>
        /// Defaults to 42, which UpdateHeight turns into a corner radius of 21, half the height.
        /// </summary>
        public static readonly BindableProperty BtnHeightProperty =
            BindableProperty.Create(nameof(BtnHeight), typeof(double), typeof(CustomButton), 42d,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomButton)bindable).UpdateHeight());

        /// <summary>
        /// The default colour is read from ThemeHelper once, when the static field is initialised;
        /// later theme changes do not alter it.
        /// </summary>
        public static readonly BindableProperty EnabledColorProperty =
            BindableProperty.Create(nameof(EnabledColor), typeof(Color), typeof(CustomButton), ThemeHelper.QuizPinkColor,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomButton)bindable).UpdateColor());

        public static readonly BindableProperty PressedColorProperty =
            BindableProperty.Create(nameof(PressedColor), typeof(Color), typeof(CustomButton), ThemeHelper.QuizPrimaryDarkColor,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomButton)bindable).UpdateColor());

        private readonly Frame btnFrame;
        private readonly Label btnLabel;
        private Action btnAction;

        public CustomButton()
        {
            btnLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = ThemeHelper.QuizBoldFont,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnFrame = new Frame
            {
                Padding = new Thickness(8, 0),
                HasShadow = false,
                Content = btnLabel
            };
            Content = btnFrame;
            // The recognizer sits on the whole view; OnTapped decides whether the action runs.
            GestureRecognizers.Add(Utils.CreateTapGestureRecognizer(OnTapped));
            // Needed because property-changed callbacks do not run for default values, so the
            // frame would otherwise have no height, radius or colour.
            UpdateHeight();
            UpdateColor();
        }

        public double BtnHeight
        {
            get { return (double)GetValue(BtnHeightProperty); }
            set { SetValue(BtnHeightProperty, value); }
        }

        public Color EnabledColor
        {
            get { return (Color)GetValue(EnabledColorProperty); }
            set { SetValue(EnabledColorProperty, value); }
        }

        public Color PressedColor
        {
            get { return (Color)GetValue(PressedColorProperty); }
            set { SetValue(PressedColorProperty, value); }
        }

        public string ButtonText
        {
            // Not bindable: it reads and writes the label's text directly.
            get { return btnLabel.Text; }
            set { btnLabel.Text = value; }
        }

        /// <summary>
        /// A disabled button takes no taps, neither its action nor the added recognizers.
        /// </summary>
        public void SetBtnEnabled(bool enabled)
        {
            // Setting IsEnabled any other way leaves the old colour, since only this method and
            // the colour properties call UpdateColor.
            IsEnabled = enabled;
            UpdateColor();
        }

        public void SetBtnAction(Action action)
        {
            btnAction = action;
        }

        private void OnTapped()
        {
            // Checks IsEnabled again so the action never runs while the button is disabled.
            if (IsEnabled)
            {
                btnAction?.Invoke();
            }
        }

        private void UpdateHeight()
        {
            btnFrame.HeightRequest = BtnHeight;
            // Half the height gives fully rounded ends; Frame takes the radius as a float.
            btnFrame.CornerRadius = (float)(BtnHeight / 2);
        }

        private void UpdateColor()
        {
            // EnabledColor while enabled, PressedColor otherwise; a button that was never disabled
            // keeps EnabledColor.
            btnFrame.BackgroundColor = IsEnabled ? EnabledColor : PressedColor;
        }
    }
}
