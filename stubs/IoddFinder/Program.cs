// Stand-in for the IODDfinder web service (ioddfinder.io-link.com) and the IO-Link vendor id table,
// computed from a folder of IODD files:
//   GET /api/drivers?size=&page=&vendorId=        the drivers list as JSON pages, one row per product variant
//   GET /api/ioddarchive?vendorId=&deviceId=&ioLinkRev=   a zip of the device's newest IODD for that revision
//   GET /Vendor_ID_Table.xml                       the vendors of the folder's IODDs
//   GET|HEAD /                                     answers 200 (the app's connection probe)
// Start: IoddFinder <folder> [--urls http://127.0.0.1:<port>]; without a folder argument the setting
// IoddFolder (--IoddFolder, or the environment) names it. Listens on http://127.0.0.1:5098 unless --urls
// or ASPNETCORE_URLS names another address.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace IoddFinder
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            string folder = null;
            if (args.Length > 0 && !args[0].StartsWith("-"))
            {
                folder = args[0];
                args = args.Skip(1).ToArray();
            }
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5098");
            }
            folder = Path.GetFullPath(folder ?? builder.Configuration["IoddFolder"] ?? throw new ArgumentException("IODD folder missing: IoddFinder <folder>"));

            var app = builder.Build();
            app.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Text("IODDfinder stand-in over " + folder));
            app.MapGet("/api/drivers", (int? size, int? page, int? vendorId) => Drivers(folder, size ?? 20, page ?? 0, vendorId));
            app.MapGet("/api/ioddarchive", (int vendorId, int deviceId, string ioLinkRev) => Archive(folder, vendorId, deviceId, ioLinkRev));
            app.MapGet("/Vendor_ID_Table.xml", () => VendorTable(folder));
            return app;
        }

        static IResult Drivers(string folder, int size, int page, int? vendorId)
        {
            var rows = IoddCatalog.Read(folder).Where(e => vendorId == null || e.VendorId == vendorId)
                .SelectMany(e => e.Products.Select(p => new
                {
                    deviceId = e.DeviceId,
                    ioLinkRev = e.IoLinkRev,
                    versionString = e.VersionString,
                    ioddId = e.IoddId,
                    productId = p.ProductId,
                    productName = p.ProductName,
                    vendorName = e.VendorName,
                    uploadDate = new DateTimeOffset(DateTime.SpecifyKind(e.ReleaseDate, DateTimeKind.Utc)).ToUnixTimeMilliseconds(),
                    vendorId = e.VendorId,
                }))
                .OrderBy(r => r.vendorId).ThenBy(r => r.deviceId).ThenBy(r => r.ioddId)
                .ToList();
            int totalPages = (rows.Count + size - 1) / size;
            var content = rows.Skip(page * size).Take(size);
            return Results.Json(new { content, totalPages, totalElements = rows.Count });
        }

        static IResult Archive(string folder, int vendorId, int deviceId, string ioLinkRev)
        {
            IoddEntry entry = IoddCatalog.Find(folder, vendorId, deviceId, ioLinkRev);
            if (entry == null)
            {
                return Results.NotFound();
            }
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in IoddCatalog.ArchiveFiles(entry))
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
            zip.Position = 0;
            return Results.File(zip, "application/zip", Path.GetFileNameWithoutExtension(entry.FilePath) + ".zip");
        }

        static IResult VendorTable(string folder)
        {
            var table = new XElement("VendorList", IoddCatalog.Read(folder)
                .GroupBy(e => e.VendorId).OrderBy(g => g.Key)
                .Select(g => new XElement("Manufacturer", new XAttribute("vendorId", g.Key),
                    new XElement("Company", new XElement("Name", g.First().VendorName)))));
            return Results.Text(new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + table, "application/xml", Encoding.UTF8);
        }
    }
}
