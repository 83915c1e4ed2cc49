/*
 * Reads a JSON file whose root object holds a "content" array and returns its entries; any
 * exception is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace DrateMex.Classes
{
    public class JsonParse
    {
        public List<Content> ReadJson(string jsonFileFullPath)
        {
            try 
            {
                string json = File.ReadAllText(jsonFileFullPath);
                var result = JsonConvert.DeserializeObject<RootObject>(json);
                // Returns null rather than an empty list when the JSON has no content property.
                return result.content;
            }
            catch(Exception ex) 
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, nameof(ReadJson));
            }
            return new List<Content>();
            
        }


    }
}
