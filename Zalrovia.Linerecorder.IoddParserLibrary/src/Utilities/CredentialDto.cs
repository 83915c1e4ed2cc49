/*
 * Holds one user's credential record, with id, password, dates and description; the Serializable
 * attribute lets LibraryProtection rebuild it through BinaryFormatter.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities
{
    [Serializable]
    public class CredentialDto
    {
        public string userId { get; set; }

        public string pwd { get; set; }

        public DateTime createDate { get; set; }

        public string description { get; set; }

        public DateTime validUntilDate { get; set; }
    }
}
