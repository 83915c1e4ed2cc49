/*
 * Stand-in for Android broadcast receivers and intents (part of Mono.Android, which is not served
 * here): the types and members the Bluetooth receiver uses, and the log it writes to.
 */
using System;
using System.Collections.Generic;

namespace Android.Content
{
  public abstract class BroadcastReceiver
  {
    public abstract void OnReceive(Context context, Intent intent);
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class BroadcastReceiverAttribute : Attribute
  {
    public bool Enabled { get; set; }
  }

  public class Intent
  {
    readonly Dictionary<string, object> extras = new Dictionary<string, object>();

    public Intent(string action) => Action = action;

    public string Action { get; }

    public Intent PutExtra(string name, object value)
    {
      extras[name] = value;
      return this;
    }

    public object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
  }
}

namespace Android.App
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class IntentFilterAttribute : Attribute
  {
    public IntentFilterAttribute(string[] actions) => Actions = actions;

    public string[] Actions { get; }
  }
}

namespace Android.Util
{
  public static class Log
  {
    public static int Debug(string tag, string msg)
    {
      System.Diagnostics.Trace.WriteLine(msg, tag);
      return 0;
    }
  }
}
