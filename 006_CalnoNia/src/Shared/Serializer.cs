using System;
using System.IO;
using System.Xml.Serialization;

namespace CalnoNia.Shared
{
    /// <summary>
    /// XML serialization of the data files shared with the companion apps.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// The object as XML, or null when it cannot be serialized.
        /// </summary>
        public static string Serialize(object value)
        {
            try
            {
                using (var writer = new StringWriter())
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Serialize exception=" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads an object from XML; malformed XML throws.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
