/*
 * Stand-in for the Java types Mono.Android exposes (not served here) that the Bluetooth backend
 * calls: UUID, IOException, Java reflection, and the stream check for available data.
 */
using System;

namespace Java.Util
{
  public class UUID
  {
    readonly Guid value;

    UUID(Guid value) => this.value = value;

    public static UUID FromString(string name) => new UUID(Guid.Parse(name));

    public override string ToString() => value.ToString();
  }
}

namespace Java.IO
{
  public class IOException : Exception
  {
    public IOException(string message) : base(message)
    {
    }
  }
}

namespace Java.Lang
{
  public class Class
  {
    public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => new Reflect.Method();
  }
}

namespace Java.Lang.Reflect
{
  /// <summary>A hidden Java method; the stand-in runs none (a bond made stays).</summary>
  public class Method
  {
    public object Invoke(object obj, params object[] args) => null;
  }
}

namespace System.IO
{
  public static class AndroidExtensions
  {
    public static bool IsDataAvailable(this Stream stream) => stream is Android.Bluetooth.SocketStream link ? link.Available > 0 : stream.CanSeek && stream.Position < stream.Length;
  }
}
