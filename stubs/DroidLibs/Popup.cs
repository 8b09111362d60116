// Stand-in for the Android side of Rg.Plugins.Popup: Init and the hardware back for the popup stack.
using System;
using System.Linq;
using Android.Content;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context)
        {
        }

        /// <summary>Back goes to the top popup (closed unless it handles back itself); with none, to backPressedHandler.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(top);
                }
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
