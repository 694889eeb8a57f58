// The launcher's eyes and hands: prints what the screen shows (the page on top with its title,
// toolbar items, texts, buttons, list rows, images and fields, any popup, alert or action sheet over
// it, and the phone's own screens, a map with its markers, zones and lines) and finds what a tap or a typed text reaches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Xam.Plugin.WebView.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Screen
    {
        /// <summary>Something the person can tap: its text and what tapping does.</summary>
        sealed class Target
        {
            public string Text;
            public Action Tap;
        }

        static readonly ConditionalWeakTable<object, View> itemViews = new ConditionalWeakTable<object, View>();

        /// <summary>The page the person sees: the top modal page, the current page of navigation, tabs and flyout detail.</summary>
        public static Page TopPage(Page page)
        {
            if (page == null)
                return null;
            var modal = page.Navigation.ModalStack.LastOrDefault();
            if (modal != null && modal != page)
                return TopPage(modal);
            switch (page)
            {
                case FlyoutPage flyout:
                    // An open flyout counts as the whole screen, so the detail under it is neither
                    // printed nor tappable.
                    return flyout.IsPresented ? flyout.Flyout : TopPage(flyout.Detail);
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? page : TopPage(navigation.CurrentPage);
                case TabbedPage tabs:
                    return tabs.CurrentPage == null ? page : TopPage(tabs.CurrentPage);
                case CarouselPage carousel:
                    return carousel.CurrentPage == null ? page : TopPage(carousel.CurrentPage);
                case Shell shell:
                    return shell.CurrentPage ?? page;
            }
            return page;
        }

        /// <summary>The side menu of the flyout page shown, when it is closed (one swipe away), else null.</summary>
        static Page Flyout(Page page)
        {
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            var shown = modal ?? page;
            return shown is FlyoutPage flyout && !flyout.IsPresented ? flyout.Flyout : null;
        }

        /// <summary>How many of the scripts sent to each web view the screen has shown.</summary>
        static readonly ConditionalWeakTable<FormsWebView, object> scriptsShown = new ConditionalWeakTable<FormsWebView, object>();

        /// <summary>How many of the addresses opened in the browser the screen has shown.</summary>
        static int browserShown;

        public static string Show(Host host)
        {
            var text = new StringBuilder();
            if (host.Activity == null)
            {
                text.AppendLine("(no activity: the app runs in the background; the tray shows)");
                text.AppendLine(Program.Tray());
                return text.ToString();
            }
            if (host.IsPaused)
            {
                text.AppendLine($"(the app is paused: the phone's home screen shows; the app is {(LannoLix.Common.LannoLixImpl.AppIsInBackground ? "in the background" : "in the foreground")})");
                return text.ToString();
            }
            if (host.LastSystemScreen != null)
                text.AppendLine($"(the phone shows its screen for {host.LastSystemScreen}; back returns)");
            foreach (var uri in Xamarin.Essentials.Browser.OpenedUris.Skip(browserShown).ToList())
                text.AppendLine($"(the browser opens {uri})");
            browserShown = Xamarin.Essentials.Browser.OpenedUris.Count;
            var page = TopPage(Application.Current?.MainPage);
            if (page == null)
            {
                text.AppendLine("(no page)");
                return text.ToString();
            }
            WritePage(text, "page", page);
            foreach (var web in page.Descendants().OfType<FormsWebView>())
            {
                scriptsShown.TryGetValue(web, out var shown);
                foreach (var script in web.InjectedJavascript.Skip(shown as int? ?? 0).ToList())
                    text.AppendLine($"(the web page is sent: {script})");
                scriptsShown.AddOrUpdate(web, web.InjectedJavascript.Count);
            }
            var flyout = Flyout(Application.Current.MainPage);
            if (flyout != null && flyout != page)
                WritePage(text, "menu", flyout);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                WritePage(text, "popup", popup);
            foreach (var alert in HeadlessPlatform.Alerts.ToList())
                text.AppendLine($"== alert \"{alert.Title}\": {alert.Message} [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]"));
            foreach (var sheet in HeadlessPlatform.ActionSheets.ToList())
                text.AppendLine($"== action sheet \"{sheet.Title}\": " + string.Join(" ", SheetButtons(sheet).Select(b => $"[{b}]")));
            return text.ToString();
        }

        static IEnumerable<string> SheetButtons(Xamarin.Forms.Internals.ActionSheetArguments sheet)
        {
            return (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);
        }

        static void WritePage(StringBuilder text, string kind, Page page)
        {
            text.AppendLine($"== {kind} {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\""));
            var toolbar = ToolbarItems(page).Select(t => $"[{t.Text}]").ToList();
            if (toolbar.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" ", toolbar));
            if (page.Parent is TabbedPage tabs)
                text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(t => t == page ? $"[{t.Title}]*" : $"[tab {t.Title}]")));
            var lines = new List<string>();
            Describe(page, 0, lines);
            foreach (var line in lines)
                text.AppendLine(line);
        }

        static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            var items = new List<ToolbarItem>();
            for (Element e = page; e != null; e = e.Parent)
            {
                if (e is Page p)
                    items.AddRange(p.ToolbarItems);
            }
            return items.Distinct();
        }

        static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren;

        static string ImageText(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return string.IsNullOrEmpty(file.File) ? "(none)" : file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return "glyph " + font.Glyph;
                case null: return "(none)";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        static string Place(Xamarin.Forms.Maps.Position? position) =>
            position == null ? "(none)" : FormattableString.Invariant($"{position.Value.Latitude:0.00000}, {position.Value.Longitude:0.00000}");

        /// <summary>A map marker: its title (or id) and place, the way it is turned, and its icon.</summary>
        static string PinText(TK.CustomMap.TKCustomMapPin pin) =>
            $"{pin.Title ?? pin.ID} at {Place(pin.Position)}" + (pin.Rotation != 0 ? $", turned {pin.Rotation:0}°" : "") + $", icon {ImageText(pin.Image)}";

        /// <summary>The view an item of a collection shows, made from its template once per item.</summary>
        static View ItemView(ItemsView items, object item)
        {
            if (itemViews.TryGetValue(item, out var view))
                return view;
            // The view is made once per item and kept while the item lives; nothing is recycled or
            // rebuilt when the template changes.
            var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
            var content = template?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = items;
            itemViews.Add(item, view);
            return view;
        }

        /// <summary>The texts an element shows, in order, joined.</summary>
        static string Texts(Element element)
        {
            var lines = new List<string>();
            Describe(element, 0, lines);
            return string.Join(" | ", lines.Select(l => l.Trim()));
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail);
                case ViewCell view: return view.View == null ? "" : Texts(view.View);
                case SwitchCell sw: return $"{sw.Text}: {(sw.On ? "on" : "off")}";
                case EntryCell entry: return $"{entry.Label}: {entry.Text}";
                default: return cell?.ToString();
            }
        }

        /// <summary>The rows of a list (grouped: each group's header, then its rows) and what tapping each does.</summary>
        static IEnumerable<(Cell Cell, Action Tap)> Rows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < rows.Count; i++)
            {
                var row = i;
                if (!list.IsGroupingEnabled)
                {
                    var cell = rows[row];
                    yield return (cell, () => list.NotifyRowTapped(row, cell));
                    continue;
                }
                var group = rows.GetGroup(row);
                yield return (group.HeaderContent, () => { });
                for (var j = 0; j < group.Count; j++)
                {
                    var (inGroup, cell) = (j, group[j]);
                    yield return (cell, () => list.NotifyRowTapped(row, inGroup, cell));
                }
            }
        }

        static void Describe(Element element, int depth, List<string> lines)
        {
            // Only IsVisible hides an element; size, scrolling, clipping and overlap are not
            // considered, so everything on the page is printed as if it fitted on the screen.
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var pad = depth == 0 ? "" : "  ";
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        lines.Add(pad + text.Trim());
                    return;
                case Button button:
                    lines.Add(pad + $"[{(string.IsNullOrEmpty(button.Text) ? ImageText(button.ImageSource) : button.Text)}]");
                    return;
                case ImageButton imageButton:
                    lines.Add(pad + $"[image {ImageText(imageButton.Source)}]");
                    return;
                case Image image:
                    lines.Add(pad + $"image: {ImageText(image.Source)}");
                    return;
                case Entry entry:
                    lines.Add(pad + $"field \"{entry.Placeholder}\": {entry.Text}");
                    return;
                case Editor editor:
                    lines.Add(pad + $"field \"{editor.Placeholder}\": {editor.Text}");
                    return;
                case SearchBar search:
                    lines.Add(pad + $"search \"{search.Placeholder}\": {search.Text}");
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        lines.Add(pad + "(a spinner turns)");
                    return;
                case ProgressBar bar:
                    lines.Add(pad + $"progress: {bar.Progress:P0}");
                    return;
                case Switch sw:
                    lines.Add(pad + $"switch: {(sw.IsToggled ? "on" : "off")}");
                    return;
                case WebView web:
                    lines.Add(pad + $"web: {(web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.Html?.Length + " chars of html"}");
                    return;
                case ListView list:
                    var index = 0;
                    foreach (var row in Rows(list))
                        lines.Add(pad + $"row {++index}: {CellText(row.Cell)}");
                    if (list.Footer is View footer)
                        Describe(footer, depth + 1, lines);
                    return;
                case TK.CustomMap.TKCustomMap map:
                    lines.Add(pad + $"map ({map.MapType}) around {Place(map.MapRegion?.Center)}, radius {map.MapRegion?.Radius.Meters:0} m");
                    foreach (var pin in (map.CustomPins ?? new TK.CustomMap.TKCustomMapPin[0]).Where(p => p.IsVisible))
                        lines.Add(pad + "  marker " + PinText(pin));
                    foreach (var circle in map.Circles ?? new TK.CustomMap.Overlays.TKCircle[0])
                        lines.Add(pad + $"  zone {circle.Radius:0} m around {Place(circle.Center)} ({circle.StrokeColor.ToHex()})");
                    foreach (var line in map.Polylines ?? new TK.CustomMap.Overlays.TKPolyline[0])
                        lines.Add(pad + $"  line {string.Join(" to ", line.LineCoordinates.Select(c => Place(c)))} ({line.Color.ToHex()})");
                    return;
                case ItemsView items:
                    var n = 0;
                    foreach (var item in items.ItemsSource ?? new object[0])
                        lines.Add(pad + $"row {++n}: {Texts(ItemView(items, item))}");
                    return;
            }
            var source = element.GetType().GetProperty("Source");
            if (element is View && source != null && typeof(ImageSource).IsAssignableFrom(source.PropertyType))
            {
                lines.Add(pad + $"image: {ImageText((ImageSource)source.GetValue(element))}");
                return;
            }
            if (element is View && source != null && source.PropertyType == typeof(string))
            {
                lines.Add(pad + $"{element.GetType().Name}: {source.GetValue(element)}");
                return;
            }
            foreach (var child in Children(element))
                Describe(child, depth + 1, lines);
        }

        static void Collect(Element element, List<Target> targets)
        {
            if (element is VisualElement visual && (!visual.IsVisible || !visual.IsEnabled))
                return;
            switch (element)
            {
                case Button button:
                    targets.Add(new Target { Text = button.Text ?? "", Tap = () => ((IButtonController)button).SendClicked() });
                    return;
                case ImageButton imageButton:
                    targets.Add(new Target { Text = ImageText(imageButton.Source), Tap = () => ((IButtonController)imageButton).SendClicked() });
                    return;
                case Switch sw:
                    // Tapping a switch flips IsToggled directly; it is found by the texts of its
                    // parent, e.g. "tap toggle Sound" for a switch whose row reads "Sound".
                    targets.Add(new Target { Text = "toggle " + Texts(sw.Parent), Tap = () => sw.IsToggled = !sw.IsToggled });
                    return;
                case ListView list:
                    foreach (var (cell, tap) in Rows(list).ToList())
                    {
                        var inCell = new List<Target>();
                        if (cell is ViewCell viewCell && viewCell.View != null)
                            Collect(viewCell.View, inCell);
                        // A tappable view without text of its own lies over the row (a tap-to-unlock box) and takes its taps.
                        targets.AddRange(inCell.Where(t => t.Text == "").Select(t => new Target { Text = CellText(cell), Tap = t.Tap }));
                        targets.Add(new Target { Text = CellText(cell), Tap = tap });
                        targets.AddRange(inCell.Where(t => t.Text != ""));
                    }
                    if (list.Footer is View listFooter)
                        Collect(listFooter, targets);
                    return;
                case TK.CustomMap.TKCustomMap map:
                    foreach (var pin in (map.CustomPins ?? new TK.CustomMap.TKCustomMapPin[0]).Where(p => p.IsVisible).ToList())
                        targets.Add(new Target { Text = "marker " + PinText(pin), Tap = () => map.TapPin(pin) });
                    return;
                case SelectableItemsView items:
                    foreach (var item in items.ItemsSource ?? new object[0])
                    {
                        var view = ItemView(items, item);
                        var before = targets.Count;
                        Collect(view, targets);
                        if (targets.Count == before)
                            targets.Add(new Target { Text = Texts(view), Tap = () => items.SelectedItem = item });
                    }
                    return;
                case ItemsView items:
                    foreach (var item in items.ItemsSource ?? new object[0])
                        Collect(ItemView(items, item), targets);
                    return;
            }
            if (element is View tappable)
            {
                foreach (var tap in tappable.GestureRecognizers.OfType<TapGestureRecognizer>())
                    targets.Add(new Target { Text = Texts(tappable), Tap = () => tap.SendTapped(tappable) });
            }
            foreach (var child in Children(element))
                Collect(child, targets);
        }

        static List<Target> Targets()
        {
            var targets = new List<Target>();
            foreach (var alert in HeadlessPlatform.Alerts.ToList())
            {
                targets.Add(new Target { Text = alert.Accept, Tap = () => { HeadlessPlatform.Alerts.Remove(alert); alert.SetResult(true); } });
                if (alert.Cancel != null)
                    targets.Add(new Target { Text = alert.Cancel, Tap = () => { HeadlessPlatform.Alerts.Remove(alert); alert.SetResult(false); } });
            }
            foreach (var sheet in HeadlessPlatform.ActionSheets.ToList())
            {
                foreach (var button in SheetButtons(sheet))
                    targets.Add(new Target { Text = button, Tap = () => { HeadlessPlatform.ActionSheets.Remove(sheet); sheet.SetResult(button); } });
            }
            if (targets.Count > 0)
                return targets;
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                Collect(popups[popups.Count - 1], targets);
                return targets;
            }
            var page = TopPage(Application.Current?.MainPage);
            if (page == null)
                return targets;
            foreach (var item in ToolbarItems(page))
                targets.Add(new Target { Text = item.Text ?? "", Tap = () => ((IMenuItemController)item).Activate() });
            if (page.Parent is TabbedPage tabbed)
                targets.AddRange(tabbed.Children.Select(t => new Target { Text = "tab " + t.Title, Tap = () => tabbed.CurrentPage = t }));
            Collect(page, targets);
            var flyout = Flyout(Application.Current.MainPage);
            if (flyout != null && flyout != page)
                Collect(flyout, targets);
            return targets;
        }

        /// <summary>Taps the first thing on screen whose text contains the given text; false when nothing does.</summary>
        public static bool Tap(string text)
        {
            // A tap picks by text, not by position: of several matches the first collected wins,
            // so an alert or sheet button comes before a toolbar item, a toolbar item before a
            // tab, and a tab before anything on the page or its menu.
            var target = Targets().FirstOrDefault(t => t.Text != null && t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            target?.Tap();
            return target != null;
        }

        /// <summary>Types into the field whose placeholder, automation id or name contains the field text, then completes it.</summary>
        public static bool Type(string field, string value)
        {
            var page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? TopPage(Application.Current?.MainPage);
            if (page == null)
                return false;
            bool Matches(VisualElement e, string placeholder) =>
                new[] { placeholder, e.AutomationId, e.StyleId }.Any(s => s != null && s.IndexOf(field, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var element in new[] { (Element)page }.Concat(page.Descendants()))
            {
                switch (element)
                {
                    case Entry entry when entry.IsVisible && Matches(entry, entry.Placeholder):
                        // The whole text is set at once and Completed follows at once, where a
                        // phone keyboard changes the text per key and raises Completed only on its
                        // action key.
                        entry.Text = value;
                        ((IEntryController)entry).SendCompleted();
                        return true;
                    case Editor editor when editor.IsVisible && Matches(editor, editor.Placeholder):
                        // An editor just takes the text; nothing marks it finished.
                        editor.Text = value;
                        return true;
                    case SearchBar search when search.IsVisible && Matches(search, search.Placeholder):
                        // Typing into a search bar also presses its search button right away.
                        search.Text = value;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The web view on screen calls the app, as its page script does, with {"action": callback name, "data": ...};
        /// false without a web view or a callback of that name.
        /// </summary>
        public static bool Script(string json)
        {
            var page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? TopPage(Application.Current?.MainPage);
            var web = page?.Descendants().OfType<FormsWebView>().FirstOrDefault(w => w.IsVisible);
            if (web == null)
                return false;
            using (var message = JsonDocument.Parse(json))
            {
                var root = message.RootElement;
                // A string "data" is passed as the string itself; any other JSON value, e.g.
                // {"id": 3}, is passed as its raw JSON text, and a missing "data" gives null.
                var data = root.TryGetProperty("data", out var d) ? (d.ValueKind == JsonValueKind.String ? d.GetString() : d.GetRawText()) : null;
                return web.CallLocalCallback(root.GetProperty("action").GetString(), data);
            }
        }
    }
}
