using System.IO;
using System.Reflection;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Properties
{
    /// <summary>
    /// Text resources of the library (embedded files under Properties/).
    /// </summary>
    internal static class Resources
    {
        internal static string vendorList
        {
            get { return Read("LorvoRio.Properties.vendorList.xml"); }
        }

        internal static string LinerecorderParameterFileSchemaV4
        {
            get { return Read("LorvoRio.Properties.LinerecorderParameterFileSchemaV4.xsd"); }
        }

        internal static string LinerecorderParameterFileSchemaV5
        {
            get { return Read("LorvoRio.Properties.LinerecorderParameterFileSchemaV5.xsd"); }
        }

        private static string Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
