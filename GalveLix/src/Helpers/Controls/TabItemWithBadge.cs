using UXDivers.Artina.Shared;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A tab with a counter badge: BadgeText shows BadgeCount, and is empty while it is 0.
  /// </summary>
  public class TabItemWithBadge : TabItem
  {
    public static readonly BindableProperty BadgeCountProperty =
      BindableProperty.Create(nameof(BadgeCount), typeof(int), typeof(TabItemWithBadge), 0,
        propertyChanged: (bindable, oldValue, newValue) =>
          ((TabItemWithBadge)bindable).BadgeText = (int)newValue > 0 ? newValue.ToString() : string.Empty);

    public TabItemWithBadge()
    {
      BadgeText = string.Empty;
    }

    public int BadgeCount
    {
      get { return (int)GetValue(BadgeCountProperty); }
      set { SetValue(BadgeCountProperty, value); }
    }
  }
}
