/*
 * Parses one Template node into a read-only tree of objects. The name comes from an attribute,
 * file names and translation settings come from child elements, and five access controller
 * settings come from attributes of an optional AccessControllers child. Databases, export and
 * print template files and UX files are built into lists. Each nested class reads its own node in
 * its constructor, so the whole tree is built in one pass when the template is created, with each
 * database building its own script list. Lists keep document order, and their getters return the
 * stored lists themselves, so a change by one caller is seen by every other reader.
 */
using System.Collections.Generic;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A solution template (Templates/Template in Templates/Templates.xml)
    /// </summary>
    public class SilverTemplateConfiguration
    {
        #region Private fields

        private string name = "";
        private string solutionFile = "";
        private string circlesFile = "";
        private string licenseFile = "";
        private string reportDefinitionsFile = "";
        private string translationsIdentifier = "";
        private string translationsDatabase = "";
        private string internalBusinessController = "";
        private string internalBusinessControllerLookupName = "";
        private string externalBusinessController = "";
        private string externalBusinessControllerLookupName = "";
        private string defaultAccessControllerType = "";
        /// <summary>
        /// The lists start empty and stay empty when the node has no matching children, so callers
        /// can iterate without checking for null.
        /// </summary>
        private List<TemplateDatabase> templateDatabases = new List<TemplateDatabase>();
        private List<TemplateFile> exportTemplateFiles = new List<TemplateFile>();
        private List<TemplateFile> printTemplateFiles = new List<TemplateFile>();
        private List<TemplateUXFile> templateUXFiles = new List<TemplateUXFile>();

        #endregion

        public SilverTemplateConfiguration(XmlNode nodTemplate)
        {
            // The name comes from an attribute; the other simple values come from child elements
            // of the same name.
            name = ConfigurationXml.Attribute(nodTemplate, "name");
            solutionFile = ConfigurationXml.Element(nodTemplate, "SolutionFile");
            circlesFile = ConfigurationXml.Element(nodTemplate, "CirclesFile");
            licenseFile = ConfigurationXml.Element(nodTemplate, "LicenseFile");
            reportDefinitionsFile = ConfigurationXml.Element(nodTemplate, "ReportDefinitionsFile");
            translationsIdentifier = ConfigurationXml.Element(nodTemplate, "TranslationsIdentifier");
            translationsDatabase = ConfigurationXml.Element(nodTemplate, "TranslationsDatabase");

            // Only the first AccessControllers child is read; without one, all five controller
            // settings keep their empty initial value.
            XmlNode nodAccessControllers = nodTemplate.SelectSingleNode("AccessControllers");
            if (nodAccessControllers != null)
            {
                internalBusinessController = ConfigurationXml.Attribute(nodAccessControllers, "internalBusinessController");
                internalBusinessControllerLookupName = ConfigurationXml.Attribute(nodAccessControllers, "internalBusinessControllerLookupName");
                externalBusinessController = ConfigurationXml.Attribute(nodAccessControllers, "externalBusinessController");
                externalBusinessControllerLookupName = ConfigurationXml.Attribute(nodAccessControllers, "externalBusinessControllerLookupName");
                // The attribute is called default in the XML but is held as
                // DefaultAccessControllerType.
                defaultAccessControllerType = ConfigurationXml.Attribute(nodAccessControllers, "default");
            }

            // This is a relative XPath path: every Database element under every Databases child is
            // taken, so two Databases blocks are merged into one list in document order.
            foreach (XmlNode nodDatabase in nodTemplate.SelectNodes("Databases/Database"))
            {
                templateDatabases.Add(new TemplateDatabase(nodDatabase));
            }
            // The predicate compares the type attribute exactly, because XPath string equality is
            // case-sensitive. A TemplateFile with type exportTemplate, with another type or with
            // no type is skipped by both this loop and the next.
            foreach (XmlNode nodFile in nodTemplate.SelectNodes("TemplateFiles/TemplateFile[@type='ExportTemplate']"))
            {
                exportTemplateFiles.Add(new TemplateFile(nodFile));
            }
            foreach (XmlNode nodFile in nodTemplate.SelectNodes("TemplateFiles/TemplateFile[@type='PrintTemplate']"))
            {
                printTemplateFiles.Add(new TemplateFile(nodFile));
            }
            // UX files are not filtered by type; every UXFile under every UXFiles child is taken.
            foreach (XmlNode nodFile in nodTemplate.SelectNodes("UXFiles/UXFile"))
            {
                templateUXFiles.Add(new TemplateUXFile(nodFile));
            }
        }

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public string SolutionFile
        {
            get { return solutionFile; }
        }

        public string CirclesFile
        {
            get { return circlesFile; }
        }

        public string LicenseFile
        {
            get { return licenseFile; }
        }

        public string ReportDefinitionsFile
        {
            get { return reportDefinitionsFile; }
        }

        public string TranslationsIdentifier
        {
            get { return translationsIdentifier; }
        }

        public string TranslationsDatabase
        {
            get { return translationsDatabase; }
        }

        public string InternalBusinessController
        {
            get { return internalBusinessController; }
        }

        public string InternalBusinessControllerLookupName
        {
            get { return internalBusinessControllerLookupName; }
        }

        public string ExternalBusinessController
        {
            get { return externalBusinessController; }
        }

        public string ExternalBusinessControllerLookupName
        {
            get { return externalBusinessControllerLookupName; }
        }

        public string DefaultAccessControllerType
        {
            get { return defaultAccessControllerType; }
        }

        public List<TemplateDatabase> TemplateDatabases
        {
            get { return templateDatabases; }
        }

        public List<TemplateFile> ExportTemplateFiles
        {
            get { return exportTemplateFiles; }
        }

        public List<TemplateFile> PrintTemplateFiles
        {
            get { return printTemplateFiles; }
        }

        public List<TemplateUXFile> TemplateUXFiles
        {
            get { return templateUXFiles; }
        }

        #endregion
    }

    /// <summary>
    /// A database that a template creates (Databases/Database)
    /// </summary>
    public class TemplateDatabase
    {
        private string identifier = "";
        private string databaseServer = "";
        private string databaseNamePrefix = "";
        private string databaseType = "";
        private List<TemplateDatabaseScript> databaseScripts = new List<TemplateDatabaseScript>();

        /// <summary>
        /// Reads four attributes, then one TemplateDatabaseScript for each
        /// DatabaseScripts/DatabaseScript node, in document order.
        /// </summary>
        public TemplateDatabase(XmlNode nodDatabase)
        {
            identifier = ConfigurationXml.Attribute(nodDatabase, "identifier");
            databaseServer = ConfigurationXml.Attribute(nodDatabase, "databaseServer");
            databaseNamePrefix = ConfigurationXml.Attribute(nodDatabase, "databaseNamePrefix");
            databaseType = ConfigurationXml.Attribute(nodDatabase, "databaseType");
            foreach (XmlNode nodScript in nodDatabase.SelectNodes("DatabaseScripts/DatabaseScript"))
            {
                databaseScripts.Add(new TemplateDatabaseScript(nodScript));
            }
        }

        public string Identifier
        {
            get { return identifier; }
        }

        public string DatabaseServer
        {
            get { return databaseServer; }
        }

        public string DatabaseNamePrefix
        {
            get { return databaseNamePrefix; }
        }

        public string DatabaseType
        {
            get { return databaseType; }
        }

        public List<TemplateDatabaseScript> DatabaseScripts
        {
            get { return databaseScripts; }
        }
    }

    /// <summary>
    /// A SQL script of a template database (DatabaseScripts/DatabaseScript)
    /// </summary>
    public class TemplateDatabaseScript : TemplateFile
    {
        /// <summary>
        /// Adds nothing to TemplateFile: a script is read only for its fileName attribute, through
        /// the base constructor.
        /// </summary>
        public TemplateDatabaseScript(XmlNode nodScript) : base(nodScript)
        {
        }
    }

    /// <summary>
    /// An export or print template of a template (TemplateFiles/TemplateFile)
    /// </summary>
    public class TemplateFile
    {
        private string filename = "";

        /// <summary>
        /// Reads only the fileName attribute; both subclasses pass their nodes here, so scripts and
        /// UX files are described the same way.
        /// </summary>
        public TemplateFile(XmlNode nodFile)
        {
            filename = ConfigurationXml.Attribute(nodFile, "fileName");
        }

        public string Filename
        {
            get { return filename; }
        }
    }

    /// <summary>
    /// A portal file of a template (UXFiles/UXFile)
    /// </summary>
    public class TemplateUXFile : TemplateFile
    {
        /// <summary>
        /// Like TemplateDatabaseScript, this is a distinct type with no state of its own; it is
        /// kept apart from export and print files only by the list it is put in.
        /// </summary>
        public TemplateUXFile(XmlNode nodFile) : base(nodFile)
        {
        }
    }
}
