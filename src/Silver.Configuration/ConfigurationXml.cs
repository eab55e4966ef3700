/*
 * Small helpers that read attribute and element text, with an empty string for anything missing,
 * and append text elements.
 */
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// Reads and writes the values of configuration nodes
    /// </summary>
    internal static class ConfigurationXml
    {
        public static string Attribute(XmlNode node, string attributeName)
        {
            XmlAttribute attribute = node.Attributes[attributeName];
            return attribute == null ? "" : attribute.Value;
        }

        public static string Element(XmlNode node, string elementName)
        {
            XmlNode element = node.SelectSingleNode(elementName);
            return element == null ? "" : element.InnerText;
        }

        public static XmlElement AppendElement(XmlNode parent, string elementName, string text)
        {
            // The element is created by the parent's own document, because a node from another
            // document cannot be appended. A parent that is itself an XmlDocument has no
            // OwnerDocument, so this throws.
            XmlElement element = parent.OwnerDocument.CreateElement(elementName);
            element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }
    }
}
