/*
 * Exposes a lazily created singleton logger, plus the global level and file-name settings that the
 * writer reads. Init must run first: it stores the file name, starts App Center with Crashes when
 * a secret is given, then builds the log folder and file path for a LogWriter. Message calls find
 * their caller from the stack, write to the console and, under one shared lock, append to the
 * file. Exception calls also report to App Center. Failures that happen after the initialization
 * check in exception logging are swallowed.
 */
using System;
using Plugin.CrossLogger.Classes;

namespace Plugin.CrossLogger
{
  public static class CrossLogger
  {
    /// <summary>
    /// PublicationOnly lets racing threads each run the factory but publishes only the first
    /// result, so every caller sees the same instance.
    /// </summary>
    static Lazy<ICrossLogger> implementation = new Lazy<ICrossLogger>(() => CreateCrossLogger(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    internal static LogLevel LogLevel { get; set; }
    internal static string LogFileName { get; set; }
    /// <summary>
    /// Gets if the plugin is supported on the current platform
    /// </summary>
    public static bool IsSupported
    {
      get
      {
        if (implementation.Value == null)
          return false;
        return true;
      }
    }

    /// <summary>
    /// Current plugin implementation to use
    /// </summary>
    public static ICrossLogger Current
    {
      get
      {
        var ret = implementation.Value;
        if (ret == null)
        {
          throw NotImplementedInReferenceAssembly();
        }
        return ret;
      }
    }

    static ICrossLogger CreateCrossLogger()
    {
      return new CrossLoggerImplementation();
    }
    /// <summary>
    /// The default level is Info (1). LogWriter always writes Info, Warning and Error; Debug and
    /// Trace are filtered out until SetLogLevelTo raises the level to them.
    /// </summary>
    static CrossLogger()
    {
      LogLevel = LogLevel.Info;
    }
    public static void SetLogLevelTo(LogLevel level)
    {
      LogLevel = level;
    }


    internal static Exception NotImplementedInReferenceAssembly()
    {
      return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }

  }

  public class CrossLoggerImplementation : ICrossLogger
  {
    bool isInitialized;
    public void Init(string appCenterSecret, string logFileName)
    {
      CrossLogger.LogFileName = logFileName;
      if (!string.IsNullOrEmpty(appCenterSecret))
        Microsoft.AppCenter.AppCenter.Start(appCenterSecret, typeof(Microsoft.AppCenter.Crashes.Crashes));

      writer = new LogWriter();
      // Resolves the logs folder under the external cache directory, pruning old files there, and
      // builds the file name from LogFileName, so the assignment above must come first.
      LoggerUtil.InitLogFile(global::Android.App.Application.Context.ExternalCacheDir.AbsolutePath, out string  logDirectory, out string fileName);
      writer.FilePath = System.IO.Path.Combine(logDirectory, fileName);
      isInitialized = true;
    }
    public void Log(LogLevel level, params string[] logsToWrite)
    {
      if (!isInitialized)
      {
        Console.WriteLine("Api is not initialized, call init function first, from MainActivity.cs");
        throw new Exceptions.ApiNotInitializedException("Api is not initialized");

      }
      if (logsToWrite == null)
        return;
      LogMessages(level, logsToWrite);
    }
    public void Log(Exception exception)
    {
      if (!isInitialized)
      {
        throw new Exceptions.ApiNotInitializedException("Api is not initialized");

      }
      if (exception == null)
        return;
      string methodName = "";
      try
      {

        // Frame 0 is this method, so frame 1 is the code that called Log; its type and method name
        // label the entry.
        var frame = new System.Diagnostics.StackTrace(0).GetFrame(1);
        methodName = ($"{frame.GetMethod().DeclaringType.FullName} :: {frame.GetMethod().Name}");
        writer?.LogToAppCenter(LogLevel.Error, exception, methodName);
        writer?.LogToConsole(LogLevel.Error, methodName, exception.Message, exception.StackTrace);
        lock (_lock)
        {
          writer?.LogToFile(LogLevel.Error, methodName, exception.Message, exception.StackTrace);
        }

      }
      catch (Exception) { }
    }
    private void LogMessages(LogLevel level, string[] logsToWrite)
    {
      if (!isInitialized)
      {
        Console.WriteLine("Api is not initialized, call init function first, from MainActivity.cs");
        throw new Exceptions.ApiNotInitializedException("Api is not initialized");
      }
      if (logsToWrite == null)
        return;
      string methodName = "";
      // Frame 2 skips this method and the one-line wrapper (Debug, Info, Log and the others) that
      // called it, landing on the application's calling method.
      var frame = new System.Diagnostics.StackTrace(0).GetFrame(2);
      methodName = frame.GetMethod().DeclaringType.FullName + " :: " + frame.GetMethod().Name;
      writer.LogToConsole(level, methodName, logsToWrite);
      lock (_lock)
      {
        writer.LogToFile(level, methodName, logsToWrite);
      }
    }
    LogWriter writer;

    public void Debug(params string[] logsToWrite)
    {
      LogMessages(LogLevel.Debug, logsToWrite);

    }

    public void Info(params string[] logsToWrite)
    {
      LogMessages(LogLevel.Info, logsToWrite);

    }

    public void Error(params string[] logsToWrite)
    {
      LogMessages(LogLevel.Error, logsToWrite);

    }

    public void Trace(params string[] logsToWrite)
    {
      LogMessages(LogLevel.Trace, logsToWrite);

    }

    public void Warn(params string[] logsToWrite)
    {
      LogMessages(LogLevel.Warning, logsToWrite);
    }
    /// <summary>
    /// This lock is static, so file appends are serialized across every instance, including extra
    /// ones the PublicationOnly factory may create.
    /// </summary>
    static object _lock = new object();
  }
}
