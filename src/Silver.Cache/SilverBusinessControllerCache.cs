using System.Collections.Generic;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Resources;
using Silver.Security;

namespace Silver.Cache
{
    /// <summary>
    /// The business controllers of a solution: their configurations, read once from the solution's
    /// configuration document
    /// </summary>
    public class SilverBusinessControllerCache
    {
        private Dictionary<string, object> configurations = new Dictionary<string, object>();

        public SilverBusinessControllerCache(string physicalApplicationPath)
        {
        }

        /// <summary>
        /// A business controller of the configuration over the solution's databases; null when the
        /// configuration has no such controller
        /// </summary>
        public SilverBusinessController Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, BusinessEntityProperties securityProperties,
            SilverTranslationsCache translationsCache, SilverSolutionConfiguration solutionConfiguration, AccessControllerCache accessControllerCache, SilverUserSession user, string listName)
        {
            object configuration;
            if (!configurations.TryGetValue(controllerName, out configuration))
            {
                configuration = SilverBusinessEntityListConfiguration.Load(configurationDocument, controllerName);
                if (configuration == null)
                {
                    return null;
                }
                configurations[controllerName] = configuration;
            }
            return new SilverBusinessController((SilverBusinessEntityListConfiguration)configuration, new BusinessObjects(solutionConfiguration.Domains.OleDB));
        }

        public Dictionary<string, object> Configurations
        {
            get { return configurations; }
        }
    }
}
