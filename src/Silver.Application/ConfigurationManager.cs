/*
 * Loads a solution's XML configuration from the application's Xml folder and prunes legacy
 * ExactOnline declarations together with the business entities, wrappers, controllers and upload
 * actions that depend on them. After pruning it reads the solution settings and creates the
 * caches. Load records the store and file name, and ReLoad reuses that name, so ReLoad reports an
 * error when no file name has been set. Exceptions are caught and appended to Errors, so callers
 * check the returned boolean and Errors rather than handling throws. The pruned document stays in
 * memory and can be saved back to the path it came from.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using Silver.Core;
using Silver.Cache;
using Silver.Security;
using Silver.Configuration;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using System.Linq;

namespace Silver.Application
{
    public class ConfigurationManager
    {
        // local data members
        private string businessControllerConfigurationFile = "";
        /// <summary>
        /// Holds the parsed configuration after pruning; SaveConfiguration writes this tree, so the
        /// ExactOnline removals become permanent on disk once saved.
        /// </summary>
        private XmlDocument configurationDocument         = new XmlDocument();
        private SilverBusinessControllerCache controllerCache = null;
        private ConfigurationStore configurationStore         = default(ConfigurationStore);
        /// <summary>
        /// Errors accumulate across Load, ReLoad and pruning; nothing in this class clears them.
        /// </summary>
        private Errors errors                                 = new Errors();
        private AccessControllerNewFacade accessControllerFacade = null;
        private SilverSolutionSettings globalSolutionSettings = null;
        /// <summary>
        /// The limit is only exposed through ExternalBusinessEntitySecurityMax; this class never
        /// compares the count against it.
        /// </summary>
        private readonly int externalBusinessEntitySecurityMax = 10;
        /// <summary>
        /// Stays 0 until CountExternalBusinessEntitySecurity runs, which Load does only for the
        /// FILE store.
        /// </summary>
        private int externalBusinessEntitySecurityCount = 0;

        public ConfigurationManager()
        {
        }

        public ConfigurationManager(AccessControllerNewFacade accessControllerFacade)
        {
            this.accessControllerFacade = accessControllerFacade;
        }

        // methods
        public bool Load(ConfigurationStore configurationStore, string businessControllerConfigurationFile)
        {
            // Recorded before the try, so ConfigurationPath and ReLoad use this file name even
            // when loading then fails.
            this.configurationStore = configurationStore;
            this.businessControllerConfigurationFile = businessControllerConfigurationFile;
            bool loaded = true;

            try
            {
                configurationDocument.Load(Path.Combine(GlobalConfiguration.Instance.PhysicalApplicationPath, "Xml", businessControllerConfigurationFile));
                // Pruning runs before settings and caches are built, so every later step sees the
                // tree without ExactOnline nodes.
                IgnoreLegacyExactOnlineConfiguration();

                // If the SolutionName element is missing, the null result throws, and the catch
                // turns that into an Error and a false return.
                string solutionName = configurationDocument.DocumentElement.SelectSingleNode("//SolutionSettings/SolutionName").InnerText;
                // Only Load creates the controller cache; ReLoad keeps the existing instance.
                controllerCache = new SilverBusinessControllerCache(GlobalConfiguration.Instance.PhysicalApplicationPath);
                CacheManager.CreateAllCache(solutionName);

                // Unlike the descendant search for SolutionName, this path only matches a
                // SolutionSettings element that is a direct child of the root.
                globalSolutionSettings = new SilverSolutionSettings(configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings"));
                if (configurationStore == ConfigurationStore.FILE)
                {
                    // count the business entities that are secured for external users
                    this.CountExternalBusinessEntitySecurity();
                }
            }
            catch (Exception e)
            {
                // Fields set before the failing step keep their new values, so a failed load can
                // leave the document or settings partly updated.
                loaded = false;
                errors.Add(new Error(e.Message));
            }
            return loaded;
        }

        public bool ReLoad()
        {
            bool loaded = true;
            // The file name starts empty, so this branch is only taken after Load stored a
            // non-empty name.
            if (businessControllerConfigurationFile.Length > 0)
            {
                try
                {
                    configurationDocument.Load(Path.Combine(GlobalConfiguration.Instance.PhysicalApplicationPath, "Xml", businessControllerConfigurationFile));
                    IgnoreLegacyExactOnlineConfiguration();

                    string solutionName = configurationDocument.DocumentElement.SelectSingleNode("//SolutionSettings/SolutionName").InnerText;
                    CacheManager.CreateAllCache(solutionName);

                    globalSolutionSettings = new SilverSolutionSettings(configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings"));
                }
                catch (Exception e)
                {
                    loaded = false;
                    errors.Add(new Error(e.Message));
                }
            }
            else
            {
                loaded = false;
                errors.Add(new Error("ConfigurationManager.ReLoad(): Solution was not loaded before."));
            }

            return loaded;
        }

        public void SaveConfiguration()
        {
            // Writes to the same Xml-folder path that Load read from, replacing the file with the
            // in-memory tree.
            configurationDocument.Save(this.ConfigurationPath);
        }

        public SilverDataFormatter GetDataFormatter()
        {
            // Date and time formats come from Settings, which is null until a load reaches the
            // settings step, so calling this earlier throws.
            SilverDataFormatter myFormatter = new SilverDataFormatter();

            myFormatter.SilverSolutionDateFormat = Settings.SilverSolutionDateFormat;
            myFormatter.SilverSolutionDateTimeFormat = Settings.SilverSolutionDateTimeFormat;
            myFormatter.SilverSolutionTimeFormat = Settings.SilverSolutionTimeFormat;
            myFormatter.SilverSolutionFloatFormat = "0,0.00";

            return myFormatter;
        }

        public int CountExternalBusinessEntitySecurity()
        {
            // Counts matching Security elements, not entities: an entity with two Security
            // children that both allow external users adds 2.
            XmlNodeList securityNodeList = configurationDocument.DocumentElement.SelectNodes("BusinessEntities/BusinessEntity/Security[@allowExternalUser='true']");
            this.externalBusinessEntitySecurityCount = securityNodeList.Count;

            return this.externalBusinessEntitySecurityCount;
        }

        //properties
        public XmlDocument ConfigurationFile
        {
            get { return this.configurationDocument; }
            set { configurationDocument = value; }
        }

        public SilverBusinessControllerCache ControllerCache
        {
            get { return controllerCache; }
            set { controllerCache = value; }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        public ConfigurationStore ConfigurationStore { get => configurationStore; set => configurationStore = value; }
        public SilverSolutionSettings Settings
        {
            get { return this.globalSolutionSettings; }
            set { this.globalSolutionSettings = value; }
        }

        public string ConfigurationFilename
        {
            get { return businessControllerConfigurationFile; }
        }

		public string ConfigurationPath
		{
			// For a file name "app.xml" this gives PhysicalApplicationPath\Xml\app.xml.
			get { return Path.Combine(GlobalConfiguration.Instance.PhysicalApplicationPath, "Xml", this.businessControllerConfigurationFile); }
		}

        public int ExternalBusinessEntitySecurityMax
        {
            get { return externalBusinessEntitySecurityMax; }
        }

        public int ExternalBusinessEntitySecurityCount
        {
            get { return externalBusinessEntitySecurityCount; }
        }

        private void IgnoreLegacyExactOnlineConfiguration()
        {
            var root = configurationDocument.DocumentElement;
            // Returns early when the document has no root element.
            if (root == null)
            {
                return;
            }

            // Remove legacy ExactOnline BaseEntity declarations.
            foreach (XmlNode baseEntityNode in root.SelectNodes("BaseEntities/BaseEntity[@domain='ExactOnline']").Cast<XmlNode>().ToArray())
            {
                baseEntityNode.ParentNode.RemoveChild(baseEntityNode);
            }

            // Ordinal comparison, so names match only with identical case.
            var removedBusinessEntityNames = new HashSet<string>(StringComparer.Ordinal);

            // Strip BusinessEntity nodes that inherit from ExactOnline BaseEntities.
            foreach (XmlNode businessEntityNode in root.SelectNodes("BusinessEntities/BusinessEntity").Cast<XmlNode>().ToArray())
            {
                bool referencesExactOnlineBaseEntity = false;
                // The loop only records whether any child BaseEntity with the ExactOnline domain
                // exists.
                foreach (XmlNode reference in businessEntityNode.SelectNodes("BaseEntity[@domain='ExactOnline']"))
                {
                    referencesExactOnlineBaseEntity = true;
                }

                if (referencesExactOnlineBaseEntity)
                {
                    // An unnamed entity is still removed, but no name is recorded, so no wrapper
                    // can be matched to it.
                    var businessEntityName = businessEntityNode.Attributes?["name"]?.Value;
                    if (!string.IsNullOrEmpty(businessEntityName))
                    {
                        removedBusinessEntityNames.Add(businessEntityName);
                    }

                    businessEntityNode.ParentNode.RemoveChild(businessEntityNode);
                }
            }

            var removedSilverBusinessEntityNames = new HashSet<string>(StringComparer.Ordinal);

            // Remove Silver wrappers that point to the removed BusinessEntity configs.
            foreach (XmlNode silverBusinessEntityNode in root.SelectNodes("SilverBusinessEntities/SilverBusinessEntity").Cast<XmlNode>().ToArray())
            {
                // A missing attribute becomes an empty string, which never matches because empty
                // names are never added to the set.
                var mappedBusinessEntityName = silverBusinessEntityNode.Attributes?["businessEntityName"]?.Value ?? "";
                if (removedBusinessEntityNames.Contains(mappedBusinessEntityName))
                {
                    var silverBusinessEntityName = silverBusinessEntityNode.Attributes?["name"]?.Value;
                    if (!string.IsNullOrEmpty(silverBusinessEntityName))
                    {
                        removedSilverBusinessEntityNames.Add(silverBusinessEntityName);
                    }

                    silverBusinessEntityNode.ParentNode.RemoveChild(silverBusinessEntityNode);
                }
            }

            // Remove controllers that attach to the removed Silver wrappers.
            foreach (XmlNode controllerNode in root.SelectNodes("BusinessControllers/BusinessController").Cast<XmlNode>().ToArray())
            {
                bool referencesRemovedSilverWrapper = false;
                foreach (XmlNode silverEntityReference in controllerNode.SelectNodes("SilverBusinessEntities/SilverBusinessEntity"))
                {
                    if (removedSilverBusinessEntityNames.Contains(silverEntityReference.Attributes?["name"]?.Value ?? ""))
                    {
                        referencesRemovedSilverWrapper = true;
                    }
                }

                if (referencesRemovedSilverWrapper)
                {
                    // Each removed controller logs an Error even though Load still returns true,
                    // so Errors can be non-empty after a successful load.
                    errors.Add(new Error("Skipped legacy ExactOnline controller " + controllerNode.Attributes?["name"]?.Value));
                    controllerNode.ParentNode.RemoveChild(controllerNode);
                }
            }

            // Remove the ExactOnline BusinessObject declarations.
            foreach (XmlNode businessObjectNode in root.SelectNodes("BusinessObjects/BusinessObject[@domain='ExactOnline']").Cast<XmlNode>().ToArray())
            {
                businessObjectNode.ParentNode.RemoveChild(businessObjectNode);
            }

            // Remove configured upload actions that dispatched to the ExactOnline component.
            foreach (XmlNode uploadActionNode in root.SelectNodes("//UploadAction[ExactOnline]").Cast<XmlNode>().ToArray())
            {
                uploadActionNode.ParentNode.RemoveChild(uploadActionNode);
            }
        }


        /// <summary>
        /// Decrypts with a key derived from source when source is non-empty, then encrypts with a
        /// key derived from target; an empty str is returned unchanged. The decryptor is created in
        /// both cases but is only used when source is non-empty.
        /// </summary>
        private string Recrypt(string str, string target, string source)
        {
            string result = str;
            if (str.Length > 0)
            {
                IDecryptor decryptor = new Decryptor(this.GenerateKey(source, 1));
                IEncryptor encryptor = new Encryptor(this.GenerateKey(target, 1));

                if (source.Length > 0)
                    result = decryptor.Decrypt(result);
                result = encryptor.Encrypt(result);
            }
            return result;
        }

        /// <summary>
        /// Hashes the seed iterations times with SecurityUtils.HashCode, so iterations 1 gives one
        /// hash; an empty seed skips hashing entirely.
        /// </summary>
        private string GenerateKey(string seed, int iterations)
        {
            string key = "";

            if (seed.Length > 0)
            {
                key = seed;

                for (int i = 0; i < iterations; i++ )
                    key = SecurityUtils.HashCode(key);
            }
            return key;
        }
    }
}
