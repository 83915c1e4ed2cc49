/*
 * Stand-in for Xam.Plugin.FilePicker (not served). There is no file dialog on a headless host: the
 * host names the file to pick in the environment variable DRATEMEX_PICK_FILE. Without it, or when
 * the file is missing, PickFile returns null as when the user cancels.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FileName { get; }

        public string FilePath { get; }

        public byte[] DataArray => File.ReadAllBytes(FilePath);
    }
}

namespace Plugin.FilePicker
{
    public class FilePickerImplementation
    {
        public const string PickFileVariable = "DRATEMEX_PICK_FILE";

        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = Environment.GetEnvironmentVariable(PickFileVariable);
            return Task.FromResult(string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new FileData(path));
        }
    }

    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }
}
