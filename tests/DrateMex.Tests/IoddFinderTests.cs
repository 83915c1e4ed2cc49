using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;

namespace DrateMex.Tests
{
  // 002's IODDfinder path (drivers list, ioddarchive download, vendor table) against the IODDfinder
  // stand-in (stubs/IoddFinder), started in-process on a free loopback port over the two small IODDs of
  // Data/Iodd. The library's own IODD folder is an emptied folder during each test (the library keeps the
  // IODDs it parsed, so the files it installs there stay until the next test).
  public sealed class IoddFinderTests : IDisposable
  {
    static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Iodd");
    readonly string ioddFolder = Path.Combine(AppContext.BaseDirectory, "FinderIodds");
    readonly WebApplication finder;
    readonly IServiceIoddFiles files;

    // The stand-in over a folder, built to start in-process on a free loopback port.
    internal static WebApplication Build(string folder) =>
      IoddFinder.Program.Build(new[] { folder, "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });

    public IoddFinderTests()
    {
      if (Directory.Exists(ioddFolder))
        Directory.Delete(ioddFolder, true);
      Directory.CreateDirectory(ioddFolder);
      finder = Build(DataFolder);
      finder.StartAsync().Wait();
      Constants.IoddFinderUrl = finder.Urls.First();
      Constants.VendorIdTableUrl = finder.Urls.First() + "/Vendor_ID_Table.xml";
      files = IoddParserTests.Open().GetIoddServiceFiles();
      files.SetIoddFolder(ioddFolder);
    }

    public void Dispose()
    {
      files.SetIoddFolder(DataFolder);
      finder.DisposeAsync().AsTask().Wait();
    }

    [Fact]
    public void UpdatesAreListedFromTheDriversListAndInstalledFromTheirArchives()
    {
      var updates = files.GetIoddFinderUpdateFile(new[] { "4711" }, IoddFinderMode.Mixed).OrderBy(u => u.UpdateIodd.DeviceShortInfoList[0].DeviceId).ToList();

      Assert.Equal(new[] { ("1001", "TS-100", "1.1", "1.2.0"), ("1002", "TS-200", "1.0", "1.0") },
        updates.Select(u => (u.UpdateIodd.DeviceShortInfoList[0].DeviceId, u.UpdateIodd.DeviceShortInfoList[0].ProductId, u.UpdateIodd.IoddVersion.ToString(), u.UpdateIodd.FileVersion.ToString())));
      Assert.Equal(new DateTime(2024, 1, 1), updates[0].UpdateIodd.IoddReleaseDate);

      var installed = files.InstallIoddFilesWithFinder(updates);

      Assert.Equal(2, installed.Count);
      Assert.Equal(new[] { "TS-100", "TS-200" }, files.GetDeviceCatalog("en").Select(c => c.ProductId).OrderBy(p => p));
      Assert.Empty(files.GetIoddFinderUpdateFile(new[] { "4711" }, IoddFinderMode.Mixed));
    }

    [Fact]
    public void ADeviceTheFinderDoesNotHoldIsNotFound()
    {
      var update = files.GetIoddFinderUpdateFile(new[] { "4711" }, IoddFinderMode.Mixed)[0];
      update.UpdateIodd.DeviceShortInfoList[0].DeviceId = "999";

      Assert.Throws<IoddOnlineUpdateIODDNotFoundException>(() => files.InstallIoddFilesWithFinder(new[] { update }.ToList()));
    }

    // A day after the drivers list was read, the finder drops the connection under the next request (a web error the
    // download does not tell apart): that is a download failure (the error was dropped, and the day-old list taken as read
    // again, or with no list held, no internet reported).
    [Fact]
    public void ADriversListTheFinderDropsIsADownloadFailure()
    {
      var dropping = Build(DataFolder);
      dropping.Use((HttpContext context, Func<Task> next) => { context.Abort(); return Task.CompletedTask; });
      dropping.StartAsync().Wait();
      Constants.IoddFinderUrl = dropping.Urls.First();
      typeof(IoddServiceFactory).Assembly.GetType("Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.IODDFinderUpdateManager")
        .GetField("lastUpdatedTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Now.AddDays(-2));
      try
      {
        Assert.Throws<IoddOnlineUpdateIODDDownloadFailureException>(() => files.GetIoddFinderUpdateFile(new[] { "4711" }, IoddFinderMode.Mixed));
      }
      finally
      {
        dropping.DisposeAsync().AsTask().Wait();
      }
    }

    [Fact]
    public void VendorListComesFromTheVendorTable()
    {
      var vendor = files.GetIoddVendorList().Single();

      Assert.Equal(("4711", "Test Vendor"), (vendor.vendorID, vendor.vendorName));
    }
  }
}
