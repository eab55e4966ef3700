/*
 * Holds one solution's settings read from its Solution element and can write them back as a new
 * Solution element. On read, it decrypts the translations database and the OLE DB connection
 * strings with a key derived from the solution id. Read resets every nested object before parsing,
 * so the application configuration can call it again on the same instance to refresh it. The
 * static Encode works directly on XML nodes, converting stored values between encrypted and plain
 * form. Both paths rely on IsEncrypted, a Base64 length test, to decide which values to convert,
 * and decryption failures are recorded in Errors as empty values rather than exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Security;

namespace Silver.Configuration
{
    /// <summary>
    /// A solution of the application (SilverApplication/Solutions/Solution). Its connection strings and
    /// translations database are kept encrypted under the key HashCode(ID) and read in plain text.
    /// </summary>
    public class SilverSolutionConfiguration
    {
        #region Private fields

        private string applicationDirectory = "";
        private string name = "";
        private string id = "";
        private string version = "";
        private string silverThemeName = "";
        private bool active = false;
        private string businessControllersConfigurationFile = "";
        private string silverTranslationsIdentifier = "";
        private string silverTranslationsDatabase = "";
        private SilverUserManagement solutionUserManagement = new SilverUserManagement();
        private SilverSolutionDomains domains = new SilverSolutionDomains();
        private SilverSolutionUpdateSettings updateSettings = new SilverSolutionUpdateSettings();
        private Errors errors = new Errors();

        #endregion

        #region Constructors

        /// <summary>
        /// Only the directory is set; every other setting keeps its empty or false default.
        /// </summary>
        public SilverSolutionConfiguration(string rootDirectory)
        {
            applicationDirectory = rootDirectory;
        }

        public SilverSolutionConfiguration(XmlNode nodSolution, string rootDirectory) : this(rootDirectory)
        {
            Read(nodSolution);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the solution node (again) into this configuration
        /// </summary>
        internal void Read(XmlNode nodSolution)
        {
            // Fresh nested objects and a cleared error list keep a repeated Read from adding
            // domains or errors to those of an earlier read.
            solutionUserManagement = new SilverUserManagement();
            domains = new SilverSolutionDomains();
            updateSettings = new SilverSolutionUpdateSettings();
            errors.Clear();
            // The name is read before any decryption, so a decryption error message can name the
            // solution.
            name = ConfigurationXml.Attribute(nodSolution, "name");
            id = ConfigurationXml.Attribute(nodSolution, "id");
            version = ConfigurationXml.Attribute(nodSolution, "version");
            silverThemeName = ConfigurationXml.Attribute(nodSolution, "silverTheme");
            active = ConfigurationXml.Attribute(nodSolution, "active") == "true";
            // These two settings come from child elements rather than attributes.
            businessControllersConfigurationFile = ConfigurationXml.Element(nodSolution, "SilverBusinessControllerConfigurationFile");
            silverTranslationsIdentifier = ConfigurationXml.Element(nodSolution, "SilverTranslationsIdentifier");

            // The key depends on the id, so the id must be read first. Values stored under one id
            // cannot be decrypted once the id changes.
            IDecryptor decryptor = new Decryptor(SecurityUtils.HashCode(id));
            silverTranslationsDatabase = Decrypt(decryptor, ConfigurationXml.Element(nodSolution, "SilverTranslationsDatabase"));

            XmlNode nodUserManagement = nodSolution.SelectSingleNode("SilverUserManagement");
            if (nodUserManagement != null)
            {
                solutionUserManagement = new SilverUserManagement(nodUserManagement);
            }
            foreach (XmlNode nodDomain in nodSolution.SelectNodes("Domains/OleDBDomains/OleDBDomain"))
            {
                SilverSolutionDomainOleDB domain = new SilverSolutionDomainOleDB(nodDomain);
                // The domain is built with the stored value. Its connection string is then
                // replaced by the plain text, or by an empty string if decryption fails.
                domain.ConnectionString = Decrypt(decryptor, domain.ConnectionString);
                domains.OleDB.Add(domain);
            }
            foreach (XmlNode nodDomain in nodSolution.SelectNodes("Domains/ODataDomains/ODataDomain"))
            {
                // Only the exact type text ExactOnline selects the subclass. Any other type, or
                // none, gives a plain OData domain.
                domains.OData.Add(ConfigurationXml.Attribute(nodDomain, "type") == "ExactOnline" ? new SilverSolutionDomainExactOnline(nodDomain) : new SilverSolutionDomainOData(nodDomain));
            }
            XmlNode nodUpdateSettings = nodSolution.SelectSingleNode("UpdateSettings");
            if (nodUpdateSettings != null)
            {
                updateSettings = new SilverSolutionUpdateSettings(nodUpdateSettings);
            }
        }

        public XmlNode CreateNode(XmlDocument document)
        {
            XmlElement nodSolution = document.CreateElement("Solution");
            nodSolution.SetAttribute("name", name);
            nodSolution.SetAttribute("id", id);
            nodSolution.SetAttribute("version", version);
            // The theme and translations identifier are written only when non-empty. The other
            // values are always written, even when empty.
            if (silverThemeName.Length > 0)
            {
                nodSolution.SetAttribute("silverTheme", silverThemeName);
            }
            nodSolution.SetAttribute("active", active ? "true" : "false");
            ConfigurationXml.AppendElement(nodSolution, "SilverBusinessControllerConfigurationFile", businessControllersConfigurationFile);
            if (silverTranslationsIdentifier.Length > 0)
            {
                ConfigurationXml.AppendElement(nodSolution, "SilverTranslationsIdentifier", silverTranslationsIdentifier);
            }
            // Writes the value as held in memory, which after Read is the decrypted text.
            ConfigurationXml.AppendElement(nodSolution, "SilverTranslationsDatabase", silverTranslationsDatabase);
            nodSolution.AppendChild(solutionUserManagement.CreateNode(document));

            // The Domains, OleDBDomains and ODataDomains elements are created even when the lists
            // are empty. Domain nodes are appended in list order, and OData entries go through the
            // virtual CreateNode, so Exact Online domains add their own attributes.
            XmlNode nodDomains = ConfigurationXml.AppendElement(nodSolution, "Domains", "");
            XmlNode nodOleDBDomains = ConfigurationXml.AppendElement(nodDomains, "OleDBDomains", "");
            domains.OleDB.ForEach(p => nodOleDBDomains.AppendChild(p.CreateNode(document)));
            XmlNode nodODataDomains = ConfigurationXml.AppendElement(nodDomains, "ODataDomains", "");
            domains.OData.ForEach(p => nodODataDomains.AppendChild(p.CreateNode(document)));

            nodSolution.AppendChild(updateSettings.CreateNode(document));
            return nodSolution;
        }

        /// <summary>
        /// Refreshes only the theme name from the given document. The last Solution entry with this
        /// name wins, and with no match the theme is unchanged.
        /// </summary>
        public void ReloadTheme(XmlDocument applicationDocument)
        {
            foreach (XmlNode nodSolution in applicationDocument.SelectNodes("SilverApplication/Solutions/Solution"))
            {
                if (ConfigurationXml.Attribute(nodSolution, "name") == name)
                {
                    silverThemeName = ConfigurationXml.Attribute(nodSolution, "silverTheme");
                }
            }
        }

        /// <summary>
        /// Encrypts (or decrypts) the connection strings and the translations database of a solution node
        /// that are not yet so; true when the node changed
        /// </summary>
        internal static bool Encode(XmlNode nodSolution, bool encode)
        {
            // Uses the node's own id attribute, giving the same key that Read derives for this
            // solution.
            string key = SecurityUtils.HashCode(ConfigurationXml.Attribute(nodSolution, "id"));
            bool changed = false;
            // The XPath union selects the SilverTranslationsDatabase element and each
            // connectionString attribute. InnerText reads and writes either kind of node.
            foreach (XmlNode nodValue in nodSolution.SelectNodes("SilverTranslationsDatabase|Domains/OleDBDomains/OleDBDomain/@connectionString"))
            {
                string value = nodValue.InnerText;
                // Empty values are skipped. A value is converted only when its state differs from
                // the target, so with encode true only values not already encrypted are encrypted,
                // and a second run changes nothing.
                if (value.Length > 0 && IsEncrypted(value) != encode)
                {
                    nodValue.InnerText = encode ? new Encryptor(key).Encrypt(value) : new Decryptor(key).Decrypt(value);
                    changed = true;
                }
            }
            return changed;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string SilverThemeName
        {
            get { return silverThemeName; }
            set { silverThemeName = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public string BusinessControllersConfigurationFile
        {
            get { return businessControllersConfigurationFile; }
            set { businessControllersConfigurationFile = value; }
        }

        public string SilverTranslationsIdentifier
        {
            get { return silverTranslationsIdentifier; }
            set { silverTranslationsIdentifier = value; }
        }

        public string SilverTranslationsDatabase
        {
            get { return silverTranslationsDatabase; }
            set { silverTranslationsDatabase = value; }
        }

        /// <summary>
        /// Returns the same value as SilverTranslationsDatabase, under a connection-string name.
        /// </summary>
        public string SilverTranslationsOleDBConnectionString
        {
            get { return silverTranslationsDatabase; }
        }

        public string SilverTranslationsOleDBType
        {
            // Returns the SQL Server type constant whenever a translations database is set, and an
            // empty string otherwise.
            get { return silverTranslationsDatabase.Length > 0 ? OLEDBTYPES.MSSQLSERVER : ""; }
        }

        public SilverUserManagement SolutionUserManagement
        {
            get { return solutionUserManagement; }
        }

        /// <summary>
        /// Set from outside, by the application configuration when it loads a solution. It stays
        /// null for solutions created directly.
        /// </summary>
        public SilverUserManagement ApplicationUserManagement { get; set; }

        public SilverSolutionDomains Domains
        {
            get { return domains; }
        }

        public SilverSolutionUpdateSettings UpdateSettings
        {
            get { return updateSettings; }
        }

        public bool HasCustomTheme
        {
            // The comparison is invariant-culture and case-insensitive: a solution named Sales
            // with theme SALES has a custom theme.
            get { return silverThemeName.Equals(name, StringComparison.InvariantCultureIgnoreCase); }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        public string ApplicationDirectory
        {
            get { return applicationDirectory; }
        }

        #endregion

        #region Private helpers

        private string Decrypt(IDecryptor decryptor, string value)
        {
            try
            {
                // Values that do not look encrypted pass through unchanged, so plain text in the
                // file is accepted as is.
                return IsEncrypted(value) ? decryptor.Decrypt(value) : value;
            }
            catch (CryptographicException)
            {
                // The message names only the solution, not which value failed.
                errors.Add(new Error(string.Format("Can not decrypt the settings of solution '{0}'", name)));
                return "";
            }
        }

        private static bool IsEncrypted(string value)
        {
            try
            {
                // Any valid Base64 that decodes to 32 bytes or more counts as encrypted. A value
                // containing ';' fails to decode and counts as plain. A 24-character Base64 value
                // decodes to only 18 bytes and also counts as plain.
                return Convert.FromBase64String(value).Length >= 32;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// What a template update of a solution refreshes (UpdateSettings)
    /// </summary>
    public class SilverSolutionUpdateSettings
    {
        private bool exportTemplates = false;
        private bool printTemplates = false;
        private bool startPage = false;

        public SilverSolutionUpdateSettings()
        {
        }

        /// <summary>
        /// Each flag is true only for the exact text true; anything else reads as false.
        /// </summary>
        public SilverSolutionUpdateSettings(XmlNode nodUpdateSettings)
        {
            exportTemplates = ConfigurationXml.Attribute(nodUpdateSettings, "exportTemplates") == "true";
            printTemplates = ConfigurationXml.Attribute(nodUpdateSettings, "printTemplates") == "true";
            startPage = ConfigurationXml.Attribute(nodUpdateSettings, "startPage") == "true";
        }

        public XmlNode CreateNode(XmlDocument document)
        {
            XmlElement nodUpdateSettings = document.CreateElement("UpdateSettings");
            // All three flags are always written, so a round trip turns missing attributes into
            // explicit false.
            nodUpdateSettings.SetAttribute("exportTemplates", exportTemplates ? "true" : "false");
            nodUpdateSettings.SetAttribute("printTemplates", printTemplates ? "true" : "false");
            nodUpdateSettings.SetAttribute("startPage", startPage ? "true" : "false");
            return nodUpdateSettings;
        }

        public bool ExportTemplates
        {
            get { return exportTemplates; }
        }

        public bool PrintTemplates
        {
            get { return printTemplates; }
        }

        public bool StartPage
        {
            get { return startPage; }
        }
    }
}
