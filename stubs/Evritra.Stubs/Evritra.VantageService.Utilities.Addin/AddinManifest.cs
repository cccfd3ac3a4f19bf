// Stand-in for the host service's utility library: the add-in manifest base class. The parts
// use it only as the base of their own manifest types, which share its root element.
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// An add-in manifest, read from and written to XML with the root element Addin.
    /// </summary>
    [XmlRoot("Addin")]
    public class AddinManifest
    {
    }
}
