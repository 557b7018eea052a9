using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Reflection;
using SelriVio.Client;
using SelriVio.Core;
using SelriVio.Core.Common;
using SelriVio.Phone;
using SelriVio.Server;
using Xunit;

namespace SelriVio.Tests
{
    /// <summary>
    /// The server stand-in in-process on a free loopback port, and phones that each start like a
    /// new process: the app's static state back to how it was before the first start.
    /// </summary>
    public class AppFixture : IDisposable
    {
        static readonly Assembly[] AppAssemblies = { typeof(MFData).Assembly, typeof(App).Assembly, typeof(Rg.Plugins.Popup.Services.PopupNavigation).Assembly };
        readonly List<(FieldInfo Field, object Value)> initial;
        readonly string root = Path.Combine(Path.GetTempPath(), "selrivio-tests-" + Guid.NewGuid().ToString("N"));
        readonly string serverState;
        readonly string serverData;

        public AppFixture()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("SELRIVIO_DATA_DIR", Path.Combine(root, "none"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            serverState = Path.Combine(root, "server-state.json");
            // The data file's time discount (22:00-06:00) is moved to six hours that neither this
            // run's clock nor the default window (one to two hours ahead) reaches, so the totals
            // without it hold at any time of day.
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            DiscountHour = DateTime.Now.Hour >= 12 && DateTime.Now.Hour < 21 ? 4 : 16;
            var discount = data["regions"][0]["fuels"][1]["DiscountByTime"][0];
            discount["TimeFrom"] = $"{DiscountHour - 2:00}:00";
            discount["TimeTo"] = $"{DiscountHour + 4:00}:00";
            serverData = Path.Combine(root, "data.json");
            File.WriteAllText(serverData, data.ToJsonString());
            Server = new FuelServer(port, serverData, serverState);
            Server.Start();
            initial = AppAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && (!f.IsInitOnly || typeof(IList).IsAssignableFrom(f.FieldType)))
                .Select(f => (f, Copy(f.GetValue(null)))).ToList();
        }

        public FuelServer Server { get; private set; }

        /// <summary>
        /// An hour inside the time discount: a window from it to the next hour gets the discount.
        /// </summary>
        public int DiscountHour { get; }

        /// <summary>
        /// The server stopped and started again on its port, from what it kept.
        /// </summary>
        public void RestartServer()
        {
            Server.Stop();
            Server = new FuelServer(new Uri(Server.BaseUrl).Port, serverData, serverState);
            Server.Start();
        }

        static object Copy(object value)
        {
            return value is IList list && value.GetType().GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(value.GetType(), list) : value;
        }

        /// <summary>
        /// A phone with its own data folder (a new install), or with the given one (a restart).
        /// </summary>
        public Phone.Phone Start(string dataDir = null)
        {
            // The last phone's background work (outside its main thread) ends before the reset.
            System.Threading.Thread.Sleep(1000);
            foreach (var (field, value) in initial)
                if (!field.IsInitOnly)
                    field.SetValue(null, Copy(value));
                else if (field.GetValue(null) is IList list)
                {
                    list.Clear();
                    foreach (var item in (IList)value)
                        list.Add(item);
                }
            dataDir = dataDir ?? Path.Combine(root, Guid.NewGuid().ToString("N"));
            var phone = new Phone.Phone(dataDir, Server.BaseUrl);
            Server.OrderStep = TimeSpan.FromHours(1);
            var fresh = new AppState();
            foreach (var p in typeof(AppState).GetProperties())
                p.SetValue(Settings.AppState, p.GetValue(fresh));
            phone.Start();
            DataDir = dataDir;
            return phone;
        }

        public string DataDir { get; private set; }

        /// <summary>
        /// The screen once it shows the text: answers from the server come in their own time.
        /// </summary>
        public string Until(Phone.Phone phone, string text, int seconds = 20)
        {
            var screen = phone.Screen();
            for (var end = DateTime.Now.AddSeconds(seconds); !screen.Contains(text) && DateTime.Now < end; screen = phone.Screen())
                System.Threading.Thread.Sleep(100);
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// A new install signed in as the data file's user (+7 999 000-00-01, PIN 1234), on the map
        /// once it has the device's location and its address.
        /// </summary>
        public Phone.Phone SignedIn(string number = "9990000001", string pin = "1234")
        {
            var phone = Start();
            Until(phone, "label lbIsOrg \"Organisation\"");
            EnterNumber(phone, number);
            Until(phone, "== AutorizationPage");
            foreach (var digit in pin)
                phone.Do("tap Btn" + digit);
            Until(phone, "entry entrySearch \"Tverskaya Street 7, Moscow, Russia\"");
            return phone;
        }

        /// <summary>
        /// From the map: fill button, 20 litres, the delivery window page.
        /// </summary>
        public void ToWindow(Phone.Phone phone)
        {
            phone.Do("tap btnFill");
            Until(phone, "entry lbFuelVolume");
            phone.Do("type lbFuelVolume 20");
            phone.Do("tap btnAction");
            Until(phone, "== NavigationPage: Delivery window");
        }

        /// <summary>
        /// From the map: fill button, 20 litres, the default window, checkout.
        /// </summary>
        public void ToCheckout(Phone.Phone phone)
        {
            ToWindow(phone);
            phone.Do("tap btnConfirm");
            Until(phone, "== NavigationPage: Payment");
        }

        /// <summary>
        /// From the map: an order of 20 litres paid in cash on delivery, then back to the map.
        /// </summary>
        public void PlaceCashOrder(Phone.Phone phone)
        {
            ToCheckout(phone);
            phone.Do("tap lbPayByCashLater");
            phone.Do("tap btnPay");
            phone.Do("answer Yes");
            Until(phone, "== NavigationPage: Order placed");
            phone.Do("tap btnBack");
            Until(phone, "== MapPage");
        }

        public static void EnterNumber(Phone.Phone phone, string number)
        {
            phone.Do("type lbPhoneNumber " + number);
            phone.Do("tap imgAcceptConditionRect");
            phone.Do("tap btnRegister");
        }

        public void Dispose()
        {
            Server.Stop();
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
