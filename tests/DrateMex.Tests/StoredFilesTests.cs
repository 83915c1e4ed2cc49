/*
 * The app's stored files as the started app reaches them: Home's storage entry, the storage data page's
 * kinds, the local storage list (FileDetails rows of the SQLite store and their files under the app's
 * folders), its delete, share and details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrateMex.Controls.HoverMenu;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.Pages.cmnPages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static DrateMex.Tests.MainLoop;

namespace DrateMex.Tests
{
  public class StoredFilesTests : IDisposable
  {
    static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "DrateMexStoredFilesTests-" + Environment.ProcessId);
    readonly string tag = Guid.NewGuid().ToString("N");
    readonly List<(FileDetails row, string file)> kept = new List<(FileDetails, string)>();
    readonly List<Page> pages;
    readonly Page home;
    Page shown => pages.Last();

    public StoredFilesTests()
    {
      pages = StartTests.Start(dataRoot);
      home = pages.OfType<HomePage>().First();
    }

    public void Dispose()
    {
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      Run(() => home.Navigation.PopToRootAsync(false));
      var left = App.Database.GetAllStoredFiles().Select(row => row.ID).ToList();
      foreach (var (row, file) in kept)
      {
        if (left.Contains(row.ID))
          App.Database.RemoveFileData(row);
        File.Delete(file);
      }
    }

    // A recording is stored under its name without extension as <name>.zip in the recorded-data folder,
    // a parameter file (.lrp) in the LRP folder and a BLOB file (.bin) in the BLOB folder.
    (FileDetails row, string file) Store(string kind)
    {
      var (name, file) = kind switch
      {
        "TxtRecordings" => ("rec_" + tag, Path.Combine(App.DirectoryService.RecordedDataPath(), "rec_" + tag + ".zip")),
        "TxtParametrizationFiles" => ("par_" + tag + ".lrp", Path.Combine(App.DirectoryService.LRPFilesPath(), "par_" + tag + ".lrp")),
        _ => ("blob_" + tag + ".bin", Path.Combine(App.DirectoryService.BLOBFilesPath(), "blob_" + tag + ".bin")),
      };
      File.WriteAllText(file, "stored");
      var row = new FileDetails { Name = name, CreatedDate = new DateTime(2026, 3, 4, 5, 6, 7), DataSizeInBytes = 2048, DisplayPlugName = "Plug " + kind };
      Assert.True(App.Database.AddFileData(row));
      kept.Add((row, file));
      return (row, file);
    }

    // Home → Storage data → the kind's entry: the local storage list of that kind (shown: the page on screen).
    internal static LocalStoragePageModel Open(Page home, Func<Page> shown, string kind)
    {
      Run(() => ((HomePageModel)home.BindingContext).OnMenuItemClickedCommand.Execute(new HoverMenuItem { MenuItemId = HoverMenuItem.MenuItems.STORAGE_DATA }));
      var storage = Assert.IsType<StorageDataPageModel>(shown().BindingContext);
      Run(() => storage.SelectedMenuItem = storage.MenuItemList.Single(item => item.Title == Text(kind)));
      return Assert.IsType<LocalStoragePageModel>(shown().BindingContext);
    }

    // The local storage list of that kind, with the stored file selected.
    LocalStoragePageModel Open(string kind, FileDetails select = null)
    {
      var local = Open(home, () => shown, kind);
      if (select != null)
        Run(() => local.SelectedItemCommand.Execute(local.FilesLoadedFromPlug.Single(file => file.ID == select.ID)));
      return local;
    }

    [Theory]
    [InlineData("TxtRecordings")]
    [InlineData("TxtParametrizationFiles")]
    [InlineData("TxtBlobFiles")]
    public void StoredFilesAreListedByTheirKind(string kind)
    {
      var stored = new[] { "TxtRecordings", "TxtParametrizationFiles", "TxtBlobFiles" }.ToDictionary(k => k, k => Store(k).row);

      var local = Open(kind);

      Assert.Equal(Text(kind), local.PageNameTitle);
      Assert.Equal(new[] { stored[kind].Name }, local.FilesLoadedFromPlug.Select(file => file.Name).Where(name => name.Contains(tag)));
    }

    [Fact]
    public void DeleteRemovesTheRowAndTheFile()
    {
      var (row, file) = Store("TxtRecordings");
      var local = Open("TxtRecordings");
      // All selected, the delete cancelled: the file stays, and the next select-all selects all again.
      Run(() => local.SelectAllCheckboxCommand.Execute(null));
      Run(() => local.DeleteCommand.Execute(null));
      Run(() => ((Pages.zennetraDialogObject)PopupNavigation.Instance.PopupStack.Last().BindingContext).NegCommand.Execute(null));
      Assert.True(File.Exists(file));
      Run(() => local.SelectAllCheckboxCommand.Execute(null));
      Assert.All(local.FilesLoadedFromPlug, listed => Assert.True(listed.IsSelected));
      Run(() => local.SelectAllCheckboxCommand.Execute(null));
      Run(() => local.SelectedItemCommand.Execute(local.FilesLoadedFromPlug.Single(listed => listed.ID == row.ID)));

      Run(() => local.DeleteCommand.Execute(null));
      var dialog = (Pages.zennetraDialogObject)PopupNavigation.Instance.PopupStack.Last().BindingContext;
      Run(() => dialog.PosCommand.Execute(null));

      Until(() => !File.Exists(file));
      Assert.DoesNotContain(App.Database.GetAllStoredFiles(), stored => stored.ID == row.ID);
      Assert.DoesNotContain(local.FilesLoadedFromPlug, listed => listed.ID == row.ID);
    }

    [Fact]
    public void ExportHandsTheFileToTheShareSheet()
    {
      var (row, file) = Store("TxtParametrizationFiles");
      var local = Open("TxtParametrizationFiles", row);
      var console = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try
      {
        Run(() => local.ExportCommand.Execute(null));
      }
      finally
      {
        Console.SetOut(console);
      }
      Assert.Contains("Share: Share Selected File " + file, output.ToString());
    }

    [Fact]
    public void DetailsShowTheChosenFile()
    {
      var (row, _) = Store("TxtBlobFiles");
      var local = Open("TxtBlobFiles", row);

      Run(() => local.InfoCommand.Execute(null));

      var details = Assert.IsType<ShowFileDetailsPageModel>(shown.BindingContext);
      Assert.Equal("Plug TxtBlobFiles", details.SelectedFileSegment.DisplayPlugName);
      Assert.Equal(new[] { "2.00 KB", "04-03-2026 05:06:07", row.Name }, details.MenuItemList.Select(item => item.SubTitle));
    }
  }
}
