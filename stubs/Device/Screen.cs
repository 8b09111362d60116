// Part of the phone stand-in: what is on the screen. Builds a tree of the visible elements of the top alert, popup
// or page (with their names and texts) that is both printed and searched by the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content.PM;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using FFImageLoading.Forms;

namespace MellaTec.Device
{
    /// <summary>An open alert, action sheet or prompt.</summary>
    sealed class Dialog
    {
        public readonly object Args;
        public string Typed;

        public Dialog(object args)
        {
            Args = args;
        }

        public string Title => (Args as AlertArguments)?.Title ?? (Args as ActionSheetArguments)?.Title ?? (Args as PromptArguments)?.Title;
        public string Message => (Args as AlertArguments)?.Message ?? (Args as PromptArguments)?.Message;

        public IEnumerable<string> Buttons
        {
            get
            {
                switch (Args)
                {
                    case AlertArguments a: return new[] { a.Accept, a.Cancel }.Where(b => b != null);
                    case ActionSheetArguments s: return (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null);
                    case PromptArguments p: return new[] { p.Accept, p.Cancel }.Where(b => b != null);
                }
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>The user presses a button, or (null) dismisses the dialog with back.</summary>
        public void Answer(string button)
        {
            switch (Args)
            {
                case AlertArguments a: a.SetResult(button != null && button == a.Accept); break;
                case ActionSheetArguments s: s.SetResult(button ?? s.Cancel); break;
                case PromptArguments p: p.SetResult(button != null && button == p.Accept ? (Typed ?? p.InitialValue ?? "") : null); break;
            }
        }
    }

    /// <summary>A list row, as a target of the commands.</summary>
    sealed class Row
    {
        public ListView List;
        public int Index = -1, Group = -1, InGroup = -1;
        public Cell Cell;
    }

    sealed class Node
    {
        public object Target;
        public Node Parent;
        public readonly List<Node> Children = new List<Node>();
        public string Kind;
        public List<string> Names = new List<string>();
        public string Text;
        public string Line;
        public bool Print = true;
        public bool Own = true;
        public string Extra;

        public IEnumerable<Node> All()
        {
            yield return this;
            foreach (var child in Children)
            {
                foreach (var n in child.All())
                {
                    yield return n;
                }
            }
        }
    }

    sealed class ScreenTree
    {
        static readonly Assembly formsCore = typeof(View).Assembly;
        readonly Dictionary<object, List<string>> names = new Dictionary<object, List<string>>(ReferenceEqualityComparer.Instance);
        readonly HashSet<Type> mapped = new HashSet<Type>();

        public Node Build(Element root)
        {
            return Visit(root, null, true);
        }

        Node Visit(object target, Node parent, bool print)
        {
            if (target is VisualElement ve && !ve.IsVisible)
            {
                return null;
            }
            if (target is Element owner)
            {
                MapFields(owner);
            }
            var node = new Node { Target = target, Parent = parent, Kind = target.GetType().Name, Print = print };
            if (names.TryGetValue(target, out var fieldNames))
            {
                node.Names.AddRange(fieldNames);
            }
            if (target is Element element)
            {
                foreach (var n in new[] { element.StyleId, element.AutomationId })
                {
                    if (!string.IsNullOrEmpty(n) && !node.Names.Contains(n))
                    {
                        node.Names.Add(n);
                    }
                }
            }
            parent?.Children.Add(node);
            Describe(node, print);
            return node;
        }

        void Describe(Node node, bool print)
        {
            bool tappable = node.Target is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            string tapMark = tappable ? " (tap)" : "";
            switch (node.Target)
            {
                case Page page:
                    node.Text = page.Title;
                    foreach (var item in page.ToolbarItems)
                    {
                        Visit(item, node, false).Text = item.Text;
                    }
                    Children(node, page, print);
                    node.Own = false;
                    return;
                case TabControl tabs:
                    var tabTexts = new List<string>();
                    for (int i = 0; i < tabs.Tabs.Count; i++)
                    {
                        var tab = tabs.Tabs[i];
                        var tabNode = Visit(tab, node, false);
                        tabNode.Text = tab.Text;
                        tabNode.Kind = "Tab";
                        tabTexts.Add((i == tabs.SelectedIndex ? "*" : "") + (tab.Text ?? "tab " + i) + (string.IsNullOrEmpty(tab.BadgeText) ? "" : " (" + tab.BadgeText + ")"));
                    }
                    node.Line = "tabs: " + string.Join(" | ", tabTexts);
                    var selected = tabs.SelectedIndex >= 0 && tabs.SelectedIndex < tabs.Tabs.Count ? tabs.Tabs[tabs.SelectedIndex].Content : null;
                    if (selected != null)
                    {
                        Visit(selected, node, print);
                    }
                    return;
                case ListView list:
                    DescribeList(node, list, print);
                    return;
                case Label label:
                    node.Text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    node.Line = Quote(node.Text) + tapMark;
                    node.Own = node.Text != null || node.Names.Count > 0;
                    return;
                case Button button:
                    node.Text = button.Text;
                    node.Line = "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)");
                    return;
                case ImageButton imageButton:
                    node.Line = "[" + Source(imageButton.Source) + "]" + (imageButton.IsEnabled ? "" : " (disabled)");
                    return;
                case Entry entry:
                    node.Text = entry.Placeholder;
                    node.Line = Input(entry.Text, entry.Placeholder, entry.IsPassword) + (entry.IsEnabled ? "" : " (disabled)");
                    return;
                case Editor editor:
                    node.Text = editor.Placeholder;
                    node.Line = Input(editor.Text, editor.Placeholder, false);
                    return;
                case SearchBar search:
                    node.Text = search.Placeholder;
                    node.Line = Input(search.Text, search.Placeholder, false);
                    return;
                case Picker picker:
                    node.Text = picker.Title;
                    var items = picker.Items.Select((s, i) => (i == picker.SelectedIndex ? "*" : "") + s);
                    node.Line = (picker.Title != null ? Quote(picker.Title) + " " : "") + "= " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "(none)")
                        + "  [" + string.Join(" | ", items) + "]";
                    return;
                case DatePicker date:
                    node.Line = date.Date.ToString(date.Format ?? "d");
                    return;
                case Switch toggle:
                    node.Line = toggle.IsToggled ? "on" : "off";
                    return;
                case CheckBox check:
                    node.Line = check.IsChecked ? "[x]" : "[ ]";
                    return;
                case ActivityIndicator indicator:
                    node.Own = indicator.IsRunning;
                    node.Line = "running";
                    return;
                case ProgressBar progress:
                    node.Line = Math.Round(progress.Progress * 100) + "%";
                    return;
                case Image image:
                    node.Line = Source(image.Source) + tapMark;
                    return;
                case CachedImage cached:
                    node.Line = Source(cached.Source) + tapMark;
                    return;
                case WebView web:
                    DescribeWeb(node, web);
                    return;
                case MenuItem menu:
                    node.Text = menu.Text;
                    return;
                case BoxView _:
                    node.Own = node.Names.Count > 0 || tappable;
                    node.Line = tapMark.Trim();
                    return;
            }
            if (node.Target is Element element)
            {
                int before = node.Children.Count;
                Children(node, element, print);
                bool custom = element.GetType().Assembly != formsCore;
                node.Own = node.Names.Count > 0 || tappable || (custom && node.Children.Count == before);
                node.Line = tapMark.Trim();
            }
        }

