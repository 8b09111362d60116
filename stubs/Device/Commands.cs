// Part of the phone stand-in: the user's commands (tap, type, pick, row, refresh, back, answer, browse, push, open),
// done through Xamarin.Forms' public drivers the way a platform renderer would do them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace MellaTec.Device
{
    public sealed partial class Phone
    {
        void Execute(string verb, string rest)
        {
            var dialog = dialogs.LastOrDefault();
            if (dialog != null && verb != "answer" && verb != "back" && !(verb == "type" && dialog.Args is PromptArguments))
            {
                throw new PhoneException("An alert is open (" + dialog.Title + "): answer it first.");
            }
            switch (verb)
            {
                case "tap":
                    Tap(Find(Unquote(rest), null, "tap"));
                    break;
                case "type":
                    var (field, text) = SplitFirst(rest);
                    if (dialog != null)
                    {
                        dialog.Typed = text;
                        break;
                    }
                    Type(Find(field, n => n.Target is InputView || n.Target is SearchBar, "type into"), text);
                    break;
                case "pick":
                    var (pickerName, choice) = SplitLast(rest);
                    Pick(Find(pickerName, n => n.Target is Picker, "pick from"), choice);
                    break;
                case "row":
                    var (listName, index) = rest.Trim().Contains(' ') ? SplitLast(rest) : (null, rest.Trim());
                    var lists = ScopeRoot().All().Where(n => n.Target is ListView).ToList();
                    var list = listName != null ? Find(listName, n => n.Target is ListView, "find the list")
                        : lists.Count == 1 ? lists[0] : throw new PhoneException("Name the list: " + lists.Count + " lists are on the screen.");
                    var row = list.Children.FirstOrDefault(n => n.Target is Row && RowLabel((Row)n.Target) == index)
                        ?? throw new PhoneException($"No row {index} in {listName} ({list.Children.Count(n => n.Target is Row)} rows).");
                    Tap(row);
                    break;
                case "refresh":
                    Refresh(Find(Unquote(rest), n => n.Target is ListView || n.Target is RefreshView, "refresh"));
                    break;
                case "back":
                    if (dialog != null)
                    {
                        dialogs.Remove(dialog);
                        dialog.Answer(null);
                        break;
                    }
                    activity.OnBackPressed();
                    break;
                case "answer":
                    if (dialog == null)
                    {
                        throw new PhoneException("No alert is open.");
                    }
                    var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), Unquote(rest), StringComparison.OrdinalIgnoreCase))
                        ?? throw new PhoneException("The alert has no button " + rest + " (it has " + string.Join(", ", dialog.Buttons) + ").");
                    dialogs.Remove(dialog);
                    dialog.Answer(button);
                    break;
                case "browse":
                    Browse(Unquote(rest));
                    break;
                case "push":
                    ((PushNotificationStandIn)CrossFirebasePushNotification.Current).ReceiveNotification(ParseJson(rest));
                    break;
                case "open":
                    // Unlike a real intent, this one has no action and holds only string extras.
                    // ParseJson turns any value that is not a JSON string into its raw JSON text,
                    // so 5 arrives as "5". The intent goes straight to the activity's new-intent
                    // path.
                    var intent = new Intent();
                    foreach (var pair in ParseJson(rest))
                    {
                        intent.PutExtra(pair.Key, (string)pair.Value);
                    }
                    activity.PerformNewIntent(intent);
                    break;
                default:
                    throw new PhoneException("Unknown command " + verb + ". Commands: tap NAME, type NAME TEXT, pick NAME INDEX, row NAME INDEX, refresh NAME, back, answer BUTTON, browse URL, push JSON, open JSON, wait MS, screen, quit.");
            }
        }

        Node ScopeRoot()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            return new ScreenTree().Build((Page)popup ?? CurrentPage()) ?? throw new PhoneException("Nothing is shown.");
        }

        /// <summary>Finds a visible element by name (x:Name, field, StyleId, AutomationId) or text; "A/B" looks for B inside A,
        /// and "LIST/3" is a list's row.</summary>
        Node Find(string path, Func<Node, bool> accept, string purpose)
        {
            var root = ScopeRoot();
            var found = FindIn(root, path, accept);
            if (found == null && path.Contains('/'))
            {
                var scope = root;
                var parts = path.Split('/');
                for (int i = 0; i < parts.Length && scope != null; i++)
                {
                    scope = scope.Target is ListView ? scope.Children.FirstOrDefault(n => n.Target is Row r && RowLabel(r) == parts[i])
                        : FindIn(scope, parts[i], i == parts.Length - 1 ? accept : null);
                }
                found = scope;
            }
            if (found == null && PopupNavigation.Instance.PopupStack.Count > 0 && path.Equals("background", StringComparison.OrdinalIgnoreCase))
            {
                found = root;
            }
            return found ?? throw new PhoneException($"Nothing to {purpose} named \"{path}\" on the screen.");
        }

        static Node FindIn(Node scope, string name, Func<Node, bool> accept)
        {
            var nodes = scope.All().Skip(1).Where(n => accept == null || accept(n)).ToList();
            string key = name.Trim();
            var byName = nodes.FirstOrDefault(n => n.Names.Any(x => string.Equals(x.TrimStart('_'), key.TrimStart('_'), StringComparison.OrdinalIgnoreCase)));
            if (byName != null)
            {
                return byName;
            }
            var byText = nodes.FirstOrDefault(n => n.Text != null && string.Equals(n.Text.Trim(), key, StringComparison.OrdinalIgnoreCase));
            if (byText != null)
            {
                return byText;
            }
            var partial = nodes.Where(n => n.Text != null && !(n.Target is Row) && n.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (partial.Count > 1)
            {
                throw new PhoneException($"\"{name}\" is ambiguous: " + string.Join(", ", partial.Take(5).Select(n => n.Kind + " \"" + n.Text + "\"")));
            }
            return partial.FirstOrDefault();
        }

        static string RowLabel(Row row) => row.Index >= 0 ? row.Index.ToString() : row.Group + "." + row.InGroup;

        void Tap(Node node)
        {
            switch (node.Target)
            {
                case Page page when page is PopupPage popup:
                    popup.SendBackgroundClick();
                    return;
                case Row row:
                    TapRow(row);
                    return;
                case MenuItem menu:
                    // On a device, a tap on a disabled item does nothing. Here it throws, so the
                    // command reports that it was refused.
                    if (!menu.IsEnabled)
                    {
                        throw new PhoneException(menu.Text + " is disabled.");
                    }
                    ((IMenuItemController)menu).Activate();
                    return;
                case TabItem tab:
                    var control = node.Parent?.Target as TabControl ?? throw new PhoneException("The tab has no TabControl.");
                    control.SelectedIndex = control.Tabs.IndexOf(tab);
                    return;
            }
            if (!(node.Target is VisualElement element))
            {
                throw new PhoneException("Cannot tap " + node.Kind + ".");
            }
            // A real screen silently ignores a tap on a disabled or input-transparent element.
            // Here the tap throws so the caller sees the refusal.
            if (!element.IsEnabled || element.InputTransparent)
            {
                throw new PhoneException(node.Kind + " " + (node.Names.FirstOrDefault() ?? node.Text) + " is disabled.");
            }
            switch (element)
            {
                case IButtonController button:
                    button.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
                case InputView _:
                case Picker _:
                    SetFocus(element, true);
                    return;
            }
            if (SendTapped(element))
            {
                return;
            }
            for (var up = node.Parent; up != null; up = up.Parent)
            {
                if (up.Target is Row row)
                {
                    TapRow(row);
                    return;
                }
                if (up.Target is VisualElement parent && (!parent.IsEnabled || parent.InputTransparent))
                {
                    break;
                }
                if (up.Target is IButtonController button)
                {
                    button.SendClicked();
                    return;
                }
                if (up.Target is View view && SendTapped(view))
                {
                    return;
                }
            }
            var inner = node.All().Skip(1).FirstOrDefault(n => n.Target is IButtonController || (n.Target is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
            if (inner != null)
            {
                Tap(inner);
                return;
            }
            // A tap that reaches no handler throws here, whereas a device would simply ignore it.
            throw new PhoneException("Tapping " + node.Kind + " " + (node.Names.FirstOrDefault() ?? node.Text) + " does nothing.");
        }

        static bool SendTapped(VisualElement element)
        {
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0)
            {
                return false;
            }
            foreach (var tap in taps)
            {
                tap.SendTapped((View)element);
            }
            return true;
        }

        static void TapRow(Row row)
        {
            if (row.Cell != null && !row.Cell.IsEnabled)
            {
                throw new PhoneException("Row " + RowLabel(row) + " is disabled.");
            }
            if (row.Index >= 0)
            {
                row.List.NotifyRowTapped(row.Index, null);
            }
            else
            {
                row.List.NotifyRowTapped(row.Group, row.InGroup, null);
            }
        }

        static void SetFocus(VisualElement element, bool focused)
        {
            if (element.IsFocused != focused)
            {
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
            }
        }

        static void Type(Node node, string text)
        {
            var element = (VisualElement)node.Target;
            if (!element.IsEnabled)
            {
                throw new PhoneException(node.Kind + " " + (node.Names.FirstOrDefault() ?? node.Text) + " is disabled.");
            }
            if (element is InputView input && input.IsReadOnly)
            {
                throw new PhoneException(node.Kind + " " + (node.Names.FirstOrDefault() ?? node.Text) + " is read-only.");
            }
            SetFocus(element, true);
            switch (element)
            {
                // The whole text is set in one assignment, so TextChanged fires once and not once
                // per keystroke. Completed is always sent, while on a device an Entry needs the
                // return key for it.
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                // On a device an Editor sends Completed when it loses focus. Here it is sent right
                // after the text is set, before the focus is cleared.
                case Editor editor:
                    editor.Text = text;
                    editor.SendCompleted();
                    break;
                // The search button is never pressed, so SearchButtonPressed and SearchCommand do
                // not run the way they would when a user submits the search.
                case SearchBar search:
                    search.Text = text;
                    break;
                case InputView other:
                    other.Text = text;
                    break;
            }
            SetFocus(element, false);
        }

        static void Pick(Node node, string choice)
        {
            var picker = (Picker)node.Target;
            if (!picker.IsEnabled)
            {
                throw new PhoneException("Picker " + (node.Names.FirstOrDefault() ?? node.Text) + " is disabled.");
            }
            if (!int.TryParse(choice, out var index))
            {
                index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            }
            if (index < 0 || index >= picker.Items.Count)
            {
                throw new PhoneException($"No item {choice} in the picker ({picker.Items.Count} items).");
            }
            SetFocus(picker, true);
            // The index is set directly, without the picker dialog that a device opens.
            picker.SelectedIndex = index;
            SetFocus(picker, false);
        }

        static void Refresh(Node node)
        {
            switch (node.Target)
            {
                case ListView list:
                    if (!list.IsPullToRefreshEnabled || !list.IsEnabled)
                    {
                        throw new PhoneException("The list does not refresh when pulled.");
                    }
                    list.IsRefreshing = true;
                    ((IListViewController)list).SendRefreshing();
                    break;
                case RefreshView refresh:
                    refresh.IsRefreshing = true;
                    break;
            }
        }

        void Browse(string url)
        {
            var web = ScopeRoot().All().Select(n => n.Target).OfType<WebView>().FirstOrDefault()
                ?? throw new PhoneException("No web view on the screen.");
            if (RendererOf(web) == null)
            {
                AttachRenderers();
            }
            RendererOf(web).Control.Navigate(url);
        }

        static Dictionary<string, object> ParseJson(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        throw new PhoneException("Expected a JSON object.");
                    }
                    return doc.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                        p => (object)(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
                }
            }
            catch (JsonException e)
            {
                throw new PhoneException("Bad JSON: " + e.Message);
            }
        }

        static string Unquote(string s)
        {
            s = (s ?? "").Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        static (string, string) SplitFirst(string rest)
        {
            rest = (rest ?? "").Trim();
            int end;
            string first;
            if (rest.StartsWith("\""))
            {
                end = rest.IndexOf('"', 1);
                if (end < 0)
                {
                    throw new PhoneException("Missing closing quote.");
                }
                first = rest.Substring(1, end - 1);
                end++;
            }
            else
            {
                end = rest.IndexOf(' ');
                if (end < 0)
                {
                    end = rest.Length;
                }
                first = rest.Substring(0, end);
            }
            if (first.Length == 0)
            {
                throw new PhoneException("Missing NAME.");
            }
            return (first, Unquote(rest.Substring(end)));
        }

        static (string, string) SplitLast(string rest)
        {
            rest = (rest ?? "").Trim();
            int space = rest.LastIndexOf(' ');
            if (space < 0)
            {
                throw new PhoneException("Usage: NAME INDEX.");
            }
            return (Unquote(rest.Substring(0, space)), Unquote(rest.Substring(space + 1)));
        }
    }
}
