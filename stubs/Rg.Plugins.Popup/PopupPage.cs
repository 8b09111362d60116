// Stand-in for the Rg.Plugins.Popup library (not served here): only the members the app's popups use.
// A popup is a ContentPage shown over the current page; PopupNavigation keeps the stack of them.
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        /// <summary>Hardware back: not handled by the popup itself, so the popup stack closes it.</summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>The user tapped outside the popup: pops it when OnBackgroundClicked says so.</summary>
        public bool SendBackgroundClick()
        {
            bool close = OnBackgroundClicked();
            if (close && PopupNavigation.Instance.PopupStack.Contains(this))
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
            return close;
        }

        /// <summary>Whether a tap outside the popup closes it; by default CloseWhenBackgroundIsClicked.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}