        void Children(Node node, Element element, bool print)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                if (child is VisualElement)
                {
                    Visit(child, node, print);
                }
            }
        }

        void DescribeList(Node node, ListView list, bool print)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
            {
                Visit(controller.HeaderElement, node, print);
            }
            var rows = new List<Node>();
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = new Node { Target = group.HeaderContent, Parent = node, Kind = "Group", Print = print, Text = CellText(group.HeaderContent) };
                    if (string.IsNullOrEmpty(header.Text))
                    {
                        header.Text = group.Name ?? group.BindingContext?.ToString();
                    }
                    header.Line = Quote(header.Text);
                    node.Children.Add(header);
                    for (int i = 0; i < group.Count; i++)
                    {
                        rows.Add(RowNode(node, new Row { List = list, Group = g, InGroup = i, Cell = group[i] }, g + "." + i, print));
                    }
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                {
                    rows.Add(RowNode(node, new Row { List = list, Index = i, Cell = templated[i] }, i.ToString(), print));
                }
            }
            node.Line = "(" + rows.Count + " rows" + (list.IsRefreshing ? ", refreshing" : "") + (list.IsPullToRefreshEnabled ? ", pull to refresh" : "") + ")";
            if (controller.FooterElement != null)
            {
                Visit(controller.FooterElement, node, print);
            }
        }

        Node RowNode(Node listNode, Row row, string label, bool print)
        {
            var node = new Node { Target = row, Parent = listNode, Kind = "row", Print = print };
            listNode.Children.Add(node);
            var cell = row.Cell;
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                MapFields(viewCell);
                var inner = Visit(viewCell.View, node, false);
                node.Text = string.Join(" | ", inner == null ? Enumerable.Empty<string>() : inner.All().Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t)));
            }
            else
            {
                node.Text = CellText(cell);
            }
            if (string.IsNullOrWhiteSpace(node.Text))
            {
                node.Text = cell?.BindingContext?.ToString();
            }
            var actions = cell?.ContextActions?.ToList() ?? new List<MenuItem>();
            foreach (var action in actions)
            {
                Visit(action, node, false).Text = action.Text;
            }
            node.Line = "[" + label + "] " + Shorten(node.Text, 160) + (actions.Count > 0 ? "  (actions: " + string.Join(", ", actions.Select(a => a.Text)) + ")" : "");
            return node;
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return string.Join(" | ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case SwitchCell toggle: return toggle.Text + ": " + (toggle.On ? "on" : "off");
                case EntryCell entry: return entry.Label + ": " + entry.Text;
                case ViewCell view: return view.View == null ? null : string.Join(" | ", new ScreenTree().Build(view.View)?.All().Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t)) ?? Enumerable.Empty<string>());
            }
            return null;
        }

        static string TextOf(Node n)
        {
            switch (n.Target)
            {
                case Label _:
                case Button _:
                    return n.Text;
                case Entry e: return e.Text;
                case Picker p: return p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null;
            }
            return null;
        }

        void DescribeWeb(Node node, WebView web)
        {
            var control = Phone.RendererOf(web)?.Control;
            string source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource ? "(html)" : null;
            if (control == null)
            {
                node.Line = "<" + source + "> (not shown yet)";
                return;
            }
            node.Text = control.Url;
            node.Line = "<" + control.Url + ">" + (control.IsLoading ? " loading" : "") + (control.Error != null ? " error: " + control.Error : "")
                + (control.Title != null && control.Title != control.Url ? " \"" + control.Title + "\"" : "");
            if (control.Html != null)
            {
                var text = Regex.Replace(control.Html, "<(script|style|title)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " "));
                node.Extra = Shorten(Regex.Replace(text, "\\s+", " ").Trim(), 300);
            }
        }

        void MapFields(object owner)
        {
            var ownerType = owner.GetType();
            for (var type = ownerType; type != null && type.Assembly != formsCore && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(BindableObject).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(object))
                    {
                        continue;
                    }
                    if (field.Name.Contains("<"))
                    {
                        continue;
                    }
                    if (field.GetValue(owner) is BindableObject value && !ReferenceEquals(value, owner))
                    {
                        if (!names.TryGetValue(value, out var list))
                        {
                            names[value] = list = new List<string>();
                        }
                        if (!list.Contains(field.Name))
                        {
                            list.Add(field.Name);
                        }
                    }
                }
            }
        }

        static string Input(string text, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(text))
            {
                return placeholder != null ? "(" + placeholder + ")" : "\"\"";
            }
            return password ? new string('•', text.Length) : Quote(text);
        }

        internal static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(no image)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return "glyph " + font.Glyph;
                case StreamImageSource _: return "(stream)";
            }
            return source.ToString();
        }

        internal static string Quote(string text) => text == null ? "" : "\"" + Shorten(text, 200) + "\"";

        internal static string Shorten(string text, int max)
        {
            if (text == null)
            {
                return "";
            }
            text = text.Replace("\r", "").Replace("\n", " / ");
            return text.Length <= max ? text : text.Substring(0, max) + "…";
        }
    }

    public sealed partial class Phone
    {
        static readonly ConditionalWeakTable<WebView, WebViewRenderer> renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();

        internal static WebViewRenderer RendererOf(WebView view) => renderers.TryGetValue(view, out var r) ? r : null;

        /// <summary>The popup or page the user sees: the top popup if any, else the deepest visible page.</summary>
        internal Page TopPage()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            return popup ?? CurrentPage();
        }

        internal Page CurrentPage()
        {
            var main = App?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is FlyoutPage flyout)
                {
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
                {
                    page = container.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>Gives each WebView on screen its renderer, as Android does when the view is attached.</summary>
        int AttachRenderers()
        {
            int count = 0;
            var pages = new List<Page> { CurrentPage() };
            pages.AddRange(PopupNavigation.Instance.PopupStack);
            foreach (var page in pages.Where(p => p != null))
            {
                // Only WebViews on the current page and on the popups get a renderer here, kept in
                // a table of their own; Xamarin.Forms on Android creates a renderer for every
                // visual element of an attached page and finds it through Platform.GetRenderer.
                foreach (var node in new ScreenTree().Build(page)?.All() ?? Enumerable.Empty<Node>())
                {
                    if (node.Target is WebView web && RendererOf(web) == null)
                    {
                        var type = Registrar.Registered.GetHandlerType(typeof(WebView)) ?? typeof(WebViewRenderer);
                        var renderer = (WebViewRenderer)Activator.CreateInstance(type, activity);
                        renderers.Add(web, renderer);
                        renderer.SetElement(web);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>The screen as text: header, navigation stack, open alert, top popup, current page.</summary>
        public string Screen()
        {
            if (looper == null || !looper.Thread.IsAlive)
            {
                return HasLeft ? "(the app has left; home screen)\n" : "(the phone is off)\n";
            }
            string text = null;
            Invoke(() => text = Draw());
            return text;
        }

        string Draw()
        {
            var sb = new StringBuilder();
            var metrics = activity.Resources.DisplayMetrics;
            var orientation = activity.RequestedOrientation;
            bool locked = orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.Landscape || orientation == ScreenOrientation.Locked
                || orientation == ScreenOrientation.SensorPortrait || orientation == ScreenOrientation.SensorLandscape;
            sb.Append("== ").Append(Xamarin.Forms.Device.Idiom.ToString().ToLowerInvariant()).Append(' ')
                .Append(Math.Round(metrics.WidthPixels / metrics.Density)).Append('x').Append(Math.Round(metrics.HeightPixels / metrics.Density)).Append(" dp, ")
                .Append(metrics.WidthPixels > metrics.HeightPixels ? "landscape" : "portrait").Append(locked ? " (rotation locked)" : " (rotation free)")
                .Append(", status bar ").Append(activity.Window.StatusBarColor.ToString()).AppendLine(" ==");
            if (HasLeft || activity.IsFinishing)
            {
                sb.AppendLine("(the app has left; home screen)");
                return sb.ToString();
            }
            var main = App?.MainPage;
            if (main == null)
            {
                sb.AppendLine("(no page)");
                return sb.ToString();
            }
            sb.Append("stack: ").Append(Describe(main));
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                sb.Append(" | modal: ").Append(string.Join(" > ", modals.Select(Describe)));
            }
            sb.AppendLine();
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                sb.Append("popups: ").AppendLine(string.Join(" > ", popups.Select(p => p.GetType().Name)));
            }
            var dialog = dialogs.LastOrDefault();
            if (dialog != null)
            {
                sb.Append("ALERT: ").AppendLine(ScreenTree.Quote(dialog.Title));
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    sb.Append("  ").AppendLine(ScreenTree.Quote(dialog.Message));
                }
                if (dialog.Args is PromptArguments)
                {
                    sb.Append("  input: ").AppendLine(ScreenTree.Quote(dialog.Typed ?? ""));
                }
                sb.Append("  ").AppendLine(string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            var popup = popups.LastOrDefault();
            if (popup != null)
            {
                sb.Append("POPUP ");
                Print(sb, new ScreenTree().Build(popup), 0);
            }
            var page = CurrentPage();
            sb.Append(popup != null ? "under it, PAGE " : "PAGE ");
            Print(sb, new ScreenTree().Build(page), 0);
            return sb.ToString();
        }

        static string Describe(Page page)
        {
            string one(Page p) => p.GetType().Name + (string.IsNullOrEmpty(p.Title) ? "" : " \"" + p.Title + "\"");
            switch (page)
            {
                case NavigationPage nav: return "NavigationPage[" + string.Join(" > ", nav.Navigation.NavigationStack.Select(Describe)) + "]";
                case FlyoutPage flyout: return "FlyoutPage[" + (flyout.Detail == null ? "" : Describe(flyout.Detail)) + "]";
                case TabbedPage tabs: return "TabbedPage[" + string.Join(" | ", tabs.Children.Select(c => (c == tabs.CurrentPage ? "*" : "") + Describe(c))) + "]";
            }
            return one(page);
        }

        static void Print(StringBuilder sb, Node node, int indent)
        {
            if (node == null)
            {
                return;
            }
            if (node.Target is Page page)
            {
                sb.Append(page.GetType().Name).Append(Names(node)).Append(string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")
                    .Append(page.IsBusy ? " (busy)" : "").AppendLine();
                var tools = page.ToolbarItems.Concat(page.Parent is NavigationPage nav ? nav.ToolbarItems : Enumerable.Empty<ToolbarItem>()).ToList();
                if (tools.Count > 0)
                {
                    sb.Append("  toolbar: ").AppendLine(string.Join(" ", tools.Select(t => "[" + t.Text + "]")));
                }
                indent = 1;
            }
            else if (node.Print && node.Own)
            {
                sb.Append(' ', indent * 2);
                if (!(node.Target is Row))
                {
                    sb.Append(node.Kind).Append(Names(node));
                }
                if (!string.IsNullOrEmpty(node.Line))
                {
                    sb.Append(node.Target is Row ? "" : ": ").Append(node.Line);
                }
                sb.AppendLine();
                if (node.Extra != null)
                {
                    sb.Append(' ', indent * 2 + 2).Append("| ").AppendLine(node.Extra);
                }
                indent++;
            }
            int rows = 0;
            foreach (var child in node.Children)
            {
                if (child.Print && child.Target is Row && ++rows > 50)
                {
                    continue;
                }
                if (child.Print)
                {
                    Print(sb, child, indent);
                }
            }
            if (rows > 50)
            {
                sb.Append(' ', indent * 2).Append("… ").Append(rows - 50).AppendLine(" more rows");
            }
        }

        static string Names(Node node) => node.Names.Count == 0 ? "" : " #" + node.Names[0];
    }
}
