/*
 * Wraps a tappable area, an image and a description label, each set by the caller through setter
 * methods.
 */
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Common
{
    public partial class SettingsButton : ContentView
    {
        public SettingsButton()
        {
            InitializeComponent();
        }
        public void SetAction(Action action)
        {
            // Each call adds another recognizer, so calling it twice runs both actions on one tap.
            btn.GestureRecognizers.Add(Helpers.Utils.CreateTapGestureRecognizer(action));
        }
        public void SetImage(string source)
        {
            image.Source = source;
            // Reloads so the newly assigned source is shown.
            image.ReloadImage();
        }
        public void SetDescription(string text)
        {
            description.Text = text;
        }
    }
}
