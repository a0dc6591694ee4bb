// Stand-in for the phone (see Platform.cs): starts the real App, shows the visible page as text
// and acts as the user through typed commands. Used by Program.cs and by the tests.
using System.Globalization;
using System.Text;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Mobile;

namespace WelvaNia.Phone
{
    public class Phone
    {
        public const string Help = @"Commands (an element is its [number], its x:Name, or its text or placeholder; quote names with spaces):
  type <element> <text>     tap <element>        pick <element> <item>   date <element> yyyy-mm-dd
  toggle <element>          refresh <list>       tab <name>              menu
  back                      ok | yes | no        show                    quit
  net on|off   gps on|off|<lat>,<lon>   camera on|off   scan <code>|none";

        /// <summary>Each start of the app has its own main loop; work left from an earlier one is dropped.</summary>
        readonly MainLoop loop = new MainLoop();
        static bool platformReady;
        readonly List<string> notes = new List<string>();
        readonly List<object> elements = new List<object>();
        List<Page> appeared = new List<Page>();

        public bool Closed { get; private set; }
        public UserDialogs Dialogs => (UserDialogs)UserDialogs.Instance;

        /// <summary>Starts the app against the backend, keeping its files in dataFolder.</summary>
        public Phone(string backendUrl, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            Directory.SetCurrentDirectory(dataFolder);
            current = this;
            loop.Thread = Thread.CurrentThread;
            loop.OnCrash = e => Note("the app crashed: " + e.Message);
            SynchronizationContext.SetSynchronizationContext(loop);
            if (!platformReady)
            {
                Device.PlatformServices = new PlatformServices(() => current.loop, text => current.Note(text));
                Device.Info = new PhoneScreen();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) =>
                    current.Dialogs.Show(alert.Title, alert.Message, alert.Accept ?? alert.Cancel, alert.Accept == null ? null : alert.Cancel, yes => alert.SetResult(yes)));
                platformReady = true;
            }
            UserDialogs.Instance = new UserDialogs();
            DependencyService.RegisterSingleton<Custom.ICloseApplication>(new CloseApplication(() => current.Close()));
            DependencyService.RegisterSingleton<Custom.ISettingsService>(new SettingsService(text => current.Note(text)));
            App.AzureMobileAppUrl = backendUrl.TrimEnd('/') + "/";
            App.CRMBaseUrl = backendUrl.TrimEnd('/') + "/crm";
            Application.Current = new App();
            Pump();
        }

        static Phone current;

        void Note(string text)
        {
            lock (notes) notes.Add(text);
        }

        void Close()
        {
            Closed = true;
            Note("the app is closed");
        }

        /// <summary>Runs the main loop until the app waits for the user: no posted work, no
        /// async work of the main thread and no loading, or a dialog open.</summary>
        public void Pump()
        {
            var quiet = DateTime.UtcNow;
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < deadline)
            {
                if (loop.RunOne(10))
                {
                    quiet = DateTime.UtcNow;
                    continue;
                }
                Appear();
                var waiting = Dialogs.Open.Length > 0 || (loop.Operations == 0 && Dialogs.Loading == null);
                if (waiting && DateTime.UtcNow - quiet > TimeSpan.FromMilliseconds(250))
                    return;
            }
            Note("still busy");
        }

        /// <summary>Sends Appearing and Disappearing as a phone does when pages show and hide.</summary>
        void Appear()
        {
            var chain = new List<Page>();
            Visible(Application.Current.MainPage, chain);
            foreach (var page in appeared.Where(p => !chain.Contains(p)).Reverse())
                page.SendDisappearing();
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            appeared = chain;
        }

        /// <summary>The pages on show, outermost first; the last is the one drawn.</summary>
        static void Visible(Page page, List<Page> chain)
        {
            if (page == null) return;
            chain.Add(page);
            switch (page)
            {
                case MasterDetailPage md:
                    if (md.IsPresented) { Visible(md.Detail, chain); chain.Add(md.Master); }
                    else Visible(md.Detail, chain);
                    break;
                case NavigationPage nav: Visible(nav.CurrentPage, chain); break;
                case TabbedPage tabs: Visible(tabs.CurrentPage, chain); break;
            }
        }

        public string Do(string command)
        {
            try { Run(command.Trim()); }
            catch (Exception e) { Note(e.Message); }
            Pump();
            return Screen();
        }

        void Run(string command)
        {
            var (verb, rest) = Split(command);
            var (target, argument) = Split(rest);
            argument = argument.Length > 1 && argument.StartsWith('"') && argument.EndsWith('"') ? argument[1..^1] : argument;
            switch (verb)
            {
                case "": case "show": return;
                // Sets Text directly, with no Focused, Unfocused or Completed event and no check
                // of IsEnabled, whereas on a phone the user must first focus an enabled field and
                // Completed follows the return key.
                case "type": Find<InputView>(target).Text = argument; return;
                case "tap": Tap(Find<object>(target)); return;
                case "pick":
                    var picker = Find<Picker>(target);
                    var items = picker.ItemsSource?.Cast<object>().Select(i => i.ToString()).ToList() ?? picker.Items.ToList();
                    picker.SelectedIndex = items.IndexOf(argument) >= 0 ? items.IndexOf(argument) : int.Parse(argument) - 1;
                    return;
                case "date": Find<DatePicker>(target).Date = DateTime.ParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture); return;
                // Flips the switch even when IsEnabled is false, whereas on a phone a disabled
                // Switch does not respond to the user.
                case "toggle": var toggle = Find<Switch>(target); toggle.IsToggled = !toggle.IsToggled; return;
                case "refresh": Find<ListView>(target).SendRefreshing(); return;
                case "tab":
                    var tabs = appeared.OfType<TabbedPage>().Last();
                    tabs.CurrentPage = tabs.Children.First(p => p.Title == rest);
                    return;
                case "menu": var md = appeared.OfType<MasterDetailPage>().First(); md.IsPresented = !md.IsPresented; return;
                case "back":
                    if (Application.Current.MainPage is MasterDetailPage presented && presented.IsPresented)
                        presented.IsPresented = false;
                    else if (!Application.Current.MainPage.SendBackButtonPressed())
                        Close();
                    return;
                case "ok": case "yes": case "no":
                    var dialog = Dialogs.Open.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
                    dialog.Answer(verb != "no");
                    return;
                case "net": CrossConnectivity.Current.IsConnected = target == "on"; return;
                case "camera": CrossMedia.Current.IsCameraAvailable = target == "on"; return;
                case "scan": MobileBarcodeScanner.ShownCode = target == "none" ? null : target; return;
                case "gps":
                    CrossGeolocator.Current.IsGeolocationEnabled = target != "off";
                    if (target.Contains(','))
                    {
                        var at = target.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                        CrossGeolocator.Current.Latitude = at[0];
                        CrossGeolocator.Current.Longitude = at[1];
                    }
                    return;
                default: throw new InvalidOperationException("Unknown command. " + Help);
            }
        }

        static (string, string) Split(string text)
        {
            text = text.TrimStart();
            if (text.StartsWith('"'))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0) return (text[1..end], text[(end + 1)..].Trim());
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text[..space], text[(space + 1)..].Trim());
        }

        void Tap(object element)
        {
            switch (element)
            {
                case Button button:
                    if (!button.IsEnabled) throw new InvalidOperationException("The button is disabled.");
                    button.SendClicked();
                    break;
                case (ListView list, int row): list.NotifyRowTapped(row, null); break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                default: throw new InvalidOperationException("That can't be tapped.");
            }
        }

        /// <summary>An element of the last screen: by number, x:Name, or text or placeholder.</summary>
        T Find<T>(string name)
        {
            if (elements.Count == 0) Screen();
            object found = int.TryParse(name, out var number) && number >= 1 && number <= elements.Count ? elements[number - 1] : null;
            found ??= elements.FirstOrDefault(e => e is Element element && element.StyleId == name);
            found ??= elements.FirstOrDefault(e => Describe(e).Split(" | ").Any(part => part.Trim() == name || part.StartsWith(name + ":")));
            found ??= elements.FirstOrDefault(e => Describe(e).Contains(name));
            return found is T element ? element : throw new InvalidOperationException("No such element: " + name);
        }

        /// <summary>The visible page as text, numbering what can be acted on.</summary>
        public string Screen()
        {
            elements.Clear();
            var text = new StringBuilder();
            var chain = new List<Page>();
            Visible(Application.Current.MainPage, chain);
            var page = chain.LastOrDefault();
            if (Closed)
                text.AppendLine("(the app is closed)");
            else if (page != null)
            {
                var title = chain.OfType<TabbedPage>().FirstOrDefault()?.Title ?? page.Title;
                text.AppendLine("=== " + title + " ===" + (chain.OfType<MasterDetailPage>().Any() ? "   (menu)" : ""));
                var tabs = chain.OfType<TabbedPage>().FirstOrDefault();
                if (tabs != null)
                    text.AppendLine("tabs: " + string.Join("  ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
                if (page is ContentPage content) Draw(content.Content, text, 0);
            }
            lock (notes)
            {
                foreach (var note in notes) text.AppendLine("* phone: " + note);
                notes.Clear();
            }
            foreach (var dialog in Dialogs.Open)
                text.AppendLine("!! " + (dialog.Title == null ? "" : dialog.Title + ": ") + dialog.Message + "   [" + dialog.Ok + (dialog.Cancel == null ? "" : " / " + dialog.Cancel) + "]");
            if (Dialogs.Loading != null)
                text.AppendLine("(" + Dialogs.Loading + "...)");
            return text.ToString();
        }

        void Draw(Element element, StringBuilder text, int depth)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible)) return;
            var line = Describe(element);
            if (IsActionable(element))
            {
                elements.Add(element);
                text.Append(' ', depth * 2).AppendLine("[" + elements.Count + "] " + line);
                if (element is not ListView) return;
            }
            else if (line != null)
                text.Append(' ', depth * 2).AppendLine(line);
            if (element is ListView list)
            {
                if (list.Header is Element header) Draw(header, text, depth + 1);
                int row = 0;
                foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    elements.Add((list, row++));
                    text.Append(' ', depth * 2 + 2).AppendLine("[" + elements.Count + "] " + Describe((list, row - 1)));
                }
                return;
            }
            foreach (var child in element.LogicalChildren)
                Draw(child, text, element is Layout<View> ? depth + 1 : depth);
        }

        static bool IsActionable(Element element)
        {
            return element is InputView || element is Button || element is Picker || element is DatePicker || element is Switch
                || (element is ListView list && list.IsPullToRefreshEnabled)
                || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        /// <summary>One line for an element; null for one that shows no text of its own.</summary>
        static string Describe(object element)
        {
            switch (element)
            {
                case Entry entry:
                    return (entry.Placeholder ?? entry.StyleId ?? "entry") + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "_";
                case InputView input: return (input.StyleId ?? "text") + ": " + input.Text + "_";
                case Button button: return "<" + button.Text + ">" + (button.IsEnabled ? "" : " (disabled)");
                case Picker picker:
                    var items = picker.ItemsSource?.Cast<object>().Select(i => i.ToString()) ?? picker.Items;
                    return picker.Title + ": " + (picker.SelectedItem ?? "-") + "   (" + string.Join(" | ", items) + ")";
                case DatePicker date:
                    return (date.StyleId ?? "date") + ": " + date.Date.ToString("yyyy-MM-dd") + (date.IsEnabled ? "   (" + date.MinimumDate.ToString("yyyy-MM-dd") + " to " + date.MaximumDate.ToString("yyyy-MM-dd") + ")" : "");
                case Switch toggle: return (toggle.StyleId ?? "switch") + ": " + (toggle.IsToggled ? "on" : "off");
                case Label label: return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Image image: return image.Source == null ? null : "[image " + ImageName(image.Source) + "]";
                case ListView list: return list.IsPullToRefreshEnabled ? "(list: pull to refresh)" : null;
                case (ListView list, int row):
                    var item = list.ItemsSource.Cast<object>().ElementAt(row);
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    if (template == null) return item.ToString();
                    var cell = (Cell)template.CreateContent();
                    cell.BindingContext = item;
                    return cell is ViewCell viewCell ? string.Join(" | ", Texts(viewCell.View)) : ((cell as TextCell)?.Text ?? item.ToString());
                case View view when view.GestureRecognizers.Any():
                    return "tile: " + string.Join(" ", Texts(view).Where(t => !t.StartsWith("[image")));
                default: return null;
            }
        }

        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            if (element is Label || element is Image)
            {
                var line = Describe(element);
                if (line != null) yield return line;
            }
            foreach (var child in element.LogicalChildren)
                foreach (var line in Texts(child))
                    yield return line;
        }

        static string ImageName(ImageSource source)
        {
            return source switch { FileImageSource file => file.File, UriImageSource uri => uri.Uri.ToString(), _ => "picture" };
        }
    }
}
