/*
 * Holds one loaded solution: its configuration, a translations cache, the configuration, license
 * and resource managers, access controller settings and an optional report instance manager.
 * SilverApplication creates it and then loads the managers and access controller settings in turn.
 * The building configuration is read lazily from a JSON file next to the configuration file.
 * Change trackers are attached to the deserialized models, and the result is enriched from the
 * solution's configuration document and cached until ReloadBuildingConfiguration clears it.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Silver.BusinessControllers;
using Silver.Configuration;
using Silver.Core;
using Silver.Models;
using Silver.Models.Actions;
using Silver.Models.Dashboard.Grid;
using Silver.Models.EditModel;
using Silver.Resources;
using Silver.Rules;
using Silver.Security;

namespace Silver.Application
{
    [Serializable]
    public class SilverSolution
    {
        private SilverSolutionConfiguration configuration;

        private SilverTranslationsCache translationsCache;
        private ConfigurationManager configurationManager = new ConfigurationManager();
        private SilverLicenseManager silverLicenseManager = new SilverLicenseManager();
        private SilverResourceManager silverResourceManager = new SilverResourceManager();
        /// <summary>
        /// Null until something assigns it; SilverApplication sets it back to null when this
        /// solution's report definitions are reloaded.
        /// </summary>
        private ReportInstanceManager reportInstanceManager = null;
        private Errors errors = new Errors();
        private string applicationPath = "";

        public SilverSolution(SilverSolutionConfiguration configuration)
        {
            Configuration = configuration;
            // The translations cache is built from the OLE DB connection settings of the
            // configuration passed in.
            translationsCache = new SilverTranslationsCache(configuration.SilverTranslationsOleDBConnectionString, configuration.SilverTranslationsOleDBType);
        }

        /// <summary>
        /// Replaces any earlier access controller settings with a new instance loaded from the
        /// configuration manager's settings, so ConfigurationManager must have loaded first.
        /// </summary>
        public void LoadAccessControllerSettings(AccessControllerNewFacade accessControllerNewFacade)
        {
            AccessControllers = new SolutionAccessControllers();
            AccessControllers.LoadSettings(accessControllerNewFacade, configurationManager.Settings);
        }


        public ConfigurationManager ConfigurationManager { get => configurationManager; set => configurationManager = value; }

        public SolutionAccessControllers AccessControllers { get; set; }

        public SilverSolutionConfiguration Configuration { get => configuration; set => configuration = value; }

        public SilverLicenseManager LicenseManager { get => silverLicenseManager; set => silverLicenseManager = value; }

        public SilverResourceManager ResourceManager { get => silverResourceManager; set => silverResourceManager = value; }

        public ReportInstanceManager ReportInstanceManager { get => reportInstanceManager; set => reportInstanceManager = value; }

        public Errors Errors => errors;

        public string ApplicationPath { get => applicationPath; set => applicationPath = value; }

        public SilverTranslationsCache TranslationsCache { get => translationsCache; set => translationsCache = value; }
       
        #region Building
        private BuildingConfiguration buildingConfiguration = null;
        /// <summary>
        /// Every read goes through LoadBuildingFromJson, which does work only while the cached
        /// value is null.
        /// </summary>
        public BuildingConfiguration BuildingConfiguration => LoadBuildingFromJson();

        /// <summary>
        /// Clears the cache and loads again at once, so the next read returns the fresh
        /// configuration without a further file read.
        /// </summary>
        public void ReloadBuildingConfiguration()
        {
            this.buildingConfiguration = null;
            this.LoadBuildingFromJson();
        }

        private BuildingConfiguration LoadBuildingFromJson()
        {
            if (buildingConfiguration == null)
            {
                // The JSON path is the configuration path with ".xml" replaced, so Solution.xml
                // becomes Solution.json. Replace changes every ".xml" in the path, not only the
                // extension.
                var filePath = Path.Combine(configurationManager.ConfigurationPath.Replace(".xml",".json"));
                if (!File.Exists(filePath))
                {
                    // A missing file is created empty, so the read below returns an empty string
                    // and the default branch runs.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        // if not exists, create one
                    }
                }

                string stringText = File.ReadAllText(filePath);

                if (stringText.Length > 0)
                {
                    // Deserialized with the shared SilverApplication.JsonSettings.
                    SolutionConfigurations solConfigs = JsonConvert.DeserializeObject<SolutionConfigurations>(stringText, SilverApplication.JsonSettings);

                    
                    foreach (IAction action in solConfigs.Actions)
                    {
                        // Each deserialized action, grid layout, custom styling and card gets its
                        // own new ChangeTracker.
                        action.AttachTracker(new ChangeTracker(), true);
                    }

                    foreach (GridLayoutModel gl in solConfigs.BusinessEntityGridLayouts)
                    {
                        gl.AttachTracker(new ChangeTracker(), true);
                    }
                    foreach (GridLayoutModel gl in solConfigs.UserDashboardLayouts)
                    {
                        gl.AttachTracker(new ChangeTracker(), true);
                    }

                    foreach (CustomStylingModel gl in solConfigs.CustomStylings)
                    {
                        gl.AttachTracker(new ChangeTracker(), true);
                    }

                    foreach (BeCard gl in solConfigs.BusinessEntityCards)
                    {
                        gl.AttachTracker(new ChangeTracker(), true);
                    }

                    buildingConfiguration = new BuildingConfiguration(solConfigs.Building);
                }
                else
                {
                    // An empty file produces a default building configuration that carries the
                    // solution's name and version.
                    SolutionConfigurations solConfigs = new SolutionConfigurations();
                    solConfigs.Building.Name = configuration.Name;
                    solConfigs.Building.Version = configuration.Version;
                    buildingConfiguration = new BuildingConfiguration(solConfigs.Building);
                }

                // Enrichment runs in both branches, against this solution's configuration
                // document.
                var configurationEnricher = new ConfigurationEnricher(configuration.Name, configurationManager.ConfigurationFile);
                buildingConfiguration.EnrichConfiguration(configurationEnricher);
                
            }
            return buildingConfiguration;
        }
        #endregion
    }
}
