/*
 * Stand-in for the Android application context (part of Mono.Android, which is not served here).
 * The app runs on this machine, so its cache folder is a folder under the user's local data
 * (DRATEMEX_DATA overrides the root), and its package is read from the running program.
 */
using System;
using System.IO;
using System.Reflection;

namespace Android.App
{
  public class Application
  {
    public static Android.Content.Context Context { get; } = new Android.Content.Context();
  }
}

namespace Android.Content
{
  public class Context
  {
    public static string DataRoot => Environment.GetEnvironmentVariable("DRATEMEX_DATA")
      ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DrateMex");

    public string PackageName => (Assembly.GetEntryAssembly()?.GetName().Name ?? "DrateMex").ToLowerInvariant();

    public Java.IO.File ExternalCacheDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataRoot, "cache")).FullName);

    public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
  }
}

namespace Android.Content.PM
{
  public class PackageInfo
  {
    public string VersionName { get; set; }
    public long VersionCode { get; set; }
  }

  public class PackageManager
  {
    public PackageInfo GetPackageInfo(string packageName, int flags)
    {
      var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
      return new PackageInfo { VersionName = $"{version.Major}.{version.Minor}", VersionCode = version.Build < 0 ? 0 : version.Build };
    }
  }
}

namespace Java.IO
{
  public class File
  {
    public File(string path) => AbsolutePath = Path.GetFullPath(path);
    public string AbsolutePath { get; }
  }
}
