/*
 * Reusable view combining a tappable element, an image, a description label and a badge; callers
 * configure it after construction through the setter methods, and layout shrinks the description
 * font on narrow iOS screens.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using UXDivers.Artina.Shared;

namespace GalveLix.Screens.Base
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ButtonWithDescription : ContentView
	{
		public ButtonWithDescription()
		{
			InitializeComponent();
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            // The test uses the main page's width, not this view's, so every instance on a
            // 375-wide or narrower iOS page gets the smaller font.
            if (Application.Current.MainPage.Width <= 375 && Device.RuntimePlatform == Device.iOS)
            {
                // On smaller iOS screens, use a smaller description font
                this.description.FontSize = 12;
            }

            base.OnSizeAllocated(width, height);
        }
        public void SetAction(Action action)
        {
            // Each call adds another recognizer, so calling twice makes one tap run both actions.
            this.btn.GestureRecognizers.Add(Utils.CreateTapGestureRecognizer(action));
        }

        public void SetImage( string source )
        {
            this.image.Source = source;
            // Forces the cached image view to load the newly assigned source.
            this.image.ReloadImage();
        }

        public void SetDescription( string text )
        {
            this.description.Text = text;
        }

        public void SetBadgeText( string text )
        {
            this.badgeText.Text = text;
            // Setting any text also shows the badge.
            this.badge.IsVisible = true;
        }


	}
}
