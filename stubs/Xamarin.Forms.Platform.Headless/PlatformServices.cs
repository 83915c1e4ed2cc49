/*
 * Stand-in for the Android platform services of Xamarin.Forms (Device.PlatformServices): main-thread
 * dispatch and timers on the host's MainLoop, the animation ticker, Android's named font sizes, the
 * loaded assemblies, hashes, web streams and an app-local storage folder. Nothing is drawn, so native
 * sizes are empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
  public class PlatformServices : IPlatformServices
  {
    static readonly HttpClient http = new HttpClient();
    readonly MainLoop loop;
    readonly string storageFolder;

    public PlatformServices(MainLoop loop, string storageFolder)
    {
      this.loop = loop;
      this.storageFolder = storageFolder;
    }

    public bool IsInvokeRequired => !loop.IsMainThread;

    public string RuntimePlatform => Device.Android;

    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

    public Ticker CreateTicker() => new HeadlessTicker(loop);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => GetMD5Hash(input);

    public string GetMD5Hash(string input)
    {
      using (var md5 = MD5.Create())
        return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
    }

    /// <summary>Android's sizes in scaled pixels.</summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
    {
      switch (size)
      {
        case NamedSize.Micro: return 10;
        case NamedSize.Small: return 14;
        case NamedSize.Medium: return 17;
        case NamedSize.Large: return 22;
        case NamedSize.Body: return 16;
        case NamedSize.Caption: return 12;
        case NamedSize.Header: return 96;
        case NamedSize.Title: return 24;
        case NamedSize.Subtitle: return 16;
        default: return 14;
      }
    }

    public Color GetNamedColor(string name) => Color.Default;

    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

    public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFolder(storageFolder);

    public void OpenUriAction(Uri uri) => Console.WriteLine("Open " + uri);

    public void QuitApplication() => loop.Quit();

    /// <summary>Like Android's handler: the callback runs on the main thread after each interval until it returns false.</summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
      Timer timer = null;
      timer = new Timer(_ => loop.Post(() =>
      {
        if (timer == null)
          return;
        if (callback())
          timer.Change(interval, Timeout.InfiniteTimeSpan);
        else
        {
          timer.Dispose();
          timer = null;
        }
      }), null, Timeout.Infinite, Timeout.Infinite);
      timer.Change(interval, Timeout.InfiniteTimeSpan);
    }
  }

  /// <summary>Sends the animation frames (about 60 a second) on the main loop while animations run.</summary>
  public class HeadlessTicker : Ticker
  {
    readonly MainLoop loop;
    readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    Timer timer;

    public HeadlessTicker(MainLoop loop) => this.loop = loop;

    protected override void EnableTimer()
    {
      timer = timer ?? new Timer(_ => loop.Post(() => SendSignals(clock.ElapsedMilliseconds)), null, 16, 16);
    }

    protected override void DisableTimer()
    {
      timer?.Dispose();
      timer = null;
    }
  }

  /// <summary>A phone screen of 1080x1920 pixels at 2.625 pixels a unit, in portrait.</summary>
  public class HeadlessDeviceInfo : DeviceInfo
  {
    public override Size PixelScreenSize => new Size(1080, 1920);

    public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

    public override double ScalingFactor => 2.625;
  }

  /// <summary>The system styles that Device.Styles names, for Application.</summary>
  public class SystemResourcesProvider : ISystemResourcesProvider
  {
    public IResourceDictionary GetSystemResources()
    {
      var dictionary = new ResourceDictionary();
      dictionary[Device.Styles.TitleStyleKey] = TextStyle(NamedSize.Title);
      dictionary[Device.Styles.SubtitleStyleKey] = TextStyle(NamedSize.Subtitle);
      dictionary[Device.Styles.BodyStyleKey] = TextStyle(NamedSize.Body);
      dictionary[Device.Styles.CaptionStyleKey] = TextStyle(NamedSize.Caption);
      dictionary[Device.Styles.ListItemTextStyleKey] = TextStyle(NamedSize.Medium);
      dictionary[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(NamedSize.Small);
      return dictionary;
    }

    static Style TextStyle(NamedSize size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
  }

  /// <summary>The app's own storage (image cache and the like) in a folder of this machine.</summary>
  public class IsolatedStorageFolder : IIsolatedStorageFile
  {
    readonly string root;

    public IsolatedStorageFolder(string root) => this.root = root;

    string Full(string path) => Path.Combine(root, path);

    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
      return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
  }
}
