/*
 * Builds, in code, one row of the global ranking list. LoadDataTemplate returns a ViewCell whose
 * content is nested from the outside in: a padded grid, an outlined rounded frame, an inner
 * rounded frame, and then a four-column grid. That grid shows the position, a stack with the
 * nickname and restaurant name, a star icon and the points. Several colours are bound to UserId
 * through converters. FindConverter looks these converters up by key, first in the resources of
 * parentValues and then in the application resources.
 */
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
        private sealed class GlobalRankingItemTemplate
        {
		internal RankingView root;
		/// <summary>
		/// Elements whose Resources dictionaries FindConverter searches in array order. When this
		/// is null, only the application resources are searched.
		/// </summary>
		internal object[] parentValues;

		/// <summary>
		/// Each call builds a new cell tree. Converters are resolved while the cell is built, so a
		/// missing key throws KeyNotFoundException here, before any cell is returned.
		/// </summary>
		internal object LoadDataTemplate() 
		{ 
			var cell = new ViewCell();
			var userPosition = new Label();
			var columnsGrid = new Grid();
			var outlineFrame = new CustomFrame();
			var innerFrame = new Frame();
			var rowGrid = new Grid();
			var starImage = new CachedImage();
			var nameStack = new StackLayout();
			var lblUsername = new Label();
			var lblStoreName = new Label();
			var pointsLabel = new Label();
			// The name scope is attached to the cell, so the name "userPosition" resolves within
			// this cell alone. StyleId is given the same name only when it has not already been
			// set.
			var nameScope = new NameScope();
			NameScope.SetNameScope(cell, nameScope);
			((INameScope)nameScope).RegisterName("userPosition", userPosition);
			if (userPosition.StyleId == null)
				userPosition.StyleId = "userPosition";
			rowGrid.Padding = new Thickness (2);
			outlineFrame.HasShadow = false;
			outlineFrame.SetValue (Grid.RowProperty, 0);
			outlineFrame.CornerRadius = 14f;
			// UserId feeds the outline colour here, and also the inner background, the position
			// colour and the restaurant name colour. Row styling therefore follows the user id,
			// while the displayed text comes from other properties.
			outlineFrame.SetBinding (Frame.OutlineColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rocuInvert")));
			outlineFrame.BackgroundColor = Color.Transparent;
			outlineFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
			outlineFrame.Margin = new Thickness (0, 2);
			outlineFrame.Padding = new Thickness (0);
			innerFrame.HasShadow = false;
			innerFrame.CornerRadius = 14f;
			innerFrame.Padding = new Thickness (0);
			innerFrame.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rccuInvert")));
			columnsGrid.Padding = new Thickness (16, 0);
			columnsGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
			columnsGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			// The position, star and points columns size to their content, and the name stack
			// takes the remaining width. A long nickname is tail-truncated instead of pushing the
			// points out of the row.
			columnsGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			columnsGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)});
			columnsGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			columnsGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
			userPosition.SetValue (Grid.ColumnProperty, 0);
			userPosition.Margin = new Thickness (0, 0, 12, 0);
			userPosition.FontFamily = ThemeHelper.QuizBoldFont;
			userPosition.FontAttributes = FontAttributes.Bold;
			userPosition.HorizontalOptions = LayoutOptions.StartAndExpand;
			userPosition.VerticalOptions = LayoutOptions.Center;
			userPosition.SetBinding (Label.TextColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rpcuInvert")));
			// The format string appends a dot, so a Position of 3 is shown as "3.".
			userPosition.SetBinding (Label.TextProperty, new Binding ("Position", BindingMode.Default, null, null, "{0}."));
			userPosition.LineBreakMode = LineBreakMode.NoWrap;
			userPosition.HorizontalTextAlignment = TextAlignment.Start;
			userPosition.VerticalTextAlignment = TextAlignment.Center;
			columnsGrid.Children.Add (userPosition);
			nameStack.SetValue (Grid.ColumnProperty, 1);
			nameStack.HorizontalOptions = LayoutOptions.FillAndExpand;
			nameStack.VerticalOptions = LayoutOptions.Center;
			nameStack.Spacing = 0;
			nameStack.Margin = new Thickness (4);
			lblUsername.HorizontalOptions = LayoutOptions.Start;
			lblUsername.FontFamily = ThemeHelper.QuizBoldFont;
			lblUsername.TextColor = Color.White;
			lblUsername.SetBinding (Label.TextProperty, new Binding ("Nickname"));
			lblUsername.LineBreakMode = LineBreakMode.TailTruncation;
			nameStack.Children.Add (lblUsername);
			lblStoreName.HorizontalOptions = LayoutOptions.Start;
			lblStoreName.FontFamily = ThemeHelper.QuizFont;
			lblStoreName.SetBinding (Label.TextColorProperty, new Binding ("UserId", BindingMode.Default, FindConverter ("rpcuInvert")));
			lblStoreName.LineBreakMode = LineBreakMode.TailTruncation;
			lblStoreName.SetBinding (Label.TextProperty, new Binding ("RestaurantName"));
			// Text and visibility both come from RestaurantName; visibility goes through a
			// converter looked up by key.
			lblStoreName.SetBinding (VisualElement.IsVisibleProperty, new Binding ("RestaurantName", BindingMode.Default, FindConverter ("StringNullOrEmptyBoolConverter")));
			nameStack.Children.Add (lblStoreName);
			columnsGrid.Children.Add (nameStack);
			starImage.SetValue (Grid.ColumnProperty, 2);
			starImage.HeightRequest = 16;
			// The icon is downsampled to the view's size, so it is decoded at the 16-unit height
			// request rather than at full resolution.
			starImage.DownsampleToViewSize = true;
			starImage.BackgroundColor = Color.Transparent;
			starImage.VerticalOptions = LayoutOptions.Center;
			starImage.HorizontalOptions = LayoutOptions.EndAndExpand;
			starImage.Source = ImageSource.FromFile ("ic_star_green");
			columnsGrid.Children.Add (starImage);
			pointsLabel.SetValue (Grid.ColumnProperty, 3);
			pointsLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			pointsLabel.HorizontalTextAlignment = TextAlignment.End;
			pointsLabel.FontFamily = ThemeHelper.QuizBoldFont;
			pointsLabel.FontAttributes = FontAttributes.Bold;
			pointsLabel.TextColor = Color.White;
			pointsLabel.SetBinding (Label.TextProperty, new Binding ("Points"));
			pointsLabel.LineBreakMode = LineBreakMode.NoWrap;
			pointsLabel.VerticalTextAlignment = TextAlignment.Center;
			pointsLabel.VerticalOptions = LayoutOptions.Center;
			columnsGrid.Children.Add (pointsLabel);
			innerFrame.Content = columnsGrid;
			outlineFrame.Content = innerFrame;
			rowGrid.Children.Add (outlineFrame);
			cell.View = rowGrid; 
			return cell;
		}

		/// <summary>
		/// Returns the first match for the key. For example, if both a parent and the application
		/// define the same key, the parent's entry is used.
		/// </summary>
		private IValueConverter FindConverter(string key)
		{
			if (parentValues != null)
			{
				foreach (var parent in parentValues)
				{
					// The found value is cast directly, so a resource under this key that is not
					// an IValueConverter throws InvalidCastException.
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return (IValueConverter)value;
				}
			}
			// If Application.Current is null or the key is absent there, lookup falls through to
			// the exception below.
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return (IValueConverter)appValue;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
        }
    }
}
