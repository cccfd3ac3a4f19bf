// Stand-in for the host service's utility library: the XML writing of serializable objects.
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    /// <summary>
    /// Writes objects to XML strings.
    /// </summary>
    public static class XmlStringSerializer
    {
        /// <summary>
        /// Serializes an object by its runtime type into an XML string.
        /// </summary>
        public static string Serialize(object value)
        {
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        // Declares UTF-8, the encoding in which callers write the string to files.
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
