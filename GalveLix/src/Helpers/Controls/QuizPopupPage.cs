/*
 * Subclasses build their card in the constructor with SetCard, CreateText and CreateButton, and a
 * caller then opens the popup with Show. Show pushes the page onto the shared popup stack and then
 * calls the OnShown hook. Close removes the page only while it is still on that stack. Each
 * subclass keeps its own state; this base holds none besides the page's content.
 */
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// The quiz popups' common part: a dimmed page with a card in the quiz colours, shown and
  /// closed through the popup stack.
  /// </summary>
  public abstract class QuizPopupPage : PopupPage
  {
    protected QuizPopupPage()
    {
      // An alpha of 0.6 darkens the page underneath without hiding it.
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);
    }

    public void Show(bool animate = true)
    {
      // The push is not awaited, so OnShown can run before the popup has finished appearing.
      PopupNavigation.Instance.PushAsync(this, animate);
      OnShown();
    }

    protected virtual void OnShown()
    {
    }

    protected void Close()
    {
      // Checking the stack first lets Close be called more than once, or after the popup was
      // dismissed, with no effect.
      if (PopupNavigation.Instance.PopupStack.Contains(this))
      {
        PopupNavigation.Instance.RemovePageAsync(this);
      }
    }

    protected void SetCard(params View[] children)
    {
      // Children are stacked in the order passed, 16 units apart.
      var card = new StackLayout { Spacing = 16 };
      foreach (var child in children)
      {
        card.Children.Add(child);
      }

      // Content is replaced as a whole, so calling SetCard again swaps in a new card.
      Content = new Frame
      {
        Margin = new Thickness(24),
        Padding = new Thickness(16),
        CornerRadius = 16,
        HasShadow = true,
        BackgroundColor = ThemeHelper.QuizDarkCrimsonColor,
        VerticalOptions = LayoutOptions.Center,
        Content = card
      };
    }

    protected static Label CreateText(string text)
    {
      return new Label
      {
        Text = text,
        FontSize = 18,
        FontFamily = ThemeHelper.QuizFont,
        TextColor = Color.White,
        HorizontalTextAlignment = TextAlignment.Center
      };
    }

    protected static Button CreateButton(string text, Color color, LayoutOptions horizontalOptions)
    {
      return new Button
      {
        Text = text,
        FontFamily = ThemeHelper.QuizBoldFont,
        TextColor = Color.White,
        BackgroundColor = color,
        HorizontalOptions = horizontalOptions
      };
    }
  }
}
