/*
 * Ensures a directory exists and can optionally wipe it and start fresh. Any failure is logged
 * through CrossLogger and turned into a false result instead of an exception.
 */
using System;
using System.IO;

using Plugin.CrossLogger;

namespace DrateMex.Classes.Utility.FileIO
{
    public class FileManager
    {
        #region Public Method's

        public bool CreateDirectory(string directoryPath, bool deleteExisting = false)
        {
            try
            {
                // If already present, clean it.
                if (Directory.Exists(directoryPath))
                {
                    if (deleteExisting)
                    {
                        // Only files directly in the folder are deleted one by one; the recursive
                        // delete that follows removes subfolders and anything left.
                        string[] files = Directory.GetFiles(directoryPath);
                        foreach (string file in files)
                        {
                            File.Delete(file);
                        }
                        // Delete old directory as well
                        Directory.Delete(directoryPath, true);
                    }
                }

                // If not present Create now.
                if (!Directory.Exists(directoryPath))
                {
                    // When deleteExisting was true, execution reaches this branch after the
                    // delete, so the folder is recreated empty.
                    return Directory.CreateDirectory(directoryPath).Exists;
                }
                else
                {
                    // Reached when the folder existed and deleteExisting was false; its contents
                    // are left as they were.
                    return true;
                }
            }
            catch (Exception e1)
            {
                CrossLogger.Current.Info("Error in file creating directory");
                CrossLogger.Current.Debug(e1.Message, e1.StackTrace);
                return false;
            }
        }

        #endregion
    }
}
