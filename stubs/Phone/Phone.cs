// Stand-in for the phone: does what a Xamarin.Forms platform head does for the app (platform
// services, device services, App's start, sleep and resume, the back key, showing pages and
// popups, raising the events that renderers raise) and shows the screen as text. Commands:
// tap, hold, type, pick, toggle, select, navigate, back, answer, sleep, resume, wait, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Rg.Plugins.Popup.Services;
using SelriVio.Client;
using SelriVio.Client.ClientSideV2;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers;
using SelriVio.Client.YandexKassa;
using SelriVio.Core;
using SelriVio.Core.APILayer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelriVio.Phone
{
    public class Phone : IDisposable
    {
        /// <summary>
        /// An alert or action sheet waiting for the user's answer.
        /// </summary>
        public class Dialog
        {
            public string Title, Message;
            public List<string> Buttons = new List<string>();
            public Action<string> Answer;
            public override string ToString() => $"{Title} | {Message} | " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
        }

        readonly MainLoop loop = new MainLoop();
        readonly DeviceServices services;
        readonly List<Page> shown = new List<Page>();
        readonly TextWriter output;

        public Phone(string dataDir, string serverUrl = null, string location = null, TextWriter output = null)
        {
            this.output = output ?? TextWriter.Null;
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("SELRIVIO_DATA_DIR", dataDir);
            if (!string.IsNullOrEmpty(serverUrl))
            {
                MFService.CLIENT_API_URL = serverUrl + "/api/apiClient.php?";
                MFService.CLIENT_API_ORG_URL = serverUrl + "/api/apiLegalClient.php?";
                YandexKassaHandler.YandexKassaPaymentUrl = serverUrl + "/api/v3/payments";
                MapPage.MapApiHost = serverUrl;
            }
            // Without a location, the phone stays at one fixed point for the whole run.
            services = new DeviceServices(dataDir, location ?? "55.7558,37.6173", Print) { Closed = () => IsClosed = true };
            loop.Crashed = ex => Print("[crash] " + ex);
            loop.Settled = () =>
            {
                while (UpdateShownPages())
                {
                }
            };
            HttpWatcher.Start();
        }

        /// <summary>
        /// What the phone printed besides the screen: calls, links, shares, analytics, crashes.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        public App App { get; private set; }

        public bool IsClosed { get; private set; }

        void Print(string line)
        {
            lock (Log)
                Log.Add(line);
            output.WriteLine(line);
        }

        /// <summary>
        /// The platform's part, then new App(), its start, and the screen it shows.
        /// </summary>
        public string Start()
        {
            Run(() =>
            {
                Device.PlatformServices = new PhonePlatform(loop, Print);
                Ticker.SetDefault(new PhonePlatform.PhoneTicker(loop));
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<IAPIHelper>(services);
                DependencyService.RegisterSingleton<IFileHelper>(services);
                DependencyService.RegisterSingleton<ISQLiteHelper>(services);
                DependencyService.RegisterSingleton<ILocalize>(services);
                DependencyService.RegisterSingleton<IShare>(services);
                DependencyService.RegisterSingleton<IPushNotificationsHelper>(services);
                DependencyService.RegisterSingleton<IMediaHelper>(services);
                DependencyService.RegisterSingleton<IAnalyticsService>(services);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
                // Screen and font sizes are fixed numbers here, not read from a device.
                StaticDeviceInfo.Width = 360;
                StaticDeviceInfo.Height = 640;
                StaticDeviceInfo.SmallFontSize = 14;
                StaticDeviceInfo.MediumFontSize = 17;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                {
                    var d = new Dialog { Title = args.Title, Message = args.Message, Answer = a => args.SetResult(a == args.Accept) };
                    d.Buttons.AddRange(new[] { args.Accept, args.Cancel }.Where(b => b != null));
                    AddDialog(d);
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                {
                    var d = new Dialog { Title = args.Title, Answer = args.SetResult };
                    d.Buttons.AddRange((args.Buttons ?? Enumerable.Empty<string>()).Append(args.Destruction).Append(args.Cancel).Where(b => b != null));
                    AddDialog(d);
                });
                App = new App();
                App.DescendantAdded += (s, e) => Render(e.Element);
                foreach (var element in Descendants(App))
                    Render(element);
                App.SendStart();
            });
            return Screen();
        }

        /// <summary>
        /// What a renderer does for a view on the screen: a scroll view scrolls where it is asked
        /// (never below 0, as a platform clamps it) and tells that the scroll has ended.
        /// </summary>
        static void Render(Element element)
        {
            if (element is ScrollView view)
            {
                view.ScrollToRequested -= Scroll;
                view.ScrollToRequested += Scroll;
            }
        }

        static void Scroll(object sender, ScrollToRequestedEventArgs e)
        {
            var view = (IScrollViewController)sender;
            // Unlike a renderer, the position changes at once whatever ShouldAnimate asks. A
            // request to scroll to an element carries no ScrollX or ScrollY, so it goes to 0 here
            // instead of bringing the element into view.
            view.SetScrolledPosition(Math.Max(0, e.ScrollX), Math.Max(0, e.ScrollY));
            view.SendScrollFinished();
        }

        void AddDialog(Dialog dialog)
        {
            Dialogs.Add(dialog);
            Print("[alert] " + dialog);
        }

        /// <summary>
        /// Runs an action on the main thread, then lets the app work until it is idle.
        /// </summary>
        void Run(Action action)
        {
            loop.Invoke(action).Wait();
            WaitIdle();
        }

        /// <summary>
        /// Idle: nothing queued on the main thread or the thread pool and no request in flight for
        /// a second, longer than the app's own short pauses.
        /// </summary>
        void WaitIdle(int quietMilliseconds = 1000)
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(25);
                quiet = loop.Idle && HttpWatcher.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0 ? quiet + 25 : 0;
                if (quiet >= quietMilliseconds)
                    return;
            }
        }

        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? typeof(Element).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Pages that became visible get a renderer (alerts they raise are shown) and Appearing;
        /// pages that left get Disappearing. Popups appear and go through PopupNavigation.
        /// </summary>
        bool UpdateShownPages()
        {
            var now = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main != null)
                now.Add(main);
            if (main is MasterDetailPage md)
            {
                if (md.Master != null) now.Add(md.Master);
                if (md.Detail != null) now.Add(md.Detail);
            }
            now.AddRange(PopupNavigation.PopupStack);
            bool changed = false;
            foreach (var page in shown.Except(now).ToList())
            {
                shown.Remove(page);
                if (!(page is Rg.Plugins.Popup.Pages.PopupPage))
                    page.SendDisappearing();
            }
            foreach (var page in now.Except(shown).ToList())
            {
                shown.Add(page);
                IsPlatformEnabled.SetValue(page, true);
                if (!(page is Rg.Plugins.Popup.Pages.PopupPage))
                    page.SendAppearing();
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Runs one command line and returns the screen after it.
        /// </summary>
        public string Do(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Screen();
            string verb = parts[0].ToLower(), name = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : null;
            try
            {
                switch (verb)
                {
                    case "tap": Run(() => Tap(FindChild(line.Trim().Substring(4).Trim()))); break;
                    case "hold": Run(() => Descendants(FindChild(line.Trim().Substring(5).Trim())).OfType<LongPressImage>().First().OnLongPress()); break;
                    case "type":
                        Element field = null;
                        Run(() => Type(field = Find(name), rest ?? ""));
                        if (field is InputView input)
                            foreach (var c in rest ?? "")
                            {
                                // Characters go straight into Text, so MaxLength and the Keyboard
                                // kind, which renderers apply on a device, limit nothing here.
                                loop.Invoke(() => input.Text += c).Wait();
                                WaitIdle(100);
                            }
                        Run(() => { });
                        break;
                    case "pick": Run(() => Find<Picker>(name).SelectedIndex = int.Parse(rest)); break;
                    case "toggle": Run(() => { var s = Find<Switch>(name); s.IsToggled = !s.IsToggled; }); break;
                    case "select": Run(() => Select(Find(name), int.Parse(rest))); break;
                    case "navigate": Run(() => Navigate(Find<WebView>(name), rest)); break;
                    case "back": Back(); break;
                    case "answer": Answer(line.Trim().Substring(6).Trim()); break;
                    case "sleep": Run(() => App.SendSleep()); break;
                    case "resume": Run(() => App.SendResume()); break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(name ?? "1", CultureInfo.InvariantCulture))); Run(() => { }); break;
                    case "quit": Run(() => App.SendSleep()); IsClosed = true; return "[the app is closed]";
                    default: return "unknown command: " + verb + Environment.NewLine + Screen();
                }
            }
            catch (Exception ex)
            {
                return "can't: " + (ex.InnerException ?? ex).Message + Environment.NewLine + Screen();
            }
            return IsClosed ? "[the app is closed]" : Screen();
        }

        /// <summary>
        /// The back key: App.BackButtonPressed first, then the page's own handling; when neither
        /// takes it, the platform sleeps the app and closes it.
        /// </summary>
        void Back()
        {
            Run(async () =>
            {
                if (!await App.BackButtonPressed() && !Application.Current.MainPage.SendBackButtonPressed())
                {
                    App.SendSleep();
                    Print("[the app is closed]");
                    IsClosed = true;
                }
            });
        }

        void Answer(string text)
        {
            var dialog = Dialogs.FirstOrDefault() ?? throw new InvalidOperationException("no alert is shown");
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException("no button " + text);
            Dialogs.Remove(dialog);
            Run(() => dialog.Answer(button));
        }

        static void Tap(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement ve && !ve.IsEnabled)
                    throw new InvalidOperationException("it is disabled");
            switch (element)
            {
                case Button button:
                    // Only Clicked is raised here; a device also raises Pressed and Released
                    // around it.
                    button.SendClicked();
                    return;
                case LongPressImage image:
                    image.OnPress();
                    return;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    // The first tap recognizer found from the element upwards fires on a single
                    // tap, whatever its NumberOfTapsRequired.
                    tap.SendTapped((View)e);
                    return;
                }
            }
            throw new InvalidOperationException("nothing happens on a tap there");
        }

        static readonly FieldInfo IsFocusedKey = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// As a keyboard does: the field gets the focus and is cleared, then (in Do) takes the
        /// text one key at a time. A time picker or date picker takes the value its dialog gives.
        /// </summary>
        static void Type(Element element, string text)
        {
            switch (Descendants(element).OfType<CustomTimePicker>().FirstOrDefault() ?? element)
            {
                case CustomTimePicker picker:
                    var time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    picker.Time = time;
                    picker.OnDateChanged(DateTime.Today + time);
                    return;
                case NativePicker picker:
                    picker.OnNativeValueChanged(DateTime.Parse(text, CultureInfo.InvariantCulture));
                    return;
                case InputView input:
                    ((IVisualElementController)input).SetValueFromRenderer((BindablePropertyKey)IsFocusedKey.GetValue(null), true);
                    input.Text = "";
                    return;
            }
            throw new InvalidOperationException("nothing to type in there");
        }

        static void Select(Element element, int index)
        {
            if (element is ListView list)
            {
                // A disabled list is not refused here, though on a device none of its rows can be
                // tapped.
                list.NotifyRowTapped(index, list.TemplatedItems[index]);
            }
            else if (element is TLScrollView strip)
                Tap(((StackLayout)strip.Content).Children[index]);
            else
                throw new InvalidOperationException("not a list");
        }

        static void Navigate(WebView view, string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url);
            view.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            view.Source = url;
            // No page is loaded: Navigated always reports Success for the new address, where a
            // device reports how the load went.
            view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, WebNavigationResult.Success));
        }

        #region The screen

        /// <summary>
        /// The pages shown, top popup last: what each shows, with the x:Name of each control.
        /// </summary>
        public string Screen()
        {
            string screen = null;
            loop.Invoke(() => screen = Render()).Wait();
            return screen;
        }

        string Render()
        {
            var text = new StringBuilder();
            var main = Application.Current?.MainPage;
            var pages = new List<Page>();
            if (main is MasterDetailPage md)
            {
                pages.Add(md.Detail);
                if (md.IsPresented)
                    pages.Add(md.Master);
            }
            else if (main != null)
                pages.Add(main);
            pages.AddRange(PopupNavigation.PopupStack);

            var names = new Dictionary<Element, string>();
            foreach (var page in pages)
            {
                CollectNames(page, names);
                var title = page is SelriVio.Client.ClientSideV2.NavigationPage nav ? nav.Title : page.Title;
                text.AppendLine($"== {page.GetType().Name}: {title}");
                Walk(page, names, text);
            }
            foreach (var dialog in Dialogs)
                text.AppendLine("alert: " + dialog);
            return text.ToString();
        }

        /// <summary>
        /// The x:Name of a control is the field that holds it in the page or view that names it;
        /// the pages that NavigationPage keeps are searched too, and a picker wrapper's name is
        /// its picker's.
        /// </summary>
        static void CollectNames(Element root, Dictionary<Element, string> names)
        {
            foreach (var e in Descendants(root))
            {
                if (e.GetType().Assembly != typeof(App).Assembly)
                    continue;
                for (var t = e.GetType(); t != null && t.Assembly == typeof(App).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(e);
                        if (value is IEnumerable<Page> kept)
                            foreach (var page in kept.ToList())
                                CollectNames(page, names);
                        if (!(value is Element child) || names.ContainsKey(child))
                            continue;
                        names[child] = f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
                        if (child.GetType().GetProperty("PickerControl")?.GetValue(child) is Picker picker)
                            names[picker] = names[child];
                    }
            }
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            yield return e;
            foreach (var child in Children(e))
                foreach (var d in Descendants(child))
                    yield return d;
        }

        static IEnumerable<Element> Children(Element e)
        {
            if (e is ListView)
                return Enumerable.Empty<Element>();
            return ((IElementController)e).LogicalChildren.ToList();
        }

        static void Walk(Element e, Dictionary<Element, string> names, StringBuilder text)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            names.TryGetValue(e, out var name);
            string label = name == null ? "" : name + " ";
            switch (e)
            {
                case Label l when !string.IsNullOrWhiteSpace(l.Text ?? l.FormattedText?.ToString()):
                    text.AppendLine($"  label {label}\"{l.Text ?? l.FormattedText?.ToString()}\"");
                    break;
                case Entry en:
                    text.AppendLine($"  entry {label}\"{en.Text}\"" + (string.IsNullOrEmpty(en.Placeholder) ? "" : $" ({en.Placeholder})"));
                    break;
                case Editor ed:
                    text.AppendLine($"  editor {label}\"{ed.Text}\"");
                    break;
                case Button b:
                    text.AppendLine($"  button {label}[{b.Text}]" + (b.Opacity < 1 ? " (dimmed)" : ""));
                    break;
                case Picker p:
                    text.AppendLine($"  picker {label}{(p.SelectedIndex >= 0 ? "\"" + p.Items[p.SelectedIndex] + "\"" : "(" + p.Title + ")")} items: " + string.Join(", ", p.Items.Select((x, i) => i + ") " + x)));
                    break;
                case Switch s:
                    text.AppendLine($"  switch {label}{(s.IsToggled ? "on" : "off")}");
                    break;
                case WebView w:
                    text.AppendLine($"  web view {label}{(w.Source as UrlWebViewSource)?.Url ?? (w as SelriVio.Client.ExtendedControls.HybridWebView)?.Uri}");
                    break;
                case CustomTimePicker tp:
                    text.AppendLine($"  time {label}{tp.Time}");
                    break;
                case ListView lv:
                    text.AppendLine($"  list {label}");
                    int i = 0;
                    foreach (var item in lv.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                        text.AppendLine($"    {i++}) {ItemText(lv, item)}");
                    return;
                case CustomMap map:
                    text.AppendLine($"  map {label}at {map.CurrentRegion?.Latitude.ToString(CultureInfo.InvariantCulture)},{map.CurrentRegion?.Longitude.ToString(CultureInfo.InvariantCulture)}"
                        + $", {map.CustomAreas?.Count ?? 0} areas, pins: " + string.Join("; ", map.CustomPins.Select(p => $"{p.Caption} {p.Details} ({p.Location.Latitude.ToString(CultureInfo.InvariantCulture)},{p.Location.Longitude.ToString(CultureInfo.InvariantCulture)})")));
                    break;
                case Image img when (name != null || img is LongPressImage) && img.Source != null:
                    text.AppendLine($"  image {name ?? "-"} " + ((img.Source as FileImageSource)?.File ?? "(picture)"));
                    break;
            }
            foreach (var child in Children(e))
                Walk(child, names, text);
        }

        static string ItemText(ListView list, object item)
        {
            if (item is MasterPageItem menu)
                return menu.Title;
            var content = list.ItemTemplate?.CreateContent();
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                return string.Join(" | ", Descendants(cell.View).OfType<Label>().Where(l => !string.IsNullOrWhiteSpace(l.Text)).Select(l => l.Text));
            }
            if (content is TextCell tc)
            {
                tc.BindingContext = item;
                return tc.Text + " " + tc.Detail;
            }
            return item?.ToString();
        }

        Element Find(string nameOrText)
        {
            return FindNow(nameOrText) ?? throw new InvalidOperationException("no " + nameOrText + " on the screen");
        }

        /// <summary>
        /// NAME, TEXT, or "NAME INDEX": the INDEX-th child of the layout named NAME.
        /// </summary>
        Element FindChild(string target)
        {
            var parts = target.Split(' ');
            if (parts.Length == 2 && int.TryParse(parts[1], out var index) && FindNow(parts[0]) is Layout<View> layout)
                return layout.Children[index];
            return Find(target);
        }

        T Find<T>(string name) where T : Element
        {
            var e = Find(name);
            return e as T ?? Descendants(e).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException(name + " is not a " + typeof(T).Name);
        }

        Element FindNow(string nameOrText)
        {
            var main = Application.Current.MainPage;
            var roots = new List<Element>();
            if (main is MasterDetailPage md)
            {
                if (md.IsPresented) roots.Add(md.Master);
                roots.Add(md.Detail);
            }
            else
                roots.Add(main);
            roots.InsertRange(0, PopupNavigation.PopupStack.Reverse());
            var names = new Dictionary<Element, string>();
            foreach (var r in roots)
                CollectNames(r, names);
            var visible = roots.SelectMany(Visible).ToList();
            return visible.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == nameOrText)
                ?? visible.FirstOrDefault(e => (e as Button)?.Text == nameOrText || (e as Label)?.Text == nameOrText || ((e as Image)?.Source as FileImageSource)?.File == nameOrText);
        }

        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                yield break;
            yield return e;
            foreach (var child in Children(e))
                foreach (var d in Visible(child))
                    yield return d;
        }

        #endregion

        public void Dispose()
        {
            WaitIdle();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            loop.Stop();
        }
    }
}
