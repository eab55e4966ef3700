/*
 * Collects, in one shared object, what the solutions' business rules run with: one application
 * document and one access controller cache, and per solution a translations cache, a configuration
 * document, a configuration and a business controller cache. Each Add method only stores its
 * argument. The application-wide ones replace the earlier value, and the per-solution ones key a
 * dictionary by solution name, so a second add for the same name replaces the first. Nothing here
 * reads the stored values back.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.Cache;
using Silver.Configuration;
using Silver.Resources;

namespace Silver.Rules
{
    /// <summary>
    /// What the business rules of the solutions run with: the application document, the central store,
    /// and each solution's configuration, translations and business controllers
    /// </summary>
    public class SilverBusinessRulesManager
    {
        /// <summary>
        /// Built by the static initializer the first time the class is used; Instance always
        /// returns this object.
        /// </summary>
        private static readonly SilverBusinessRulesManager instance = new SilverBusinessRulesManager();

        private XmlDocument applicationDocument;
        private AccessControllerCache accessControllerCache;
        private Dictionary<string, SilverTranslationsCache> translationCaches = new Dictionary<string, SilverTranslationsCache>();
        private Dictionary<string, XmlDocument> configurationDocuments = new Dictionary<string, XmlDocument>();
        private Dictionary<string, SilverSolutionConfiguration> solutionConfigurations = new Dictionary<string, SilverSolutionConfiguration>();
        private Dictionary<string, SilverBusinessControllerCache> businessControllerCaches = new Dictionary<string, SilverBusinessControllerCache>();

        public static SilverBusinessRulesManager Instance
        {
            get { return instance; }
        }

        public void AddApplicationDocument(XmlDocument applicationDocument)
        {
            this.applicationDocument = applicationDocument;
        }

        public void AddAccessControllerCache(AccessControllerCache accessControllerCache)
        {
            this.accessControllerCache = accessControllerCache;
        }

        public void AddTranslationCache(string solutionName, SilverTranslationsCache translationsCache)
        {
            translationCaches[solutionName] = translationsCache;
        }

        public void AddConfigurationDocument(string solutionName, XmlDocument configurationDocument)
        {
            configurationDocuments[solutionName] = configurationDocument;
        }

        public void AddSolutionConfig(SilverSolutionConfiguration solutionConfiguration)
        {
            // Keyed by the configuration's own Name rather than a separate argument, so it lines
            // up with the other dictionaries only when that Name matches the solutionName passed
            // to them.
            solutionConfigurations[solutionConfiguration.Name] = solutionConfiguration;
        }

        public void AddBusinessControllerCache(string solutionName, SilverBusinessControllerCache controllerCache)
        {
            businessControllerCaches[solutionName] = controllerCache;
        }
    }
}
