/*
 * The public logging contract: call Init first, then send leveled strings through Log or the
 * per-level shortcuts, and exceptions through Log(Exception).
 */
using System;
namespace Plugin.CrossLogger
{
  public interface ICrossLogger
  {
    void Log(LogLevel level, params string[] logsToWrite);
    void Log(Exception exception);
    void Init(string appCenterSecret, string logFileName);
    void Debug(params string[] logsToWrite);
    void Info(params string[] logsToWrite);
    void Error(params string[] logsToWrite);
    void Trace(params string[] logsToWrite);
    void Warn(params string[] logsToWrite);
  }
}
