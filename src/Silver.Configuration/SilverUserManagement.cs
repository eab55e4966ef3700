/*
 * Holds the default number of days an external user account lasts, read from a node's attribute,
 * or 0 from the parameterless constructor. CreateNode builds a new element in the given document
 * but does not insert it, so the caller must append it.
 */
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// User management settings of the application or of a solution (SilverUserManagement)
    /// </summary>
    public class SilverUserManagement
    {
        private int externalUserAccountDefaultDurationDays = 0;

        public SilverUserManagement()
        {
        }

        public SilverUserManagement(XmlNode nodUserManagement)
        {
            // TryParse leaves 0 when the text isn't a whole number in int range, so both 30 days
            // and an empty value give 0.
            int.TryParse(ConfigurationXml.Attribute(nodUserManagement, "externalUserAccountDefaultDurationDays"), out externalUserAccountDefaultDurationDays);
        }

        public XmlNode CreateNode(XmlDocument document)
        {
            XmlElement nodUserManagement = document.CreateElement("SilverUserManagement");
            nodUserManagement.SetAttribute("externalUserAccountDefaultDurationDays", externalUserAccountDefaultDurationDays.ToString());
            return nodUserManagement;
        }

        public int ExternalUserAccountDefaultDurationDays
        {
            get { return externalUserAccountDefaultDurationDays; }
            set { externalUserAccountDefaultDurationDays = value; }
        }
    }
}
