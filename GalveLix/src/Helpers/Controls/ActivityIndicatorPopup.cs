using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A spinning indicator over the page while the app is busy. Showing it while it is shown, or
  /// dismissing it while it is not, does nothing; either may be called from any thread.
  /// </summary>
  public class ActivityIndicatorPopup : PopupPage
  {
    /// <summary>
    /// The one the app shares.
    /// </summary>
    public static ActivityIndicatorPopup Instance { get; } = new ActivityIndicatorPopup();

    public ActivityIndicatorPopup()
    {
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
      CloseWhenBackgroundIsClicked = false;
      Content = new ActivityIndicator
      {
        IsRunning = true,
        Color = ThemeHelper.AccentColor,
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center
      };
    }

    public void Show(bool animate = true)
    {
      RunOnMainThread(() =>
      {
        if (!IsShown())
        {
          PopupNavigation.Instance.PushAsync(this, animate);
        }
      });
    }

    public void Dismiss(bool animate = true)
    {
      RunOnMainThread(() =>
      {
        if (IsShown())
        {
          PopupNavigation.Instance.RemovePageAsync(this, animate);
        }
      });
    }

    private bool IsShown()
    {
      return PopupNavigation.Instance.PopupStack.Contains(this);
    }

    private static void RunOnMainThread(Action action)
    {
      if (Device.IsInvokeRequired)
      {
        Device.BeginInvokeOnMainThread(action);
      }
      else
      {
        action();
      }
    }
  }
}
