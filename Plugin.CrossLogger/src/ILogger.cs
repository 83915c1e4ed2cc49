/*
 * Declares the sink methods a writer offers (file, console, crash service) and the LogLevel enum,
 * whose numeric order, with Info lowest, drives filtering.
 */
using System;
namespace Plugin.CrossLogger
{
  interface ILogger
  {
    void LogToFile(LogLevel logLevel, string methodName, params string[] logsToWrite);
    void LogToConsole(LogLevel logLevel, string methodName, params string[] logsToWrite);
    [Obsolete]
    void LogToAction(LogLevel logLevel, string methodName, Action<string[]> logAction);
    void LogToAppCenter(LogLevel logLevel, string methodName, params string[] logsToWrite);
  }
  public enum LogLevel
  {
    Info = 1,
    Warning,
    Error,
    Debug,
    Trace
  }
}
