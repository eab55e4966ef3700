/*
 * Builds and holds the application-wide state: the application configuration, the access
 * controller cache and facade, report definitions read from disk, and the loaded solutions. The
 * constructor first checks for configuration errors. It then sets up the caches, loads the report
 * definitions and each configured solution through LoadSolution, and registers the shared
 * documents with the business rules manager. InitiateInstance is the static entry point that tears
 * down the solutions of a previous instance and replaces the static Instance. The Synchronize and
 * Reload methods later add, remove or rebuild single solutions by name, keeping the name-keyed
 * caches in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Xml;
using Newtonsoft.Json;
using Silver.BusinessControllers;
using Silver.Cache;
using Silver.Core;
using Silver.Configuration;
using Silver.Models;
using Silver.Models.Dashboard.Grid;
using Silver.Models.Actions;
using Silver.Models.EditModel;
using Silver.Resources;
using Silver.Rules;
using Silver.Security;

namespace Silver.Application
{
    [Serializable]
    public class SilverApplication
    {
        private static readonly string SILVERDISPATCHER_WEBSERVICE_URL = "https://dispatcher.example/Dispatcher";
        private static readonly string SILVERDISPATCHER_WEBSERVICE_ENDPOINT = "/services/SilverWebService.svc/Operate";

        private SilverApplicationConfiguration configuration;
        /// <summary>
        /// Collects configuration and report-definition load failures; LoadReportDefinitions
        /// appends here instead of throwing.
        /// </summary>
        private Errors errors = new Errors();

        private AccessControllerCache accessControllerCache;
        private AccessControllerNewFacade accessControllerNewFacade;

        private SilverSolutions solutions = new SilverSolutions();

        /// <summary>
        /// ReloadReportDefinition treats TemplateID as the key and replaces matching entries, while
        /// LoadReportDefinitions appends without checking for duplicates.
        /// </summary>
        private List<ReportDefinitions> reportDefinitionsList = new List<ReportDefinitions>();
        private WebServiceSessions webServiceSessions = WebServiceSessions.Instance;
        private SilverUserAccessTokenCache userAccessTokenCache = new SilverUserAccessTokenCache();
        /// <summary>
        /// Becomes true only after GetDynamicWebserviceURL has completed a request and parsed the
        /// response.
        /// </summary>
        private bool dispatcherUsed = false;

        /// <summary>
        /// Assigned at the end of every constructor run, including when configuration errors skip
        /// the setup; the static CreateBusinessController reads it.
        /// </summary>
        public static SilverApplication Instance { get; set; }


        /// <summary>
        /// SetAppReload passes the fixed string "AppReload" to subscribers; with no subscribers the
        /// call does nothing.
        /// </summary>
        public static event Action<string> OnAppReload;
        public static void SetAppReload()
        {
            if (OnAppReload != null)
                OnAppReload("AppReload");
        }

        public SilverApplication(SilverApplicationConfiguration config, string basePath)
        {
            this.configuration = config;
            // Any configuration error skips all setup. accessControllerCache stays null and no
            // solutions or report definitions load, yet the object still becomes Instance.
            if (config.Errors.Count > 0)
            {
                config.Errors.ForEach(e =>
                {
                    this.errors.Add(new Error("ApplicationConfiguration contains an error (" + e.Message + ")"));
                });
                SendMailToSilverSupport("Error loading ApplicationConfiguration", config.Errors);
            }
            else
            {
                // Resolved once here and passed to every LoadSolution call in this constructor.
                ConfigurationStore configurationStore = DetermineConfigurationStore();
                configuration.EncodeInstanceData(true);
                if (configuration.UseDynamicWebserviceURL)
                {
                    // A WebException during this lookup is caught inside GetDynamicWebserviceURL
                    // and construction continues; other exceptions propagate out of the
                    // constructor.
                    GetDynamicWebserviceURL();
                }
                this.accessControllerCache = new AccessControllerCache(config, basePath);
                // The facade wraps the cache created just before it, and LoadSolution hands the
                // facade to each solution, so both must exist before any solution loads.
                this.accessControllerNewFacade = new AccessControllerNewFacade(this.accessControllerCache, config.ApplicationDocument, basePath);
                CacheManager.InitAllCache();

                LoadReportDefinitions();

                // A solution with configuration or construction errors is not added to solutions.
                // Exceptions are caught inside LoadSolution, so one failing solution does not stop
                // this loop.
                foreach (SilverSolutionConfiguration solutionConfiguration in configuration.Solutions)
                {
                    LoadSolution(solutionConfiguration, configurationStore);
                }
                // Set up businessRulesManager
                var businessRulesManager = SilverBusinessRulesManager.Instance;
                businessRulesManager.AddApplicationDocument(config.ApplicationDocument);
                businessRulesManager.AddAccessControllerCache(this.accessControllerCache);
            }
            SilverApplication.Instance = this;
        }


        /// <summary>
        /// Loads each configured solution whose name is not yet among the loaded solutions;
        /// solutions that are already loaded are left untouched, even if their configuration
        /// changed.
        /// </summary>
        public void SynchronizeSolutions()
        {
            ConfigurationStore configurationStore = DetermineConfigurationStore();

            foreach (SilverSolutionConfiguration solutionConfiguration in configuration.Solutions)
            {
                if (solutions.Find(p => p.Configuration.Name == solutionConfiguration.Name) == null)
                {
                    LoadSolution(solutionConfiguration, configurationStore);
                }
            }
            foreach (SilverSolution solution in solutions)
            {
                if (configuration.Solutions.Find(p => p.Name == solution.Configuration.Name) == null)
                {
                }
            }
        }

        /// <summary>
        /// Brings one solution in line with the configuration. A configured solution that is not
        /// loaded gets loaded. A solution that is loaded but no longer configured has its caches,
        /// controller configurations and business rules cleared and is removed. A configured
        /// solution that is already loaded is left as it is.
        /// </summary>
        public void SynchronizeSolution(string solutionName, string physicalApplicationPath)
        {
            SilverSolutionConfiguration solutionConfiguration = configuration.Solutions.Find(p => p.Name == solutionName);
            if (solutionConfiguration != null)
            {
                if (solutions.Find(p => p.Configuration.Name == solutionName) == null)
                {
                    LoadSolution(solutionConfiguration, this.DetermineConfigurationStore());
                }
            }
            else
            {
                SilverSolution solution = solutions.Find(p => p.Configuration.Name == solutionName);
                if (solution != null)
                {
                    // The caches are cleared while the solution is still in the list, because its
                    // ConfigurationManager is reached through it.
                    CacheManager.RemoveAllCache(solutionName);
                    if (solution.ConfigurationManager.ControllerCache.Configurations != null)
                    {
                        solution.ConfigurationManager.ControllerCache.Configurations.Clear();
                    }
                    CacheManager.RemoveAllCache(solutionName);
                    SilverBusinessRulesCache.Instance.RemoveAll(solutionName);
                    solutions.RemoveAll(p => p.Configuration.Name == solutionName);
                }
            }
        }

        /// <summary>
        /// Unlike SynchronizeSolution, this always rebuilds a configured solution: it clears the
        /// caches, drops the solution from the list, refreshes its configuration entry and loads it
        /// again. Names that are not in the configuration are ignored.
        /// </summary>
        public void ReloadSolution(string solutionName, string physicalApplicationPath)
        {
            ConfigurationStore configurationStore = DetermineConfigurationStore();
            SilverSolutionConfiguration solutionConfiguration = configuration.Solutions.Find(p => p.Name == solutionName);
            if (solutionConfiguration != null)
            {
                foreach (SilverSolution solution in solutions)
                {
                    if (solution.Configuration.Name == solutionName)
                    {
                        CacheManager.RemoveAllCache(solutionName);
                        if (solution.ConfigurationManager.ControllerCache.Configurations != null)
                        {
                            solution.ConfigurationManager.ControllerCache.Configurations.Clear();
                        }
                        CacheManager.RemoveAllCache(solutionName);
                        SilverBusinessRulesCache.Instance.RemoveAll(solutionName);
                    }
                }
                // Removal happens after the loop, because removing items inside a foreach over the
                // same list would invalidate its enumerator.
                solutions.RemoveAll(p => p.Configuration.Name == solutionName);
                // The configuration entry is refreshed between removal and loading; LoadSolution
                // then receives the entry object looked up at the start of this method.
                configuration.SynchronizeSolution(solutionName);
                LoadSolution(solutionConfiguration, configurationStore);
            }
        }

        /// <summary>
        /// Does nothing when the definitions file no longer exists on disk. Otherwise it replaces
        /// every entry with the same TemplateID by the given object and resets the
        /// ReportInstanceManager of each solution built on that template.
        /// </summary>
        public void ReloadReportDefinition(ReportDefinitions reportDefinitions)
        {
            if (System.IO.File.Exists(reportDefinitions.FileName))
            {
                if (reportDefinitionsList.Find(p => p.TemplateID == reportDefinitions.TemplateID) != null)
                {
                    reportDefinitionsList.RemoveAll(p => p.TemplateID == reportDefinitions.TemplateID);
                }
                reportDefinitionsList.Add(reportDefinitions);

                foreach (var s in this.Solutions)
                {
                    if (s.ReportInstanceManager != null && s.ReportInstanceManager.ReportDefinitions.TemplateID == reportDefinitions.TemplateID)
                    {
                        // The manager is dropped rather than updated, so its instances built from
                        // the old definitions are no longer reachable through the solution.
                        s.ReportInstanceManager = null;
                    }
                }
            }
        }


        public SilverSolutions Solutions { get => solutions; set => solutions = value; }

        public List<ReportDefinitions> ReportDefinitionsList { get => reportDefinitionsList; }

        public SilverApplicationConfiguration Configuration { get => configuration; set => configuration = value; }

        /// <summary>
        /// Returns null for an empty or non-GUID InstanceID. For example, "abc" fails TryParse and
        /// gives null. InstanceID itself must be non-null.
        /// </summary>
        public Guid? InstanceID
        {
            get
            {
                if (this.configuration.InstanceID.Length > 0)
                {
                    Guid id;
                    if (Guid.TryParse(this.configuration.InstanceID, out id))
                        return id;
                }
                return null;
            }
        }

        public bool DispatcherUsed => this.dispatcherUsed;

        public Errors Errors { get => errors; set => errors = value; }

        public AccessControllerCache AccessControllerCache { get => accessControllerCache; set => accessControllerCache = value; }

        private AccessControllerNewFacade AccessControllerNewFacade { get => accessControllerNewFacade; set => accessControllerNewFacade = value; }

        public SilverUserAccessTokenCache UserAccessTokenCache => userAccessTokenCache;

        public WebServiceSessions WebServiceSessions => webServiceSessions;

        ConfigurationStore DetermineConfigurationStore()
        {
            // Defaults to XmlDocument. Only a ConfigStore whose string form equals "session" in
            // any letter case, such as "Session", selects the Session store.
            ConfigurationStore configurationStore = ConfigurationStore.XmlDocument;
            if (GlobalConfiguration.Instance.ConfigStore != null)
                if (GlobalConfiguration.Instance.ConfigStore.ToString().ToLower() == "session")
                    configurationStore = ConfigurationStore.Session;

            return configurationStore;
        }

        /// <summary>
        /// Posts a fixed Messenger/Request XML document to the dispatcher service and reads the
        /// serviceURL attribute of the returned Response element. When that URL differs from the
        /// stored one, it is written to the configuration and to the dynamicWebserviceURL attribute
        /// of the application document, creating the attribute if it is absent, and the
        /// configuration is saved. Returns true on success; a WebException gives false and leaves
        /// the configuration unchanged.
        /// </summary>
        private bool GetDynamicWebserviceURL()
        {
            bool result = false;
            try
            {
                XmlDocument requestDoc = new XmlDocument();
                String requestMessage = "<?xml version='1.0' encoding='UTF-8'?><Messenger><Request frameworkVersion=\"\" portalVersion=\"\" /></Messenger>";
                requestDoc.LoadXml(requestMessage);
                XmlNode request = requestDoc.DocumentElement.SelectSingleNode("Request");
                request.Attributes["frameworkVersion"].Value = "201850";
                request.Attributes["portalVersion"].Value = "3147";
                String data = SILVERDISPATCHER_WEBSERVICE_URL + SILVERDISPATCHER_WEBSERVICE_ENDPOINT;
                WebClient client = new WebClient();
                client.Headers.Add("Content-Type", "application/xml; charset=utf-8");
                String responseMessage = client.UploadString(data, "POST", requestDoc.OuterXml);
                XmlDocument responseDoc = new XmlDocument();
                responseDoc.LoadXml(responseMessage);
                XmlNode response = responseDoc.DocumentElement.SelectSingleNode("Response");
                // A missing Response element or serviceURL attribute throws a
                // NullReferenceException, which the WebException handler below does not catch.
                string url = response.Attributes["serviceURL"].Value;
                DateTime? expirationDate = null;
                XmlAttribute expirationDateAttribute = response.Attributes["expirationDate"];
                if (expirationDateAttribute != null)
                {
                    DateTime expDate;
                    if (DateTime.TryParse(expirationDateAttribute.Value, out expDate))
                        expirationDate = expDate;
                }
                // Comparing first means the configuration is saved only when the dispatcher
                // returns a different URL.
                if (configuration.DynamicWebserviceURL != url)
                {
                    configuration.DynamicWebserviceURL = url;
                    XmlAttribute attr = configuration.ApplicationDocument.DocumentElement.Attributes["dynamicWebserviceURL"];
                    if (attr == null)
                    {
                        attr = configuration.ApplicationDocument.CreateAttribute("dynamicWebserviceURL");
                        configuration.ApplicationDocument.DocumentElement.Attributes.Append(attr);
                    }
                    attr.Value = url;
                    configuration.SaveConfiguration();
                }
                dispatcherUsed = true;
                result = true;
            }
            catch (WebException)
            {

            }
            return result;
        }

        /// <summary>
        /// Builds an HTML body from the given name and the errors: each message is HTML-encoded and
        /// followed by &lt;br&gt;, so that markup in error text cannot alter the body.
        /// </summary>
        private void SendMailToSilverSupport(string solutionName, Errors errors)
        {
            string subject = "Solution configuration error detected";
            string body = "Reading the solution configuration (" + System.Net.WebUtility.HtmlEncode(solutionName) + ") gives the following message:<br>";
            foreach (Error error in errors)
            {
                body = body + System.Net.WebUtility.HtmlEncode(error.Message) + "<br>";
            }

            SendMailToSilverSupport(subject, body);
        }

        private void SendMailToSilverSupport(string subject, string body)
        {
            try
            {

                NetworkCredential loginInfo = new NetworkCredential("alerts@sender.example", "<smtp-password>");
                SmtpClient smtpClient = new SmtpClient("smtp.live.com", 587);
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = loginInfo;
                MailMessage msg = new MailMessage("support@vendor.example", "support@vendor.example", subject, body);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Loads one solution in stages. Configuration errors stop it before construction. A
        /// constructed solution that reports errors is logged and reported but not added. Otherwise
        /// the configuration manager, optional license data and resources load, and later errors
        /// are reported while the solution is still added. In both branches the solution is then
        /// registered with the business rules manager under its name. Every exception is caught,
        /// written to the console and reported, so callers never see it.
        /// </summary>
        private void LoadSolution(SilverSolutionConfiguration solutionConfiguration, ConfigurationStore store)
        {
            Console.WriteLine("Loading SilverSolution " + solutionConfiguration.Name);
            if (solutionConfiguration.Errors.Count > 0)
            {
                SendMailToSilverSupport(String.Format("Error loading solution [{0}]", solutionConfiguration.Name), solutionConfiguration.Errors);
            }
            else
            {
                try
                {
                    Console.WriteLine("Initiating SilverSolution " + solutionConfiguration.Name);

                    SilverSolution solution = new SilverSolution(solutionConfiguration);
                    string logMsg;
                    if (solution.Errors.Count > 0)
                    {
                        solution.Errors.LogErrors();
                        SendMailToSilverSupport(String.Format("Error instantiating solution [{0}]", solutionConfiguration.Name), solution.Errors);
                    }
                    else
                    {
                        logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " ConfigurationManager";
                        Console.WriteLine(logMsg);
                        // Access controller settings are applied only when the configuration
                        // manager reports a successful load.
                        if (solution.ConfigurationManager.Load(store, solution.Configuration.BusinessControllersConfigurationFile))
                            solution.LoadAccessControllerSettings(this.accessControllerNewFacade);
                        // License data loads only when the application uses a local user database;
                        // its file name is derived from the solution's business controllers
                        // configuration file.
                        if(configuration.LocalUserDatabase)
                        {
                            logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " LicenseManagere";
                            Console.WriteLine(logMsg);
                            solution.LicenseManager.Load(GlobalConfiguration.Instance.PhysicalApplicationPath, solution.LicenseManager.Filename(solution.Configuration.BusinessControllersConfigurationFile));
                        }
                        logMsg = "SilverSolution  " + solutionConfiguration.Name + " LoadResources";
                        Console.WriteLine(logMsg);
                        solution.ResourceManager.LoadResources(GlobalConfiguration.Instance.PhysicalApplicationPath);
                        // Configuration manager errors are merged into the solution's own errors,
                        // so a single report covers both.
                        if (solution.ConfigurationManager.Errors.Count > 0)
                        {
                            solution.Errors.AddRange(solution.ConfigurationManager.Errors);
                            solution.Errors.LogErrors();
                        }

                        if (solution.Errors.Count > 0)
                        {
                            SendMailToSilverSupport(String.Format("Error loading SilverSolution [{0}]", (solution.Configuration.Name)), solution.Errors);
                        }

                        // Added even when errors were reported just above, so a partly loaded
                        // solution stays available.
                        solutions.Add(solution);
                    }

                    // Set up businessRulesManager
                    logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " ruleManager";
                    Console.WriteLine(logMsg);
                    var businessRulesManager = SilverBusinessRulesManager.Instance;
                    logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " AddTranslationCache";
                    Console.WriteLine(logMsg);
                    businessRulesManager.AddTranslationCache(solution.Configuration.Name, solution.TranslationsCache);
                    logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " AddConfigurationDocument";
                    Console.WriteLine(logMsg);
                    businessRulesManager.AddConfigurationDocument(solution.Configuration.Name, solution.ConfigurationManager.ConfigurationFile);
                    logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " AddSolutionConfig";
                    Console.WriteLine(logMsg);
                    businessRulesManager.AddSolutionConfig(solution.Configuration);
                    logMsg = "Loading SilverSolution  " + solutionConfiguration.Name + " AddBusinessControllerCache";
                    Console.WriteLine(logMsg);
                    businessRulesManager.AddBusinessControllerCache(solution.Configuration.Name, solution.ConfigurationManager.ControllerCache);

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    SendMailToSilverSupport(String.Format("Error loading Solution [{0}]", System.Net.WebUtility.HtmlEncode(solutionConfiguration.Name)), System.Net.WebUtility.HtmlEncode(ex.Message));
                }
            }
        }


        /// <summary>
        /// Reads every *.xml file in Xml/ReportDefinitions under the physical application path.
        /// Files whose root element is not ReportDefinitions are skipped silently. Files that fail
        /// to load are recorded in errors without stopping the loop, and a missing directory loads
        /// nothing.
        /// </summary>
        private void LoadReportDefinitions()
        {
            string reportDefinitionsPath = System.IO.Path.Combine(GlobalConfiguration.Instance.PhysicalApplicationPath, "Xml", "ReportDefinitions");
            if (System.IO.Directory.Exists(reportDefinitionsPath))
                foreach (string file in Directory.EnumerateFiles(reportDefinitionsPath, "*.xml"))
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(file);
                        if (doc.DocumentElement.Name == "ReportDefinitions")
                        {
                            var reportDefinitions = new ReportDefinitions(doc, file);
                            reportDefinitionsList.Add(reportDefinitions);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.errors.Add(new Error("Error loading report definitions: " + ex.Message));
                    }
                }
        }

        /// <summary>
        /// Finds the solution named by the user's CurrentSolution in the current Instance and asks
        /// its controller cache for the named controller, passing the solution configuration,
        /// translations, application document, access controller cache and the user's security
        /// properties. Returns null when no loaded solution has that name. Instance must already be
        /// set.
        /// </summary>
        public static SilverBusinessController CreateBusinessController(string controllerName, SilverUserSession user, string listName = null)
        {
            SilverSolution silverSolution = SilverApplication.Instance.Solutions.Where(x => x.Configuration.Name == user.CurrentSolution).FirstOrDefault();
            if (silverSolution != null)
            {
                SilverBusinessController controller = silverSolution.ConfigurationManager.ControllerCache.Controller(controllerName, silverSolution.ConfigurationManager.ConfigurationFile, SilverApplication.Instance.Configuration.ApplicationDocument, user.GetSecurityProperties(), silverSolution.TranslationsCache, silverSolution.Configuration, SilverApplication.Instance.AccessControllerCache, user, listName);
                return controller;
            }
            else
                return null;
        }

        /// <summary>
        /// Rebuilds the application from the configuration at basePath, which defaults to the app
        /// domain base directory. If an instance already exists, the caches of each of its
        /// solutions are cleared first and the solution is passed to SynchronizeSolution, which
        /// removes it only when its name is no longer configured. Each solution of the new instance
        /// is then synchronized again. Exceptions are rethrown unchanged.
        /// </summary>
        public static void InitiateInstance(string basePath = null)
        {
            if (basePath == null)
            {
                basePath = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (SilverApplication.Instance != null)
            {
                foreach (SilverSolution oldSolution in SilverApplication.Instance?.Solutions)
                {
                    CacheManager.RemoveAllCache(oldSolution.Configuration.Name);
                    SilverApplication.Instance.SynchronizeSolution(oldSolution.Configuration.Name, basePath);
                }
            }

            try
            {
                SilverApplicationConfiguration applicationConfiguration = new SilverApplicationConfiguration(basePath == null ? AppDomain.CurrentDomain.BaseDirectory : basePath);
                // GlobalConfiguration is replaced before the constructor runs, because
                // LoadReportDefinitions and LoadSolution read PhysicalApplicationPath from it.
                GlobalConfiguration.Instance = new GlobalConfiguration() { PhysicalApplicationPath = basePath, PhysicalPath = basePath };
                SilverApplication.Instance = new SilverApplication(applicationConfiguration, basePath);
                foreach (SilverSolution solution in SilverApplication.Instance.Solutions)
                {
                    SilverApplication.Instance.SynchronizeSolution(solution.Configuration.Name, solution.Configuration.ApplicationDirectory);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// SilverSolution uses these settings to deserialize building configurations; the property
        /// is null until something assigns it.
        /// </summary>
        public static JsonSerializerSettings JsonSettings { get; set; }
    }
}
