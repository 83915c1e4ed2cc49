/*
 * Stand-in for the Xamarin.Essentials members the app calls, answered by the Android stand-in
 * (stubs/Mono.Android): the app's cache folder under its data root, its version from the package
 * info, and the screen of the headless phone. Sharing hands a file to another app, which this
 * machine has none of: the request is written to the console.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
  public static class DeviceInfo
  {
    /// <summary>The Android version the app targets (Android 13).</summary>
    public static Version Version { get; } = new Version(13, 0);
  }

  public static class DeviceDisplay
  {
    /// <summary>The same 1080x1920 screen at density 2.625 that the Xamarin.Forms platform stand-in reports.</summary>
    public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.625);
  }

  public readonly struct DisplayInfo
  {
    public DisplayInfo(double width, double height, double density)
    {
      Width = width;
      Height = height;
      Density = density;
    }

    public double Width { get; }

    public double Height { get; }

    public double Density { get; }
  }

  public static class FileSystem
  {
    public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Android.Content.Context.DataRoot, "cache")).FullName;
  }

  public static class VersionTracking
  {
    static Android.Content.PM.PackageInfo Package => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);

    public static string CurrentVersion => Package.VersionName;

    public static string CurrentBuild => Package.VersionCode.ToString();
  }

  public static class Share
  {
    public static Task RequestAsync(ShareFileRequest request)
    {
      Console.WriteLine($"Share: {request.Title} {request.File?.FullPath}");
      return Task.CompletedTask;
    }
  }

  public class ShareFileRequest
  {
    public string Title { get; set; }

    public ShareFile File { get; set; }
  }

  public class ShareFile
  {
    public ShareFile(string fullPath) => FullPath = fullPath;

    public string FullPath { get; }
  }
}
