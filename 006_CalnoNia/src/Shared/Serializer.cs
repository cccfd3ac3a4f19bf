using System;
using Evritra.VantageService.Utilities.SerializeUtil;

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
                return XmlStringSerializer.Serialize(value);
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
            return Serialization<T>.FromXml(xml);
        }
    }
}
