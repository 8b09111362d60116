using System.Collections.Generic;

using FFImageLoading.Forms;

using GalveLix.Helpers;
using GalveLix.Helpers.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    public partial class RankingView : ContentView
    {
        private sealed partial class GlobalRankingItemTemplate
        {
		internal RankingView root;
		internal object[] parentValues;

		/// <summary>
		/// Builds one ranking row by hand: a padded grid holding an outline frame, an inner filled
		/// frame and a four-column grid for position, name block, star and points.
		/// </summary>
		internal object LoadDataTemplate() 
		{ 
			var __cell = new ViewCell();
			var userPosition = new Label();
			var __content = new Grid();
			var __frame2 = new CustomFrame();
			var __frame1 = new Frame();
			var __content2 = new Grid();
			var checkImage = new CachedImage();
			var __content4 = new StackLayout();
			var lblUsername = new Label();
			var lblStoreName = new Label();
			var label = new Label();
			var nameScope = new NameScope();
			// The cell gets its own name scope so every row can register "userPosition" without
			// the names colliding across rows.
			NameScope.SetNameScope(__cell, nameScope);
			((INameScope)nameScope).RegisterName("userPosition", userPosition);
			// StyleId is filled from the registered name only when nothing else has already set
			// it.
			if (userPosition.StyleId == null)
				userPosition.StyleId = "userPosition";
			__content2.Padding = new Thickness (2);
			__frame2.HasShadow = false;
			__frame2.SetValue (Grid.RowProperty, 0);
			__frame2.CornerRadius = 14f;
			// Outline, inner background, position colour and restaurant-name colour all bind to
			// UserId and use converters, which is how the signed-in user's row gets its own
			// styling.
			__frame2.SetBinding (Frame.OutlineColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rocuInvert")));
			__frame2.BackgroundColor = Color.Transparent;
			__frame2.HorizontalOptions = LayoutOptions.FillAndExpand;
			__frame2.Margin = new Thickness (0, 2);
			__frame2.Padding = new Thickness (0);
			__frame1.HasShadow = false;
			__frame1.CornerRadius = 14f;
			__frame1.Padding = new Thickness (0);
			__frame1.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rccuInvert")));
			__content.Padding = new Thickness (16, 0);
			__content.VerticalOptions = LayoutOptions.CenterAndExpand;
			__content.HorizontalOptions = LayoutOptions.FillAndExpand;
			// Auto, star, auto, auto: the name block takes whatever width is left, so long
			// nicknames and restaurant names are tail-truncated while position, star and points
			// keep their full width.
			__content.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			__content.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)});
			__content.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			__content.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			userPosition.SetValue (Grid.ColumnProperty, 0);
			userPosition.Margin = new Thickness (0, 0, 12, 0);
			userPosition.FontFamily = ThemeHelper.QuizBoldFont;
			userPosition.FontAttributes = FontAttributes.Bold;
			userPosition.HorizontalOptions = LayoutOptions.StartAndExpand;
			userPosition.VerticalOptions = LayoutOptions.Center;
			userPosition.SetBinding (Label.TextColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rpcuInvert")));
			// The format string appends a dot, so position 3 is shown as "3.".
			userPosition.SetBinding (Label.TextProperty, new Binding ("Position", BindingMode.Default, null, null, "{0}."));
			userPosition.LineBreakMode = LineBreakMode.NoWrap;
			userPosition.HorizontalTextAlignment = TextAlignment.Start;
			userPosition.VerticalTextAlignment = TextAlignment.Center;
			__content.Children.Add (userPosition);
			__content4.SetValue (Grid.ColumnProperty, 1);
			__content4.HorizontalOptions = LayoutOptions.FillAndExpand;
			__content4.VerticalOptions = LayoutOptions.Center;
			__content4.Spacing = 0;
			__content4.Margin = new Thickness (4);
			lblUsername.HorizontalOptions = LayoutOptions.Start;
			lblUsername.FontFamily = ThemeHelper.QuizBoldFont;
			lblUsername.TextColor = Color.White;
			lblUsername.SetBinding (Label.TextProperty, new Binding ("Nickname"));
			lblUsername.LineBreakMode = LineBreakMode.TailTruncation;
			__content4.Children.Add (lblUsername);
			lblStoreName.HorizontalOptions = LayoutOptions.Start;
			lblStoreName.FontFamily = ThemeHelper.QuizFont;
			lblStoreName.SetBinding (Label.TextColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rpcuInvert")));
			lblStoreName.LineBreakMode = LineBreakMode.TailTruncation;
			lblStoreName.SetBinding (Label.TextProperty, new Binding ("RestaurantName"));
			// The restaurant line is shown or hidden through a converter on RestaurantName, so
			// rows without a restaurant can show only the nickname.
			lblStoreName.SetBinding (VisualElement.IsVisibleProperty, new Binding ("RestaurantName", BindingMode.Default, FindConverter ("StringNullOrEmptyBoolConverter")));
			__content4.Children.Add (lblStoreName);
			__content.Children.Add (__content4);
			checkImage.SetValue (Grid.ColumnProperty, 2);
			checkImage.HeightRequest = 16;
			// Downsampling decodes the star at its 16-unit view height instead of at the size of
			// the source file.
			checkImage.DownsampleToViewSize = true;
			checkImage.BackgroundColor = Color.Transparent;
			checkImage.VerticalOptions = LayoutOptions.Center;
			checkImage.HorizontalOptions = LayoutOptions.EndAndExpand;
			checkImage.Source = ImageSource.FromFile ("ic_star_green");
			__content.Children.Add (checkImage);
			label.SetValue (Grid.ColumnProperty, 3);
			label.HorizontalOptions = LayoutOptions.FillAndExpand;
			label.HorizontalTextAlignment = TextAlignment.End;
			label.FontFamily = ThemeHelper.QuizBoldFont;
			label.FontAttributes = FontAttributes.Bold;
			label.TextColor = Color.White;
			label.SetBinding (Label.TextProperty, new Binding ("Points"));
			label.LineBreakMode = LineBreakMode.NoWrap;
			label.VerticalTextAlignment = TextAlignment.Center;
			label.VerticalOptions = LayoutOptions.Center;
			__content.Children.Add (label);
			// The frames are nested so the outer one draws the outline and the inner one the
			// filled background, both with a corner radius of 14.
			__frame1.Content = __content;
			__frame2.Content = __frame1;
			__content2.Children.Add (__frame2);
			__cell.View = __content2; 
			return __cell;
		}

		/// <summary>
		/// Resolves a converter the way a StaticResource lookup would: each element in parentValues
		/// is checked in order and the first match wins, then the application resources. A missing
		/// key throws KeyNotFoundException, so a renamed resource key breaks every row as soon as
		/// the template loads.
		/// </summary>
		private IValueConverter FindConverter(string key)
		{
			if (parentValues != null)
			{
				foreach (var parent in parentValues)
				{
					// The cast is unchecked, so a resource under this key that is not an
					// IValueConverter throws InvalidCastException here rather than failing
					// quietly.
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return (IValueConverter)value;
				}
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return (IValueConverter)appValue;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
        }
    }
}
