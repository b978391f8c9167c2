// Stand-in for the phone platform's part of Xamarin.Forms: the main thread, the platform services,
// the screen, and the app's own platform services (network check and gallery).
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Jaldatra.CydeTro.Dependency_Services;
using Jaldatra.CydeTro.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CydeTroHost;

/// <summary>
/// The one main thread: a queue of work that the host pumps. Async void methods started on it are
/// counted, so the host knows when the app is only waiting for the user.
/// </summary>
class MainThread : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new();
    readonly Thread thread = Thread.CurrentThread;
    int operations;

    public bool IsCurrent => Thread.CurrentThread == thread;

    public Action Idle;

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the app's work until nothing is queued and no async void is in flight.</summary>
    public void RunUntilIdle()
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            while (queue.TryTake(out var item))
                Run(item);
            Idle?.Invoke();
            if (queue.Count == 0 && Volatile.Read(ref operations) <= 0)
                return;
            if (queue.TryTake(out var next, 50))
                Run(next);
            else if (DateTime.UtcNow > deadline)
            {
                Console.WriteLine("(the app is still busy)");
                return;
            }
        }
    }

    static void Run((SendOrPostCallback callback, object state) item)
    {
        try
        {
            item.callback(item.state);
        }
        catch (Exception e)
        {
            Console.WriteLine("! exception on the main thread: " + e);
        }
    }
}

class PlatformServices(MainThread mainThread) : IPlatformServices
{
    public bool IsInvokeRequired => !mainThread.IsCurrent;
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public string RuntimePlatform => Device.Android;

    public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);
    public Ticker CreateTicker() => new NoTicker();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
        size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14 };
    public Color GetNamedColor(string name) => Color.Default;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
    public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
    public void OpenUriAction(Uri uri) => Console.WriteLine("(open " + uri + ")");
    public void QuitApplication() => Environment.Exit(0);
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 40));

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => BeginInvokeOnMainThread(() =>
        {
            if (!callback())
                timer.Dispose();
        }), null, interval, interval);
    }

    class NoTicker : Ticker
    {
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    /// <summary>The app's own store (image cache), a folder under the temporary folder.</summary>
    class Store : IIsolatedStorageFile
    {
        static readonly string root = Directory.CreateTempSubdirectory("cydetro-store").FullName;

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}

class Screen : DeviceInfo
{
    public override Size PixelScreenSize => new(360, 640);
    public override Size ScaledScreenSize => new(360, 640);
    public override double ScalingFactor => 1;
}

class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>The phone is online when the web service's host and port accept a connection.</summary>
class NetworkConnection : INetworkConnection
{
    public bool CheckInternetConnection()
    {
        var uri = new Uri(StaticKeys.SERVICE_URL);
        try
        {
            using var client = new TcpClient();
            return client.ConnectAsync(uri.Host, uri.Port).Wait(2000) && client.Connected;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/// <summary>The gallery: asks on the console for the file of a picture; empty is cancelled.</summary>
class Gallery : IPhotoPickerService
{
    public Task<Stream> GetImageStreamAsync()
    {
        string path = Plugin.DevicePrompt.AskPicture("gallery");
        return Task.FromResult<Stream>(path == null ? null : File.OpenRead(path));
    }
}
