/*
 * Writes formatted log lines to a size-rotated file and forwards exceptions to App Center.
 * FilePath starts as whatever Init assigns and is replaced on rotation, with fileCounter supplying
 * the suffix. Every public method swallows its own exceptions, so a failed write is lost rather
 * than reaching the app.
 */
using System;
using System.IO;
using System.Text;

namespace Plugin.CrossLogger.Classes
{
	internal class LogWriter : ILogger
	{
		public string FilePath = string.Empty;
		int fileCounter = 1;
		public void LogToAppCenter(LogLevel logLevel, Exception exception, string methodName)
		{
			try
			{
				// Blocks on the async check; when App Center is off, a note is written to the file
				// instead of the error.
				if (!Microsoft.AppCenter.AppCenter.IsEnabledAsync().Result)
				{
					LogToConsole(LogLevel.Info, "", "AppCenter sdk is not initiated");
          LogToFile(LogLevel.Info, "Logger", "AppCenter sdk is not initiated");
          return;
				}
				LoggerUtil.LogToAppCenter(exception, methodName);
			}
			catch (Exception)
			{
			}
		}

		public void LogToAction(LogLevel logLevel, string methodName, Action<string[]> logAction)
		{
			throw new NotImplementedException();
		}

		public async void LogToAppCenter(LogLevel logLevel, string methodName, params string[] logsToWrite)
		{
			try
			{
				if (!await Microsoft.AppCenter.AppCenter.IsEnabledAsync())
				{
					Console.WriteLine("AppCenter sdk is not initiated");
				}
				if (logLevel > LogLevel.Error && logLevel > CrossLogger.LogLevel)
					return;
				foreach (string message in logsToWrite)
				{
					message.GetFormattedLogMessage(logLevel.ToString(), methodName);
				}

			}
			catch (Exception)
			{
			}
		}

		public void LogToConsole(LogLevel logLevel, string methodName, params string[] logsToWrite)
		{
			try
			{
			}
			catch (Exception)
			{
			}
		}


		public void LogToFile(LogLevel logLevel, string methodName, params string[] logsToWrite)
		{
			try
			{
				// Info, Warning and Error are always written; Debug (4) and Trace (5) only once the
				// level is raised to them.
				if (logLevel > LogLevel.Error && logLevel > CrossLogger.LogLevel)
					return;
				using (System.IO.StreamWriter writer = new System.IO.StreamWriter(FilePath, true, Encoding.UTF8))
				{
					foreach (string message in logsToWrite)
					{
						if (string.IsNullOrEmpty(message))
							continue;
						string text = message.GetFormattedLogMessage(logLevel.ToString(), methodName);
						writer.WriteLine(text);
					}

				}
				FileInfo fileInfo = new FileInfo(FilePath);
				// Rotates once the file passes 10,000,000 bytes, and the next write goes to a new
				// name. For example, app.log becomes app_1.log, then app_1_2.log, because each
				// step keeps the earlier suffix.
				if (fileInfo != null && fileInfo.Length > 10000000)
				{
					FilePath = FilePath.Replace(".log", "");
					FilePath = FilePath + "_" + fileCounter + ".log";
					fileCounter = fileCounter + 1;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
