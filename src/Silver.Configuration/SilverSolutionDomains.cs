/*
 * Plain holders for a solution's data domains: one list of OLE DB databases and one of OData
 * services. Each entry is read from its XML element and can write itself back as a new element.
 * Exact Online entries extend the OData type and override CreateNode to add a type marker and
 * their own attributes. The solution reader uses that type attribute to recreate the subclass.
 * Values are copied as text, with no parsing or checking in these classes.
 */
using System.Collections.Generic;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// The data domains of a solution (Domains)
    /// </summary>
    public class SilverSolutionDomains
    {
        /// <summary>
        /// The lists are created once and exposed directly, so callers add and remove entries
        /// through the getters.
        /// </summary>
        private List<SilverSolutionDomainOleDB> oleDB = new List<SilverSolutionDomainOleDB>();
        private List<SilverSolutionDomainOData> oData = new List<SilverSolutionDomainOData>();

        public List<SilverSolutionDomainOleDB> OleDB
        {
            get { return oleDB; }
        }

        public List<SilverSolutionDomainOData> OData
        {
            get { return oData; }
        }
    }

    /// <summary>
    /// An OLE DB database of a solution (Domains/OleDBDomains/OleDBDomain)
    /// </summary>
    public class SilverSolutionDomainOleDB
    {
        private string identifier = "";
        private string oleDBType = "";
        private string connectionString = "";

        public SilverSolutionDomainOleDB()
        {
        }

        public SilverSolutionDomainOleDB(XmlNode nodDomain)
        {
            identifier = ConfigurationXml.Attribute(nodDomain, "identifier");
            oleDBType = ConfigurationXml.Attribute(nodDomain, "oleDBType");
            // Stored as found in the attribute, which may be encrypted text. The solution reader
            // replaces it with the decrypted value after construction.
            connectionString = ConfigurationXml.Attribute(nodDomain, "connectionString");
        }

        public XmlNode CreateNode(XmlDocument document)
        {
            XmlElement nodDomain = document.CreateElement("OleDBDomain");
            nodDomain.SetAttribute("identifier", identifier);
            nodDomain.SetAttribute("oleDBType", oleDBType);
            // All three attributes are always written, including empty ones.
            nodDomain.SetAttribute("connectionString", connectionString);
            return nodDomain;
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public string OleDBType
        {
            get { return oleDBType; }
            set { oleDBType = value; }
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
    }

    /// <summary>
    /// An OData service of a solution (Domains/ODataDomains/ODataDomain)
    /// </summary>
    public class SilverSolutionDomainOData
    {
        private string identifier = "";

        public SilverSolutionDomainOData()
        {
        }

        public SilverSolutionDomainOData(XmlNode nodDomain)
        {
            identifier = ConfigurationXml.Attribute(nodDomain, "identifier");
        }

        /// <summary>
        /// Virtual, so a list typed as the base class still writes subclasses with their extra
        /// attributes.
        /// </summary>
        public virtual XmlNode CreateNode(XmlDocument document)
        {
            XmlElement nodDomain = document.CreateElement("ODataDomain");
            nodDomain.SetAttribute("identifier", identifier);
            return nodDomain;
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }
    }

    /// <summary>
    /// An Exact Online division of a solution (ODataDomain type="ExactOnline"); the base URL is kept encrypted
    /// </summary>
    public class SilverSolutionDomainExactOnline : SilverSolutionDomainOData
    {
        private string baseURL = "";
        private string division = "";

        public SilverSolutionDomainExactOnline()
        {
        }

        public SilverSolutionDomainExactOnline(XmlNode nodDomain) : base(nodDomain)
        {
            baseURL = ConfigurationXml.Attribute(nodDomain, "baseURL");
            division = ConfigurationXml.Attribute(nodDomain, "division");
        }

        public override XmlNode CreateNode(XmlDocument document)
        {
            // The cast holds because the base method creates an XmlElement. The override then adds
            // its attributes to that same element.
            XmlElement nodDomain = (XmlElement)base.CreateNode(document);
            // Writing the type marker lets a later read pick this subclass again instead of the
            // plain OData type.
            nodDomain.SetAttribute("type", "ExactOnline");
            nodDomain.SetAttribute("baseURL", baseURL);
            nodDomain.SetAttribute("division", division);
            return nodDomain;
        }

        public string BaseURL
        {
            get { return baseURL; }
            set { baseURL = value; }
        }

        public string Division
        {
            get { return division; }
            set { division = value; }
        }
    }
}
