using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security;


namespace CalnoNia.Metrics.Services.Xml
{
    /// <summary>
    /// Turns a flat string dictionary into a single-level XML fragment, one child element per
    /// entry, with no XML declaration.
    /// </summary>
    public static class XmlString
    {
        /// <summary>
        /// Converts dictionary to XML with default root name "root" and no indenting
        /// </summary>
        /// <param name="dictionary">Dictionary to convert to XML</param>
        /// <returns>XML document</returns>
        public static string FromDictionary(Dictionary<string, string> dictionary)
        {
            return FromDictionary(dictionary, "root", false);
        }

        /// <summary>
        /// Converts dictionary to XML with specified root
        /// </summary>
        /// <param name="dictionary">dictionary containing data</param>
        /// <param name="rootName">name of root element (empty string defaults to root)</param>
        /// <param name="indent">indent XML with newlines and tabs</param>
        /// <returns>XML document as string</returns>
        public static string FromDictionary(Dictionary<string, string> dictionary, string rootName, bool indent)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // Empty is rejected here as well as null, so the "root" fallback at the start element
            // is never reached through this overload.
            if (string.IsNullOrEmpty(rootName))
            {
                throw new ArgumentNullException("rootName", "Value cannot be null or an empty string");
            }

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = indent,
            };


            // The writer appends into sb; the fragment is only complete once the end element is
            // written and the writer flushed.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                if (writer != null)
                {
                    writer.WriteStartElement(string.IsNullOrEmpty(rootName) ? "root" : rootName);
                    WriteElements(writer, dictionary);
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes key, value pair to XML as element names and element values
        /// </summary>
        /// <param name="writer">XML string builder</param>
        /// <param name="dictionary">key, value pairs</param>
        private static void WriteElements(XmlWriter writer, Dictionary<string, string> dictionary)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            foreach (KeyValuePair<string, string> item in dictionary)
            {
                // Entries with a null or empty key or value are skipped silently, so an empty
                // dictionary yields just an empty root element.
                if (!string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.Value))
                {
                    // The writer escapes element text itself. Keys must be valid XML names or
                    // the writer throws.
                    writer.WriteElementString(item.Key, item.Value);
                }
            }
        }
    }
}
