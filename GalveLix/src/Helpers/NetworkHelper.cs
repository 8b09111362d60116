using GalveLix.Interfaces;
using GalveLix.Resx;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The device's connection and the alerts for requests that failed on the way.
  /// </summary>
  public static class NetworkHelper
  {
    public static bool HasInternetConnection()
    {
      return NetworkInterface.GetIsNetworkAvailable();
    }

    /// <summary>
    /// Tells why the request did not get through. With retry the alert offers Retry and Cancel
    /// and answers true for Retry; without it the alert has only OK and answers false.
    /// </summary>
    public static Task<bool> DisplayNetworkAlert(Page page, NetworkStatus status, bool retry)
    {
      string message;
      switch (status)
      {
        case NetworkStatus.NotConnected:
          message = AppResources.NoInternetConnection;
          break;
        case NetworkStatus.NotReachable:
          message = AppResources.ServerNotReachable;
          break;
        case NetworkStatus.NotSupported:
          message = AppResources.RequestNotSupported;
          break;
        default:
          message = AppResources.NetworkError;
          break;
      }

      return Alert(page, message, retry);
    }

    public static Task DisplayHttpAlert(Page page, HttpStatusCode status, bool retry)
    {
      return Alert(page, string.Format(AppResources.HttpError, (int)status), retry);
    }

    private static Task<bool> Alert(Page page, string message, bool retry)
    {
      return Device.InvokeOnMainThreadAsync(async () =>
      {
        if (retry)
        {
          return await page.DisplayAlert(AppResources.Error, message, AppResources.Retry, AppResources.Cancel);
        }

        await page.DisplayAlert(AppResources.Error, message, AppResources.ButtonOK);
        return false;
      });
    }
  }
}
