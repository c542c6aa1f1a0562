// Part of the Android platform stand-in (not served by any registry): the text screen plays the renderer. It shows
// the visible pages as numbered lines, runs the user's commands on them (tap, type, pick, back, menu, answer, scan,
// photo) and does the renderer's duties: IsPlatformEnabled, Appearing/Disappearing, ItemAppearing of list rows,
// and the Forms dialogs (alert, action sheet, prompt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public partial class TextScreen
    {
        // How long the UI thread must be quiet before the screen prints, and the longest wait for it.
        const int IdleMs = 150;
        const int MaxWaitMs = 20000;

        readonly MainLoop _loop;
        readonly List<object> _formsDialogs = new List<object>();
        readonly List<Item> _items = new List<Item>();
        readonly ConditionalWeakTable<Cell, object> _appearedCells = new ConditionalWeakTable<Cell, object>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly ConditionalWeakTable<FlyoutPage, object> _flyouts = new ConditionalWeakTable<FlyoutPage, object>();
        List<Page> _appeared = new List<Page>();
        FileRequest _fileRequest;
        StringBuilder _text;

        public TextScreen(MainLoop loop)
        {
            _loop = loop;
            Current = this;
            // Before the app exists: its constructor may already send requests.
            HttpActivity.Start();
        }

        public static TextScreen Current { get; private set; }
        public Application App { get; private set; }

        class FileRequest
        {
            public string Prompt;
            public TaskCompletionSource<string> Answer;
        }

        // A numbered line of the last print and what it acts on.
        class Item
        {
            public string Kind;
            public object Target;
            public object Owner;
            public int Group = -1;
            public int Index = -1;
            public List<View> Tappables;
        }

        // Called on the UI thread by FormsAppCompatActivity.LoadApplication.
        public void Show(Application app)
        {
            App = app;
            // Forms dialogs are only collected here and stay unresolved until the answer command
            // sets their result, while the Android platform shows each one as a native dialog.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _formsDialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _formsDialogs.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _formsDialogs.Add(args));
            StandIn.AskForFile = AskForFile;
            app.SendStart();
            SyncLifecycle();
        }

        Task<string> AskForFile(string prompt)
        {
            var request = new FileRequest { Prompt = prompt, Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously) };
            _loop.Post(() =>
            {
                _fileRequest?.Answer.TrySetResult(null);
                _fileRequest = request;
            });
            return request.Answer.Task;
        }

        // ---- running commands and printing ----

        // Runs one command line and returns the screen after the app has settled. Call it from any thread but the UI
        // thread's running loop (the launcher's reader thread, a test); on the UI thread outside the loop it pumps.
        public string Command(string line)
        {
            var message = _loop.Send(() => Execute(line));
            return Settle(message);
        }

        // Waits until the app is quiet (UI thread idle, no request in flight, no loading shown unless a dialog waits),
        // sending the renderer's lifecycle calls meanwhile, and returns the screen.
        public string Settle(string message = null)
        {
            var end = Environment.TickCount64 + MaxWaitMs;
            while (Environment.TickCount64 < end)
            {
                WaitIdle(end);
                if (_loop.Send(() => SyncLifecycle()))
                    continue;
                if (_loop.Send(() => Busy()))
                {
                    Wait(20);
                    continue;
                }
                break;
            }
            var screen = _loop.Send(() => Render());
            return string.IsNullOrEmpty(message) ? screen : message + "\n" + screen;
        }

        void WaitIdle(long end)
        {
            if (_loop.IsMainThread)
            {
                _loop.Pump(IdleMs, (int)Math.Max(0, end - Environment.TickCount64));
                return;
            }
            while (_loop.IdleMilliseconds < IdleMs && Environment.TickCount64 < end)
                Thread.Sleep(10);
        }

        void Wait(int ms)
        {
            if (_loop.IsMainThread)
                _loop.Pump(ms, ms);
            else
                Thread.Sleep(ms);
        }

        bool Busy()
        {
            if (DialogsShown() || _fileRequest != null)
                return false;
            return HttpActivity.InFlight > 0 || (Dialogs?.LoadingTitles.Count ?? 0) > 0;
        }

        static StandInUserDialogs Dialogs => UserDialogs.Instance as StandInUserDialogs;

        bool DialogsShown() => _formsDialogs.Count > 0 || (Dialogs?.Dialogs.Count ?? 0) > 0;

        // Runs a command on the UI thread; returns a message for the user or null.
        public string Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0)
                return null;
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "tap": return Tap(Number(rest));
                    case "type": return Type(rest);
                    case "pick": return Pick(rest);
                    case "back": return Back();
                    case "menu": return Menu();
                    case "answer": return Answer(rest);
                    case "scan": return Scan(rest);
                    case "photo": return Photo(rest);
                    case "quit": return null;
                    default: return $"? unknown command '{verb}' (tap N, type N text, pick N i, back, menu, answer X, scan FILE, photo FILE, quit)";
                }
            }
            catch (ScreenException e)
            {
                return "? " + e.Message;
            }
        }

        class ScreenException : Exception
        {
            public ScreenException(string message) : base(message) { }
        }

        static int Number(string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                throw new ScreenException($"'{text}' is not a number");
            return n;
        }

        Item ItemAt(int n)
        {
            if (n < 1 || n > _items.Count)
                throw new ScreenException($"no element [{n}] on the screen");
            return _items[n - 1];
        }

        // ---- lifecycle: what a renderer does when pages and rows come and go ----

        // Returns true when it sent anything (the app may react, so the caller waits again).
        public bool SyncLifecycle()
        {
            if (App?.MainPage == null)
                return false;
            var changed = false;
            EnablePlatform(App.MainPage);
            foreach (var modal in App.MainPage.Navigation.ModalStack)
                EnablePlatform(modal);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                EnablePlatform(popup);

            var modals = App.MainPage.Navigation.ModalStack;
            var now = new List<Page>();
            AddAppeared(modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage, now);
            foreach (var page in Enumerable.Reverse(_appeared).ToList())
            {
                if (!now.Contains(page))
                {
                    page.SendDisappearing();
                    changed = true;
                }
            }
            var before = _appeared;
            _appeared = now;
            foreach (var page in now)
            {
                if (!before.Contains(page))
                {
                    page.SendAppearing();
                    changed = true;
                }
            }

            foreach (var flyout in now.OfType<FlyoutPage>())
            {
                if (_flyouts.TryGetValue(flyout, out _))
                    continue;
                _flyouts.Add(flyout, null);
                ((IFlyoutPageController)flyout).BackButtonPressed += OnFlyoutBack;
            }

            var top = TopPage();
            if (top != null)
            {
                foreach (var listView in Descendants(top).OfType<ListView>())
                    changed |= SendRowsAppearing(listView);
            }
            return changed;
        }

        // The pages a renderer keeps on screen under this one: the current page of a navigation/tabbed page, both
        // panes of a flyout page (Android attaches the drawer's page too).
        static void AddAppeared(Page page, List<Page> list)
        {
            if (page == null)
                return;
            list.Add(page);
            switch (page)
            {
                case NavigationPage nav: AddAppeared(nav.CurrentPage, list); break;
                case FlyoutPage flyout: AddAppeared(flyout.Flyout, list); AddAppeared(flyout.Detail, list); break;
                case TabbedPage tabbed: AddAppeared(tabbed.CurrentPage, list); break;
                case CarouselPage carousel: AddAppeared(carousel.CurrentPage, list); break;
            }
        }

        // Android's drawer closes on back before anything else happens.
        static void OnFlyoutBack(object sender, BackButtonPressedEventArgs args)
        {
            var flyout = (FlyoutPage)sender;
            if (!flyout.IsPresented || flyout.FlyoutLayoutBehavior == FlyoutLayoutBehavior.Split)
                return;
            flyout.IsPresented = false;
            args.Handled = true;
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren.ToList())
                EnablePlatform(child);
            if (element is ViewCell cell && cell.View != null)
                EnablePlatform(cell.View);
        }

        bool SendRowsAppearing(ListView listView)
        {
            var changed = false;
            foreach (var (cell, _, _) in Rows(listView))
            {
                if (_appearedCells.TryGetValue(cell, out _))
                    continue;
                // Each row is sent ItemAppearing once, the first time the list is printed, as if
                // the whole list were on screen, while Android's list sends it only as rows come
                // into view.
                _appearedCells.Add(cell, null);
                listView.SendCellAppearing(cell);
                changed = true;
            }
            return changed;
        }

        // Every visible element under a page, rows and items included.
        IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in root.LogicalChildren.ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var inner in Descendants(child))
                    yield return inner;
            }
        }

        // ---- which page is on top ----

        Page TopPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
                return popups[popups.Count - 1];
            var chain = Chain();
            return chain.Count > 0 ? chain[chain.Count - 1] : null;
        }

        // The pages shown, outermost first: the top modal (or MainPage) and what it shows.
        List<Page> Chain()
        {
            var list = new List<Page>();
            if (App?.MainPage == null)
                return list;
            var modals = App.MainPage.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            while (page != null)
            {
                list.Add(page);
                switch (page)
                {
                    case NavigationPage nav: page = nav.CurrentPage; break;
                    case FlyoutPage flyout: page = flyout.IsPresented ? flyout.Flyout : flyout.Detail; break;
                    case TabbedPage tabbed: page = tabbed.CurrentPage; break;
                    case CarouselPage carousel: page = carousel.CurrentPage; break;
                    default: page = null; break;
                }
            }
            return list;
        }

        static string PageName(Page page)
        {
            var name = page.GetType().Name;
            if (page is NavigationPage nav)
                name += $"({nav.Navigation.NavigationStack.Count})";
            if (page is FlyoutPage flyout && flyout.IsPresented)
                name += "(menu open)";
            if (!string.IsNullOrEmpty(page.Title) && !(page is NavigationPage))
                name += $" '{OneLine(page.Title)}'";
            return name;
        }

        // ---- printing ----

        // Builds the screen text and numbers its elements (commands refer to the numbers of the last print).
        public string Render()
        {
            _items.Clear();
            _text = new StringBuilder();
            if (App?.MainPage == null)
            {
                _text.Append("screen: (no page)");
                return _text.ToString();
            }
            var chain = Chain();
            var modals = App.MainPage.Navigation.ModalStack.Count;
            _text.Append("screen: ").Append(string.Join(" > ", chain.Select(PageName)));
            if (modals > 0)
                _text.Append($" [modal {modals}]");
            _text.Append('\n');
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                _text.Append("popup: ").Append(PageName(popup)).Append('\n');

            var top = TopPage();
            if (top is PopupPage topPopup)
                Line(0, "background" + (topPopup.CloseWhenBackgroundIsClicked ? " (tap closes the popup)" : ""), new Item { Kind = "background", Target = topPopup });
            if (top != null)
            {
                if (top.IsBusy)
                    _text.Append("busy\n");
                if (top is TabbedPage tabbed)
                {
                    foreach (var child in tabbed.Children)
                        Line(0, $"tab: {OneLine(child.Title)}{(child == tabbed.CurrentPage ? " (selected)" : "")}", new Item { Kind = "tab", Target = child, Owner = tabbed });
                    top = tabbed.CurrentPage;
                }
                if (top is ContentPage content && content.Content != null)
                    Walk(content.Content, 0, null);
                else if (top != null && !(top is ContentPage))
                    foreach (var child in top.LogicalChildren.OfType<View>())
                        Walk(child, 0, null);
                foreach (var page in PopupNavigation.Instance.PopupStack.Count > 0 ? new List<Page> { top } : chain)
                {
                    foreach (var toolbarItem in page.ToolbarItems)
                    {
                        if (!toolbarItem.IsEnabled)
                            Line(0, $"toolbar: {ToolbarText(toolbarItem)} (disabled)", new Item { Kind = "toolbar", Target = toolbarItem });
                        else
                            Line(0, $"toolbar: {ToolbarText(toolbarItem)}", new Item { Kind = "toolbar", Target = toolbarItem });
                    }
                }
            }
            RenderDialogs();
            return _text.ToString().TrimEnd('\n');
        }

        static string ToolbarText(ToolbarItem item) =>
            !string.IsNullOrEmpty(item.Text) ? OneLine(item.Text) : "<" + ImageName(item.IconImageSource) + ">";

        void RenderDialogs()
        {
            foreach (var dialog in _formsDialogs)
            {
                switch (dialog)
                {
                    case AlertArguments alert:
                        _text.Append($"dialog: alert '{OneLine(alert.Title)}': {OneLine(alert.Message)} [{Buttons(alert.Accept, alert.Cancel)}]\n");
                        break;
                    case ActionSheetArguments sheet:
                        _text.Append($"dialog: actions '{OneLine(sheet.Title)}': [{Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray())}]\n");
                        break;
                    case PromptArguments prompt:
                        var hint = string.IsNullOrEmpty(prompt.InitialValue) ? prompt.Placeholder : prompt.InitialValue;
                        _text.Append($"dialog: prompt '{OneLine(prompt.Title)}': {OneLine(prompt.Message)} ({OneLine(hint)}) [{Buttons(prompt.Accept, prompt.Cancel)}]\n");
                        break;
                }
            }
            var acr = Dialogs;
            if (acr != null)
            {
                foreach (var dialog in acr.Dialogs)
                {
                    var title = string.IsNullOrEmpty(dialog.Title) ? "" : $" '{OneLine(dialog.Title)}'";
                    var message = string.IsNullOrEmpty(dialog.Message) ? "" : " " + OneLine(dialog.Message);
                    _text.Append($"dialog: {dialog.Kind}{title}:{message} [{Buttons(dialog.Buttons.ToArray())}]\n");
                }
                foreach (var loading in acr.LoadingTitles)
                    _text.Append($"loading: {OneLine(loading)}\n");
                foreach (var toast in acr.TakeToasts())
                    _text.Append($"toast: {OneLine(toast)}\n");
            }
            if (_fileRequest != null)
                _text.Append($"file: {OneLine(_fileRequest.Prompt)} (photo FILE, or back)\n");
        }

        static string Buttons(params string[] buttons) => string.Join(" | ", buttons.Where(b => !string.IsNullOrEmpty(b)));

        void Line(int indent, string text, Item item)
        {
            _items.Add(item);
            _text.Append($"[{_items.Count}] ").Append(' ', indent * 2).Append(text).Append('\n');
        }

        // A line whose text is filled in after its children (a row's summary is collected while they print).
        void OpenLine(int indent, Item item)
        {
            _items.Add(item);
            _text.Append($"[{_items.Count}] ").Append(' ', indent * 2).Append('\u0001').Append('\n');
        }

        void CloseLine(string text)
        {
            var at = _text.ToString().LastIndexOf('\u0001');
            _text.Remove(at, 1).Insert(at, text);
        }

        // Prints a view. Inside a row, item or tappable area (summary != null) plain labels and images join that
        // line's summary; anything the user can act on gets a line of its own, indented under it.
        void Walk(View view, int indent, List<string> summary)
        {
            if (view == null || !view.IsVisible)
                return;

            switch (view)
            {
                case Button button:
                    var buttonText = !string.IsNullOrEmpty(button.Text) ? OneLine(button.Text) : "<" + ImageName(button.ImageSource) + ">";
                    Line(indent, $"button: {buttonText}{Disabled(button)}", new Item { Kind = "button", Target = button });
                    return;
                case ImageButton imageButton:
                    Line(indent, $"button: <{ImageName(imageButton.Source)}>{Disabled(imageButton)}", new Item { Kind = "imagebutton", Target = imageButton });
                    return;
                case Entry entry:
                    var entryText = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : OneLine(entry.Text);
                    Line(indent, $"entry{Hint(entry.Placeholder)}: {entryText}{Disabled(entry)}", new Item { Kind = "entry", Target = entry });
                    return;
                case Editor editor:
                    Line(indent, $"editor{Hint(editor.Placeholder)}: {OneLine(editor.Text)}{Disabled(editor)}", new Item { Kind = "editor", Target = editor });
                    return;
                case SearchBar search:
                    Line(indent, $"search{Hint(search.Placeholder)}: {OneLine(search.Text)}", new Item { Kind = "search", Target = search });
                    return;
                case Switch toggle:
                    Line(indent, $"switch: {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", new Item { Kind = "switch", Target = toggle });
                    return;
                case CheckBox check:
                    Line(indent, $"checkbox: {(check.IsChecked ? "on" : "off")}{Disabled(check)}", new Item { Kind = "checkbox", Target = check });
                    return;
                case RadioButton radio:
                    Line(indent, $"radio: {OneLine(radio.Content?.ToString())} {(radio.IsChecked ? "(on)" : "(off)")}", new Item { Kind = "radio", Target = radio });
                    return;
                case Picker picker:
                    Line(indent, $"picker{Hint(picker.Title)}: {OneLine(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")} [{PickerItems(picker)}]{Disabled(picker)}",
                        new Item { Kind = "picker", Target = picker });
                    return;
                case DatePicker date:
                    Line(indent, $"date: {date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}{Disabled(date)}", new Item { Kind = "date", Target = date });
                    return;
                case TimePicker time:
                    Line(indent, $"time: {time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture)}{Disabled(time)}", new Item { Kind = "time", Target = time });
                    return;
                case WebView web:
                    Line(indent, "web: " + WebText(web.Source), new Item { Kind = "web", Target = web });
                    return;
                case ActivityIndicator activity:
                    if (activity.IsRunning)
                        Line(indent, "activity: running", new Item { Kind = "activity", Target = activity });
                    return;
                case ListView listView:
                    WalkListView(listView, indent);
                    return;
                case CarouselView carousel:
                    WalkCarousel(carousel, indent);
                    return;
                case ItemsView itemsView:
                    WalkItemsView(itemsView, indent);
                    return;
            }
            if (WalkDevice(view, indent, summary))
                return;

            var tappables = Tappables(view);
            if (tappables.Count > 0)
            {
                var inner = new List<string>();
                OpenLine(indent, new Item { Kind = "tap", Target = view, Tappables = tappables });
                WalkContent(view, indent + 1, inner);
                CloseLine("tap: " + string.Join(" | ", inner.Where(s => !string.IsNullOrEmpty(s))));
                // The enclosing row or tappable area describes what it holds, this too.
                summary?.AddRange(inner);
                return;
            }
            WalkContent(view, indent, summary);
        }

        // A view's own text or image, or its children.
        void WalkContent(View view, int indent, List<string> summary)
        {
            switch (view)
            {
                case Label label:
                    var text = LabelText(label);
                    if (string.IsNullOrEmpty(text))
                        return;
                    if (summary != null)
                        summary.Add(text);
                    else
                        Line(indent, "label: " + text, new Item { Kind = "label", Target = label });
                    return;
                case Image image:
                    AddImage(ImageName(image.Source), indent, summary, image);
                    return;
                case Layout _:
                    foreach (var child in view.LogicalChildren.OfType<View>().ToList())
                        Walk(child, indent, summary);
                    return;
                case BoxView _:
                case ProgressBar _:
                case Slider _:
                    return;
            }
            // Anything with an image Source (CachedImage, SvgCachedImage and their subclasses) shows that image.
            var sourceProperty = view.GetType().GetProperty("Source");
            if (sourceProperty != null && typeof(ImageSource).IsAssignableFrom(sourceProperty.PropertyType))
            {
                var source = sourceProperty.GetValue(view) as ImageSource;
                if (source != null)
                    AddImage(ImageName(source), indent, summary, view);
                return;
            }
            var children = view.LogicalChildren.OfType<View>().ToList();
            if (children.Count > 0)
            {
                foreach (var child in children)
                    Walk(child, indent, summary);
                return;
            }
            var name = view.GetType().Name;
            if (summary != null)
                summary.Add("{" + name + "}");
            else
                Line(indent, name, new Item { Kind = "view", Target = view });
        }

        void AddImage(string name, int indent, List<string> summary, View view)
        {
            if (string.IsNullOrEmpty(name))
                return;
            if (summary != null)
                summary.Add("<" + name + ">");
            else
                Line(indent, "image: " + name, new Item { Kind = "image", Target = view });
        }

        // Tap gestures of the view, or a custom control's TappedCommand-style command. A control that declares such a
        // command but has none bound (TappableImage, TappableSvg) only animates on a tap: it is not listed as tappable.
        static List<View> Tappables(View view)
        {
            var (command, _, declared) = TapCommand(view);
            if (command != null || (!declared && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                return new List<View> { view };
            return new List<View>();
        }

        // An ICommand property whose name says it runs on a tap (TappedCommand, TapCommand, SectionTappedCommand...):
        // the bound command and its parameter, and whether the view declares such a property at all.
        static (ICommand Command, object Parameter, bool Declared) TapCommand(View view)
        {
            var declared = false;
            foreach (var property in view.GetType().GetProperties())
            {
                if (!typeof(ICommand).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length > 0 || !property.Name.Contains("Tap"))
                    continue;
                declared = true;
                if (!(property.GetValue(view) is ICommand command))
                    continue;
                var parameter = view.GetType().GetProperty(property.Name + "Parameter")?.GetValue(view)
                    ?? view.GetType().GetProperty(property.Name.Replace("Command", "") + "CommandParameter")?.GetValue(view);
                return (command, parameter, true);
            }
            return (null, null, declared);
        }

        // A field's placeholder or title, quoted after its kind: entry 'E-mail': text.
        static string Hint(string text) => string.IsNullOrEmpty(text) ? "" : $" '{OneLine(text)}'";

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string PickerItems(Picker picker)
        {
            const int shown = 30;
            var items = picker.Items.Take(shown).Select((text, i) => $"{i} {OneLine(text)}");
            var more = picker.Items.Count > shown ? $" | ... {picker.Items.Count - shown} more" : "";
            return string.Join(" | ", items) + more;
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return OneLine(string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
            return OneLine(label.Text);
        }

        static string WebText(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url: return url.Url + AssetTitle(url.Url);
                case HtmlWebViewSource html: return $"html ({(html.Html ?? "").Length} chars)";
                default: return "(empty)";
            }
        }

        // A web view loads the head's Android assets (file:///android_asset/<name>, copied beside the app): shows the title.
        static string AssetTitle(string url)
        {
            const string prefix = "file:///android_asset/";
            if (url == null || !url.StartsWith(prefix))
                return "";
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", url.Substring(prefix.Length));
            if (!System.IO.File.Exists(path))
                return " (not found)";
            var title = System.Text.RegularExpressions.Regex.Match(System.IO.File.ReadAllText(path), "<title>(.*?)</title>");
            return $" \"{title.Groups[1].Value}\"";
        }

        // The file or resource name of an image source: "resource://altavel.Resources.svg.menu.svg" -> "menu.svg".
        public static string ImageName(ImageSource source)
        {
            string text;
            switch (source)
            {
                case null: return null;
                case FileImageSource file: text = file.File; break;
                case UriImageSource uri: text = uri.Uri?.OriginalString ?? ""; break;
                case FontImageSource font: return "glyph " + font.Glyph;
                case StreamImageSource _: return "(stream)";
                default:
                    text = source.ToString();
                    if (text == source.GetType().FullName)
                        return source.GetType().Name;
                    break;
            }
            if (text != null && text.StartsWith("resource://", StringComparison.OrdinalIgnoreCase))
            {
                var parts = text.Substring("resource://".Length).Split('?')[0].Split('.');
                return parts.Length >= 2 ? parts[parts.Length - 2] + "." + parts[parts.Length - 1] : parts[0];
            }
            return text;
        }

        static string OneLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return string.Join(" ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim())).Trim();
        }

        // ---- lists ----

        // The cells of a list view: (cell, group, index) with group -1 when not grouped.
        static IEnumerable<(Cell Cell, int Group, int Index)> Rows(ListView listView)
        {
            ITemplatedItemsList<Cell> templated = listView.TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (var i = 0; i < templated.Count; i++)
                    yield return (templated[i], -1, i);
                yield break;
            }
            for (var g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                for (var i = 0; i < group.Count; i++)
                    yield return (group[i], g, i);
            }
        }

        void WalkListView(ListView listView, int indent)
        {
            if (listView.Header is View header)
                Walk(header, indent, null);
            ITemplatedItemsList<Cell> templated = listView.TemplatedItems;
            var groupIndex = -1;
            var rows = Rows(listView).ToList();
            // A group's header shows whether or not the group has rows (a collapsed group has none).
            var groups = listView.IsGroupingEnabled ? Enumerable.Range(0, templated.Count).ToList() : new List<int>();
            foreach (var (cell, group, index) in groups.Where(g => templated.GetGroup(g).Count == 0).Select(g => ((Cell)null, g, -1)).Concat(rows).OrderBy(r => r.Item2).ToList())
            {
                if (group != groupIndex)
                {
                    groupIndex = group;
                    var headerCell = templated.GetGroup(group).HeaderContent;
                    var headerText = headerCell == null ? templated.GetGroup(group).Name : CellSummary(headerCell, indent);
                    _text.Append("    ").Append(' ', indent * 2).Append("group: ").Append(headerText).Append('\n');
                }
                if (cell == null)
                    continue;
                var item = cell.BindingContext;
                var selected = listView.SelectedItem != null && ReferenceEquals(listView.SelectedItem, item) ? " (selected)" : "";
                var rowItem = new Item { Kind = "row", Target = cell, Owner = listView, Group = group, Index = index };
                OpenLine(indent, rowItem);
                var summary = new List<string>();
                CellContent(cell, indent + 1, summary, rowItem);
                CloseLine("row: " + string.Join(" | ", summary.Where(s => !string.IsNullOrEmpty(s))) + selected);
            }
            if (listView.Footer is View footer)
                Walk(footer, indent, null);
        }

        string CellSummary(Cell cell, int indent)
        {
            var summary = new List<string>();
            CellContent(cell, indent + 1, summary, null);
            return string.Join(" | ", summary.Where(s => !string.IsNullOrEmpty(s)));
        }

        void CellContent(Cell cell, int indent, List<string> summary, Item row)
        {
            switch (cell)
            {
                case TextCell text:
                    summary.Add(OneLine(text.Text));
                    summary.Add(OneLine(text.Detail));
                    if (text is ImageCell image)
                        summary.Add("<" + ImageName(image.ImageSource) + ">");
                    break;
                case SwitchCell toggle:
                    summary.Add($"{OneLine(toggle.Text)} {(toggle.On ? "on" : "off")}");
                    break;
                case EntryCell entry:
                    summary.Add($"{OneLine(entry.Label)} {OneLine(entry.Text)}");
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    // The row's own tap gestures are tapped with the row.
                    if (row != null && viewCell.View.IsVisible)
                    {
                        var own = Tappables(viewCell.View);
                        if (own.Count > 0)
                        {
                            row.Tappables = own;
                            WalkContent(viewCell.View, indent, summary);
                            break;
                        }
                    }
                    Walk(viewCell.View, indent, summary);
                    break;
            }
        }

        Dictionary<object, View> ItemViews(ItemsView itemsView)
        {
            return _itemViews.GetValue(itemsView, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
        }

        // A CollectionView has no children without a renderer: create each item's view from its template, as the
        // renderer does, and keep it while the item stays.
        View ItemView(ItemsView itemsView, object item)
        {
            var views = ItemViews(itemsView);
            if (views.TryGetValue(item, out var view))
                return view;
            var template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            views[item] = view;
            return view;
        }

        /// <summary>
        /// Every item is printed and nothing scrolls, so RemainingItemsThresholdReached and
        /// Scrolled never fire here, while Android's CollectionView raises them as the user
        /// scrolls.
        /// </summary>
        void WalkItemsView(ItemsView itemsView, int indent)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            ForgetItems(itemsView, items);
            if (itemsView is StructuredItemsView structured && structured.Header is View header)
                Walk(header, indent, null);
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                    Walk(emptyView, indent, null);
                else if (itemsView.EmptyView != null)
                    Line(indent, "label: " + OneLine(itemsView.EmptyView.ToString()), new Item { Kind = "label", Target = itemsView });
            }
            var selectable = itemsView as SelectableItemsView;
            for (var i = 0; i < items.Count; i++)
                WalkItem(itemsView, items[i], i, indent, IsSelected(selectable, items[i]) ? " (selected)" : "");
            if (itemsView is StructuredItemsView withFooter && withFooter.Footer is View footer)
                Walk(footer, indent, null);
        }

        void WalkCarousel(CarouselView carousel, int indent)
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            ForgetItems(carousel, items);
            if (items.Count == 0)
                return;
            var position = Math.Max(0, Math.Min(carousel.Position, items.Count - 1));
            WalkItem(carousel, items[position], position, indent, $" ({position + 1}/{items.Count})");
        }

        void WalkItem(ItemsView itemsView, object item, int index, int indent, string mark)
        {
            var view = ItemView(itemsView, item);
            if (!view.IsVisible)
                return;
            var entry = new Item { Kind = "item", Target = item, Owner = itemsView, Index = index };
            OpenLine(indent, entry);
            var summary = new List<string>();
            var own = Tappables(view);
            if (own.Count > 0)
            {
                entry.Tappables = own;
                WalkContent(view, indent + 1, summary);
            }
            else
            {
                Walk(view, indent + 1, summary);
            }
            CloseLine("item: " + string.Join(" | ", summary.Where(s => !string.IsNullOrEmpty(s))) + mark);
        }

        void ForgetItems(ItemsView itemsView, List<object> items)
        {
            var views = ItemViews(itemsView);
            var keep = new HashSet<object>(items, ReferenceEqualityComparer.Instance);
            foreach (var gone in views.Keys.Where(k => !keep.Contains(k)).ToList())
            {
                itemsView.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }
        }

        static bool IsSelected(SelectableItemsView view, object item)
        {
            if (view == null || item == null)
                return false;
            if (view.SelectionMode == SelectionMode.Multiple)
                return view.SelectedItems?.Contains(item) ?? false;
            return ReferenceEquals(view.SelectedItem, item) || Equals(view.SelectedItem, item);
        }

        // ---- commands ----

        string Tap(int n)
        {
            var item = ItemAt(n);
            switch (item.Kind)
            {
                case "button":
                    var button = (Button)item.Target;
                    if (!button.IsEnabled)
                        return "? the button is disabled";
                    // Only Clicked is raised here, while on Android the touch also sends Pressed
                    // and Released to the button.
                    button.SendClicked();
                    return null;
                case "imagebutton":
                    var imageButton = (ImageButton)item.Target;
                    if (!imageButton.IsEnabled)
                        return "? the button is disabled";
                    ((IButtonController)imageButton).SendClicked();
                    return null;
                case "tap":
                    TapViews(item.Tappables);
                    return null;
                case "row":
                    var listView = (ListView)item.Owner;
                    if (!listView.IsEnabled)
                        return "? the list is disabled";
                    // The cell's own IsEnabled is not checked here, while Android's list does not
                    // deliver a click on a disabled cell.
                    if (item.Group >= 0)
                        listView.NotifyRowTapped(item.Group, item.Index, (Cell)item.Target);
                    else
                        listView.NotifyRowTapped(item.Index, (Cell)item.Target);
                    if (item.Tappables != null)
                        TapViews(item.Tappables);
                    return null;
                case "item":
                    if (item.Owner is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                    {
                        if (selectable.SelectionMode == SelectionMode.Multiple)
                        {
                            // As Android's adapter does: change the list in place, so a bound collection sees it.
                            var selected = selectable.SelectedItems;
                            if (!selected.Remove(item.Target))
                                selected.Add(item.Target);
                        }
                        else
                        {
                            selectable.SelectedItem = item.Target;
                        }
                    }
                    if (item.Tappables != null)
                        TapViews(item.Tappables);
                    return null;
                case "toolbar":
                    var toolbarItem = (ToolbarItem)item.Target;
                    if (!toolbarItem.IsEnabled)
                        return "? the toolbar item is disabled";
                    ((IMenuItemController)toolbarItem).Activate();
                    return null;
                case "switch":
                    var toggle = (Switch)item.Target;
                    if (!toggle.IsEnabled)
                        return "? the switch is disabled";
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "checkbox":
                    var check = (CheckBox)item.Target;
                    if (!check.IsEnabled)
                        return "? the check box is disabled";
                    check.IsChecked = !check.IsChecked;
                    return null;
                case "radio":
                    ((RadioButton)item.Target).IsChecked = true;
                    return null;
                case "tab":
                    ((TabbedPage)item.Owner).CurrentPage = (Page)item.Target;
                    return null;
                case "background":
                    ((PopupPage)item.Target).SendBackgroundClick();
                    return null;
                case "picker":
                    return "? choose with: pick N i";
                case "entry":
                case "editor":
                case "search":
                case "date":
                case "time":
                    return "? fill it with: type N text";
            }
            if (TapDevice(item))
                return null;
            return $"? [{n}] cannot be tapped";
        }

        static void TapViews(IEnumerable<View> views)
        {
            foreach (var view in views)
            {
                if (!view.IsEnabled)
                    continue;
                var gestures = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                // Every tap recognizer fires on a single tap whatever its NumberOfTapsRequired,
                // while Android fires a double-tap recognizer only after two taps.
                foreach (var gesture in gestures)
                    gesture.SendTapped(view);
                if (gestures.Count == 0)
                {
                    var (command, parameter, _) = TapCommand(view);
                    if (command != null && command.CanExecute(parameter))
                        command.Execute(parameter);
                }
            }
        }

        string Type(string rest)
        {
            var space = rest.IndexOf(' ');
            var n = Number(space < 0 ? rest : rest.Substring(0, space));
            var text = space < 0 ? "" : rest.Substring(space + 1);
            var item = ItemAt(n);
            if (item.Target is VisualElement visual && !visual.IsEnabled)
                return "? the field is disabled";
            switch (item.Target)
            {
                case Entry entry:
                    if (entry.IsReadOnly)
                        return "? the field is read-only";
                    // The whole text is set at once and Completed follows, as if it were typed and
                    // then confirmed with the keyboard's action key, so TextChanged fires once
                    // rather than per key; MaxLength is not applied here, while Android's field
                    // stops accepting keys at it.
                    entry.Text = text;
                    entry.SendCompleted();
                    return null;
                case Editor editor:
                    if (editor.IsReadOnly)
                        return "? the field is read-only";
                    // Editor.Completed is never sent here, while on Android it fires when the
                    // editor loses focus.
                    editor.Text = text;
                    return null;
                case SearchBar search:
                    search.Text = text;
                    // Android's SearchView submits only a query that is not blank.
                    if (!string.IsNullOrWhiteSpace(text))
                        search.OnSearchButtonPressed();
                    return null;
                case DatePicker date:
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                        return "? write the date as yyyy-MM-dd";
                    date.Date = day.Date;
                    return null;
                case TimePicker time:
                    if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var clock))
                        return "? write the time as hh:mm";
                    time.Time = clock;
                    return null;
            }
            if (TypeDevice(item, text))
                return null;
            return $"? [{n}] takes no text";
        }

        string Pick(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                return "? write: pick N i";
            var item = ItemAt(Number(parts[0]));
            var index = Number(parts[1]);
            if (!(item.Target is Picker picker))
                return $"? [{parts[0]}] is not a picker";
            if (!picker.IsEnabled)
                return "? the picker is disabled";
            if (index < 0 || index >= picker.Items.Count)
                return $"? the picker has items 0 to {picker.Items.Count - 1}";
            picker.SelectedIndex = index;
            return null;
        }

        // What Android's back button does: cancel a file request, close the top popup or modal, close the menu,
        // pop the navigation stack.
        string Back()
        {
            if (_fileRequest != null)
            {
                var request = _fileRequest;
                _fileRequest = null;
                request.Answer.TrySetResult(null);
                return null;
            }
            if (DialogsShown())
                return "? answer the dialog first";
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                var popup = popups[popups.Count - 1];
                if (!popup.SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return null;
            }
            var modals = App.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    App.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (!App.MainPage.SendBackButtonPressed())
                return "(back on the first page: Android would leave the app)";
            return null;
        }

        string Menu()
        {
            var flyout = Chain().OfType<FlyoutPage>().LastOrDefault();
            if (flyout == null)
                return "? this page has no menu";
            flyout.IsPresented = !flyout.IsPresented;
            return null;
        }

        string Answer(string text)
        {
            if (text.Length == 0)
                return "? write: answer <button or text>";
            for (var i = _formsDialogs.Count - 1; i >= 0; i--)
            {
                var dialog = _formsDialogs[i];
                switch (dialog)
                {
                    case AlertArguments alert:
                        if (Same(text, alert.Accept)) { _formsDialogs.RemoveAt(i); alert.SetResult(true); return null; }
                        if (Same(text, alert.Cancel)) { _formsDialogs.RemoveAt(i); alert.SetResult(false); return null; }
                        break;
                    case ActionSheetArguments sheet:
                        var chosen = sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).FirstOrDefault(b => Same(text, b));
                        if (chosen != null) { _formsDialogs.RemoveAt(i); sheet.SetResult(chosen); return null; }
                        break;
                    case PromptArguments prompt:
                        _formsDialogs.RemoveAt(i);
                        if (Same(text, prompt.Cancel))
                            prompt.SetResult(null);
                        else if (Same(text, prompt.Accept))
                            prompt.SetResult(prompt.InitialValue ?? "");
                        else
                            prompt.SetResult(text);
                        return null;
                }
            }
            var acr = Dialogs;
            if (acr != null)
            {
                foreach (var dialog in acr.Dialogs.Reverse())
                {
                    var button = dialog.Buttons.FirstOrDefault(b => Same(text, b));
                    if (button != null)
                    {
                        dialog.Answer(button);
                        return null;
                    }
                }
            }
            return DialogsShown() ? $"? no dialog has a button '{text}'" : "? no dialog is open";
        }

        static bool Same(string a, string b) => !string.IsNullOrEmpty(b) && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        string Photo(string path)
        {
            if (_fileRequest == null)
                return "? nothing asks for a file";
            if (!File.Exists(path))
                return $"? no file '{path}'";
            var request = _fileRequest;
            _fileRequest = null;
            request.Answer.TrySetResult(Path.GetFullPath(path));
            return null;
        }
    }
}
