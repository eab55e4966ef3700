/*
 * Gives access to a separate central configuration and database. The configuration comes from one
 * XML file under the base path, and every controller handed out reads and writes through a single
 * OLE DB domain named Central. Each controller name's configuration is looked up once and then
 * reused.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.Cache
{
    /// <summary>
    /// The central configuration (Xml/AccessController.xml) and the central database that
    /// SilverApplication.xml names (SilverApplication/AccessController/@connectionString)
    /// </summary>
    public class AccessControllerCache
    {
        public const string CentralIdentifier = "Central";

        private XmlDocument configurationDocument = new XmlDocument();
        private BusinessObjects businessObjects;
        private Dictionary<string, SilverBusinessEntityListConfiguration> configurations = new Dictionary<string, SilverBusinessEntityListConfiguration>();

        public AccessControllerCache(SilverApplicationConfiguration applicationConfiguration, string basePath)
        {
            configurationDocument.Load(Path.Combine(basePath, "Xml", "AccessController.xml"));
            SilverSolutionDomainOleDB central = new SilverSolutionDomainOleDB();
            central.Identifier = CentralIdentifier;
            // Throws when the application document lacks this attribute, because SelectSingleNode
            // then returns null.
            central.ConnectionString = applicationConfiguration.ApplicationDocument.SelectSingleNode("SilverApplication/AccessController/@connectionString").Value;
            businessObjects = new BusinessObjects(new List<SilverSolutionDomainOleDB>() { central });
        }

        /// <summary>
        /// A controller of the central configuration
        /// </summary>
        internal SilverBusinessController Controller(string controllerName)
        {
            SilverBusinessEntityListConfiguration configuration;
            if (!configurations.TryGetValue(controllerName, out configuration))
            {
                // The name must exist in AccessController.xml. Otherwise Load gives null, that
                // null is cached, and building the controller from it throws.
                configuration = SilverBusinessEntityListConfiguration.Load(configurationDocument, controllerName);
                configurations[controllerName] = configuration;
            }
            // Each call returns a new controller, and all of them share the one BusinessObjects.
            return new SilverBusinessController(configuration, businessObjects);
        }
    }
}
