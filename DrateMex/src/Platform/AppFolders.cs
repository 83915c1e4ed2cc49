using System.IO;

namespace DrateMex.Platform
{
    /// <summary>
    /// The app's data root on this machine: the Android stand-in's data folder (DRATEMEX_DATA, or the
    /// user's local application data), under which every app folder and the database live.
    /// </summary>
    public static class AppFolders
    {
        public static string Root => Android.Content.Context.DataRoot;

        /// <summary>
        /// A folder under the root, created when it does not exist yet.
        /// </summary>
        public static string Folder(params string[] names)
        {
            return Directory.CreateDirectory(Path.Combine(Root, Path.Combine(names))).FullName;
        }
    }
}
