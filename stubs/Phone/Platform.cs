// Stand-in for the phone platform (Android) that Xamarin.Forms runs on: no renderer, only the
// services that the shared code calls. It has a main thread with a message loop, timers, the
// store link opened as text, and the DependencyService classes that the platform project of
// the app would register (ICloseApplication, ISettingsService).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using WelvaNia.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelvaNia.Phone
{
    /// <summary>The main thread's queue. Async void work started on it is counted, so the host
    /// can tell when the app is idle.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new();
        int operations;

        public Thread Thread { get; set; }
        public int Operations => Volatile.Read(ref operations);
        public Action<Exception> OnCrash { get; set; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
                d(state);
            else
            {
                using var done = new ManualResetEventSlim();
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs one queued piece of work; false when none came in time.</summary>
        public bool RunOne(int milliseconds)
        {
            if (!queue.TryTake(out var work, milliseconds))
                return false;
            try { work.callback(work.state); }
            catch (Exception e) { OnCrash?.Invoke(e); }
            return true;
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly Func<MainLoop> current;
        readonly Action<string> note;

        public PlatformServices(Func<MainLoop> current, Action<string> note)
        {
            this.current = current;
            this.note = note;
        }

        MainLoop loop => current();

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new NoTicker();
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => note("opens " + uri);
        public void QuitApplication() => note("quits");

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, _ => 14 };
        }

        /// <summary>The callback runs on the main thread until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var loop = this.loop;
            timer = new Timer(_ => loop.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PhoneScreen : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>What the app's platform project registers.</summary>
    class CloseApplication : ICloseApplication
    {
        readonly Action close;
        public CloseApplication(Action close) { this.close = close; }
        public void CloseApp() => close();
    }

    class SettingsService : ISettingsService
    {
        readonly Action<string> note;
        public SettingsService(Action<string> note) { this.note = note; }
        public void OpenSettings() => note("opens the location settings");
        /// <summary>The stand-in phone takes its date and time from the network.</summary>
        public Task<bool> OpenDateTimeSetting() => Task.FromResult(true);
    }
}
