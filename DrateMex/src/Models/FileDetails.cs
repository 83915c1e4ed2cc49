using System;
using System.ComponentModel.DataAnnotations;

namespace DrateMex.Models
{
    /// <summary>
    /// A file the app stored (a recording, a parameter file or a BLOB file): a row of the SQLite store.
    /// </summary>
    public class FileDetails
    {
        public enum FileType
        {
            Recordings,
            ParametrizationFiles,
            Blobfiles
        }

        /// <summary>
        /// Primary key, increased for each new row.
        /// </summary>
        [Key]
        public int ID { get; set; }

        public string Name { get; set; }

        public string FilePath { get; set; }

        public DateTime CreatedDate { get; set; }

        public long DataSizeInBytes { get; set; }

        public string DisplayPlugName { get; set; }

        public bool IsSelected { get; set; }
    }
}
