/*
 * Stand-in for Microsoft.AppCenter and Microsoft.AppCenter.Crashes, a crash-reporting service that
 * is not served here and is not rebuilt. Start only records that the SDK runs; TrackError keeps the
 * reported errors in memory, so nothing leaves the machine.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
  public static class AppCenter
  {
    static bool started;

    public static void Start(string appSecret, params Type[] services) => started = !string.IsNullOrEmpty(appSecret);

    public static Task<bool> IsEnabledAsync() => Task.FromResult(started);
  }
}

namespace Microsoft.AppCenter.Crashes
{
  public static class Crashes
  {
    public static List<(Exception Error, IDictionary<string, string> Properties)> TrackedErrors { get; } = new List<(Exception, IDictionary<string, string>)>();

    public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
    {
      lock (TrackedErrors)
        TrackedErrors.Add((exception, properties));
    }
  }
}
