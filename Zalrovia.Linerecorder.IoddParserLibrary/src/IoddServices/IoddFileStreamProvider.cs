using System.IO;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Reads an IODD file (or one of its text files) into memory, so the file is not held open while it is parsed.
    /// </summary>
    internal static class IoddFileStreamProvider
    {
        public static MemoryStream GetIoddFileStream(FileInfo fileInfo)
        {
            return new MemoryStream(File.ReadAllBytes(fileInfo.FullName));
        }
    }
}
