using GalveLix.Interfaces;
using GalveLix.Resx;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  public static class Utils
  {
    public static TapGestureRecognizer CreateTapGestureRecognizer(Action action)
    {
      return new TapGestureRecognizer { Command = new Command(action) };
    }

    public static void DisplaySomethingWentWrongDialog(Page page)
    {
      Device.BeginInvokeOnMainThread(async () => await page.DisplayAlert(AppResources.Error, AppResources.SomethingWentWrong, AppResources.ButtonOK));
    }

    /// <summary>
    /// An image's SizeChanged handler: a banner laid out wider than tall fills its width,
    /// otherwise it shows whole.
    /// </summary>
    public static void ExpandableImageAspectRatio(object sender, EventArgs e)
    {
      if (sender is Image image && image.Width > 0 && image.Height > 0)
      {
        image.Aspect = image.Width > image.Height ? Aspect.AspectFill : Aspect.AspectFit;
      }
    }

    /// <summary>
    /// The page the user sees: the top modal page, else the top of the navigation stack.
    /// </summary>
    public static Page GetCurrentPage()
    {
      var mainPage = Application.Current?.MainPage;
      if (mainPage == null)
      {
        return null;
      }

      return mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage.Navigation.NavigationStack.LastOrDefault() ?? mainPage;
    }

    /// <summary>
    /// The margin that keeps a tablet cell at the widest of the given widths (in pixels) that
    /// fits the screen, and never below the minimum margin (in dp).
    /// </summary>
    public static Thickness GetMarginForCellWidth(int smallWidth, int bigWidth, int largeWidth, int hugeWidth, int minimumMargin, int verticalMargin)
    {
      var screenWidth = App.DisplayWidth * App.DensityRatio;
      var cellWidth = screenWidth >= hugeWidth ? hugeWidth : screenWidth >= largeWidth ? largeWidth : screenWidth >= bigWidth ? bigWidth : smallWidth;
      var side = Math.Max(minimumMargin, (screenWidth - cellWidth) / 2 / Math.Max(App.DensityRatio, 1));
      return new Thickness(side, verticalMargin, side, verticalMargin);
    }

    /// <summary>
    /// Disables the tapped view for half a second, so a second tap does nothing.
    /// </summary>
    public static async Task PreventDoubleClick(View view)
    {
      if (view == null)
      {
        return;
      }

      view.IsEnabled = false;
      await Task.Delay(500);
      view.IsEnabled = true;
    }

    public static void PreventDoubleClickRun(View view)
    {
      Device.BeginInvokeOnMainThread(async () => await PreventDoubleClick(view));
    }

    /// <summary>
    /// Turns a failed request into what the user sees. 401 or 403: signs in again with the stored
    /// credentials, then positiveCallback retries, or negativeCallback runs when that fails. No
    /// network or server: offers a retry, which runs neutralCallback (positiveCallback when there
    /// is none), or cancelCallback when declined. Anything else: the generic error dialog.
    /// </summary>
    public static async void RequestUnsuccesful(object response, bool retried, Page page, Action positiveCallback, Action negativeCallback, Action neutralCallback = null, Action cancelCallback = null)
    {
      if (response is HttpStatusCode status && (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden))
      {
        SessionHelper.AttemptLogin(page, positiveCallback, negativeCallback);
      }
      else if (response is NetworkStatus network)
      {
        if (await NetworkHelper.DisplayNetworkAlert(page, network, true))
        {
          (neutralCallback ?? positiveCallback)?.Invoke();
        }
        else
        {
          cancelCallback?.Invoke();
        }
      }
      else
      {
        DisplaySomethingWentWrongDialog(page);
      }
    }
  }
}
