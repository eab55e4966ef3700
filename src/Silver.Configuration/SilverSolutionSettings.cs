/*
 * Holds eleven settings of one solution, read from the children of a SolutionSettings node when
 * built and written back by UpdateNode. A caller can load the node, change values through the
 * setters and save them into the same node or another one. Each setting is a child element of the
 * same name, and the template update flag is kept as a bool and stored as text. The three format
 * settings have no setters, so UpdateNode writes them back as they were read.
 */
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// The settings of a solution in its configuration file (SilverConfiguration/SolutionSettings)
    /// </summary>
    public class SilverSolutionSettings
    {
        #region Private fields

        private string solutionName = "";
        private string solutionFileName = "";
        private string circleMenuFile = "";
        private string silverSolutionID = "";
        private string silverPartnerID = "";
        private string silverSourceTemplateID = "";
        private string silverTemplateID = "";
        private bool silverTemplateUpdate = false;
        private string silverSolutionDateFormat = "";
        private string silverSolutionDateTimeFormat = "";
        private string silverSolutionTimeFormat = "";

        #endregion

        /// <summary>
        /// Reads each setting through ConfigurationXml.Element from the child of the same name;
        /// whatever that call returns replaces the field's empty initial value.
        /// </summary>
        public SilverSolutionSettings(XmlNode nodSolutionSettings)
        {
            solutionName = ConfigurationXml.Element(nodSolutionSettings, "SolutionName");
            solutionFileName = ConfigurationXml.Element(nodSolutionSettings, "SolutionFileName");
            circleMenuFile = ConfigurationXml.Element(nodSolutionSettings, "CircleMenuFile");
            silverSolutionID = ConfigurationXml.Element(nodSolutionSettings, "SilverSolutionID");
            silverPartnerID = ConfigurationXml.Element(nodSolutionSettings, "SilverPartnerID");
            silverSourceTemplateID = ConfigurationXml.Element(nodSolutionSettings, "SilverSourceTemplateID");
            silverTemplateID = ConfigurationXml.Element(nodSolutionSettings, "SilverTemplateID");
            // The comparison is exact and case-sensitive: only the text true sets the flag, so
            // True, TRUE or 1 all give false.
            silverTemplateUpdate = ConfigurationXml.Element(nodSolutionSettings, "SilverTemplateUpdate") == "true";
            silverSolutionDateFormat = ConfigurationXml.Element(nodSolutionSettings, "SilverSolutionDateFormat");
            silverSolutionDateTimeFormat = ConfigurationXml.Element(nodSolutionSettings, "SilverSolutionDateTimeFormat");
            silverSolutionTimeFormat = ConfigurationXml.Element(nodSolutionSettings, "SilverSolutionTimeFormat");
        }

        /// <summary>
        /// Writes the settings into a SolutionSettings node
        /// </summary>
        public void UpdateNode(XmlNode nodSolutionSettings)
        {
            // Every setting is written, the read-only formats included. Elements that already
            // exist keep their place and only change their text, missing ones are created through
            // SetElement, and children with other names are left as they are.
            SetElement(nodSolutionSettings, "SolutionName", solutionName);
            SetElement(nodSolutionSettings, "SolutionFileName", solutionFileName);
            SetElement(nodSolutionSettings, "CircleMenuFile", circleMenuFile);
            SetElement(nodSolutionSettings, "SilverSolutionID", silverSolutionID);
            SetElement(nodSolutionSettings, "SilverPartnerID", silverPartnerID);
            SetElement(nodSolutionSettings, "SilverSourceTemplateID", silverSourceTemplateID);
            SetElement(nodSolutionSettings, "SilverTemplateID", silverTemplateID);
            // Written in lower case because the constructor treats only the exact text true as
            // set, so a save followed by a load keeps the flag.
            SetElement(nodSolutionSettings, "SilverTemplateUpdate", silverTemplateUpdate ? "true" : "false");
            SetElement(nodSolutionSettings, "SilverSolutionDateFormat", silverSolutionDateFormat);
            SetElement(nodSolutionSettings, "SilverSolutionDateTimeFormat", silverSolutionDateTimeFormat);
            SetElement(nodSolutionSettings, "SilverSolutionTimeFormat", silverSolutionTimeFormat);
        }

        #region Properties

        public string SolutionName
        {
            get { return solutionName; }
            set { solutionName = value; }
        }

        public string SolutionFileName
        {
            get { return solutionFileName; }
            set { solutionFileName = value; }
        }

        public string CircleMenuFile
        {
            get { return circleMenuFile; }
            set { circleMenuFile = value; }
        }

        public string SilverSolutionID
        {
            get { return silverSolutionID; }
            set { silverSolutionID = value; }
        }

        public string SilverPartnerID
        {
            get { return silverPartnerID; }
            set { silverPartnerID = value; }
        }

        public string SilverSourceTemplateID
        {
            get { return silverSourceTemplateID; }
            set { silverSourceTemplateID = value; }
        }

        public string SilverTemplateID
        {
            get { return silverTemplateID; }
            set { silverTemplateID = value; }
        }

        public bool SilverTemplateUpdate
        {
            get { return silverTemplateUpdate; }
            set { silverTemplateUpdate = value; }
        }

        public string SilverSolutionDateFormat
        {
            get { return silverSolutionDateFormat; }
        }

        public string SilverSolutionDateTimeFormat
        {
            get { return silverSolutionDateTimeFormat; }
        }

        public string SilverSolutionTimeFormat
        {
            get { return silverSolutionTimeFormat; }
        }

        #endregion

        /// <summary>
        /// Finds the first child element with this name (a plain name in SelectSingleNode is a
        /// relative XPath step), adds an empty one through ConfigurationXml.AppendElement when none
        /// exists, then sets its text. When there are two children of the same name, only the first
        /// is changed.
        /// </summary>
        private static void SetElement(XmlNode node, string elementName, string text)
        {
            XmlNode element = node.SelectSingleNode(elementName);
            if (element == null)
            {
                element = ConfigurationXml.AppendElement(node, elementName, "");
            }
            // Setting InnerText replaces all content of the element, child elements included, with
            // a single text node.
            element.InnerText = text;
        }
    }
}
