using System.IO;
using DrateMex.Interfaces;

namespace DrateMex.Platform
{
    /// <summary>
    /// The database file of the SQLite store, named after App.SqLiteDbName, in the app's data root.
    /// </summary>
    public class SqliteService : ISqlite
    {
        public string GetFolderPath()
        {
            return Path.Combine(AppFolders.Folder(), App.SqLiteDbName + ".db3");
        }
    }
}
