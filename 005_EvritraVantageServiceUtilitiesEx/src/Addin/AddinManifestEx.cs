/*
 * Extends the add-in manifest with a DefaultValues section and converts the whole manifest to and
 * from XML text. FromXml parses a payload through the generic Serialization helper, and ToXml
 * writes the instance back with XmlStringSerializer. The nested types map onto elements and
 * attributes: DefaultValues holds a priority and a list of apps, and each App has an id attribute,
 * a filter written as CDATA and an array of Config entries.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.UtilitiesExtensions.Addin
{
    [XmlRoot("Addin")]
    public class AddinManifestEx: AddinManifest
    {
        [XmlElement("DefaultValues")]
        public DefaultValues DefaultValues { get; set; }

        public static AddinManifestEx FromXml(string payload)
        {
            return Serialization<AddinManifestEx>.FromXml(payload);
        }

        public string ToXml()
        {
            return XmlStringSerializer.Serialize(this);
        }
    }

    public class DefaultValues
    {
        [XmlElement("Priority")]
        public string Priority { get; set; }

        [XmlArray("Apps")]
        [XmlArrayItem("App")]
        public List<App> Apps { get; set; }
    }

    public class App
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public string Filter { get; set; }

        /// <summary>
        /// Filter is marked XmlIgnore, so the serializer writes and reads this wrapper instead. On
        /// write, the filter text goes inside a CDATA section rather than being escaped. On read,
        /// the setter copies the section's text back into Filter.
        /// </summary>
        [XmlElement(ElementName = "Filter")]
        public XmlCDataSection FilterXmlCData
        {
            get {
                    XmlDocument doc = new XmlDocument();
                    return doc.CreateCDataSection(Filter);
                }
            set { Filter = value.Value; }
        }


        [XmlArray("Configs")]
        [XmlArrayItem("Config")]
        public Config[] Configs { get; set; }
    }

    public class Config
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("needReset")]
        public bool NeedReset { get; set; }

        [XmlElement("DefaultValue")]
        public string DefaultValue { get; set; }
    }
}
