/*
 * Gates library use on a user name and password, checked against credential records embedded as
 * resources. The single instance is built during static initialization, and its constructor
 * decrypts and deserializes every matching resource into a dictionary keyed by user id. init then
 * sets the shared flag that isInitialized reports. The flag is switched on only when the user
 * exists, the password matches and the expiry date has not passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities
{
    internal class LibraryProtection
    {
        public static LibraryProtection getInstance()
        {
            return libraryProtection;
        }

        /// <summary>
        /// Volatile, so a flag set by init on one thread is seen by isInitialized on others; it
        /// starts false and every init call resets it.
        /// </summary>
        volatile Boolean initialized;

        Dictionary<String, CredentialDto> userCredentials = new Dictionary<String, CredentialDto>();

        static readonly byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        static readonly byte[] iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Static initializers run in textual order, so key and iv are already assigned when this
        /// constructor calls loadCredentials; moving this line above them would decrypt with null
        /// arrays.
        /// </summary>
        static LibraryProtection libraryProtection = new LibraryProtection();

        private LibraryProtection()
        {
            loadCredentials();

            initialized = false;
        }

        public void init(String pUser, String pPassword)
        {
            // Clearing the flag first means a failed attempt revokes an earlier success; a null
            // user makes ContainsKey throw ArgumentNullException.
            initialized = false;

            if (userCredentials.ContainsKey(pUser))
            {
                // The password comparison is exact and case-sensitive.
                if (userCredentials[pUser].pwd.Equals(pPassword))
                {
                    if (!isExpired(userCredentials[pUser]))
                    {
                        initialized = true;
                    }
                }
            }
        }

        public Boolean isInitialized()
        {
            return initialized;
        }

        private void loadCredentials()
        {
            Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

            String[] resName = _assembly.GetManifestResourceNames();

            foreach (String name in resName)
            {
                // Every resource with this name prefix must hold one encrypted credential. A
                // duplicate user id makes Add throw, and because this runs during static
                // initialization, the type then fails to initialize.
                if (name.StartsWith("LorvoRio.CredentialObjects"))
                {
                    Stream stream = _assembly.GetManifestResourceStream(name);

                    try
                    {
                        CredentialDto credential = decrypt(stream);

                        userCredentials.Add(credential.userId, credential);
                    }
                    catch (SerializationException e)
                    {
                        // Only SerializationException is logged before being rethrown. Other
                        // failures, such as cryptographic errors, propagate unlogged, and the
                        // finally block closes the stream in every case.
                        Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                        throw;
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }
        }

        private Boolean isExpired(CredentialDto credential)
        {
            DateTime expiryDate = credential.validUntilDate;

            // Compares against local time; a record stays valid up to and including the exact
            // instant of validUntilDate.
            if (expiryDate < DateTime.Now)
            {
                return true;
            }

            return false;
        }

        private CredentialDto decrypt(Stream stream)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // DES decryption is layered over the resource stream, so the formatter reads
            // plaintext; DES takes the 8-byte key and IV declared above.
            using (CryptoStream cryptostream = new CryptoStream(stream, des.CreateDecryptor(key, iv), CryptoStreamMode.Read))
            {
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Binder = new CredentialBinder();

                object o = bformatter.Deserialize(cryptostream);

                return (CredentialDto)o;
            }
        }

        /// <summary>
        /// Accepts only the CredentialDto type name, whatever the assembly name, so any other type
        /// in the stream aborts deserialization with SerializationException.
        /// </summary>
        private sealed class CredentialBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(CredentialDto).FullName)
                {
                    return typeof(CredentialDto);
                }

                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
