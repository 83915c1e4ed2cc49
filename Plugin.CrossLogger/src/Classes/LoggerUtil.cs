/*
 * Android helpers: read the package name and version, format log lines, send exceptions to App
 * Center Crashes with app details, and prepare the log folder. InitLogFile runs at start-up; it
 * creates the logs folder, prunes it to the ten newest files, then builds a fresh file name.
 */
using System;
using System.IO;
using System.Linq;

using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Plugin.CrossLogger.Exceptions;
using Android.App;
using Android.Content.PM;
using Android.Content;
namespace Plugin.CrossLogger.Classes
{
  public static class LoggerUtil
  {
    public static string PackageName
    {
      get => Application.Context.PackageName;
    }
    public static string VersionName
    {
      get
      {
        var context = Android.App.Application.Context;
        PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        // Combines both values; for example, version name 1.2 with code 7 gives "1.2 (7)".
        return $"{info.VersionName} ({info.VersionCode})";
      }
    }


    #region LogMessages
    public static string GetFormattedLogMessage(this string message, string logLevel, string methodName = null)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(message))
          return string.Empty;
        else
          message = string.IsNullOrWhiteSpace(methodName) ? $"[{logLevel.ToUpper()}] " + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt") + $" {message}" : $"[{logLevel.ToUpper()}] " + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt") + $" {methodName}" + $" - {message}";
        return message;
      }
      catch (Exception)
      { return string.Empty; }
    }

    public static void LogToAppCenter(Exception exception, string methodName)
    {
      try
      {
        var properties = new Dictionary<string, string>
                {
                     { "Filename - Methodname", "sample|app - "+ methodName  },
                     { "App Version", VersionName },

                };
        // The properties attach the calling method, behind a fixed prefix, and the app version to
        // the reported error.
        Crashes.TrackError(exception, properties);
      }
      catch (Exception) { }
    }
    #endregion

    #region FileActions
    private static int MaxFileCount = 10;
    public static void RemoveOldLogFiles(string folderPath)
    {
      var dir = new DirectoryInfo(folderPath);
      FileInfo[] files = dir.GetFiles();
      if (files.Length <= MaxFileCount)
        return;
      // Sorts newest first by creation time and deletes everything past the first ten, so 13 files
      // lose their 3 oldest.
      files = files.OrderBy(x => x.CreationTime).Reverse().Skip(MaxFileCount).ToArray();
      foreach (var file in files)
      {
        file.Delete();
      }
    }

    internal static void InitLogFile(string path, out string logDirectory, out string fileName)
    {
      logDirectory = System.IO.Path.Combine(path, "logs");
      if (!Directory.Exists(logDirectory))
        Directory.CreateDirectory(logDirectory);
      RemoveOldLogFiles(logDirectory);
      // The stamp has minute precision and a 12-hour clock, so two starts in the same minute share
      // one file and append to it.
      fileName = CrossLogger.LogFileName + "_" + System.DateTime.Now.ToString("dd_MM_yyyy_hh_mm") + ".log";
    }

    #endregion

  }
}
