// Stand-in for the UXDivers.Artina.Shared library (Grial UI kit, not served here): only the members the app calls.
// A tab bar (the strip, one item per TabItem built from TabTemplate) and a content area that shows the
// selected tab's Content. SelectedIndex drives the selection; tapping a strip item sets it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }

    public class TabControl : ContentView
    {
        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabControl), TabStripPlacement.Top,
                propertyChanged: (b, o, n) => ((TabControl)b).ApplyStripLayout());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabControl)b).UpdateSelection(true));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(TabItem), typeof(TabControl), null, BindingMode.TwoWay,
                coerceValue: (b, v) => ((TabControl)b).CoerceSelectedItem((TabItem)v),
                propertyChanged: (b, o, n) => ((TabControl)b).OnSelectedItemChanged((TabItem)n));

        public static readonly BindableProperty SingleDescriptionTabsProperty =
            BindableProperty.Create(nameof(SingleDescriptionTabs), typeof(bool), typeof(TabControl), false);

        public static readonly BindableProperty TabStripHeightRequestProperty =
            BindableProperty.Create(nameof(TabStripHeightRequest), typeof(double), typeof(TabControl), -1d,
                propertyChanged: (b, o, n) => ((TabControl)b).ApplyStripLayout());

        public static readonly BindableProperty TabStripBackgroundColorProperty =
            BindableProperty.Create(nameof(TabStripBackgroundColor), typeof(Color), typeof(TabControl), Color.Default,
                propertyChanged: (b, o, n) => ((TabControl)b).strip.BackgroundColor = (Color)n);

        public static readonly BindableProperty TabStripItemBackgroundColorProperty =
            BindableProperty.Create(nameof(TabStripItemBackgroundColor), typeof(Color), typeof(TabControl), Color.Default,
                propertyChanged: (b, o, n) => ((TabControl)b).ApplyItemColors());

        public static readonly BindableProperty TabContentBackgroundColorProperty =
            BindableProperty.Create(nameof(TabContentBackgroundColor), typeof(Color), typeof(TabControl), Color.Default,
                propertyChanged: (b, o, n) => ((TabControl)b).contentHost.BackgroundColor = (Color)n);

        public static readonly BindableProperty TabTemplateProperty =
            BindableProperty.Create(nameof(TabTemplate), typeof(DataTemplate), typeof(TabControl), null,
                propertyChanged: (b, o, n) => ((TabControl)b).Rebuild());

        public static readonly BindableProperty TabContentHeightRequestProperty =
            BindableProperty.Create(nameof(TabContentHeightRequest), typeof(double), typeof(TabControl), -1d,
                propertyChanged: (b, o, n) => ((TabControl)b).contentHost.HeightRequest = (double)n);

        public static readonly BindableProperty AnimateTransitionProperty =
            BindableProperty.Create(nameof(AnimateTransition), typeof(bool), typeof(TabControl), false);

        private readonly ObservableCollection<TabItem> tabs = new ObservableCollection<TabItem>();
        private readonly List<TabItem> subscribed = new List<TabItem>();
        private readonly List<ContentView> stripItems = new List<ContentView>();
        private readonly List<ContentView> contentHolders = new List<ContentView>();
        private readonly Grid layout;
        private readonly Grid strip;
        private readonly Grid contentHost;

        public TabControl()
        {
            strip = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            contentHost = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            layout = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            layout.Children.Add(contentHost);
            layout.Children.Add(strip);
            ApplyStripLayout();
            Content = layout;
            tabs.CollectionChanged += OnTabsChanged;
        }

        /// <summary>Raised with (this control, the selected TabItem) when SelectedIndex changes.</summary>
        public event Action<object, object> TabSelected;

        public IList<TabItem> Tabs
        {
            get { return tabs; }
        }

        public TabStripPlacement TabStripPlacement
        {
            get { return (TabStripPlacement)GetValue(TabStripPlacementProperty); }
            set { SetValue(TabStripPlacementProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public TabItem SelectedItem
        {
            get { return (TabItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool SingleDescriptionTabs
        {
            get { return (bool)GetValue(SingleDescriptionTabsProperty); }
            set { SetValue(SingleDescriptionTabsProperty, value); }
        }

        public double TabStripHeightRequest
        {
            get { return (double)GetValue(TabStripHeightRequestProperty); }
            set { SetValue(TabStripHeightRequestProperty, value); }
        }

        public Color TabStripBackgroundColor
        {
            get { return (Color)GetValue(TabStripBackgroundColorProperty); }
            set { SetValue(TabStripBackgroundColorProperty, value); }
        }

        public Color TabStripItemBackgroundColor
        {
            get { return (Color)GetValue(TabStripItemBackgroundColorProperty); }
            set { SetValue(TabStripItemBackgroundColorProperty, value); }
        }

        public Color TabContentBackgroundColor
        {
            get { return (Color)GetValue(TabContentBackgroundColorProperty); }
            set { SetValue(TabContentBackgroundColorProperty, value); }
        }

        public DataTemplate TabTemplate
        {
            get { return (DataTemplate)GetValue(TabTemplateProperty); }
            set { SetValue(TabTemplateProperty, value); }
        }

        public double TabContentHeightRequest
        {
            get { return (double)GetValue(TabContentHeightRequestProperty); }
            set { SetValue(TabContentHeightRequestProperty, value); }
        }

        /// <summary>Kept for the style; switching tabs is immediate here.</summary>
        public bool AnimateTransition
        {
            get { return (bool)GetValue(AnimateTransitionProperty); }
            set { SetValue(AnimateTransitionProperty, value); }
        }

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var tab in subscribed)
            {
                tab.PropertyChanged -= OnTabPropertyChanged;
            }
            subscribed.Clear();
            foreach (var tab in tabs)
            {
                if (tab == null)
                {
                    throw new ArgumentNullException(nameof(tab), "A TabControl cannot hold a null tab.");
                }
                tab.PropertyChanged += OnTabPropertyChanged;
                subscribed.Add(tab);
            }
            Rebuild();
        }

        private void OnTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TabItem.ContentProperty.PropertyName)
            {
                int index = tabs.IndexOf((TabItem)sender);
                if (index >= 0 && index < contentHolders.Count)
                {
                    contentHolders[index].Content = ((TabItem)sender).Content;
                }
            }
        }

        /// <summary>Builds the strip items and the content holders anew from Tabs and TabTemplate.</summary>
        private void Rebuild()
        {
            foreach (var holder in contentHolders)
            {
                holder.Content = null;
            }
            contentHolders.Clear();
            stripItems.Clear();
            contentHost.Children.Clear();
            strip.Children.Clear();
            strip.ColumnDefinitions.Clear();

            for (int i = 0; i < tabs.Count; i++)
            {
                var tab = tabs[i];
                strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var item = new ContentView
                {
                    BindingContext = tab,
                    BackgroundColor = TabStripItemBackgroundColor,
                    Content = CreateTabView(tab)
                };
                item.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => SelectTab(tab))
                });
                Grid.SetColumn(item, i);
                strip.Children.Add(item);
                stripItems.Add(item);

                var holder = new ContentView { IsVisible = false, Content = tab.Content };
                contentHost.Children.Add(holder);
                contentHolders.Add(holder);
            }
            UpdateSelection(false);
        }

        private View CreateTabView(TabItem tab)
        {
            DataTemplate template = TabTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(tab, this);
            }
            object created = template?.CreateContent();
            if (created is View view)
            {
                return view;
            }
            if (created is ViewCell cell)
            {
                return cell.View;
            }
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, nameof(TabItem.Text));
            return label;
        }

        private void SelectTab(TabItem tab)
        {
            int index = tabs.IndexOf(tab);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
        }

        /// <summary>Marks the tab at SelectedIndex selected and shows its content; raises TabSelected when asked.</summary>
        private void UpdateSelection(bool raise)
        {
            int index = SelectedIndex;
            TabItem selected = index >= 0 && index < tabs.Count ? tabs[index] : null;
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].IsSelected = i == index;
                if (i < contentHolders.Count)
                {
                    contentHolders[i].IsVisible = i == index;
                }
            }
            SelectedItem = selected;
            if (raise && selected != null)
            {
                TabSelected?.Invoke(this, selected);
            }
        }

        private object CoerceSelectedItem(TabItem value)
        {
            if (value == null || tabs.Contains(value))
            {
                return value;
            }
            int index = SelectedIndex;
            return index >= 0 && index < tabs.Count ? tabs[index] : null;
        }

        private void OnSelectedItemChanged(TabItem item)
        {
            int index = item == null ? -1 : tabs.IndexOf(item);
            if (index >= 0 && index != SelectedIndex)
            {
                SelectedIndex = index;
            }
        }

        private void ApplyItemColors()
        {
            foreach (var item in stripItems)
            {
                item.BackgroundColor = TabStripItemBackgroundColor;
            }
        }

        private void ApplyStripLayout()
        {
            double height = TabStripHeightRequest;
            var stripRow = new RowDefinition { Height = height > 0 ? new GridLength(height) : GridLength.Auto };
            var contentRow = new RowDefinition { Height = GridLength.Star };
            strip.HeightRequest = height;
            layout.RowDefinitions.Clear();
            if (TabStripPlacement == TabStripPlacement.Bottom)
            {
                layout.RowDefinitions.Add(contentRow);
                layout.RowDefinitions.Add(stripRow);
                Grid.SetRow(contentHost, 0);
                Grid.SetRow(strip, 1);
            }
            else
            {
                layout.RowDefinitions.Add(stripRow);
                layout.RowDefinitions.Add(contentRow);
                Grid.SetRow(strip, 0);
                Grid.SetRow(contentHost, 1);
            }
        }
    }
}
