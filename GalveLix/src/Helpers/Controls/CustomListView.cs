/*
 * Wraps ListView's VerticalScrollBarVisibility in a boolean bindable property, so it can be set or
 * bound as true or false.
 */
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A list whose vertical scroll bar can be hidden.
  /// </summary>
  public class CustomListView : ListView
  {
    /// <summary>
    /// The property defaults to true; a change maps true to Default and false to Never, and the
    /// default itself triggers no change.
    /// </summary>
    public static readonly BindableProperty VerticalScrollBarVisibleProperty =
      BindableProperty.Create(nameof(VerticalScrollBarVisible), typeof(bool), typeof(CustomListView), true,
        propertyChanged: (bindable, oldValue, newValue) =>
          ((CustomListView)bindable).VerticalScrollBarVisibility = (bool)newValue ? ScrollBarVisibility.Default : ScrollBarVisibility.Never);

    public CustomListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
    {
    }

    public bool VerticalScrollBarVisible
    {
      get { return (bool)GetValue(VerticalScrollBarVisibleProperty); }
      set { SetValue(VerticalScrollBarVisibleProperty, value); }
    }
  }
}
