/*
 * Holds a theme's name, read once from the name attribute of its node; there is no setter, so the
 * name cannot change afterwards.
 */
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A theme of the application (SilverThemes/SilverTheme)
    /// </summary>
    public class SilverThemeConfiguration
    {
        private string name = "";

        public SilverThemeConfiguration(XmlNode nodTheme)
        {
            name = ConfigurationXml.Attribute(nodTheme, "name");
        }

        public string Name
        {
            get { return name; }
        }
    }
}
