using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// Resolves names in a solution's configuration
    /// </summary>
    public interface IConfigurationEnricher
    {
        BusinessEntityConfiguration GetBusinessEntity(string businessEntityName);

        BasementCallConfiguration GetBasementCall(string method);
    }

    /// <summary>
    /// Resolves business entities (BusinessEntities/BusinessEntity) and basement calls
    /// (BasementCalls/BasementCall) in a solution's configuration document
    /// </summary>
    public class ConfigurationEnricher : IConfigurationEnricher
    {
        private XmlDocument configurationDocument;

        public ConfigurationEnricher(string solutionName, XmlDocument configurationDocument)
        {
            this.configurationDocument = configurationDocument;
        }

        public BusinessEntityConfiguration GetBusinessEntity(string businessEntityName)
        {
            XmlNode nodBusinessEntity = Find("BusinessEntities/BusinessEntity", "name", businessEntityName);
            return nodBusinessEntity == null ? null : new BusinessEntityConfiguration(nodBusinessEntity);
        }

        public BasementCallConfiguration GetBasementCall(string method)
        {
            return Find("BasementCalls/BasementCall", "method", method) == null ? null : new BasementCallConfiguration();
        }

        private XmlNode Find(string path, string attributeName, string value)
        {
            foreach (XmlNode node in configurationDocument.DocumentElement.SelectNodes(path))
            {
                if (ConfigurationXml.Attribute(node, attributeName) == value)
                {
                    return node;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A business entity of a solution's configuration and its security
    /// </summary>
    public class BusinessEntityConfiguration
    {
        private string name = "";
        private BusinessEntitySecurity security = null;

        public BusinessEntityConfiguration(XmlNode nodBusinessEntity)
        {
            name = ConfigurationXml.Attribute(nodBusinessEntity, "name");
            security = nodBusinessEntity.SelectSingleNode("Security") == null ? null : new BusinessEntitySecurity();
        }

        public string Name
        {
            get { return name; }
        }

        public BusinessEntitySecurity Security
        {
            get { return security; }
        }
    }

    /// <summary>
    /// The security of a business entity (BusinessEntity/Security)
    /// </summary>
    public class BusinessEntitySecurity
    {
    }

    /// <summary>
    /// A configured basement call (BasementCalls/BasementCall)
    /// </summary>
    public class BasementCallConfiguration
    {
    }

    /// <summary>
    /// The security of reports (Security): the business entity whose security applies, or a basement call
    /// </summary>
    public class SecurityConfiguration
    {
        private string businessEntitySecurity = "";

        public SecurityConfiguration()
        {
            Method = "";
            Domain = "";
            Identifier = "";
        }

        public SecurityConfiguration(XmlNode nodSecurity)
        {
            businessEntitySecurity = ConfigurationXml.Attribute(nodSecurity, "businessEntitySecurity");
            Method = ConfigurationXml.Attribute(nodSecurity, "method");
            Domain = ConfigurationXml.Attribute(nodSecurity, "domain");
            Identifier = ConfigurationXml.Attribute(nodSecurity, "identifier");
        }

        /// <summary>
        /// Resolves the basement call of the method
        /// </summary>
        public void EnrichConfiguration(IConfigurationEnricher configurationEnricher)
        {
            BasementCall = configurationEnricher == null ? null : configurationEnricher.GetBasementCall(Method);
        }

        public string Method { get; set; }

        public string Domain { get; set; }

        public string Identifier { get; set; }

        public string BusinessEntitySecurity
        {
            get { return businessEntitySecurity; }
        }

        public BasementCallConfiguration BasementCall { get; private set; }
    }
}
