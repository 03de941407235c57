// Stand-in for the phone: the Xamarin.Forms platform services that Android would give the app
// (main thread, timers, ticker, named sizes, opening addresses, quitting). It draws nothing.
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
using ZalvaZo.Services;

namespace PhoneStub
{
    /// <summary>
    /// The phone's main thread: one thread running posted work in order. It counts the async void
    /// methods that are still running (event handlers, page loads), so that the phone can tell
    /// when the app's work has settled.
    /// </summary>
    public sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int queued;
        private int operations;

        public Thread Thread { get; }

        /// <summary>Called after each piece of work, as a renderer reacts to the app's changes.</summary>
        public Action AfterWork { get; set; }

        public MainThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public bool Idle => Volatile.Read(ref queued) == 0 && Volatile.Read(ref operations) == 0;

        /// <summary>Forgets the async methods of an app that has been replaced.</summary>
        public void ForgetOperations() => Volatile.Write(ref operations, 0);

        /// <summary>How many async void methods are running.</summary>
        public int Operations => Volatile.Read(ref operations);

        public bool QueueEmpty => Volatile.Read(ref queued) == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine("! the app threw: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref queued);
                }
            }
        }
    }

    internal sealed class PhoneTicker : Ticker
    {
        private readonly MainThread main;
        private Timer timer;
        private int signalling;

        public PhoneTicker(MainThread main)
        {
            this.main = main;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref signalling, 1) == 0)
                    main.Post(__ => { SendSignals(); Volatile.Write(ref signalling, 0); }, null);
            }, null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly MainThread main;

        public PlatformServices(MainThread main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, while Android reports the phone's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, while Android looks the name up among its
        /// system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");

        public void OpenUriAction(Uri uri) => Phone.Opened(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Phone.Quit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always 0 by 0 in this stub, while Android measures the native view within the given
            // constraints.
            return new SizeRequest(new Size(0, 0));
        }
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, so the built-in Device.Styles keys find nothing, while
        /// Android supplies those styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal sealed class CloseApplication : ICloseApplication
    {
        public void closeApplication() => Phone.Quit();
    }
}
