/*
 * Stand-in for the platform's store of Application.Properties: the properties are kept in a file
 * of the platform's storage folder, so what the app saves with SavePropertiesAsync is there on its
 * next start. Each value is written as its type and its invariant text (strings, numbers, booleans,
 * enums and dates, the kinds Properties hold).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
  public class PropertiesStore : IDeserializer
  {
    internal static string FilePath { get; set; }

    public Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
      IDictionary<string, object> properties = new Dictionary<string, object>();
      if (FilePath == null || !File.Exists(FilePath))
        return Task.FromResult(properties);
      var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
      foreach (var entry in stored)
      {
        var type = Type.GetType(entry.Value[0]);
        if (type == null)
          continue;
        properties[entry.Key] = type.IsEnum ? Enum.Parse(type, entry.Value[1])
          : type == typeof(DateTime) ? DateTime.Parse(entry.Value[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
          : Convert.ChangeType(entry.Value[1], type, CultureInfo.InvariantCulture);
      }
      return Task.FromResult(properties);
    }

    public Task SerializePropertiesAsync(IDictionary<string, object> properties)
    {
      var stored = new Dictionary<string, string[]>();
      foreach (var entry in properties)
      {
        if (entry.Value == null)
          continue;
        var text = entry.Value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
        stored[entry.Key] = new[] { entry.Value.GetType().AssemblyQualifiedName, text };
      }
      Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
      File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
      return Task.CompletedTask;
    }
  }
}
