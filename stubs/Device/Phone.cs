// Stand-in for the phone: starts the app as the Xamarin.Forms platform does, shows the current
// screen as text and hands the app a user's taps. Public, so that the tests drive the pages
// through the same code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZalvaZo;
using ZalvaZo.Services;

namespace PhoneStub
{
    public static class Phone
    {
        private static MainThread main;
        private static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        private static readonly HashSet<NavigationPage> watched = new HashSet<NavigationPage>();
        private static readonly ManualResetEventSlim refreshed = new ManualResetEventSlim();
        private static Page shown;

        /// <summary>What the app's request to close or quit does; the program ends by default.</summary>
        public static Action OnQuit { get; set; } = () => Environment.Exit(0);

        /// <summary>The last address the app opened.</summary>
        public static Uri LastOpened { get; private set; }

        /// <summary>How long a command may take to settle.</summary>
        private static readonly TimeSpan SettleLimit = TimeSpan.FromSeconds(60);

        internal static void Quit() => OnQuit();

        internal static void Opened(Uri uri)
        {
            LastOpened = uri;
            Console.WriteLine("open: " + uri);
        }

        /// <summary>
        /// Starts the app, as the platform does at launch: the first call sets up Xamarin.Forms,
        /// every call starts a new App. Returns the first screen.
        /// </summary>
        public static string Start()
        {
            if (main == null)
            {
                main = new MainThread { AfterWork = UpdateShown };
                Device.PlatformServices = new PlatformServices(main);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<ICloseApplication>(new CloseApplication());
                MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, args) => alerts.Add(args));
                // The app calls RefreshState when its refresh after sleep or resume has ended.
                App.RefreshState = connected => { refreshed.Set(); return Task.CompletedTask; };
            }
            OnMain(() =>
            {
                foreach (var alert in alerts)
                    alert.SetResult(false);
                alerts.Clear();
            });
            WaitSettled();
            main.ForgetOperations();
            shown = null;
            OnMain(() =>
            {
                new App().SendStart();
            });
            return Settle();
        }

        /// <summary>Runs one command and returns the screen after the app's work has settled.</summary>
        public static string Execute(string command)
        {
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Settle();
            string verb = parts[0], name = parts.Length > 1 ? parts[1] : "", rest = string.Join(" ", parts.Skip(1));
            string note = null;
            switch (verb)
            {
                case "type":
                    note = OnMain(() => Type(name, parts.Length > 2 ? parts[2] : ""));
                    break;
                case "pick":
                    note = OnMain(() => Pick(name, parts.Length > 2 ? parts[2] : ""));
                    break;
                case "click":
                    note = OnMain(() => Click(rest));
                    break;
                case "select":
                    note = OnMain(() => Select(rest));
                    break;
                case "menu":
                    note = OnMain(() =>
                    {
                        var master = ShownPages().OfType<MasterDetailPage>().LastOrDefault();
                        if (master == null)
                            return "there is no menu here";
                        master.IsPresented = true;
                        return null;
                    });
                    break;
                case "back":
                    // When no page handles the press, Android closes the app; this stub only
                    // reports it and stays.
                    note = OnMain(() => Application.Current.MainPage.SendBackButtonPressed() ? null : "nothing to go back to");
                    break;
                case "yes":
                case "no":
                    note = OnMain(() => Answer(verb == "yes"));
                    break;
                case "sleep":
                case "resume":
                    refreshed.Reset();
                    OnMain(() => { if (verb == "sleep") Application.Current.SendSleep(); else Application.Current.SendResume(); });
                    refreshed.Wait(TimeSpan.FromSeconds(15));
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(name, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    Quit();
                    return "";
                default:
                    note = "unknown command: " + verb;
                    break;
            }
            var screen = Settle();
            return note == null ? screen : note + "\n" + screen;
        }

        /// <summary>Waits until the app's work has settled (or an alert waits for the user) and returns the screen.</summary>
        public static string Settle()
        {
            WaitSettled();
            return OnMain(Screen);
        }

        private static void WaitSettled()
        {
            var limit = DateTime.UtcNow + SettleLimit;
            int quiet = 0;
            while (DateTime.UtcNow < limit && quiet < 3)
            {
                Thread.Sleep(50);
                // An open alert holds the handler that waits for its answer.
                bool settled = main.Idle || (main.QueueEmpty && main.Operations <= OnMain(() => alerts.Count));
                quiet = settled ? quiet + 1 : 0;
            }
        }

        private static T OnMain<T>(Func<T> work)
        {
            T result = default;
            main.Send(_ => result = work(), null);
            return result;
        }

        private static void OnMain(Action work) => main.Send(_ => work(), null);

        /// <summary>The pages on screen, from the app's main page down to the page the user sees.</summary>
        private static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var page = Application.Current?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                if (page is MasterDetailPage master)
                    page = master.IsPresented ? master.Master : master.Detail;
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else
                    page = null;
            }
            return pages;
        }

        /// <summary>
        /// Does what the renderers do when the shown page changes: the pages on screen become
        /// platform-enabled (so that their alerts reach the phone), the page that leaves gets
        /// Disappearing and the page that comes gets Appearing.
        /// </summary>
        private static void UpdateShown()
        {
            var pages = ShownPages();
            foreach (var page in pages)
            {
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation && watched.Add(navigation))
                {
                    var controller = (INavigationPageController)navigation;
                    controller.PushRequested += (s, e) => UpdateShown();
                    controller.PopRequested += (s, e) => UpdateShown();
                    controller.PopToRootRequested += (s, e) => UpdateShown();
                }
            }
            var leaf = pages.LastOrDefault();
            if (leaf == shown)
                return;
            var left = shown;
            shown = leaf;
            left?.SendDisappearing();
            leaf?.SendAppearing();
        }

        private static string Answer(bool accept)
        {
            if (alerts.Count == 0)
                return "no alert is open";
            var alert = alerts[0];
            alerts.RemoveAt(0);
            alert.SetResult(accept && alert.Accept != null);
            return null;
        }

        // ---- finding what is on screen ----

        /// <summary>The x:Name of each named element of the shown page.</summary>
        private static Dictionary<object, string> Names(Page page)
        {
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(BindableObject).IsAssignableFrom(field.FieldType) && field.GetValue(page) is object value && !names.ContainsKey(value))
                        names[value] = field.Name;
            return names;
        }

        /// <summary>Every visible element on the shown page, in order, with list rows and table cells.</summary>
        private static IEnumerable<object> Visible(object element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            IEnumerable<object> children;
            switch (element)
            {
                case ContentPage page: children = new[] { page.Content }; break;
                case ScrollView scroll: children = new[] { scroll.Content }; break;
                case ContentView content: children = new[] { content.Content }; break;
                case Layout<View> layout: children = layout.Children; break;
                case TableView table: children = table.Root; break;
                case TableSection section: children = section; break;
                case ViewCell cell: children = new[] { cell.View }; break;
                case ListView list: children = new[] { list.Header }; break;
                default: children = Enumerable.Empty<object>(); break;
            }
            foreach (var child in children.Where(child => child != null))
                foreach (var inner in Visible(child))
                    yield return inner;
        }

        private static bool Enabled(object element)
        {
            for (var e = element as Element; e != null; e = e.Parent)
                if (e is VisualElement visual && !visual.IsEnabled)
                    return false;
            return true;
        }

        /// <summary>The rows of a list, each with the texts its ItemTemplate shows.</summary>
        private static List<(object Item, string Text)> Rows(ListView list)
        {
            var rows = new List<(object, string)>();
            if (list.ItemsSource == null)
                return rows;
            foreach (var item in list.ItemsSource)
            {
                var cell = list.ItemTemplate?.CreateContent() as Cell;
                if (cell == null)
                {
                    rows.Add((item, item?.ToString()));
                    continue;
                }
                cell.BindingContext = item;
                cell.Parent = list;
                var texts = Visible(cell).Select(e => e is Label label ? label.Text : e is TextCell text ? text.Text : null)
                    .Where(text => !string.IsNullOrEmpty(text));
                rows.Add((item, string.Join(" | ", texts)));
            }
            return rows;
        }

        private static Page Leaf => ShownPages().Last();

        private static IEnumerable<object> OnScreen() => Visible(Leaf);

        private static string Type(string name, string text)
        {
            var names = Names(Leaf);
            foreach (var element in OnScreen())
            {
                names.TryGetValue(element, out var elementName);
                bool named(string placeholder) => elementName == name || placeholder == name || (placeholder?.StartsWith(name + " ") ?? false);
                switch (element)
                {
                    case Entry entry when named(entry.Placeholder):
                        entry.Text = text;
                        return null;
                    case Editor editor when named(editor.Placeholder):
                        editor.Text = text;
                        return null;
                    case EntryCell cell when named(cell.Placeholder):
                        cell.Text = text;
                        return null;
                    case DatePicker date when named(null):
                        date.Date = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                        return null;
                }
            }
            return "no field " + name + " on this screen";
        }

        private static string Pick(string name, string item)
        {
            var names = Names(Leaf);
            foreach (var picker in OnScreen().OfType<Picker>())
            {
                if (names.GetValueOrDefault(picker) != name && picker.Title != name)
                    continue;
                int index = picker.Items.IndexOf(item);
                if (index < 0)
                    return "no item " + item + " in " + name;
                picker.SelectedIndex = index;
                return null;
            }
            return "no picker " + name + " on this screen";
        }

        private static string Click(string text)
        {
            var names = Names(Leaf);
            foreach (var element in OnScreen())
            {
                bool match = element is Button button ? button.Text == text || names.GetValueOrDefault(button) == text
                    : element is ImageButton image && (image.Source as FileImageSource)?.File == text;
                if (!match)
                    continue;
                if (!Enabled(element))
                    return text + " is disabled";
                ((IButtonController)element).SendClicked();
                return null;
            }
            var item = ShownPages().SelectMany(page => page.ToolbarItems).FirstOrDefault(t => t.Text == text);
            if (item == null)
                return "nothing to click named " + text;
            ((IMenuItemController)item).Activate();
            return null;
        }

        private static string Select(string text)
        {
            foreach (var list in OnScreen().OfType<ListView>())
            {
                var rows = Rows(list);
                var row = rows.FirstOrDefault(r => r.Text == text || r.Text.Split(" | ").Contains(text));
                if (row.Item == null)
                    row = rows.FirstOrDefault(r => r.Text != null && r.Text.Contains(text));
                if (row.Item == null)
                    continue;
                list.SelectedItem = row.Item;
                return null;
            }
            return "no row " + text + " on this screen";
        }

        // ---- the screen ----

        private static string Colour(Color color)
        {
            return color == Color.Red ? " (red)" : color == Color.Green ? " (green)" : "";
        }

        private static string Field(string text, string placeholder, bool password = false)
        {
            if (string.IsNullOrEmpty(text))
                return string.IsNullOrEmpty(placeholder) ? "" : "(" + placeholder + ")";
            return password ? new string('*', text.Length) : text;
        }

        /// <summary>The shown page as text, with a pending alert at the end.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var pages = ShownPages();
            var leaf = pages.Last();
            var names = Names(leaf);
            sb.AppendLine("== " + (leaf.Title ?? leaf.GetType().Name) + " ==");
            var toolbar = pages.SelectMany(page => page.ToolbarItems).Select(item => "[" + (item.Text ?? (item.IconImageSource as FileImageSource)?.File) + "]");
            if (toolbar.Any())
                sb.AppendLine("toolbar: " + string.Join(" ", toolbar));
            foreach (var element in Visible(leaf))
            {
                string name = names.GetValueOrDefault(element);
                string disabled = Enabled(element) ? "" : " (disabled)";
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        sb.AppendLine(label.Text + Colour(label.TextColor));
                        break;
                    case Entry entry:
                        sb.AppendLine("entry " + (name ?? "") + ": " + Field(entry.Text, entry.Placeholder, entry.IsPassword) + disabled);
                        break;
                    case Editor editor:
                        sb.AppendLine("editor " + name + ": " + Field(editor.Text, editor.Placeholder));
                        break;
                    case Picker picker:
                        sb.AppendLine("picker " + (name ?? picker.Title) + ": " + (picker.SelectedItem ?? "(" + picker.Title + ")") + " {" + string.Join(", ", picker.Items) + "}");
                        break;
                    case DatePicker date:
                        sb.AppendLine("date " + name + ": " + date.Date.ToString(date.Format ?? "d"));
                        break;
                    case Button button:
                        sb.AppendLine("[" + button.Text + "]" + disabled);
                        break;
                    case ImageButton image:
                        sb.AppendLine("[" + (image.Source as FileImageSource)?.File + "]" + disabled);
                        break;
                    case ActivityIndicator indicator when indicator.IsRunning:
                        sb.AppendLine("(busy)");
                        break;
                    case WebView web:
                        sb.AppendLine("web: " + (web.Source as UrlWebViewSource)?.Url);
                        break;
                    case ListView list:
                        foreach (var row in Rows(list))
                            sb.AppendLine("- " + row.Text);
                        break;
                    case TextCell text when !string.IsNullOrEmpty(text.Text):
                        sb.AppendLine(text.Text + Colour(text.TextColor));
                        break;
                    case EntryCell cell:
                        sb.AppendLine("entry " + name + ": " + Field(cell.Text, cell.Placeholder) + (cell.IsEnabled ? "" : " (disabled)"));
                        break;
                    case TableSection section:
                        sb.AppendLine("-- " + section.Title + " --");
                        break;
                }
            }
            foreach (var alert in alerts.Take(1))
            {
                sb.AppendLine("** alert: " + (string.IsNullOrEmpty(alert.Title) ? "" : alert.Title + ": ") + alert.Message);
                sb.AppendLine("** " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            }
            return sb.ToString();
        }
    }
}
