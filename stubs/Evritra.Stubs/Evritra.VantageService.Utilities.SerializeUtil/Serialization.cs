// Stand-in for the host service's utility library: the XML reading of serializable types.
using System.IO;
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    /// <summary>
    /// Reads objects of type T from XML; also the base class of serializable types.
    /// </summary>
    public class Serialization<T>
    {
        /// <summary>
        /// Deserializes an XML string into a T.
        /// </summary>
        public static T FromXml(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
