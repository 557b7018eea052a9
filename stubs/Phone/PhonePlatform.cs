// Stand-in for the Xamarin.Forms platform of a phone: one main thread with its queue, timers,
// named sizes and the alerts, action sheets and links the app raises, shown as text.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelriVio.Phone
{
    /// <summary>
    /// The phone's main thread: runs what is posted to it, one at a time.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int busy;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public bool Idle => queue.Count == 0 && busy == 0;

        public Action<Exception> Crashed;

        /// <summary>
        /// Runs after each piece of work, as a platform shows what it changed before the next.
        /// </summary>
        public Action Settled;

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                Invoke(() => d(state)).Wait();
        }

        /// <summary>
        /// Work posted after the phone is switched off is dropped.
        /// </summary>
        public void Enqueue(Action action)
        {
            if (!queue.IsAddingCompleted)
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                }
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }

        public Task Invoke(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Enqueue(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                try
                {
                    action();
                    Settled?.Invoke();
                }
                catch (Exception ex)
                {
                    // An exception from posted work goes to Crashed and the loop keeps running,
                    // whereas an unhandled exception on the Android main thread ends the app.
                    Crashed?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Decrement(ref busy);
                }
            }
        }
    }

    public class PhonePlatform : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Action<string> print;

        public PhonePlatform(MainLoop loop, Action<string> print)
        {
            this.loop = loop;
            this.print = print;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// This is always light here, while Android reports the theme the user chose in the system
        /// settings.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker(loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Isolated storage is not offered in this stub, which throws, while Xamarin.Forms on
            // Android hands back a working store.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            // The link is only printed; on Android, Xamarin.Forms starts an activity to open it.
            print("[open] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Enqueue(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            print("[the app is closed]");
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every native view measures as 100 by 20, cut to the constraints, instead of being
            // measured by an Android renderer.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
        }

        internal class PhoneTicker : Ticker
        {
            readonly MainLoop loop;
            Timer timer;

            /// <summary>
            /// The screen is text, so animations are switched off, as a phone's setting does:
            /// each one ends at once.
            /// </summary>
            public PhoneTicker(MainLoop loop)
            {
                this.loop = loop;
            }

            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => loop.Enqueue(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }
}
