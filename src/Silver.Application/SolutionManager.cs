/*
 * Manages solutions on one server. It creates a solution from a template listed in Templates.xml,
 * updates a solution from its template, and renames, deletes, unpacks and user-matches solutions.
 * It does this by editing the XML files under the root directory, copying template and portal
 * files, scripting SQL Server databases, and updating the central business entities reached
 * through the controller factory. Failures collect in the shared errors list, while creation and
 * deletion also write timestamped text logs through LogLine and renaming writes a trace file.
 * Database scripts are split on GO lines, and failing batches are retried in later passes, so
 * batches that depend on objects created further on can still complete. Connection strings and
 * translation databases stored in configuration are encrypted with keys hashed from solution IDs
 * by Recrypt and GenerateKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.OleDb;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;

namespace Silver.Application
{
    /// <summary>
    /// SolutionManager
    /// </summary>
    public class SolutionManager
    {
        /// <summary>
        /// In-memory application state: configured and loaded solutions, default database server
        /// and prefix, and themes. Methods read defaults from it and synchronize it after changing
        /// files on disk. CreateNewSolution locks on it while it rewrites SilverApplication.xml.
        /// </summary>
        private SilverApplication silverApplication = null;
        /// <summary>
        /// Central access layer passed to every controller factory that ControllerFactory builds.
        /// It also supplies the session type and partner ID that DeleteSolution checks, and it
        /// records deployments and links users when matching.
        /// </summary>
        private AccessControllerNewFacade accessControllerFacade = null;

        /// <summary>
        /// SolutionManager
        /// </summary>
        /// <param name="silverApplication"></param>
        /// <param name="accessControllerFacade"></param>
        /// <param name="rootDirectory"></param>
        public SolutionManager(SilverApplication silverApplication, AccessControllerNewFacade accessControllerFacade, string rootDirectory)
        {
            this.silverApplication = silverApplication;
            this.accessControllerFacade = accessControllerFacade;
            this.rootDirectory = rootDirectory;
        }

        /// <summary>
        /// Base directory of the installation. Every path built in this class hangs off it: Xml
        /// (configuration, logs, ReportDefinitions, per-solution folders), Templates, Portal/css,
        /// Portal/Solutions and Upload. Nothing here checks that it exists.
        /// </summary>
        private string rootDirectory = null;

        /// <summary>
        /// SolutionManager constructor, used for console application
        /// </summary>
        /// <param name="silverApplication"></param>
        /// <param name="accessControllerFacade"></param>
        /// <param name="rootDirectory"></param>
        /// <param name="translation"></param>
        public SolutionManager(SilverApplication silverApplication, AccessControllerNewFacade accessControllerFacade, string rootDirectory, Silver.Core.Interfaces.ITranslation translation)
            : this(silverApplication, accessControllerFacade, rootDirectory)
        {
            this.translation = translation;
        }

        /// <summary>
        /// Stays null unless the four-argument constructor supplies it. GetTranslation then returns
        /// the text unchanged.
        /// </summary>
        private Silver.Core.Interfaces.ITranslation translation = null;

        /// <summary>
        /// CreateNewSolution
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="solutionID"></param>
        /// <param name="partnerID"></param>
        /// <param name="templateName"></param>
        /// <param name="requiredDomainInfo"></param>
        /// <param name="internalUserName"></param>
        /// <param name="active"></param>
        /// <returns></returns>
        public bool CreateNewSolution(string solutionName, string solutionID, string partnerID, string templateName, string requiredDomainInfo, string internalUserName, bool active)
        {
            // Both names become file and folder names below, so a name with path separators or
            // invalid characters is refused before any file is touched. This failure adds an
            // error, while the template-not-found exit further down only writes to the deployment
            // log.
            if (!IsValidSolutionName(solutionName) || !IsValidSolutionName(templateName))
            {
                this.errors.Add(new Error("CreateNewSolution: Solution or template name is not a valid name."));
                return false;
            }
            string deployLogDir = Path.Combine(rootDirectory, "Xml", "Deploy");
            // One log file per solution name and minute. Two deployments of the same name started
            // in the same minute append to the same file.
            string deployLogFile = Path.Combine(deployLogDir, solutionName + "_" + DateTime.Now.ToString("yyyyMMddhhmm") + ".txt");
            // The header flag writes a "Log started" line first. LogLine creates the Deploy folder
            // and the file on first use, so no setup is needed here.
            LogLine(deployLogDir, deployLogFile, true, "Deployment Started", false);
            // createOK collects the prevalidation checks and decides whether anything is created.
            // succeeded is the return value, and only a failed prevalidation or a database that
            // cannot be created turns it false.
            bool createOK = true;
            bool succeeded = true;

            XmlDocument templatesDoc = new XmlDocument();
            templatesDoc.Load(Path.Combine(rootDirectory, "Templates", "Templates.xml"));
            // Picks the first Template element whose name attribute equals templateName. Its child
            // elements (translations, access controllers, databases, template files, UX files)
            // drive every later step of the deployment.
            XmlNode templateNode = templatesDoc.SelectSingleNode("Templates/Template[@name='" + templateName + "']");
            // The settings wrapper is only built for a found node, so past the next check both
            // sourceSolution and templateNode are non-null.
            SilverTemplateConfiguration sourceSolution = templateNode != null ? new SilverTemplateConfiguration(templateNode) : null;
            if (sourceSolution != null)
                LogLine(deployLogDir, deployLogFile, false, "Template found for " + templateName, false);
            else
            {
                LogLine(deployLogDir, deployLogFile, false, "Template not found for " + templateName, false);
                LogLine(deployLogDir, deployLogFile, false, "Deployment Finished", true);
                // A missing template returns false with only log entries. Errors stays untouched
                // in this case, so callers that check Errors alone see no reason.
                return false;
            }
            // Everything after this point uses the upper-cased ID, including the seeds passed to
            // GenerateKey. For example, "abc" and "ABC" produce the same keys, the same settings
            // value and the same deployment record.
            solutionID = solutionID.ToUpper();
            // Both attributes are required on the Template element. sourceSolutionID seeds the key
            // that decrypts the template's translation database in Recrypt. templateID is written
            // into the solution settings and the deployment record.
            string sourceSolutionID = templateNode.Attributes["sourceSolutionID"].Value;
            string templateID = templateNode.Attributes["id"].Value;
            LogLine(deployLogDir, deployLogFile, false, "SolutionID set to " + solutionID, false);
            LogLine(deployLogDir, deployLogFile, false, "SourceSolutionID set to " + sourceSolutionID, false);
            LogLine(deployLogDir, deployLogFile, false, "TemplateID set to " + templateID, false);
            // source
            string sourceDir = Path.Combine(rootDirectory, "Templates", templateName);
            LogLine(deployLogDir, deployLogFile, false, "SourceDirectory set to " + sourceDir, false);
            // target
            string xmlDir = Path.Combine(rootDirectory, "Xml");
            // Report definitions share one folder for all solutions. Export and printing templates
            // get per-solution subfolders under Xml/<solution>, which DeleteSolution later removes
            // recursively and RenameSolution moves.
            string reportDefinitionDir = Path.Combine(rootDirectory, "Xml", "ReportDefinitions");
            string expTemplateDir = Path.Combine(rootDirectory, "Xml", solutionName, "ExportTemplates");
            string prnTemplateDir = Path.Combine(rootDirectory, "Xml", solutionName, "PrintingTemplates");
            // Portal/Solutions/<solution> receives the UX files copied later. RenameSolution moves
            // this same folder and DeleteSolution removes it.
            string UXFilesDir = Path.Combine(rootDirectory, "Portal", "Solutions", solutionName);
            LogLine(deployLogDir, deployLogFile, false, "XmlDirectory set to " + xmlDir, false);
            LogLine(deployLogDir, deployLogFile, false, "ReportsDirectory set to " + reportDefinitionDir, false);
            LogLine(deployLogDir, deployLogFile, false, "ExportsDirectory set to " + expTemplateDir, false);
            LogLine(deployLogDir, deployLogFile, false, "PrintsDirectory set to " + prnTemplateDir, false);
            LogLine(deployLogDir, deployLogFile, false, "UXFilesDirectory set to " + UXFilesDir, false);
            //Translation
            string translationIdentifier = "";
            string translationDomain = "";
            // Both translation settings are optional. An absent element leaves an empty string,
            // which Recrypt passes through unchanged, so the new solution then has no translation
            // database.
            XmlNode translationsIdentifierNode = templateNode.SelectSingleNode("TranslationsIdentifier");
            if (translationsIdentifierNode != null)
            {
                translationIdentifier = translationsIdentifierNode.InnerText;
                LogLine(deployLogDir, deployLogFile, false, "TranslationIdentifier found", false);
            }
            else
            {
                LogLine(deployLogDir, deployLogFile, false, "No TranslationIdentifier specified", false);
            }
            XmlNode translationDomainNode = templateNode.SelectSingleNode("TranslationsDatabase");
            if (translationDomainNode != null)
            {
                translationDomain = translationDomainNode.InnerText;
                LogLine(deployLogDir, deployLogFile, false, "TranslationDatabase found", false);
            }
            else
            {
                LogLine(deployLogDir, deployLogFile, false, "No TranslationDatabase specified", false);
            }

            // AccessController settings
            string internalBusinessController = "";
            string internalBusinessControllerLookupName = "";
            // Exactly one of the two default flags ends up true. The default attribute equal to
            // "External" makes the external controller the default, and any other value, including
            // "Internal", makes the internal one the default.
            bool internalBusinessControllerDefault = false;
            string externalBusinessController = "";
            string externalBusinessControllerLookupName = "";
            bool externalBusinessControllerDefault = false;

            // Once the AccessControllers element exists, all five attributes are required. The two
            // access controller entities are written at once, before the file and application
            // checks below, so they are stored even when prevalidation later fails.
            XmlNode accessControllerNode = templateNode.SelectSingleNode("AccessControllers");
            if (accessControllerNode != null)
            {
                internalBusinessController = accessControllerNode.Attributes["internalBusinessController"].Value;
                internalBusinessControllerLookupName = accessControllerNode.Attributes["internalBusinessControllerLookupName"].Value;
                externalBusinessController = accessControllerNode.Attributes["externalBusinessController"].Value;
                externalBusinessControllerLookupName = accessControllerNode.Attributes["externalBusinessControllerLookupName"].Value;
                if (accessControllerNode.Attributes["default"].Value == "External")
                {
                    externalBusinessControllerDefault = true;
                }
                else
                {
                    internalBusinessControllerDefault = true;
                }
                SilverAccessControllerController acc = ControllerFactory.SilverAccessControllerController;
                acc.UpdateEntity(solutionName, AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER, internalBusinessController, internalBusinessControllerLookupName, internalBusinessControllerDefault);
                acc.UpdateEntity(solutionName, AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER, externalBusinessController, externalBusinessControllerLookupName, externalBusinessControllerDefault);
            }

            // check xml files
            string solutionFileName = Path.Combine(xmlDir, solutionName + "_Solution.xml");
            // Each existing target file blocks creation, but the checks continue, so the log lists
            // every conflict rather than only the first. File.Copy further down relies on these
            // targets being absent.
            if (File.Exists(solutionFileName))
            {
                createOK = false;
                LogLine(deployLogDir, deployLogFile, false, "SolutionFile " + solutionFileName + " already exists", false);
            }
            else
                LogLine(deployLogDir, deployLogFile, false, "SolutionFile " + solutionFileName + " does not exist and can be used", false);
            string circlesFileName = Path.Combine(xmlDir, solutionName + "_Circles.xml");
            if (File.Exists(circlesFileName))
            {
                createOK = false;
                LogLine(deployLogDir, deployLogFile, false, "CirclesFile " + circlesFileName + " already exists", false);
            }
            else
                LogLine(deployLogDir, deployLogFile, false, "CirclesFile " + circlesFileName + " does not exist and can be used", false);
            // The license target name is always <solution>_Solution.lic, but a file is only copied
            // there when the template names a license file.
            string licenseFileName = Path.Combine(xmlDir, solutionName + "_Solution.lic");
            if (File.Exists(licenseFileName))
            {
                createOK = false;
                LogLine(deployLogDir, deployLogFile, false, "LicenseFile " + licenseFileName + " already exists", false);
            }
            else
                LogLine(deployLogDir, deployLogFile, false, "LicenseFile " + licenseFileName + " does not exist and can be used", false);

            // check SilverTheme
            bool templateIsLocalSolution = (silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == templateName; }) != null);
            string templateThemeName = "";
            string templateThemeStylesheetName = "";
            bool templateThemeNameAlreadyExists = false;
            // Template theme data is read from SilverThemes.xml in the template folder. Its root
            // is expected to be a single SilverTheme element carrying name and stylesheet
            // attributes.
            string templateThemesdatafileName = Path.Combine(sourceDir, "SilverThemes.xml");
            XmlDocument templateThemesdataDoc = null;
            if (File.Exists(templateThemesdatafileName))
            {
                templateThemesdataDoc = new XmlDocument();
                templateThemesdataDoc.Load(templateThemesdatafileName);
                XmlNode templateThemeNode = templateThemesdataDoc.SelectSingleNode("SilverTheme");
                if (templateThemeNode != null)
                {
                    // templatetheme exists
                    templateThemeName = templateThemeNode.Attributes["name"].Value;
                    templateThemeStylesheetName = templateThemeNode.Attributes["stylesheet"].Value;
                    // A theme named exactly like the template is the template's custom theme. That
                    // case replaces an existing theme of the same name later, while any other
                    // theme is only added when it is missing. Example: template Alpha with theme
                    // Alpha replaces the entry; theme Blue is added only if SilverThemes.xml has
                    // no Blue.
                    templateThemeNameAlreadyExists = (templateName == templateThemeName);
                    if (templateIsLocalSolution)
                    {
                        LogLine(deployLogDir, deployLogFile, false, "Specific SilverTheme configuration of template found but will not be merged into SilverThemes.", false);
                    }
                    else if (templateThemeNameAlreadyExists)
                    {
                        LogLine(deployLogDir, deployLogFile, false, "Custom SilverTheme configuration of template found and will be merged into SilverThemes.", false);
                    }
                    else
                    {
                        LogLine(deployLogDir, deployLogFile, false, "SilverTheme configuration of template will be merged into SilverThemes when new", false);
                    }
                }
            }
            else
            {
                LogLine(deployLogDir, deployLogFile, false, "SilverTheme configuration of template not found and can not be merged into SilverThemes.", false);
            }

            // check stylesheet
            string stylesheetSourceFileName = "";
            string stylesheetTargetFileName = "";
            // Stylesheet handling only starts when the theme names a stylesheet. Further down, a
            // copy happens only when both the source and target names are non-empty, so clearing
            // either one disables it.
            if (templateThemeStylesheetName.Length > 0)
            {
                stylesheetSourceFileName = Path.Combine(sourceDir, templateThemeStylesheetName);
                if (File.Exists(stylesheetSourceFileName))
                {
                    if (templateIsLocalSolution)
                    {
                        LogLine(deployLogDir, deployLogFile, false, "StylesheetFile " + templateThemeStylesheetName + " is of local template solution and will be ignored", false);
                        stylesheetTargetFileName = "";
                    }
                    else if (templateThemeNameAlreadyExists)
                    {
                        // stylesheet name already exists but will be overwritten
                        LogLine(deployLogDir, deployLogFile, false, "Custom StylesheetFile " + templateThemeStylesheetName + " already exists and will be overwritten", false);
                        // Only the custom-theme case gets a target in Portal/css. The copy step
                        // still skips it when a file of that name already exists there.
                        stylesheetTargetFileName = Path.Combine(rootDirectory, "Portal", "css", templateThemeStylesheetName);
                    }
                    else
                    {
                        LogLine(deployLogDir, deployLogFile, false, "StylesheetFile " + templateThemeStylesheetName + " already exists and will be ignored", false);
                        stylesheetTargetFileName = "";
                    }
                }
                else
                {
                    LogLine(deployLogDir, deployLogFile, false, "StylesheetFile " + templateThemeStylesheetName + " does not exist and can be used", false);
                    // Clearing the source name disables the copy step further down for a
                    // stylesheet the template does not contain.
                    stylesheetSourceFileName = "";
                }
            }

            // check report definitions file
            bool overwriteReportDefinitionFile = false;
            string reportDefinitionSourceFileName = "";
            string reportDefinitionTargetFileName = "";
            // ReportDefinitionsFile is a bare file name. It is looked up in the template folder
            // and written to the shared ReportDefinitions folder under the same name.
            if (sourceSolution.ReportDefinitionsFile.Length > 0)
            {
                reportDefinitionSourceFileName = Path.Combine(sourceDir, sourceSolution.ReportDefinitionsFile);
                reportDefinitionTargetFileName = Path.Combine(reportDefinitionDir, sourceSolution.ReportDefinitionsFile);
                if (File.Exists(reportDefinitionSourceFileName))
                {
                    if (templateIsLocalSolution)
                    {
                        LogLine(deployLogDir, deployLogFile, false, "ReportDefinitionsFile " + sourceSolution.ReportDefinitionsFile + " already exists but will be ignored", false);
                        // copy is not done
                    }
                    else
                    {
                        LogLine(deployLogDir, deployLogFile, false, "ReportDefinitionsFile " + sourceSolution.ReportDefinitionsFile + " already exists and will be overwritten", false);
                        // The flag only enables the later copy. That copy is skipped when a file
                        // of that name already exists in the ReportDefinitions folder.
                        overwriteReportDefinitionFile = true;
                        // copy is done later
                    }
                }
                else
                {
                    LogLine(deployLogDir, deployLogFile, false, "ReportDefinitionsFile " + sourceSolution.ReportDefinitionsFile + " does not exist and can be used", false);
                }
            }

            // check SilverApplication
            XmlDocument appDoc = new XmlDocument();
            // SilverApplication.xml holds one Solution element per configured solution. An
            // existing element with this name fails prevalidation just like an existing solution
            // file does.
            appDoc.Load(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
            XmlNode solutionsListNode = appDoc.SelectSingleNode("SilverApplication/Solutions");
            XmlNode solutionNode = solutionsListNode.SelectSingleNode("Solution[@name='" + solutionName + "']");
            if (solutionNode != null)
            {
                createOK = false;
                LogLine(deployLogDir, deployLogFile, false, "A Solution with this name already exists in the SilverApplication.xml", false);
            }

            // Before this point nothing on disk has changed except the deployment log and the
            // access controller entities, so a failed prevalidation leaves no files to clean up.
            if (createOK)
            {
                LogLine(deployLogDir, deployLogFile, false, "Prevalidation succeeded. The information supplied is valid.", false);

                // add Solution to SilverApplication

                SilverSolutionConfiguration solutionConfig = new SilverSolutionConfiguration(rootDirectory);
                solutionConfig.Name = solutionName;
                solutionConfig.ID = solutionID;
                solutionConfig.Version = "1.0";
                // Without a template theme, the solution falls back to the theme named
                // SilverSolutions.
                solutionConfig.SilverThemeName = (templateThemeName.Length > 0) ? templateThemeName : "SilverSolutions";
                solutionConfig.Active = active;
                solutionConfig.BusinessControllersConfigurationFile = solutionName + "_Solution.xml";
                solutionConfig.SilverTranslationsIdentifier = translationIdentifier;
                // Recrypt decrypts the template value with a key from the template's source
                // solution ID and re-encrypts it with a key from the new solution ID. An empty
                // translation database stays empty.
                solutionConfig.SilverTranslationsDatabase = Recrypt(translationDomain, solutionID, sourceSolutionID);
                solutionConfig.SolutionUserManagement.ExternalUserAccountDefaultDurationDays = 90;
                solutionConfig.ApplicationUserManagement = silverApplication.Configuration.SilverUserManagement;

                // add exact domain
                XmlNodeList domainNodes;

                // requiredDomainInfo is a semicolon-separated list: field 0 is the solution type,
                // field 1 the domain identifier, field 4 the division and field 5 the country
                // code. Fields 2 and 3 are not read here. An empty string skips the domain
                // entirely.
                if (requiredDomainInfo.Length > 0)
                {
                    string[] solutionInfo = requiredDomainInfo.Split(';');
                    string solutionType = solutionInfo[0];
                    string domainName = solutionInfo[1];
                    // Only this type adds an OData domain, and it needs at least six fields or the
                    // indexing throws. The country code picks the base address, and the first
                    // address assigned serves as the fallback for any code not listed.
                    if (solutionType == "ExactOnline")
                    {
                        string exactDivision = solutionInfo[4];
                        string exactCountry = solutionInfo[5];
                        string baseURL = "https://start.exactonline.nl";
                        if (exactCountry == "BE")
                            baseURL = "https://start.exactonline.be";
                        if (exactCountry == "FR")
                            baseURL = "https://start.exactonline.fr";
                        if (exactCountry == "DE")
                            baseURL = "https://start.exactonline.de";
                        if (exactCountry == "GB")
                            baseURL = "https://start.exactonline.co.uk";
                        if (exactCountry == "COM")
                            baseURL = "https://start.exactonline.com";

                        // The base address is stored encrypted with a key hashed once from the
                        // upper-cased solution ID. This is the same key Recrypt uses as the target
                        // key for this solution.
                        IEncryptor encryptor = new Encryptor(GenerateKey(solutionID, 1));
                        baseURL = encryptor.Encrypt(baseURL);

                        SilverSolutionDomainExactOnline domainExactOnline = new SilverSolutionDomainExactOnline();
                        domainExactOnline.Identifier = domainName;
                        domainExactOnline.BaseURL = baseURL;
                        domainExactOnline.Division = exactDivision;
                        solutionConfig.Domains.OData.Add(domainExactOnline);
                    }
                }

                // Each Database element becomes an OleDB domain. The databaseServer,
                // databaseNamePrefix, identifier and databaseType attributes are all required.
                domainNodes = templateNode.SelectNodes("Databases/Database");
                foreach (XmlNode dnode in domainNodes)
                {
                    string server = dnode.Attributes["databaseServer"].Value;
                    string namePrefix = dnode.Attributes["databaseNamePrefix"].Value;
                    // A blank server, or one equal to the default server in any case, gets the
                    // default prefix in front of the template prefix. Example: default prefix P_,
                    // template prefix Data_, solution Beta: a blank server gives P_Data_Beta on
                    // the default server, while server Other gives Data_Beta on Other. The same
                    // rule is repeated at database creation and in UpdateSolution.
                    if (server.Length == 0 || server.Equals(silverApplication.Configuration.DefaultDatabaseServer, StringComparison.InvariantCultureIgnoreCase))
                        namePrefix = this.silverApplication.Configuration.DefaultDatabasePrefix + namePrefix;
                    if (server.Length == 0)
                        server = silverApplication.Configuration.DefaultDatabaseServer;
                    string dbName = namePrefix + solutionName;
                    string dbIdentifier = dnode.Attributes["identifier"].Value;
                    string dbType = dnode.Attributes["databaseType"].Value;

                    SilverSolutionDomainOleDB domainOleDB = new SilverSolutionDomainOleDB();
                    domainOleDB.Identifier = dbIdentifier;
                    domainOleDB.OleDBType = dbType;
                    // An empty source passed to Recrypt skips decryption, so the plain connection
                    // string is only encrypted with the new solution's key.
                    domainOleDB.ConnectionString = Recrypt("Provider=SQLOLEDB;Data Source=" + server + ";Integrated Security=SSPI;Initial Catalog=" + dbName, solutionID, "");
                    solutionConfig.Domains.OleDB.Add(domainOleDB);
                }

                solutionsListNode.AppendChild(solutionConfig.CreateNode(appDoc));
                LogLine(deployLogDir, deployLogFile, false, "A new Solution node was added to SilverApplication.xml", false);

                // create dirs
                if (!Directory.Exists(xmlDir))
                    Directory.CreateDirectory(xmlDir);
                // Directories are created only when absent, so folders left from an earlier
                // attempt are reused as they are.
                if (!Directory.Exists(reportDefinitionDir))
                    Directory.CreateDirectory(reportDefinitionDir);
                if (!Directory.Exists(expTemplateDir))
                    Directory.CreateDirectory(expTemplateDir);
                if (!Directory.Exists(prnTemplateDir))
                    Directory.CreateDirectory(prnTemplateDir);
                if (!Directory.Exists(UXFilesDir))
                    Directory.CreateDirectory(UXFilesDir);

                LogLine(deployLogDir, deployLogFile, false, "Directories for this Solution were created", false);

                // copy files
                File.Copy(Path.Combine(sourceDir, sourceSolution.SolutionFile), solutionFileName);
                // File.Copy without overwrite throws when the target exists. Prevalidation has
                // already checked that the solution, circles and license targets are absent. The
                // license copy runs only when the template names a license file.
                File.Copy(Path.Combine(sourceDir, sourceSolution.CirclesFile), circlesFileName);
                if (sourceSolution.LicenseFile.Length > 0)
                    File.Copy(Path.Combine(sourceDir, sourceSolution.LicenseFile), licenseFileName);
                // A stylesheet is copied only in the custom-theme case, and an existing file in
                // Portal/css is never replaced.
                if (stylesheetSourceFileName.Length > 0 && stylesheetTargetFileName.Length > 0 && !File.Exists(stylesheetTargetFileName))
                    File.Copy(stylesheetSourceFileName, stylesheetTargetFileName);
                if (overwriteReportDefinitionFile && !File.Exists(reportDefinitionTargetFileName))
                    File.Copy(reportDefinitionSourceFileName, reportDefinitionTargetFileName);

                LogLine(deployLogDir, deployLogFile, false, "The XML Files for this Solution were copied", false);

                // merge SilverTheme
                if (templateThemesdataDoc != null && templateThemeName.Length > 0)
                {
                    // A local template leaves SilverThemes.xml untouched.
                    if (!templateIsLocalSolution)
                    {
                        try
                        {
                            XmlDocument themesDoc = new XmlDocument();
                            themesDoc.Load(Path.Combine(rootDirectory, "Xml", "SilverThemes.xml"));
                            // The node is looked up by the template theme name. A custom theme is
                            // removed and then appended again from the template, while a shared
                            // theme that already exists is left as it is and the file is not
                            // saved.
                            XmlNode themeNode = themesDoc.SelectSingleNode("SilverThemes/SilverTheme[@name='" + templateThemeName + "']");
                            if (themeNode != null && templateThemeNameAlreadyExists)
                            {
                                // remove themeNode as the new one will replace it
                                themesDoc.SelectSingleNode("SilverThemes").RemoveChild(themeNode);
                                themeNode = null;
                            }
                            if (themeNode == null)
                            {
                                // merge ThemeNode as it does not yet exist
                                themesDoc.SelectSingleNode("SilverThemes").AppendChild(themesDoc.ImportNode(templateThemesdataDoc.SelectSingleNode("SilverTheme"), true));
                                themesDoc.Save(Path.Combine(rootDirectory, "Xml", "SilverThemes.xml"));
                            }
                        }
                        catch (Exception e)
                        {
                            // A merge failure is recorded in Errors but does not stop the
                            // deployment, and it does not change the return value.
                            this.errors.Add(new Error("Error merging silverTheme in SilverThemes.xml: " + e.Message));
                        }
                    }
                }

                // update SolutionSettings to new ids
                XmlDocument solutionDoc = new XmlDocument();
                // The copied solution file still carries the template's settings. They are
                // rewritten here so that the file names, IDs and partner in the settings refer to
                // the new solution.
                solutionDoc.Load(solutionFileName);
                XmlNode solutionSettingsNode = solutionDoc.SelectSingleNode("SilverConfiguration/SolutionSettings");

                SilverSolutionSettings solutionSettings = new SilverSolutionSettings(solutionSettingsNode);
                solutionSettings.SolutionName = solutionName;
                solutionSettings.SolutionFileName = solutionName + "_Solution.xml";
                solutionSettings.CircleMenuFile = solutionName + "_Circles.xml";
                solutionSettings.SilverSolutionID = solutionID;
                solutionSettings.SilverPartnerID = partnerID;
                solutionSettings.SilverSourceTemplateID = templateID;
                // Both template IDs get the template ID. UpdateSolution treats equal values as
                // "created from a template" and only then allows updates.
                solutionSettings.SilverTemplateID = templateID;
                // When this flag is false, UpdateSolution returns false immediately without
                // touching the solution.
                solutionSettings.SilverTemplateUpdate = true;
                // UpdateNode writes the settings into the XML node. The document is hashed and
                // saved only afterwards, so the hash covers the updated settings.
                solutionSettings.UpdateNode(solutionSettingsNode);
                LogLine(deployLogDir, deployLogFile, false, "The Settings in the Configuration File were updated", false);

                // update confighash
                string configHash = Security.SecurityUtils.HashCode(solutionDoc);

                // update new solution in accesscontroller
                if (this.accessControllerFacade != null)
                {
                    // Records the deployment with a last argument of 0 before files and databases
                    // are finished. The call near the end repeats it with 1. This call is skipped
                    // when no facade was passed in.
                    accessControllerFacade.UpdateSolutionDeployment(solutionID, partnerID, templateID, configHash, 0);
                }


                // Saved after hashing. The hash was taken from this same in-memory document, so it
                // matches the saved content.
                solutionDoc.Save(solutionFileName);

                // copy Export and Print templates

                XmlNodeList exportFiles = templateNode.SelectNodes("TemplateFiles/TemplateFile[@type='ExportTemplate']");
                // TemplateFile elements carry a type attribute and a fileName attribute. Export
                // files come from the template's ExportTemplates folder. FileCopy overwrites
                // existing targets and silently skips a missing source, so a listed but absent
                // file only shows up as a log line.
                if (exportFiles.Count > 0)
                {
                    string sourcePath = Path.Combine(sourceDir, "ExportTemplates");
                    foreach (XmlNode exportFile in exportFiles)
                    {
                        string fileName = exportFile.Attributes["fileName"].Value;
                        FileCopy(sourcePath, fileName, expTemplateDir, fileName);
                        LogLine(deployLogDir, deployLogFile, false, "ExportFile copied: " + fileName, false);
                    }
                }
                else
                {
                    LogLine(deployLogDir, deployLogFile, false, "No ExportFiles found for this Solution", false);
                }

                // Print templates follow the same rule from the template's PrintingTemplates
                // folder into the solution's PrintingTemplates folder.
                XmlNodeList printFiles = templateNode.SelectNodes("TemplateFiles/TemplateFile[@type='PrintTemplate']");
                if (printFiles.Count > 0)
                {
                    string sourcePath = Path.Combine(sourceDir, "PrintingTemplates");
                    foreach (XmlNode printFile in printFiles)
                    {
                        string fileName = printFile.Attributes["fileName"].Value;
                        FileCopy(sourcePath, fileName, prnTemplateDir, fileName);
                        LogLine(deployLogDir, deployLogFile, false, "PrintTemplate copied: " + fileName, false);
                    }
                }
                else
                {
                    LogLine(deployLogDir, deployLogFile, false, "No PrintTemplates found for this Solution", false);
                }

                // UX files come from the template's UXFiles folder and land directly in
                // Portal/Solutions/<solution>, overwriting files of the same name.
                XmlNodeList uxFiles = templateNode.SelectNodes("UXFiles/UXFile");
                if (uxFiles.Count > 0)
                {
                    string sourcePath = Path.Combine(sourceDir, "UXFiles");
                    foreach (XmlNode uxFile in uxFiles)
                    {
                        string fileName = uxFile.Attributes["fileName"].Value;
                        // target the Portal/Solutions/xxx folder
                        FileCopy(sourcePath, fileName, UXFilesDir, fileName);
                        LogLine(deployLogDir, deployLogFile, false, "UX File copied: " + fileName, false);
                    }
                }
                else
                {
                    LogLine(deployLogDir, deployLogFile, false, "No UX Files found for this Solution", false);
                }

                // Create database and run DatabaseScripts

                XmlNodeList databaseNodes = templateNode.SelectNodes("Databases/Database");
                // The internal user is looked up once for all databases. When it is not found, the
                // first-user link steps are skipped, but the databases are still created and
                // scripted.
                if (databaseNodes != null)
                {
                    SilverUserController sbc = new SilverUserController(this.accessControllerFacade);
                    SilverBusinessEntity sbeInternalUser = sbc.SearchByUsername(internalUserName);
                    foreach (XmlNode dnode in databaseNodes)
                    {
                        string server = dnode.Attributes["databaseServer"].Value;
                        string namePrefix = dnode.Attributes["databaseNamePrefix"].Value;
                        if (server.Length == 0 || server.Equals(silverApplication.Configuration.DefaultDatabaseServer, StringComparison.InvariantCultureIgnoreCase))
                            namePrefix = this.silverApplication.Configuration.DefaultDatabasePrefix + namePrefix;
                        if (server.Length == 0)
                            server = silverApplication.Configuration.DefaultDatabaseServer;
                        string dbName = namePrefix + solutionName;
                        string dbIdentifier = dnode.Attributes["identifier"].Value;
                        string dbType = dnode.Attributes["databaseType"].Value;

                        // Only SQL Server databases are created and scripted. Other types stay
                        // registered as domains without a database being made.
                        if (dbType == OLEDBTYPES.MSSQLSERVER)
                        {
                            // CreateDatabase returns false when the database cannot be created,
                            // for example when it already exists. That marks the deployment as
                            // failed, but the remaining databases are still processed.
                            if (CreateDatabase(server, dbName, deployLogDir, deployLogFile)) // always try to create database
                            {
                                string firstUserScriptFileName = "";
                                // firstUserScript names the script that inserts the first user
                                // row. After that script runs cleanly, the internal user is linked
                                // to that row, and a successful link clears the name so no later
                                // step links again.
                                if (dnode.Attributes["firstUserScript"] != null)
                                {
                                    firstUserScriptFileName = dnode.Attributes["firstUserScript"].Value;
                                    LogLine(deployLogDir, deployLogFile, false, "FirstUserScript: " + firstUserScriptFileName, false);
                                }


                                XmlNodeList scriptNodes = dnode.SelectNodes("DatabaseScripts/DatabaseScript");
                                if (scriptNodes != null)
                                {
                                    List<string> failedCommands = new List<string>();
                                    // copy and run scripts
                                    using SqlConnection connection = new SqlConnection("Server=" + server + ";Integrated security=SSPI;database=" + dbName);
                                    // One connection per database serves both the first pass and
                                    // the retry passes. The using declaration disposes it when the
                                    // enclosing block ends.
                                    connection.Open();
                                    foreach (XmlNode scriptNode in scriptNodes)
                                    {
                                        string fileName = scriptNode.Attributes["fileName"].Value;
                                        string scriptText = System.IO.File.ReadAllText(Path.Combine(sourceDir, fileName));
                                        // Batches are split on lines that consist of GO alone, in
                                        // any case and with optional surrounding whitespace. A
                                        // longer line such as "GOTO x" is not a separator.
                                        // Example: "CREATE TABLE t(a int)", a line "GO", then
                                        // "INSERT t VALUES(1)" yields two batches.
                                        IEnumerable<String> commands = Regex.Split(scriptText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                        bool fileSucceeded = true;
                                        foreach (string cmd in commands)
                                        {
                                            // Whitespace-only pieces, such as the text after a
                                            // final GO line, are skipped rather than sent to the
                                            // server.
                                            if (cmd.Trim() != "")
                                            {
                                                try
                                                {
                                                    new SqlCommand(cmd, connection).ExecuteNonQuery();
                                                }

                                                catch
                                                {
                                                    // queue the failed batch and the batches after it, to retry them in order
                                                    failedCommands.AddRange(commands.SkipWhile(p => p != cmd).Where(p => p.Trim() != ""));
                                                    // A failing batch ends the first pass over this
                                                    // file. The remaining batches are only attempted in
                                                    // the retry stage, and the first-user link is not
                                                    // tried for this file here.
                                                    fileSucceeded = false;
                                                    break;
                                                }
                                            }
                                        }

                                        // The link needs a clean run of exactly the named script
                                        // and a found internal user.
                                        if (fileSucceeded && fileName == firstUserScriptFileName && sbeInternalUser != null)
                                        {
                                            // script defines default user for this identifier
                                            string instanceConnectionString = "Provider=SQLOLEDB;Data Source=" + server + ";Integrated Security=SSPI;Initial Catalog=" + dbName;
                                            if (LinkFirstUser(sbeInternalUser, solutionDoc, sourceSolution, instanceConnectionString, dbIdentifier))
                                            {
                                                firstUserScriptFileName = "";
                                            }
                                        }
                                    }

                                    // Retry passes run over the queued batches in order and skip
                                    // any whose text already appears in the record of executed
                                    // batches. newcnt counts successes over all passes, so the
                                    // loop ends when every queued batch has run, after a pass with
                                    // no success so far, or after 25 passes. Example: queue B, C
                                    // where B needs C: pass 1 fails B and runs C (1 of 2), pass 2
                                    // runs B (2 of 2), and the loop ends.
                                    if (failedCommands.Count > 0)
                                    {
                                        int origcnt = failedCommands.Count;
                                        int newcnt = 0;
                                        int loops = 0;
                                        string cmdExecuted = "";
                                        while (origcnt > newcnt)
                                        {
                                            foreach (string cmd in failedCommands)
                                            {
                                                try
                                                {
                                                    if (!cmdExecuted.Contains(cmd))
                                                    {
                                                        new SqlCommand(cmd, connection).ExecuteNonQuery();
                                                        cmdExecuted += cmd + ";";
                                                        newcnt++;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // ignore failed commands
                                                }
                                            }
                                            loops++;
                                            // Because newcnt is cumulative, the zero test only
                                            // stops the loop after passes where nothing has
                                            // succeeded yet. Once any batch has run, a stalled
                                            // queue keeps looping up to the 25th pass. Batches
                                            // still failing after that are dropped without an
                                            // error.
                                            if (newcnt == 0 || loops == 25)
                                            {
                                                // aborting loop, last succeeded
                                                // do not show errors
                                                break;
                                            }
                                        }

                                        // The link is retried only when every queued batch
                                        // eventually ran and the first-user name has not been
                                        // cleared by an earlier link.
                                        if (origcnt == newcnt && firstUserScriptFileName.Length > 0 && sbeInternalUser != null)
                                        {
                                            // script defines default user for this identifier
                                            string instanceConnectionString = "Provider=SQLOLEDB;Data Source=" + server + ";Integrated Security=SSPI;Initial Catalog=" + dbName;
                                            if (LinkFirstUser(sbeInternalUser, solutionDoc, sourceSolution, instanceConnectionString, dbIdentifier))
                                            {
                                                firstUserScriptFileName = "";
                                            }
                                        }
                                    }
                                    connection.Close();
                                    LogLine(deployLogDir, deployLogFile, false, "DatabaseScripts were executed", false);
                                }

                            }
                            else
                            {
                                // A creation failure only affects the return value. Nothing is
                                // added to Errors for it, so the deployment log holds the reason.
                                succeeded = false;
                            }
                        }
                    }
                }

                // save solutionconfig for later use
                // save prior to updating because BCM could be slow and deploy might take more time then expected by calling user
                string newSolutionFile = Path.Combine(rootDirectory, "Xml", "NewSolution_" + solutionName + ".xml");
                // The NewSolution_ file holds the solution node in its own document. It is deleted
                // only after SilverApplication.xml has been saved with that node, so a failed save
                // leaves it behind as a copy of the new configuration.
                try
                {
                    if (File.Exists(newSolutionFile))
                        File.Delete(newSolutionFile);
                    XmlDocument newSolutionDoc = new XmlDocument();
                    newSolutionDoc.AppendChild(solutionConfig.CreateNode(newSolutionDoc));
                    newSolutionDoc.Save(newSolutionFile);
                }
                catch (Exception e)
                {
                    this.errors.Add(new Error("CreateNewSolution() Save solutionConfig : " + e.Message));
                }

                // save SilverApplication
                try
                {
                    // Locking the application object serializes this load-modify-save of
                    // SilverApplication.xml with any other code in this process that locks the
                    // same object. The file is reloaded inside the lock, so solutions added in the
                    // meantime are kept.
                    lock (silverApplication)
                    {
                        try
                        {
                            // add solution to solution list xml
                            appDoc = new XmlDocument();
                            appDoc.Load(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                            solutionsListNode = appDoc.SelectSingleNode("SilverApplication/Solutions");
                            // prevent duplicates
                            XmlNode node = solutionsListNode.SelectSingleNode("Solution[@name='" + solutionName + "']");
                            // When a node with this name is already present, nothing is saved, an
                            // error is recorded and the NewSolution_ file stays on disk.
                            if (node == null)
                            {
                                solutionsListNode.AppendChild(solutionConfig.CreateNode(appDoc));  // create new node in memory
                                appDoc.Save(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));   // save memory to physical file
                                LogLine(deployLogDir, deployLogFile, false, "SilverApplication.xml was saved", false);
                                File.Delete(newSolutionFile);   // only delete on succes
                            }
                            else
                            {
                                this.errors.Add(new Error("CreateNewSolution() is already added?"));
                            }
                        }
                        catch (Exception e)
                        {
                            this.errors.Add(new Error("CreateNewSolution() can not save SilverApplication.xml: " + e.Message));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures inside the inner try are already recorded there. This outer handler
                    // only logs what escapes the lock itself.
                    LogLine(deployLogDir, deployLogFile, false, "Error saving SilverApplication.xml: " + e.Message, false);
                }
                // load new solution

                try
                {
                    // Synchronizing picks up the new solution from the saved application file. A
                    // failure is logged but not added to Errors.
                    silverApplication.Configuration.SynchronizeSolutions();
                    LogLine(deployLogDir, deployLogFile, false, "Application Synchronized with the SilverApplication.xml", false);
                }
                catch (Exception e)
                {
                    LogLine(deployLogDir, deployLogFile, false, "Error synchronizing Application with the SilverApplication.xml: " + e.Message, false);
                }

                // The second deployment call, with a last argument of 1, follows activation. It
                // runs even if saving or synchronizing failed above.
                accessControllerFacade.UpdateSolutionDeployment(solutionID, partnerID, templateID, configHash, 1);

                LogLine(deployLogDir, deployLogFile, false, "Solution is activated", false);

                LogLine(deployLogDir, deployLogFile, false, "Deployment Finished", true);

            }
            else
            {
                succeeded = false;
                LogLine(deployLogDir, deployLogFile, false, "Prevalidation succeeded. The information supplied is not valid.", false);
                LogLine(deployLogDir, deployLogFile, false, "Deployment Finished", true);
            }
            // Still true when non-fatal steps such as the theme merge, file copies or the
            // application file save failed. Only a missing template, a failed prevalidation or a
            // database that could not be created make it false.
            return succeeded;
        }

        /// <summary>
        /// Log data to a file
        /// </summary>
        /// <param name="logDir"></param>
        /// <param name="logFile"></param>
        /// <param name="isHeader"></param>
        /// <param name="logText"></param>
        /// <param name="isFooter"></param>
        private void LogLine(string logDir, string logFile, bool isHeader, string logText, bool isFooter)
        {
            // Null or empty paths switch logging off. UpdateSolution relies on this when it calls
            // CreateDatabase and ConnectDatabase with null log arguments.
            if (logDir != null && logDir.Length > 0 && logFile != null && logFile.Length > 0)
            {
                if (!Directory.Exists(logDir))
                    Directory.CreateDirectory(logDir);
                // File.Create returns an open stream. Closing it at once frees the file for the
                // AppendAllText calls that follow.
                if (!File.Exists(logFile))
                    File.Create(logFile).Close();
                // Header and footer frame one operation's entries with blank lines, so several
                // runs appended to the same file stay apart.
                if (isHeader)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd hh.mm.sss") + ": Log started" + Environment.NewLine + Environment.NewLine);
                }
                // Each entry carries the local time as a prefix and ends with the platform
                // newline.
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd hh.mm.sss") + ": " + logText + Environment.NewLine);
                if (isFooter)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd hh.mm.sss") + ": Log ended" + Environment.NewLine + Environment.NewLine);
                }
            }
        }


        /// <summary>
        /// UpdateSolution
        /// </summary>
        /// <param name="solutionName"></param>
        /// <returns></returns>
        public bool UpdateSolution(string solutionName)
        {
            // The method runs as a chain of stages, and each stage starts only while the shared
            // errors list is empty. The list is not cleared here, so entries left by an earlier
            // call on this instance also stop every stage.
            SilverSolutionConfiguration solutionConfig = null;
            SilverTemplateConfiguration templateConfig = null;
            SilverSolutionSettings solutionSettings = null;
            SilverSolutionController solutionController = null;
            SilverTemplateController templateController = null;
            SilverBusinessEntity sbeSolution = null;
            SilverBusinessEntity sbeTemplate = null;
            SilverBusinessEntity sbeSourceSolution = null;
            Guid? templateID = null;
            Guid? requestedSolutionID = null;
            Guid? sourceTemplateID = null;
            Guid? sourceSolutionID = null;
            XmlDocument solutionTheme = null;
            string templateName = "";
            string solutionThemeName = "";
            string solutionThemeStyleSheet = "";
            bool solutionHasCustomTheme = false;
            bool templateHasCustomTheme = false;
            bool templateIsSilverSolution = false;
            // solutionDir is the Xml folder holding the solution, circles and SilverThemes files.
            // portalDir is the stylesheet folder shared by all solutions.
            string solutionDir = Path.Combine(rootDirectory, "Xml");
            string reportDefinitionDir = Path.Combine(rootDirectory, "Xml", "ReportDefinitions");
            string portalDir = Path.Combine(rootDirectory, "Portal", "css");
            string templateDir = Path.Combine(rootDirectory, "Templates");
            string templateSourceDir = "";

            // The solution must be configured on this server. Its settings come from the loaded
            // solution or, if it is not loaded, from its configuration file.
            solutionConfig = (silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == solutionName; }));
            if (solutionConfig != null)
            {
                solutionSettings = GetSolutionSettings(solutionName);
                if (solutionSettings != null)
                {
                    if (!solutionSettings.SilverTemplateUpdate)
                    {
                        return false; // when false, an update is (deliberately) not allowed
                    }
                }
                else
                {
                    // Missing settings add an error, which stops every later stage.
                    this.errors.Add(new Error(String.Format("UpdateSolution: Can not read SolutionSettings for solution '{0}'", solutionName)));
                }
                // A solution with its own theme keeps its SilverThemes entry and its silverTheme
                // attribute, because the theme steps below check this flag.
                solutionHasCustomTheme = solutionConfig.HasCustomTheme;
            }
            else
            {
                this.errors.Add(new Error(String.Format("UpdateSolution: Can not find configuration of solution '{0}'", solutionName)));
            }

            // verify SilverSolution can be upgraded
            if (this.errors.Count == 0)
            {
                solutionController = ControllerFactory.SilverSolutionController;
                templateController = ControllerFactory.SilverTemplateController;

                sbeSolution = solutionController.SearchEntity(solutionName);
                if (sbeSolution != null)
                {
                    // The entity key is the solution ID, used later to seed the encryption key.
                    // The two template columns decide whether an update is allowed.
                    requestedSolutionID = (Guid?)sbeSolution.Data.KeyProperty.Value;
                    templateID = (Guid?)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value;
                    sourceTemplateID = (Guid?)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID).Value;
                    // Equal template and source template IDs mean the solution was created from a
                    // template, as CreateNewSolution records it. A null template ID means it is
                    // not template-based; a different ID means a template was built from this
                    // solution. Both of those cases block the update.
                    if (templateID.HasValue && templateID == sourceTemplateID)
                    {
                        // solution is created from template

                        sbeTemplate = templateController.RetrieveEntity(templateID.Value);
                        if (sbeTemplate != null)
                        {
                            templateName = sbeTemplate.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME).ValueToString;
                            // Local-template status decides later which of the stylesheet, theme
                            // and report definitions are copied.
                            templateIsSilverSolution = (silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == templateName; }) != null);

                            // The template's source solution is looked up by the template's name.
                            // Its ID seeds the key that decrypts the template's translation
                            // database near the end.
                            sbeSourceSolution = solutionController.SearchEntity(templateName);
                            if (sbeSourceSolution != null)
                            {
                                sourceSolutionID = (Guid?)sbeSourceSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID).Value;
                            }
                            else
                            {
                                this.errors.Add(new Error(String.Format("UpdateSolution: Can not retrieve solution, name = '{0}'", templateName)));
                            }
                        }
                        else
                        {
                            this.errors.Add(new Error(String.Format("updateSolution: Can not retrieve template, id = '{0}'", templateID)));
                        }
                    }
                    else
                    {
                        if (templateID == null)
                        {
                            this.errors.Add(new Error(String.Format("UpdateSolution: Can not update Solution '{0}', it is not based on a template", solutionName)));
                        }
                        else
                        {
                            this.errors.Add(new Error(String.Format("UpdateSolution: Can not update Solution '{0}' as it is the basis of another template", solutionName)));
                        }
                    }
                }
                else
                {
                    this.errors.Add(new Error(String.Format("UpdateSolution: Can not retrieve solution '{0}'", solutionName)));
                }
            }

            // get specific theme support
            if (this.errors.Count == 0)
            {
                // The template folder must exist under Templates. Its Templates.xml entry is
                // parsed into templateConfig, which every later stage reads.
                templateSourceDir = Path.Combine(templateDir, templateName);
                if (Directory.Exists(templateSourceDir))
                {
                    try
                    {
                        string sourceTemplateFile = Path.Combine(templateDir, "Templates.xml");
                        XmlDocument templateDoc = new XmlDocument();
                        templateDoc.Load(sourceTemplateFile);
                        XmlNode templateNode = templateDoc.SelectSingleNode("Templates/Template[@name='" + templateName + "']");
                        // Any exception while loading or parsing the template entry becomes one
                        // error, which stops the later stages.
                        templateConfig = new SilverTemplateConfiguration(templateNode);
                    }
                    catch (Exception)
                    {
                        errors.Add(new Error(String.Format("UpdateSolution: Can not read the templatedata to update Solution '{0}'", solutionName)));
                    }
                }
                else
                {
                    errors.Add(new Error("UpdateSolution: Template folder does not exist"));
                }
            }

            if (this.errors.Count == 0)
            {
                // Theme data is optional. Without the file, the theme variables keep their empty
                // defaults, and the stylesheet and theme merge steps do nothing.
                string templatethemesdatafileName = Path.Combine(templateSourceDir, "SilverThemes.xml");
                if (File.Exists(templatethemesdatafileName))
                {
                    try
                    {
                        solutionTheme = new XmlDocument();
                        solutionTheme.Load(templatethemesdatafileName);
                        solutionThemeName = solutionTheme.SelectSingleNode("SilverTheme").Attributes["name"].Value;
                        solutionThemeStyleSheet = solutionTheme.SelectSingleNode("SilverTheme").Attributes["stylesheet"].Value;
                        // The comparison ignores case. Example: theme "alpha" in template "Alpha"
                        // counts as the template's custom theme.
                        templateHasCustomTheme = (solutionThemeName.ToLower() == templateName.ToLower());
                    }
                    catch (Exception)
                    {
                        this.errors.Add(new Error("UpdateSolution: Can not read theme data"));
                    }
                }
            }

            // create/update databases and databasecontent

            if (this.errors.Count == 0)
            {
                // Every template database is handled. One not yet registered as a domain is
                // created when it cannot be reached, and scripts then run against all of them,
                // registered or new.
                foreach (TemplateDatabase database in templateConfig.TemplateDatabases)
                {
                    bool databaseExists = true;
                    // first set up some server and name variables
                    string serverName = database.DatabaseServer;
                    string databaseNamePrefix = database.DatabaseNamePrefix;
                    // Same naming rule as in CreateNewSolution: a blank or default server adds the
                    // default prefix, and the database name always ends with the solution name.
                    if (serverName.Length == 0 || serverName.Equals(silverApplication.Configuration.DefaultDatabaseServer, StringComparison.InvariantCultureIgnoreCase))
                        databaseNamePrefix = silverApplication.Configuration.DefaultDatabasePrefix + databaseNamePrefix;
                    if (serverName.Length == 0)
                        serverName = silverApplication.Configuration.DefaultDatabaseServer;
                    string databaseName = databaseNamePrefix + solutionName;

                    // Registration is matched on the database identifier from the template.
                    if (solutionConfig.Domains.OleDB.Find(delegate (SilverSolutionDomainOleDB p) { return p.Identifier == database.Identifier; }) == null)
                    {
                        // identifier not registered

                        // Create databse when not existing
                        string connectionString = CreateOleDBConnectionString(serverName, databaseName);
                        // A 5-second connection test without error reporting decides whether to
                        // create the database. CreateDatabase and ConnectDatabase get null log
                        // paths, so they write no log. ConnectDatabase adds its own connection
                        // error to Errors before the error added here.
                        if (!this.TestDatabaseConnection(connectionString, 5, false))
                        {
                            // try to create database
                            if (this.CreateDatabase(serverName, databaseName, null, null))
                            {
                                // when o.k. connect to database with user identity
                                if (!this.ConnectDatabase(serverName, databaseName, true, null, null))
                                {
                                    // cannot connect to or create database
                                    errors.Add(new Error(String.Format("UpdateSolution: Can not create or connect to database {0} on server {1}", databaseName, serverName)));
                                    databaseExists = false;
                                }
                            }
                            else
                            {
                                // Creation failed without an error entry, so this database's
                                // scripts are skipped and the update goes on with the next
                                // database.
                                databaseExists = false;
                            }
                        }
                    }

                    if (databaseExists)
                    {
                        // Script entries are file names in the template folder, run in list order.
                        // They use the same GO splitting and the same first pass and retry passes
                        // as during creation, and failures left after the retries are not
                        // reported.
                        List<TemplateDatabaseScript> scriptList = database.DatabaseScripts;
                        if (scriptList.Count > 0)
                        {
                            List<string> failedCommands = new List<string>();
                            // copy and run scripts
                            using SqlConnection connection = new SqlConnection(CreateSQLConnectionString(serverName, databaseName));
                            connection.Open();
                            foreach (TemplateDatabaseScript script in scriptList)
                            {
                                string scriptSourceFileName = Path.Combine(templateSourceDir, script.Filename);
                                string scriptText = System.IO.File.ReadAllText(scriptSourceFileName);
                                IEnumerable<String> commands = Regex.Split(scriptText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                foreach (string cmd in commands)
                                {
                                    if (cmd.Trim() != "")
                                    {
                                        try
                                        {
                                            new SqlCommand(cmd, connection).ExecuteNonQuery();
                                        }
                                        catch (Exception)
                                        {
                                            // queue the failed batch and the batches after it, to retry them in order
                                            failedCommands.AddRange(commands.SkipWhile(p => p != cmd).Where(p => p.Trim() != ""));
                                            // The remaining batches of this file are left to the
                                            // retry passes below.
                                            break;
                                        }
                                    }
                                }
                            }
                            if (failedCommands.Count > 0)
                            {
                                // Same retry rule as during creation: at most 25 passes, ending
                                // early when every queued batch has run or when a pass ends with
                                // no success so far.
                                int origcnt = failedCommands.Count;
                                int newcnt = 0;
                                int loops = 0;
                                string cmdExecuted = "";
                                while (origcnt > newcnt)
                                {
                                    foreach (string cmd in failedCommands)
                                    {
                                        try
                                        {
                                            if (!cmdExecuted.Contains(cmd))
                                            {
                                                new SqlCommand(cmd, connection).ExecuteNonQuery();
                                                cmdExecuted += cmd + ";";
                                                newcnt++;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // ignore failed commands
                                        }
                                    }
                                    loops++;
                                    if (newcnt == 0 || loops == 25)
                                    {
                                        // aborting loop, last succeeded
                                        // do not show errors
                                        break;
                                    }
                                }
                            }
                            connection.Close();
                        }
                    }
                }
            }

            // update SilverSolution and templates
            if (this.errors.Count == 0)
            {
                // The solution and circles files are overwritten with the template's versions
                // under the solution's own file names. The settings are written back into the new
                // file further down.
                FileCopy(templateSourceDir, templateConfig.SolutionFile, solutionDir, solutionConfig.BusinessControllersConfigurationFile);
                FileCopy(templateSourceDir, templateConfig.CirclesFile, solutionDir, solutionSettings.CircleMenuFile);

                // customtheme does not exist if solution is the template the theme is created for
                if (solutionThemeStyleSheet.Length > 0)
                {
                    string sourceSheet = Path.Combine(templateSourceDir, solutionThemeStyleSheet);
                    string targetSheet = Path.Combine(portalDir, solutionThemeStyleSheet);

                    if (File.Exists(sourceSheet))
                    {
                        // A local template never copies its stylesheet. Otherwise an existing
                        // target is replaced only when the theme is the template's custom theme.
                        // Example: a shared theme Blue whose blue.css already exists is left
                        // alone.
                        if (!templateIsSilverSolution && (!File.Exists(targetSheet) || templateHasCustomTheme))
                        {
                            // only copy stylesheet if this template is no silverSolution and the target stylesheet does not exist or belongs to the template
                            FileCopy(sourceSheet, targetSheet);
                        }
                    }
                }

                // Theme data is merged only when the solution has no theme of its own and the
                // template is not local.
                if (!solutionHasCustomTheme && !templateIsSilverSolution)
                {
                    // update supported themes

                    string targetThemesFile = Path.Combine(solutionDir, "SilverThemes.xml");
                    if (solutionTheme != null)
                    {
                        // merge the template theme into SilverThemes.xml
                        XmlDocument destinationThemes = new XmlDocument();
                        destinationThemes.Load(targetThemesFile);
                        XmlNode solutionThemeNode = destinationThemes.SelectSingleNode("SilverThemes/SilverTheme[@name='" + solutionThemeName + "']");
                        // An existing custom theme of the template is replaced. An existing shared
                        // theme stays as it is, and the themes file is then not saved.
                        if (solutionThemeNode != null & templateHasCustomTheme)
                        {
                            // if theme already exists, remove old theme
                            destinationThemes.SelectSingleNode("SilverThemes").RemoveChild(solutionThemeNode);
                            solutionThemeNode = null;
                        }
                        if (solutionThemeNode == null)
                        {
                            destinationThemes.SelectSingleNode("SilverThemes").AppendChild(destinationThemes.ImportNode(solutionTheme.SelectSingleNode("SilverTheme"), true));
                            destinationThemes.Save(targetThemesFile);
                        }
                    }
                }

                // Report definitions are copied only for local templates, and the copy overwrites
                // the shared file of that name.
                if (templateIsSilverSolution && templateConfig.ReportDefinitionsFile.Length > 0)
                {
                    // only copy report definition when local solution is based, as ReportDefinitions folder is not solution dependend
                    if (File.Exists(Path.Combine(templateSourceDir, templateConfig.ReportDefinitionsFile)))
                        FileCopy(templateSourceDir, templateConfig.ReportDefinitionsFile, reportDefinitionDir, templateConfig.ReportDefinitionsFile);
                }

                string solutionfile = Path.Combine(solutionDir, solutionConfig.BusinessControllersConfigurationFile);
                // write the current solution settings into the new configuration file
                XmlDocument solutionFileDoc = new XmlDocument();
                solutionFileDoc.Load(solutionfile);
                XmlNode solutionSettingsNode = solutionFileDoc.SelectSingleNode("SilverConfiguration/SolutionSettings");

                // solutionSettings still holds the values read before the copy, so writing them
                // into the copied file keeps the solution's own name, IDs and file names.
                solutionSettings.UpdateNode(solutionSettingsNode);
                // save configuration file
                solutionFileDoc.Save(solutionfile);

                // The hash is taken after the settings are written back, so it matches the file
                // just saved.
                string newConfigHash = Security.SecurityUtils.HashCode(solutionFileDoc);
                solutionController.UpdateConfigHash(solutionName, newConfigHash);

                SilverAccessControllerController aac = ControllerFactory.SilverAccessControllerController;
                // Both access controller entities are rewritten from the template. The default
                // flag is true only where DefaultAccessControllerType equals "Internal" or
                // "External" exactly.
                aac.UpdateEntity(solutionName, AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER, templateConfig.InternalBusinessController, templateConfig.InternalBusinessControllerLookupName, templateConfig.DefaultAccessControllerType == "Internal");
                aac.UpdateEntity(solutionName, AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER, templateConfig.ExternalBusinessController, templateConfig.ExternalBusinessControllerLookupName, templateConfig.DefaultAccessControllerType == "External");

                // The structure and content updates only run while no error is recorded from the
                // stages above.
                if (this.errors.Count == 0)
                {
                    // SolutionDatabases builds the template's database definitions from the
                    // template folder. One SolutionUpdater is reused to compare each definition
                    // against the live database.
                    SolutionDatabases templateDatabases = new SolutionDatabases(templateConfig, templateDir);
                    SolutionUpdater upd = new SolutionUpdater(templateDatabases);

                    foreach (SilverSolutionDomainOleDB oleDB in solutionConfig.Domains.OleDB)
                    {
                        // Only domains with a template database of the same identifier are
                        // updated. The solution's other domains are left alone.
                        TemplateDatabase templateDatabase = templateConfig.TemplateDatabases.Find(delegate (TemplateDatabase p) { return p.Identifier == oleDB.Identifier; });
                        if (templateDatabase != null)
                        {
                            //compare database def's

                            DatabaseDefinition templateDatabaseDefinition = templateDatabases.DatabaseDefinitions.Find(delegate (DatabaseDefinition p) { return p.Identifier == oleDB.Identifier; });
                            DatabaseDefinition solutionDatabaseDefinition = new DatabaseDefinition(oleDB.Identifier, oleDB.ConnectionString, oleDB.OleDBType);
                            // A definition that cannot be loaded adds its errors, which skips this
                            // database and every one after it.
                            if (!solutionDatabaseDefinition.LoadDefinition())
                            {
                                errors.AddRange(solutionDatabaseDefinition.Errors);
                            }

                            if (this.errors.Count == 0)
                            {
                                // when definition found, update database
                                OleDbConnection upconn = new OleDbConnection(oleDB.ConnectionString);
                                // The connection uses the domain's stored connection string and
                                // stays open for both the structure update and the content
                                // scripts.
                                upconn.Open();

                                // Without a template definition for this identifier the structure
                                // comparison is skipped, but the content scripts still run.
                                if (templateDatabaseDefinition != null && solutionDatabaseDefinition != null)
                                {
                                    // compare definitions
                                    upd.CompareDatabaseDefinition(templateDatabaseDefinition, solutionDatabaseDefinition);
                                    // The structure update only runs when the comparison produced
                                    // no errors on the updater.
                                    if (upd.Errors.Count == 0)
                                    {
                                        DatabaseUpdateExecuter due = new DatabaseUpdateExecuter(oleDB.ConnectionString, oleDB.OleDBType);
                                        // update database to templatedefinition
                                        if (!due.UpdateDatabase(solutionDatabaseDefinition))
                                        {
                                            errors.AddRange(due.Errors);
                                        }
                                    }
                                }

                                // and update content with definition script
                                List<KeyValuePair<string, string>> scripts = new List<KeyValuePair<string, string>>();
                                // A script that cannot be read adds an error, but the others still
                                // run. That error then stops the steps after this database.
                                foreach (TemplateDatabaseScript tscript in templateDatabase.DatabaseScripts)
                                {
                                    try
                                    {
                                        string fn = tscript.Filename;
                                        string content = System.IO.File.ReadAllText(Path.Combine(templateSourceDir, fn));
                                        scripts.Add(new KeyValuePair<string, string>(fn, content));
                                    }
                                    catch (Exception e1)
                                    {
                                        errors.Add(new Error("Can not load script (" + tscript.Filename + "): " + e1.Message));
                                    }
                                }
                                // Content scripts use a different retry scheme. Every pass runs
                                // all batches of the remaining scripts, and failed batches are
                                // queued as single-batch entries for the next pass. From the 26th
                                // pass on, failures become errors instead of being queued.
                                // Example: a batch that always fails is queued in passes 0 to 24,
                                // reported in pass 25, and the loop then ends.
                                bool allscriptsOK = true;
                                int iteration = 0;
                                do
                                {
                                    List<KeyValuePair<string, string>> failscripts = new List<KeyValuePair<string, string>>();
                                    allscriptsOK = true;
                                    // break commands on /GO of MsSQL
                                    foreach (KeyValuePair<string, string> script in scripts)
                                    {
                                        IEnumerable<String> commands = Regex.Split(script.Value, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                        foreach (string cmd in commands)
                                        {
                                            try
                                            {
                                                if (cmd.Trim().Length > 0)
                                                {
                                                    OleDbCommand dbcmd = new OleDbCommand(cmd, upconn);
                                                    dbcmd.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // due to dependency some scripts fail, save and retrycount
                                                // when mutiple scripts fail, retry by loop algoritm
                                                if (iteration < 25)
                                                {
                                                    failscripts.Add(new KeyValuePair<string, string>(script.Key, cmd));
                                                }
                                                else
                                                {
                                                    errors.Add(new Error("Can not execute OleDb Script (" + script.Key + "): " + e.Message));
                                                }
                                                allscriptsOK = false;
                                            }
                                        }
                                    }
                                    // failscripts is empty either when everything succeeded or
                                    // when this pass reported its failures as errors, so the loop
                                    // ends in both cases.
                                    if (allscriptsOK || failscripts.Count == 0)
                                    {
                                        // all scripts OK, or all fail scripts are cleared
                                        break;
                                    }
                                    else
                                    {
                                        // Each queued entry holds one batch under its script file
                                        // name, so the next pass re-runs only the failed batches,
                                        // still in their original order.
                                        scripts.Clear();
                                        scripts.AddRange(failscripts);
                                    }
                                    iteration++;
                                } while (true);

                                upconn.Close();
                            }
                        }
                    }
                }

                // The solution's UpdateSettings decide whether export templates, print templates
                // and UX files are refreshed. Each copy overwrites the existing file and ignores a
                // missing source.
                if (solutionConfig.UpdateSettings.ExportTemplates)
                {
                    string sourcePath = Path.Combine(templateSourceDir, "ExportTemplates");
                    string targetPath = Path.Combine(rootDirectory, "Xml", solutionName, "ExportTemplates");
                    foreach (TemplateFile exportFile in templateConfig.ExportTemplateFiles)
                    {
                        FileCopy(sourcePath, exportFile.Filename, targetPath, exportFile.Filename);
                    }
                }

                if (solutionConfig.UpdateSettings.PrintTemplates)
                {
                    string sourcePath = Path.Combine(templateSourceDir, "PrintingTemplates");
                    string targetPath = Path.Combine(rootDirectory, "Xml", solutionName, "PrintingTemplates");
                    foreach (TemplateFile printFile in templateConfig.PrintTemplateFiles)
                    {
                        FileCopy(sourcePath, printFile.Filename, targetPath, printFile.Filename);
                    }
                }

                if (solutionConfig.UpdateSettings.StartPage)
                {
                    string sourcePath = Path.Combine(templateSourceDir, "UXFiles");
                    string targetPath = Path.Combine(rootDirectory, "Portal", "Solutions", solutionName);
                    foreach (TemplateUXFile uxFile in templateConfig.TemplateUXFiles)
                    {
                        FileCopy(sourcePath, uxFile.Filename, targetPath, uxFile.Filename);
                    }
                }

                // SilverApplication.xml is only edited when every step above succeeded.
                if (this.errors.Count == 0)
                {

                    // update SilverApplication.xml for solutions

                    string appPath = Path.Combine(rootDirectory, "Xml", "SilverApplication.xml");
                    XmlDocument appDoc = new XmlDocument();
                    appDoc.Load(appPath);
                    // The solution node is taken from the file on disk, not from the loaded
                    // configuration, so the edits below land in the saved document.
                    XmlNode appSolutionNode = appDoc.SelectSingleNode("/SilverApplication/Solutions/Solution[@name='" + solutionName + "']");

                    // The template's translation database is stored encrypted with the source
                    // solution's key. It is decrypted here and re-encrypted with this solution's
                    // key before writing, as Recrypt does during creation. Both keys come from the
                    // upper-cased GUID text.
                    Silver.Security.IDecryptor decryptor = new Silver.Security.Decryptor(GenerateKey(sourceSolutionID.Value, 1));
                    Silver.Security.IEncryptor encryptor = new Silver.Security.Encryptor(GenerateKey(requestedSolutionID.Value, 1));

                    string templateTranslationDatabase = decryptor.Decrypt(templateConfig.TranslationsDatabase);
                    string templateTranslationIdentifier = templateConfig.TranslationsIdentifier;

                    // New elements are inserted after the configuration file element, or after the
                    // last element added here, so the translation elements stay together. With a
                    // null reference, InsertAfter puts the new node first.
                    XmlNode lastSolutionPropertyNode = appSolutionNode?.SelectSingleNode("SilverBusinessControllerConfigurationFile");

                    // The theme attribute is set only when the template has its own theme and the
                    // solution does not. A newly created attribute is placed right after the
                    // version attribute.
                    if (templateHasCustomTheme && !solutionHasCustomTheme && solutionThemeName.Length > 0)
                    {
                        XmlAttribute appThemeAttribute = appSolutionNode.Attributes["silverTheme"];
                        if (appThemeAttribute == null)
                        {
                            XmlAttribute versionAttribute = appSolutionNode.Attributes["version"];
                            appThemeAttribute = appDoc.CreateAttribute("silverTheme");
                            appSolutionNode.Attributes.InsertAfter(appThemeAttribute, versionAttribute);
                        }
                        appThemeAttribute.Value = solutionThemeName;
                    }

                    // The identifier element follows the template. It is set, or created, when the
                    // template has an identifier, and removed when the template has none.
                    if (solutionConfig.SilverTranslationsIdentifier != templateTranslationIdentifier)
                    {
                        //SilverTranslationIdentifier
                        XmlNode translationsIdentifierNode = appSolutionNode.SelectSingleNode("SilverTranslationsIdentifier");
                        if (templateTranslationIdentifier != null && templateTranslationIdentifier.Length > 0)
                        {
                            if (translationsIdentifierNode == null)
                            {
                                translationsIdentifierNode = appDoc.CreateElement("SilverTranslationsIdentifier");
                                appSolutionNode.InsertAfter(translationsIdentifierNode, lastSolutionPropertyNode);
                            }
                            translationsIdentifierNode.InnerText = templateTranslationIdentifier;
                            lastSolutionPropertyNode = translationsIdentifierNode;
                        }
                        else
                        {
                            if (translationsIdentifierNode != null)
                            {
                                appSolutionNode.RemoveChild(translationsIdentifierNode);
                            }
                        }
                    }

                    // Compared against the decrypted template value. A non-empty value is written
                    // encrypted with this solution's key, and an empty one removes the element.
                    if (solutionConfig.SilverTranslationsDatabase != templateTranslationDatabase)
                    {
                        //SilverTranslationsDatabase
                        XmlNode translationsDatabaseNode = appSolutionNode.SelectSingleNode("SilverTranslationsDatabase");
                        if (templateTranslationDatabase != null && templateTranslationDatabase.Length > 0)
                        {
                            if (translationsDatabaseNode == null)
                            {
                                translationsDatabaseNode = appDoc.CreateElement("SilverTranslationsDatabase");
                                appSolutionNode.InsertAfter(translationsDatabaseNode, lastSolutionPropertyNode);
                            }
                            translationsDatabaseNode.InnerText = encryptor.Encrypt(templateTranslationDatabase);
                            lastSolutionPropertyNode = translationsDatabaseNode;
                        }
                        else
                        {
                            if (translationsDatabaseNode != null)
                            {
                                appSolutionNode.RemoveChild(translationsDatabaseNode);
                            }
                        }
                    }

                    // Template databases without a registered domain get one here, matching the
                    // databases created in the database stage. Identifiers that are already
                    // registered are skipped.
                    if (templateConfig.TemplateDatabases.Count > 0)
                    {
                        XmlNode domainsNode = appSolutionNode.SelectSingleNode("Domains");
                        XmlNode oledbDomainsNode = domainsNode.SelectSingleNode("OleDBDomains");
                        foreach (TemplateDatabase database in templateConfig.TemplateDatabases)
                        {
                            if (solutionConfig.Domains.OleDB.Find(delegate (SilverSolutionDomainOleDB p) { return p.Identifier == database.Identifier; }) == null)
                            {
                                // first set up some server and name variables
                                string serverName = database.DatabaseServer;
                                string databaseNamePrefix = database.DatabaseNamePrefix;
                                if (serverName.Length == 0 || serverName.Equals(silverApplication.Configuration.DefaultDatabaseServer, StringComparison.InvariantCultureIgnoreCase))
                                    databaseNamePrefix = silverApplication.Configuration.DefaultDatabasePrefix + databaseNamePrefix;
                                if (serverName.Length == 0)
                                    serverName = silverApplication.Configuration.DefaultDatabaseServer;
                                string databaseName = databaseNamePrefix + solutionName;

                                string connectionString = CreateOleDBConnectionString(serverName, databaseName);
                                // When the OleDBDomains element is absent, it is created as the
                                // first child of Domains.
                                if (oledbDomainsNode == null)
                                {
                                    oledbDomainsNode = appDoc.CreateElement("OleDBDomains");
                                    domainsNode.PrependChild(oledbDomainsNode);
                                }
                                SilverSolutionDomainOleDB domainOleDB = new SilverSolutionDomainOleDB();
                                domainOleDB.Identifier = database.Identifier;
                                domainOleDB.OleDBType = database.DatabaseType;
                                // Domain connection strings are stored encrypted with the
                                // solution's key, as CreateNewSolution does.
                                domainOleDB.ConnectionString = encryptor.Encrypt(connectionString);
                                oledbDomainsNode.AppendChild(domainOleDB.CreateNode(appDoc));

                            }
                        }
                    }

                    // Saved before the reload so ReloadSolution sees the new attributes and
                    // domains. A reload failure is recorded as an error.
                    appDoc.Save(appPath);
                    try
                    {
                        silverApplication.ReloadSolution(solutionName, null);
                    }
                    catch (Exception e)
                    {
                        errors.Add(new Error("UpdateSolution: Can not reload solution '" + solutionName + "': " + e.Message));
                    }
                }
                // Runs whenever the file stage ran, even if errors arose in it, so the theme
                // follows the current application document.
                solutionConfig.ReloadTheme(silverApplication.Configuration.ApplicationDocument);

            }
            // True only when no error is recorded at all, including entries left from earlier
            // calls.
            return (this.errors.Count == 0);
        }

        /// <summary>
        /// RenameSolution
        /// </summary>
        /// <param name="orgSolutionName"></param>
        /// <param name="newSolutionName"></param>
        /// <param name="currentPartnerID"></param>
        /// <param name="validateOnly"></param>
        /// <returns></returns>
        public bool RenameSolution(string orgSolutionName, string newSolutionName, Guid currentPartnerID, bool validateOnly)
        {
            // These IDs come from the central solution entity. They remain empty GUIDs when the
            // entity is not found, and every later use sits behind an error check.
            Guid orgSolutionID = Guid.Empty;
            Guid orgPartnerID = Guid.Empty;
            Guid orgTemplateID = Guid.Empty;
            Guid orgSourceTemplateID = Guid.Empty;

            SilverSolutionController solutionController = null;
            SilverBusinessEntity sbeSolution = null;

            // Cleared so that the many error checks below only see this call's problems.
            errors.Clear();

            // The old name is checked before it is used in the trace file name and in folder
            // paths.
            if (!IsValidSolutionName(orgSolutionName))
            {
                errors.Add(new Error("Solution name is not a valid name."));
                return false;
            }

            // The trace file is named after the old name and the current minute, inside a
            // RenameLog folder under Xml.
            SilverTrace trace = new SilverTrace(Path.Combine(rootDirectory, "Xml", "RenameLog"), orgSolutionName + "_" + DateTime.Now.ToString("yyyyMMddhhmm") + ".txt");

            // prevalidation
            trace.AppendHeader();
            trace.AppendLine(String.Format("Rename solution '{0}' to '{1}'", orgSolutionName, newSolutionName));
            trace.AppendLine("Prevalidation started");

            // The first failed check ends prevalidation, and the central lookups only run when
            // both names pass. Example: renaming Alpha to alpha is refused as a case-only change,
            // while Alpha to Beta goes on to the lookups.
            if (orgSolutionName.Equals("SilverCentral", StringComparison.InvariantCultureIgnoreCase) || orgSolutionName.Equals("EssenceCore", StringComparison.InvariantCultureIgnoreCase) || orgSolutionName.Equals("Silver", StringComparison.InvariantCultureIgnoreCase))
            {
                errors.Add(new Error("System solution names can not be renamed."));
            }
            else if (orgSolutionName == newSolutionName)
            {
                errors.Add(new Error("Solution names are equal."));
            }
            else if (orgSolutionName.Equals(newSolutionName, StringComparison.InvariantCultureIgnoreCase))
            {
                errors.Add(new Error("Solution names differs in case only."));
            }
            else if (!IsValidSolutionName(newSolutionName))
            {
                errors.Add(new Error("New solution name is not a valid name"));
            }
            else if (ReservedSolutionName(newSolutionName))
            {
                errors.Add(new Error("New solution name is a reserved name"));
            }
            else
            {

                solutionController = ControllerFactory.SilverSolutionController;
                sbeSolution = solutionController.SearchEntity(orgSolutionName);
                if (sbeSolution == null)
                {
                    errors.Add(new Error("The solution which should be renamed does not exist."));
                }
                else
                {
                    // Only the main partner may rename. A solution from which a template was made,
                    // shown by a template ID that differs from its source template ID, cannot be
                    // renamed.
                    orgSolutionID = (Guid)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID).Value;
                    orgPartnerID = (Guid)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID).Value;
                    orgTemplateID = (Guid)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value;
                    orgSourceTemplateID = (Guid)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID).Value;

                    if (orgPartnerID != currentPartnerID)
                    {
                        errors.Add(new Error("Partner is not main partner of this solution: " + orgSolutionName));
                    }
                    if (orgTemplateID != orgSourceTemplateID)
                    {
                        errors.Add(new Error("A template is created for this solution: " + orgSolutionName));
                    }

                }
                // A central solution entity that already uses the new name also blocks the rename.
                SilverBusinessEntity sbeNewSolution = solutionController.SearchEntity(newSolutionName);

                if (sbeNewSolution != null)
                {
                    errors.Add(new Error("A solution with the new name already exists"));
                }
            }
            // Prevalidation errors are copied into the trace. Validation and renaming are then
            // skipped, but the trace still gets its footer.
            if (this.errors.Count > 0)
            {
                foreach (Error err in this.errors)
                    trace.AppendLine(err.Message);
                trace.AppendLine("Prevalidation finished with errors");
            }
            else
            {
                trace.AppendLine("Prevalidation finished successfully");
            }

            // validation

            string silverPath;
            XmlNode solutionNode = null;
            XmlDocument applicationDoc = new XmlDocument();
            XmlNode solutionNodeElement;
            string oldConfigFileName = "";
            string newConfigFileName;
            string oldLicFileName;
            string newLicFileName;
            string oldCircleMenuFile;
            string newCircleMenuFile;
            string oldSolutionTheme = "";
            string newSolutionTheme = "";
            string oldStyleSheet = "";
            string newStyleSheet = "";

            if (this.errors.Count == 0)
            {
                // Validation checks every target that the rename would create: folders, the
                // application file, the configuration files, the themes file and the central
                // entities.
                trace.AppendLine("Validation started");
                if (this.errors.Count == 0)
                {
                    // check existance of new folders
                    silverPath = Path.Combine(rootDirectory, "Xml", newSolutionName);
                    if (Directory.Exists(silverPath))
                    {
                        errors.Add(new Error("Can not rename folder, name is already in use: " + silverPath));
                    }

                    silverPath = Path.Combine(rootDirectory, "Portal", "Solutions", newSolutionName);
                    if (Directory.Exists(silverPath))
                    {
                        errors.Add(new Error("Can not rename folder, name is already in use: " + silverPath));
                    }
                    silverPath = Path.Combine(rootDirectory, "Upload", newSolutionName);
                    if (Directory.Exists(silverPath))
                    {
                        errors.Add(new Error("Can not rename folder, name is already in use: " + silverPath));
                    }
                }

                if (this.errors.Count == 0)
                {
                    // check existance of new name
                    applicationDoc.Load(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                    // The old node must exist on this server, and no node may carry the new name
                    // yet.
                    solutionNode = applicationDoc.SelectSingleNode("SilverApplication/Solutions/Solution[@name='" + orgSolutionName + "']");
                    if (solutionNode == null)
                    {
                        errors.Add(new Error("The solution to be renamed can not be found on this server in SilverApplication.xml"));
                    }
                    XmlNode newSolutionNode = applicationDoc.SelectSingleNode("SilverApplication/Solutions/Solution[@name='" + newSolutionName + "']");
                    if (newSolutionNode != null)
                    {
                        errors.Add(new Error("The new solution name is already in use in SilverApplication.xml"));
                    }
                }

                // determine the name of the companion configfiles, supporting activation and customtheme file
                solutionNodeElement = null;
                oldConfigFileName = "";
                newConfigFileName = "";
                oldLicFileName = "";
                newLicFileName = "";
                oldCircleMenuFile = "";
                newCircleMenuFile = "";
                oldSolutionTheme = "";
                newSolutionTheme = "";
                oldStyleSheet = "";
                newStyleSheet = "";
                SilverAccessControllerController silverAccessControllerController = null;
                SilverBusinessEntityList accessControllerentities = null;
                SilverBusinessEntityList newAccessControllerentities = null;
                BasicSilverUserController basicSilverUserController = null;
                SilverBusinessEntityList basicSUentities = null;
                SilverBusinessEntityList newBasicSUentities = null;
                SilverPreferenceController silverPreferenceController = null;
                SilverBusinessEntityList preferenceEntities = null;
                SilverBusinessEntityList newPreferenceEntities = null;
                XmlNode solutionSettingsNode = null;
                SilverSolutionSettings solutionSettings = null;

                XmlDocument solutionDoc = new XmlDocument();
                if (this.errors.Count == 0)
                {
                    if (this.errors.Count == 0)
                    {
                        solutionNodeElement = solutionNode.SelectSingleNode("SilverBusinessControllerConfigurationFile");
                        oldConfigFileName = solutionNodeElement.InnerText;
                        newConfigFileName = oldConfigFileName;
                        // Only a configuration file that follows the default pattern is renamed.
                        // Example: Alpha_Solution.xml becomes Beta_Solution.xml, while a custom
                        // name such as Main.xml is kept.
                        if (oldConfigFileName == orgSolutionName + "_Solution.xml")
                        {
                            newConfigFileName = newSolutionName + "_Solution.xml";
                        }
                        if (oldConfigFileName != newConfigFileName)
                        {
                            if (File.Exists(Path.Combine(rootDirectory, "Xml", newConfigFileName)))
                            {
                                errors.Add(new Error("Configuration file already exists: " + newConfigFileName));
                            }
                        }
                    }

                    if (this.errors.Count == 0)
                    {
                        // The license file name follows the configuration file name. Example:
                        // Alpha_Solution.xml gives Alpha_Solution.lic and Beta_Solution.lic. A
                        // clash only counts when the old license file exists.
                        oldLicFileName = oldConfigFileName.Replace(".xml", ".lic");
                        newLicFileName = newConfigFileName.Replace(".xml", ".lic");
                        if (oldLicFileName != newLicFileName)
                        {
                            if (File.Exists(Path.Combine(rootDirectory, "Xml", oldLicFileName)) && File.Exists(Path.Combine(rootDirectory, "Xml", newLicFileName)))
                            {
                                errors.Add(new Error("License file already exists: " + newLicFileName));
                            }
                        }
                    }

                    // The settings of the current configuration file supply the circles file name.
                    // They are rewritten and saved under the new file name during renaming.
                    solutionDoc.Load(Path.Combine(rootDirectory, "Xml", oldConfigFileName));
                    solutionSettingsNode = solutionDoc.SelectSingleNode("SilverConfiguration/SolutionSettings");
                    solutionSettings = new SilverSolutionSettings(solutionSettingsNode);

                    oldCircleMenuFile = solutionSettings.CircleMenuFile;
                    newCircleMenuFile = solutionSettings.CircleMenuFile;
                    if (this.errors.Count == 0)
                    {
                        // The circles file follows the same default-name rule: Alpha_Circles.xml
                        // becomes Beta_Circles.xml, and any other name is kept.
                        if (oldCircleMenuFile == (orgSolutionName + "_Circles.xml"))
                        {
                            newCircleMenuFile = newSolutionName + "_Circles.xml";
                        }
                        if (oldCircleMenuFile != newCircleMenuFile)
                        {
                            if (File.Exists(Path.Combine(rootDirectory, "Xml", oldCircleMenuFile)) && File.Exists(Path.Combine(rootDirectory, "Xml", newCircleMenuFile)))
                            {
                                errors.Add(new Error("Circles file already exists: " + newCircleMenuFile));
                            }
                        }
                    }

                    // A theme counts as custom when the silverTheme attribute equals the old name,
                    // and only then are the theme entry and its stylesheet renamed. The stylesheet
                    // must end in .css and exist in Portal/css, and its new name <new>.css must
                    // still be free.
                    if (solutionNode.Attributes["silverTheme"] != null)
                    {
                        if (solutionNode.Attributes["silverTheme"].Value == orgSolutionName)
                        {
                            // solution has custom theme
                            string themesPath = Path.Combine(rootDirectory, "Xml", "SilverThemes.xml");
                            XmlDocument themesDoc = new XmlDocument();
                            themesDoc.Load(themesPath);
                            XmlNode oldSolutionThemeNode = themesDoc.SelectSingleNode("SilverThemes/SilverTheme[@name='" + orgSolutionName + "']");
                            XmlNode newSolutionThemeNode = themesDoc.SelectSingleNode("SilverThemes/SilverTheme[@name='" + newSolutionName + "']");
                            if (newSolutionThemeNode == null)
                            {
                                if (oldSolutionThemeNode != null)
                                {
                                    // supported theme data = new silversolution name
                                    oldSolutionTheme = orgSolutionName;
                                    newSolutionTheme = newSolutionName;

                                    XmlAttribute styleSheetAttribute = oldSolutionThemeNode.Attributes["stylesheet"];
                                    if (styleSheetAttribute != null && styleSheetAttribute.Value.EndsWith(".css"))
                                    {
                                        if (File.Exists(Path.Combine(rootDirectory, "Portal", "css", styleSheetAttribute.Value)))
                                        {
                                            if (!File.Exists(Path.Combine(rootDirectory, "Portal", "css", newSolutionName + ".css")))
                                            {
                                                oldStyleSheet = styleSheetAttribute.Value;
                                                newStyleSheet = newSolutionName + ".css";
                                            }
                                            else
                                            {
                                                errors.Add(new Error("The stylesheet in SilverThemes.xml can not be renamed, name is already in use."));
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Error("Can not find custom stylesheet in the stylesheet folder."));
                                        }

                                    }
                                }
                                else
                                {
                                    errors.Add(new Error("Can not find custom theme in SilverThemes.xml"));
                                }
                            }
                            else
                            {
                                errors.Add(new Error("Can not rename custom theme, name is already in use."));
                            }
                        }
                    }

                    if (this.errors.Count == 0)
                    {
                        // Supporting BCM's
                        silverAccessControllerController = ControllerFactory.SilverAccessControllerController;
                        // All entities under the old name are fetched now and updated during
                        // renaming. Any access controller, user or preference already under the
                        // new name blocks the rename.
                        accessControllerentities = silverAccessControllerController.SearchEntities(orgSolutionName);
                        newAccessControllerentities = silverAccessControllerController.SearchEntities(newSolutionName);
                        basicSilverUserController = ControllerFactory.BasicSilverUserController;
                        basicSUentities = basicSilverUserController.SearchBySolution(orgSolutionName);
                        newBasicSUentities = basicSilverUserController.SearchBySolution(newSolutionName);
                        silverPreferenceController = ControllerFactory.SilverPreferenceController;
                        preferenceEntities = silverPreferenceController.SearchEntities(orgSolutionName);
                        newPreferenceEntities = silverPreferenceController.SearchEntities(newSolutionName);

                        if (newAccessControllerentities.Count > 0)
                        {
                            errors.Add(new Error("New solution name is already in use in BusinessController: SilverAccessController"));
                        }
                        if (newBasicSUentities.Count > 0)
                        {
                            errors.Add(new Error("New solution name is already in use in BusinessController: SilverUser"));
                        }
                        if (newPreferenceEntities.Count > 0)
                        {
                            errors.Add(new Error("New solution name is already in use in BusinessController SilverPreference"));
                        }
                    }

                    if (this.errors.Count > 0)
                    {
                        foreach (Error err in this.errors)
                            trace.AppendLine(err.Message);
                        trace.AppendLine("Validation finished with errors");
                    }
                    else
                    {
                        trace.AppendLine("Validation finished successfully");
                    }
                }

                // rename
                if (this.errors.Count == 0)
                {
                    // With validateOnly set, nothing is changed and the result reflects validation
                    // alone.
                    if (!validateOnly)
                    {
                        trace.AppendLine("Renaming started");

                        // create SilverRecord
                        trace.AppendLine("Create SilverRecoder record");
                        SilverRecoderController rbc = ControllerFactory.SilverRecoderController;
                        // The rename record is created first. A failure to create it is only
                        // traced and does not stop the rename.
                        rbc.CreateRecoder(orgSolutionID, orgSolutionName, newSolutionName, currentPartnerID);
                        if (rbc.Errors.Count == 0)
                            trace.AppendLine("SilverRecoder record created, key = " + rbc.Controller.MainBusinessEntity.Data.KeyProperty.ValueToString);
                        else
                            trace.AppendLine("SilverRecoder record not created");

                        // rename App_Data folder
                        if (this.errors.Count == 0)
                        {
                            // From here on each step runs only while no error is recorded, so a
                            // failed move stops all later file and entity steps. Steps already
                            // done are not undone.
                            try
                            {
                                if (Directory.Exists(Path.Combine(rootDirectory, "Xml", orgSolutionName)))
                                {
                                    trace.AppendLine("Rename App_Data folder");
                                    // Directory.Move throws when the target exists. Validation has
                                    // checked the target folder names beforehand.
                                    Directory.Move(Path.Combine(rootDirectory, "Xml", orgSolutionName), Path.Combine(rootDirectory, "Xml", newSolutionName));
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename App_Data folder: " + e.Message));
                            }
                        }

                        // rename Portal/Solutions folder
                        if (errors.Count == 0)
                        {
                            try
                            {
                                if (Directory.Exists(Path.Combine(rootDirectory, "Portal", "Solutions", orgSolutionName)))
                                {
                                    trace.AppendLine("Rename Portal/Solutions folder");
                                    Directory.Move(Path.Combine(rootDirectory, "Portal", "Solutions", orgSolutionName), Path.Combine(rootDirectory, "Portal", "Solutions", newSolutionName));
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename Portal folder: " + e.Message));
                            }
                        }

                        // rename Upload folder
                        if (errors.Count == 0)
                        {
                            try
                            {
                                if (Directory.Exists(Path.Combine(rootDirectory, "Upload", orgSolutionName)))
                                {
                                    trace.AppendLine("Rename Upload folder");
                                    Directory.Move(Path.Combine(rootDirectory, "Upload", orgSolutionName), Path.Combine(rootDirectory, "Upload", newSolutionName));
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename Upload folder: " + e.Message));
                            }
                        }

                        // rename configfile
                        if (errors.Count == 0)
                        {
                            try
                            {
                                if (oldConfigFileName != newConfigFileName)
                                {
                                    trace.AppendLine("Rename configuration file");
                                    File.Move(Path.Combine(rootDirectory, "Xml", oldConfigFileName), Path.Combine(rootDirectory, "Xml", newConfigFileName));
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename configuration file: " + e.Message));
                            }
                        }

                        // rename licensefile
                        if (errors.Count == 0)
                        {
                            try
                            {
                                if (oldLicFileName != newLicFileName)
                                {
                                    if (File.Exists(Path.Combine(rootDirectory, "Xml", oldLicFileName)))
                                    {
                                        trace.AppendLine("Rename license file");
                                        File.Move(Path.Combine(rootDirectory, "Xml", oldLicFileName), Path.Combine(rootDirectory, "Xml", newLicFileName));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename license file: " + e.Message));
                            }
                        }

                        // rename circlesfile
                        if (errors.Count == 0)
                        {
                            try
                            {
                                if (oldCircleMenuFile != newCircleMenuFile)
                                {
                                    trace.AppendLine("Rename circles file");
                                    File.Move(Path.Combine(rootDirectory, "Xml", oldCircleMenuFile), Path.Combine(rootDirectory, "Xml", newCircleMenuFile));
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Can not rename circle menu file: " + e.Message));
                            }
                        }

                        // rename SilverSolution entity
                        if (errors.Count == 0)
                        {
                            trace.AppendLine("Rename solution in businessentity SilverSolution");
                            // The solution name and realm columns both take the new name.
                            sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = newSolutionName;
                            sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_REALM).Value = newSolutionName;
                            solutionController.UpdateEntity(sbeSolution.Data);
                        }

                        Guid? consumerAccessControllerID = null;

                        // rename SilverAccessController entity
                        if (errors.Count == 0)
                        {
                            trace.AppendLine("Rename solution in businessentity SilverAccessController");
                            // The consumer access controller's key is kept so the next step can
                            // tell consumer users apart from the others.
                            foreach (SilverBusinessEntity sbeAccessController in accessControllerentities)
                            {
                                if (sbeAccessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).ValueToString == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_CONSUMERUSER)
                                {
                                    consumerAccessControllerID = (Guid?)sbeAccessController.Data.KeyProperty.Value;
                                }
                                sbeAccessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = newSolutionName;
                                silverAccessControllerController.UpdateEntity(sbeAccessController.Data);
                            }
                        }

                        // rename BasicUser entity
                        if (errors.Count == 0)
                        {
                            trace.AppendLine("Rename solution in businessentity SilverUser");
                            foreach (SilverBusinessEntity sbeUser in basicSUentities)
                            {
                                sbeUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_BASICUSER_SOLUTION).Value = newSolutionName;
                                BusinessEntityProperty userNameProperty = sbeUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_BASICUSER_USERNAME);
                                BusinessEntityProperty accessControllerIdProperty = sbeUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_BASICUSER_ACCESSCONTROLLERID);
                                if ((Guid?)accessControllerIdProperty.Value == consumerAccessControllerID)
                                {
                                    if (userNameProperty.ValueToString.StartsWith(orgSolutionName + "_"))
                                    {
                                        userNameProperty.Value = userNameProperty.ValueToString.Replace(orgSolutionName + "_", newSolutionName + "_");
                                    }
                                }
                                else
                                {
                                    if (userNameProperty.ValueToString.StartsWith(orgSolutionName + "\\"))
                                    {
                                        userNameProperty.Value = userNameProperty.ValueToString.Replace(orgSolutionName + "\\", newSolutionName + "\\");
                                    }
                                }
                                basicSilverUserController.UpdateEntity(sbeUser.Data);
                            }
                        }

                        // rename SilverPreference entity
                        if (this.errors.Count == 0)
                        {
                            trace.AppendLine("Rename solution in businessentity SilverPreference");
                            foreach (SilverBusinessEntity sbePreference in preferenceEntities)
                            {
                                sbePreference.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PREFERENCES_SOLUTION).Value = newSolutionName;
                                silverPreferenceController.UpdateEntity(sbePreference.Data);
                            }
                        }

                        // rename supportedthemename if <orgSolutionName>
                        if (this.errors.Count == 0)
                        {
                            // The theme variables differ only when validation found a custom
                            // theme, so this rename and the attribute change further down happen
                            // only in that case.
                            if (oldSolutionTheme != newSolutionTheme)
                            {
                                try
                                {
                                    string themesPath = Path.Combine(rootDirectory, "Xml", "SilverThemes.xml");
                                    trace.AppendLine("Rename custom theme in SilverThemes.xml");
                                    XmlDocument themesDoc = new XmlDocument();
                                    themesDoc.Load(themesPath);
                                    XmlNode solutionThemeNode = themesDoc.SelectSingleNode("SilverThemes/SilverTheme[@name='" + oldSolutionTheme + "']");
                                    if (solutionThemeNode != null)
                                    {
                                        solutionThemeNode.Attributes["name"].Value = newSolutionTheme;
                                        if (oldStyleSheet != newStyleSheet)
                                        {
                                            solutionThemeNode.Attributes["stylesheet"].Value = newStyleSheet;
                                        }
                                        themesDoc.Save(themesPath);
                                    }
                                }
                                catch (Exception)
                                {
                                    this.errors.Add(new Error("Failed to update SilverThemes.xml"));
                                }
                            }
                        }

                        // rename CSS file
                        if (this.errors.Count == 0)
                        {
                            // oldStyleSheet stays empty unless a custom .css stylesheet was found,
                            // so equal values skip the move.
                            if (oldStyleSheet != newStyleSheet)
                            {
                                trace.AppendLine("Rename custom stylesheet");
                                try
                                {
                                    File.Move(Path.Combine(rootDirectory, "Portal", "css", oldStyleSheet), Path.Combine(rootDirectory, "Portal", "css", newStyleSheet));
                                }
                                catch (Exception)
                                {
                                    this.errors.Add(new Error("Failed to rename custom stylesheet"));
                                }
                            }
                        }

                        // rename solution configuration entity
                        if (this.errors.Count == 0)
                        {
                            try
                            {
                                trace.AppendLine("Rename solution in SilverApplication.xml");
                                // The node was loaded during validation. After saving, the file is
                                // reloaded into the application's configuration document so later
                                // lookups see the new name.
                                solutionNode.Attributes["name"].Value = newSolutionName;
                                if (oldSolutionTheme != newSolutionTheme)
                                {
                                    solutionNode.Attributes["silverTheme"].Value = newSolutionTheme;
                                }
                                // The configuration file element takes the new file name, matching
                                // the file moved earlier.
                                solutionNodeElement.InnerText = newConfigFileName;
                                applicationDoc.Save(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                                silverApplication.Configuration.ApplicationDocument.Load(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                            }
                            catch (Exception e)
                            {
                                this.errors.Add(new Error("Error saving Application.xml: " + e.Message));
                            }
                        }

                        // update solution settings in configuration
                        if (this.errors.Count == 0)
                        {
                            try
                            {
                                trace.AppendLine("Update solution settings");
                                solutionSettings.SolutionName = newSolutionName;
                                solutionSettings.SolutionFileName = newConfigFileName;
                                solutionSettings.CircleMenuFile = newCircleMenuFile;
                                solutionSettings.UpdateNode(solutionSettingsNode);
                                // Saved under the new file name, which the earlier file move
                                // already created.
                                solutionDoc.Save(Path.Combine(rootDirectory, "Xml", newConfigFileName));
                            }
                            catch (Exception e)
                            {
                                this.errors.Add(new Error("Error updating and saving solution settings: " + e.Message));
                            }
                        }

                        // update new datahash in SilverSolution
                        if (this.errors.Count == 0)
                        {
                            // The hash is stored under the new name, which the entity rename has
                            // already set.
                            string newConfigHash = Security.SecurityUtils.HashCode(solutionDoc);
                            trace.AppendLine("Update new configHash in businessentity SilverSolution");
                            solutionController.UpdateConfigHash(newSolutionName, newConfigHash);
                        }

                        // rename scheduler file

                        string schedulerFileName = Path.Combine(rootDirectory, "Xml", "SilverSchedule.xml");
                        // The scheduler file is optional. Only a Solution entry carrying the old
                        // name is renamed.
                        if (this.errors.Count == 0 && File.Exists(schedulerFileName))
                        {
                            try
                            {
                                trace.AppendLine("Rename solution in Scheduler.xml");
                                XmlDocument schedulerDoc = new XmlDocument();
                                schedulerDoc.Load(schedulerFileName);
                                XmlNode schedulerSolutionNode = schedulerDoc.SelectSingleNode("SilverService/Solutions/Solution[@name='" + orgSolutionName + "']");
                                if (schedulerSolutionNode != null)
                                {
                                    schedulerSolutionNode.Attributes["name"].Value = newSolutionName;
                                    schedulerDoc.Save(schedulerFileName);
                                }
                            }
                            catch (Exception e)
                            {
                                this.errors.Add(new Error("Error renaming solution in Scheduler.xml: " + e.Message));
                            }
                        }

                        // load new solution
                        trace.AppendLine("Load new solution into SilverApplication");
                        // Synchronization of both names runs even when a rename step failed.
                        silverApplication.SynchronizeSolution(newSolutionName, null);

                        // refresh current
                        trace.AppendLine("Unload old solution from SilverApplication");
                        silverApplication.SynchronizeSolution(orgSolutionName, null);

                        // The theme is refreshed only when the custom theme was renamed.
                        if (oldSolutionTheme != newSolutionTheme)
                        {
                            SilverSolutionConfiguration solutionConfiguration = silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == newSolutionName; });
                            if (solutionConfiguration != null)
                            {
                                solutionConfiguration.ReloadTheme(silverApplication.Configuration.ApplicationDocument);
                            }
                        }

                        if (this.errors.Count > 0)
                        {
                            foreach (Error err in this.errors)
                                trace.AppendLine(err.Message);
                            trace.AppendLine("Renaming finished with errors.");
                        }
                        else
                        {
                            trace.AppendLine("Renaming finished successfully.");
                        }
                    }
                }
            }

            // The footer is written on every path once the trace exists, including failed
            // prevalidation.
            trace.AppendFooter();
            return (this.errors.Count == 0);
        }

        /// <summary>
        /// DeleteSolution
        /// </summary>
        /// <param name="solutionName"></param>
        /// <returns></returns>
        public bool DeleteSolution(string solutionName)
        {
            // The name is checked before it forms the log file name and folder paths. This early
            // exit writes no log.
            if (!IsValidSolutionName(solutionName))
            {
                this.errors.Clear();
                this.errors.Add(new Error("Solution name is not a valid name."));
                return false;
            }
            string deleteLogDir = Path.Combine(rootDirectory, "Xml", "DeleteLog");
            // The delete log name has no timestamp, so repeated deletions of one name append to
            // the same file.
            string deleteLogFile = Path.Combine(deleteLogDir, solutionName + ".log");
            LogLine(deleteLogDir, deleteLogFile, true, String.Format("Deletion of solution {0} started.", solutionName), false);
            LogLine(deleteLogDir, deleteLogFile, false, String.Format("Validation of solution {0} started.", solutionName), false);
            // Cleared after the first log lines, so Errors holds only this call's validation
            // results.
            this.errors.Clear();

            SilverSolutionConfiguration solutionConfiguration = silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == solutionName; });
            // Only partner sessions may delete. Every other session type gets an error.
            if (this.accessControllerFacade.SessionType == SessionTypes.Partner)
            {
                Guid partnerID = this.GetCurrentPartnerID.Value;
                if (solutionConfiguration != null)
                {
                    SilverSolutionController sbc = new SilverSolutionController(this.accessControllerFacade);
                    SilverBusinessEntity sbeSolution = sbc.SearchEntity(solutionName);
                    if (sbeSolution != null)
                    {
                        Guid solutionPartnerID = (Guid)sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID).Value;
                        // A solution owned by another partner may only be deleted when the current
                        // partner owns this server's instance.
                        if (solutionPartnerID != partnerID)
                        {
                            // check if instance owner is working on current solution
                            SilverInstanceController sic = new SilverInstanceController(this.accessControllerFacade);
                            SilverBusinessEntity sbeInstance = sic.RetrieveEntity((Guid)silverApplication.InstanceID);
                            if (sbeInstance != null)
                            {
                                Guid instancePartnerID = (Guid)sbeInstance.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_PARTNERID).Value;
                                if (instancePartnerID != partnerID)
                                {
                                    this.errors.Add(new Error("Not allowed to delete solution."));
                                }
                            }
                            else
                            {
                                this.errors.Add(new Error("Can not find SilverInstance."));
                            }
                        }
                        if (this.errors.Count == 0)
                        {
                            // The flags are compared as the text "1". An active solution must be
                            // deactivated first, and a template found under the solution's name
                            // blocks deletion.
                            if (sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DELETED).ValueToString == "1")
                            {
                                this.errors.Add(new Error("Solution is already marked as Deleted"));
                            }
                            else if (sbeSolution.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).ValueToString == "1")
                            {
                                this.errors.Add(new Error("Solution should be deactivated first."));
                            }
                            else
                            {
                                // check dependency on other templates
                                SilverTemplateController stc = new SilverTemplateController(this.accessControllerFacade);
                                SilverBusinessEntity sbeTemplate = stc.SearchEntity(solutionName);
                                if (sbeTemplate != null)
                                {
                                    this.errors.Add(new Error("A template is based on this solution."));
                                }
                            }
                        }
                    }
                    else
                    {
                        this.errors.Add(new Error(String.Format("Can not find solution {0} in central database", solutionName)));
                    }
                }
                else
                {
                    this.errors.Add(new Error("Can not find solution on this server."));
                }
            }
            else
            {
                this.errors.Add(new Error("Not allowed to delete solutions"));
            }

            // delete
            if (this.errors.Count > 0)
            {
                foreach (Error err in this.errors)
                {
                    LogLine(deleteLogDir, deleteLogFile, false, "Error: " + err.Message, false);
                }
                LogLine(deleteLogDir, deleteLogFile, false, "Validation ended with errors", false);
            }
            else
            {
                LogLine(deleteLogDir, deleteLogFile, false, "Validation ended successfully", false);
            }

            // After validation, each cleanup step logs its own failure and continues, so the
            // method returns true even when files or databases remain.
            if (this.errors.Count == 0)
            {
                SilverSolutionController sbc = new SilverSolutionController(this.accessControllerFacade);
                // if safe to delete, mark as deleted, which is recoverable
                sbc.MarkForDeletion(solutionName);
                LogLine(deleteLogDir, deleteLogFile, false, String.Format("Solution {0} is marked for deletion.", solutionName), false);
                LogLine(deleteLogDir, deleteLogFile, false, "Deleting files from App_Data started.", false);

                string solutionDir = Path.Combine(rootDirectory, "Xml", solutionName);
                if (Directory.Exists(solutionDir))
                {
                    try
                    {
                        // The recursive delete removes the export and printing templates and any
                        // other files under Xml/<solution>.
                        Directory.Delete(solutionDir, true);
                    }
                    catch (Exception e)
                    {
                        LogLine(deleteLogDir, deleteLogFile, false, String.Format("Error deleting directory '{0}': {1}", solutionDir, e.Message), false);
                    }
                }

                LogLine(deleteLogDir, deleteLogFile, false, "Deleting files from App_Data finished.", false);

                string portalDir = Path.Combine(rootDirectory, "Portal", "Solutions", solutionName);
                if (Directory.Exists(portalDir))
                {
                    try
                    {
                        Directory.Delete(portalDir, true);
                        LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deleting directory '{0}' successfull", portalDir), false);
                    }
                    catch (Exception e)
                    {
                        LogLine(deleteLogDir, deleteLogFile, false, String.Format("Error deleting directory '{0}': {1}", portalDir, e.Message), false);
                    }
                }

                // get files from settings
                string installDir = Path.Combine(rootDirectory, "Xml");

                XmlDocument solutionDoc = new XmlDocument();
                // File names are read from the solution's own settings before the files are
                // removed. The license name is derived by replacing .xml with .lic.
                solutionDoc.Load(Path.Combine(installDir, solutionConfiguration.BusinessControllersConfigurationFile));
                SilverSolutionSettings settings = new SilverSolutionSettings(solutionDoc.SelectSingleNode("SilverConfiguration/SolutionSettings"));
                string[] filenames = new string[] { settings.SolutionFileName, settings.CircleMenuFile, settings.SolutionFileName.Replace(".xml", ".lic") };
                foreach (string filename in filenames)
                {
                    if (File.Exists(Path.Combine(installDir, filename)))
                    {
                        try
                        {
                            File.Delete(Path.Combine(installDir, filename));
                            LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deleting configuration xml '{0}' done.", filename), false);
                        }
                        catch (Exception e)
                        {
                            LogLine(deleteLogDir, deleteLogFile, false, String.Format("Error deleting configuration xml '{0}': {1}", filename, e.Message), false);
                        }
                    }
                }

                foreach (SilverSolutionDomainOleDB domain in solutionConfiguration.Domains.OleDB)
                {
                    // Only SQL Server databases are dropped. Domains of other types are left as
                    // they are.
                    if (domain.OleDBType == OLEDBTYPES.MSSQLSERVER)
                    {
                        try
                        {
                            // The stored connection string is parsed, and without an Initial
                            // Catalog nothing is dropped.
                            OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder(domain.ConnectionString);
                            if (sb.ContainsKey("Initial Catalog"))
                            {
                                string databaseName = sb["Initial Catalog"].ToString();
                                // The name is bracket-quoted with ] doubled. Example: a]b gives
                                // DROP DATABASE [a]]b]. The connection is then pointed at master,
                                // because a database cannot be dropped while it is the
                                // connection's current database.
                                string command = "DROP DATABASE [" + databaseName.Replace("]", "]]") + "]";
                                sb["Initial Catalog"] = "master";

                                using OleDbConnection connection = new OleDbConnection(sb.ConnectionString);
                                OleDbCommand oleDbCommand = new OleDbCommand(command, connection);
                                connection.Open();
                                oleDbCommand.ExecuteNonQuery();
                                connection.Close();

                                LogLine(deleteLogDir, deleteLogFile, false, String.Format("Dropping database {0} successfull", databaseName), false);
                            }
                        }
                        catch (Exception e)
                        {
                            LogLine(deleteLogDir, deleteLogFile, false, String.Format("Error dropping database, identifier '{0}': {1}", domain.Identifier, e.Message), false);
                        }
                    }
                }

                // remove solution from memory
                LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deleting solution '{0}' from internal memory.", solutionName), false);
                // The solution is removed from the loaded solutions, the configuration list and
                // the cache before the application file is edited.
                silverApplication.Solutions.RemoveAll(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName); });
                silverApplication.Configuration.Solutions.RemoveAll(delegate (SilverSolutionConfiguration p) { return (p.Name == solutionName); });
                CacheManager.RemoveAllCache(solutionName);

                // remove solution from configurationfile
                try
                {
                    XmlDocument applicationDoc = new XmlDocument();
                    applicationDoc.Load(Path.Combine(installDir, "SilverApplication.xml"));
                    XmlNode solutionsNode = applicationDoc.SelectSingleNode("SilverApplication/Solutions");
                    // A missing node is skipped silently, and the file is saved only when a node
                    // was removed.
                    XmlNode solutionNode = solutionsNode.SelectSingleNode("Solution[@name='" + solutionName + "']");
                    if (solutionNode != null)
                    {
                        solutionsNode.RemoveChild(solutionNode);
                        applicationDoc.Save(Path.Combine(installDir, "SilverApplication.xml"));
                        LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deletion of solution '{0}' in SilverApplication.xml successfull", solutionName), false);
                    }
                }
                catch (Exception e)
                {
                    LogLine(deleteLogDir, deleteLogFile, false, String.Format("Error deleting solution '{0}' from SilverApplication.xml: {1}", solutionName, e.Message), false);
                }

                LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deletion of solution {0} finished.", solutionName), true);
                return true;

            }
            else
            {
                LogLine(deleteLogDir, deleteLogFile, false, String.Format("Deletion of solution {0} failed.", solutionName), true);
                return false;
            }
        }

        /// <summary>
        /// PackSolution
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="configStore"></param>
        /// <returns></returns>
        public byte[] PackSolution(string solutionName, ConfigurationStore configStore)
        {
            byte[] result = null;
            // Matches a loaded solution on both its name and its configuration store.
            SilverSolution solution = silverApplication.Solutions.Find(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName && p.ConfigurationManager.ConfigurationStore == configStore); });
            if (solution != null)
            {
                this.errors.Add(new Error("Can not create solution archive: archive handling is not available"));
            }
            else
            {
                this.errors.Add(new Error("Solution is not loaded"));
            }

            return result;
        }

        /// <summary>
        /// UnpackSolution
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="solutionArchive"></param>
        /// <param name="validateOnly"></param>
        /// <returns></returns>
        public bool UnpackSolution(string solutionName, string solutionArchive, bool validateOnly)
        {
            if (File.Exists(solutionArchive))
            {

                if (solutionName.Length == 0)
                {
                    this.errors.Add(new Error("Unpack solution: Can not read archive: archive handling is not available"));
                }
            }
            else
            {
                this.errors.Add(new Error("File does not exist: Solution archive"));
            }

            if (solutionName.Length > 0)
            {
                SilverSolutionController solutionController = ControllerFactory.SilverSolutionController;
                SilverBusinessEntity sbeSolution = solutionController.SearchEntity(solutionName);
                if (sbeSolution == null)
                {
                    this.errors.Add(new Error("Solution does not exist: " + solutionName));
                }
                XmlDocument applicationDoc = new XmlDocument();
                string appPath = Path.Combine(rootDirectory, "Xml", "SilverApplication.xml");
                applicationDoc.Load(appPath);
                XmlNode existingSolutionNode = applicationDoc.DocumentElement.SelectSingleNode("Solutions/Solution[@name='" + solutionName + "']");
                if (existingSolutionNode != null)
                {
                    this.errors.Add(new Error("Solution already exists on this server: " + solutionName));
                }

                if (this.errors.Count == 0)
                {
                    this.errors.Add(new Error("Unpack solution: Can not read archive: archive handling is not available"));
                }
            }
            return (this.errors.Count == 0);
        }

        /// <summary>
        /// UnpackSolutionComplete
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="validateOnly"></param>
        /// <returns></returns>
        public bool UnpackSolutionComplete(string solutionName, bool validateOnly)
        {
            // An empty name skips straight to the final error. A non-empty name must be a valid
            // file name, because it forms the unpack paths.
            if (solutionName.Length > 0 && !IsValidSolutionName(solutionName))
            {
                this.errors.Add(new Error("Unpack solution: Solution parameter is not a valid name."));
            }
            else if (solutionName.Length > 0)
            {
                // The solution must already be known centrally but must not yet be configured on
                // this server.
                SilverSolutionController solutionController = ControllerFactory.SilverSolutionController;
                SilverBusinessEntity sbeSolution = solutionController.SearchEntity(solutionName);
                if (sbeSolution == null)
                {
                    this.errors.Add(new Error("Solution does not exist: " + solutionName));
                }
                XmlDocument applicationDoc = new XmlDocument();
                string appPath = Path.Combine(rootDirectory, "Xml", "SilverApplication.xml");
                applicationDoc.Load(appPath);
                XmlNode existingSolutionNode = applicationDoc.DocumentElement.SelectSingleNode("Solutions/Solution[@name='" + solutionName + "']");
                if (existingSolutionNode != null)
                {
                    this.errors.Add(new Error("Solution already exists on this server: " + solutionName));
                }


                // Unpacked content is expected under Xml/Unpack/<solution>, with the configuration
                // files in its SolutionFiles subfolder.
                string tmpDir = Path.Combine(rootDirectory, "Xml", "Unpack", solutionName);
                string solutionNodeFile = Path.Combine(tmpDir, "SolutionFiles", "SolutionNode.xml");
                string appFile = Path.Combine(tmpDir, "SolutionFiles", solutionName + "_Solution.xml");
                string appCirclesFile = Path.Combine(tmpDir, "SolutionFiles", solutionName + "_Circles.xml");
                string appBuildingMenuFile = Path.Combine(tmpDir, "SolutionFiles", solutionName + "_Building.xml");

                string appThemesFile = Path.Combine(tmpDir, "SolutionFiles", "SilverTheme.xml");
                string appCssFile = Path.Combine(tmpDir, "SolutionFiles", solutionName + ".css");

                if (Directory.Exists(tmpDir))
                {
                    if (File.Exists(solutionNodeFile))
                    {
                        try
                        {
                            XmlDocument solutionNodeDocument = new XmlDocument();
                            solutionNodeDocument.Load(solutionNodeFile);
                            XmlNode nodeSolution = solutionNodeDocument.DocumentElement.SelectSingleNode("Solution");
                            if (nodeSolution != null)
                            {
                                // SolutionNode.xml must hold a Solution element whose name
                                // attribute equals the requested name.
                                if (nodeSolution.Attributes["name"] == null || nodeSolution.Attributes["name"].Value != solutionName)
                                {
                                    this.errors.Add(new Error("Unpack solution: SolutionNode.xml is invalid"));
                                }
                            }
                            else
                            {
                                this.errors.Add(new Error("Unpack solution: Solution node is missing."));
                            }
                        }
                        catch (Exception e)
                        {
                            this.errors.Add(new Error("Unpack solution: Loading SolutionNode.xml: " + e.Message));
                        }
                    }
                    else
                    {
                        this.errors.Add(new Error("Unpack solution: SolutionNode.xml missing."));
                    }
                    // The configuration, circles and building menu files are required. The theme
                    // and stylesheet files are optional.
                    if (!File.Exists(appFile))
                    {
                        this.errors.Add(new Error("Unpack solution: Configuration file is missing."));
                    }
                    if (!File.Exists(appCirclesFile))
                    {
                        this.errors.Add(new Error("Unpack solution: Circles menu is missing."));
                    }
                    if (!File.Exists(appBuildingMenuFile))
                    {
                        this.errors.Add(new Error("Unpack solution: Building menu is missing."));
                    }
                }
                else
                {
                    this.errors.Add(new Error("Unpack solution: Unpack directory missing."));
                }

                // validateOnly stops after these checks. Otherwise the files are moved into place.
                if (this.errors.Count == 0 && validateOnly == false)
                {
                    string appSilverDir = Path.Combine(rootDirectory, "Xml", solutionName);
                    string appXmlDir = Path.Combine(rootDirectory, "Xml");
                    string portalsolutionDir = Path.Combine(rootDirectory, "Portal", "Solutions", solutionName);
                    string appPortalCssDir = Path.Combine(rootDirectory, "Portal", "css");
                    string appThemesdata = Path.Combine(rootDirectory, "Xml", "SilverThemes.xml");

                    if (!Directory.Exists(appSilverDir))
                        Directory.CreateDirectory(appSilverDir);
                    if (!Directory.Exists(appXmlDir))
                        Directory.CreateDirectory(appXmlDir);
                    if (!Directory.Exists(portalsolutionDir))
                        Directory.CreateDirectory(portalsolutionDir);
                    if (!Directory.Exists(appPortalCssDir))
                        Directory.CreateDirectory(appPortalCssDir);

                    // MoveDirectory and MoveFile replace existing targets and record failures as
                    // errors. Those errors then skip the theme and application file steps.
                    MoveDirectory(Path.Combine(tmpDir, "ExportTemplates"), Path.Combine(appSilverDir, "ExportTemplates"));
                    MoveDirectory(Path.Combine(tmpDir, "PrintingTemplates"), Path.Combine(appSilverDir, "PrintingTemplates"));
                    MoveDirectory(Path.Combine(tmpDir, solutionName), portalsolutionDir);

                    MoveFile(appBuildingMenuFile, Path.Combine(appXmlDir, Path.GetFileName(appBuildingMenuFile)));
                    MoveFile(appCirclesFile, Path.Combine(appXmlDir, Path.GetFileName(appCirclesFile)));
                    MoveFile(appFile, Path.Combine(appXmlDir, Path.GetFileName(appFile)));

                    if (File.Exists(appCssFile))
                        MoveFile(appCssFile, Path.Combine(appPortalCssDir, Path.GetFileName(appCssFile)));

                    // The received theme replaces any theme named like the solution, both in
                    // SilverThemes.xml and in the loaded theme list. The theme file is deleted
                    // whether or not the merge worked.
                    if (this.errors.Count == 0 && File.Exists(appThemesFile))
                    {
                        // move missing themes to SilverThemes.xml
                        try
                        {
                            XmlDocument receivedDoc = new XmlDocument();
                            receivedDoc.Load(appThemesFile);
                            XmlNode receivedThemeNode = receivedDoc.DocumentElement;
                            if (receivedThemeNode != null)
                            {
                                XmlDocument themesDoc = new XmlDocument();
                                themesDoc.Load(appThemesdata);
                                XmlNode imported = themesDoc.ImportNode(receivedThemeNode, true);
                                XmlNode existingThemeNode = themesDoc.DocumentElement.SelectSingleNode("SilverTheme[@name='" + solutionName + "']");
                                if (existingThemeNode != null)
                                    themesDoc.DocumentElement.RemoveChild(existingThemeNode);
                                themesDoc.DocumentElement.AppendChild(imported);
                                themesDoc.Save(appThemesdata);

                                this.silverApplication.Configuration.Themes.RemoveAll(delegate (SilverThemeConfiguration p) { return (p.Name == solutionName); });
                                this.silverApplication.Configuration.Themes.Add(new SilverThemeConfiguration(imported));
                            }
                            File.Delete(appThemesFile);
                        }
                        catch (Exception e)
                        {
                            this.errors.Add(new Error("Unpack solution: " + e.Message));
                            File.Delete(appThemesFile);
                        }
                    }


                    if (this.errors.Count == 0)
                    {
                        // move configuraion to SilverApplication.xml

                        try
                        {
                            XmlDocument receivedDoc = new XmlDocument();
                            receivedDoc.Load(solutionNodeFile);
                            XmlNode receivedSolutionNode = receivedDoc.DocumentElement.SelectSingleNode("Solution");
                            // The received Solution node is appended to the application document
                            // loaded during the checks. On failure, the node file is kept in Xml
                            // as NewSolution_<solution>.xml, the same name CreateNewSolution uses.
                            XmlNode imported = applicationDoc.ImportNode(receivedSolutionNode, true);
                            if (imported != null)
                            {
                                applicationDoc.DocumentElement.SelectSingleNode("Solutions").AppendChild(imported);
                            }
                            applicationDoc.Save(appPath);
                            File.Delete(solutionNodeFile);
                        }
                        catch (Exception e)
                        {
                            this.errors.Add(new Error("Unpack solution: " + e.Message));
                            File.Move(solutionNodeFile, Path.Combine(appXmlDir, "NewSolution_" + solutionName + ".xml"));
                        }

                        try
                        {
                            // Directory.Delete without recursion only succeeds on empty folders,
                            // so leftover files keep them. Failures are ignored here, and a
                            // recursive delete follows after synchronizing.
                            Directory.Delete(Path.Combine(tmpDir, "SolutionFiles"));
                            Directory.Delete(tmpDir);
                        }
                        catch (Exception)
                        { }

                        // synchronize solutions to make it work
                        try
                        {
                            // Synchronizing picks up the new solution from the saved application
                            // file.
                            this.silverApplication.Configuration.SynchronizeSolutions();
                        }
                        catch (Exception)
                        {
                            this.errors.Add(new Error("Unpack solution: Synchronization of SilverApplication failed"));
                        }

                        if (Directory.Exists(tmpDir))
                        {
                            Directory.Delete(tmpDir, true);
                        }
                    }
                }
            }
            else
            {
                this.errors.Add(new Error("Unpack solution: Solution parameter is empty."));
            }
            return (this.errors.Count == 0);
        }



        /// <summary>
        /// bind all user account without controller id with current. Bind all account of provided tyoe where the check props is equal
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="configStore"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool MatchSolutionUser(string solutionName, ConfigurationStore configStore, string userName)
        {
            bool result = false;
            // Only a solution loaded with the given configuration store is matched.
            SilverSolution solution = silverApplication.Solutions.Find(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName && p.ConfigurationManager.ConfigurationStore == configStore); });
            if (solution != null)
            {

                SilverBusinessEntityList sbeUsers = accessControllerFacade.GetSilverUserByUsername(userName);
                // Matching needs exactly one user with this name whose user controller ID is still
                // empty.
                if (sbeUsers.Count == 1)
                {
                    if (sbeUsers[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID); }).ValueToString.Length == 0)
                    {
                        string userAccessControllerID = sbeUsers[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID); }).ValueToString;
                        string accessControllerType = sbeUsers[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE); }).ValueToString;
                        string businessController = sbeUsers[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_BUSINESSCONTROLLER); }).ValueToString;
                        // Only internal and external access controller types go on to a check
                        // property to match on.
                        if (accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER || accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
                        {
                            SilverBusinessEntity sbeAccessController = accessControllerFacade.GetSilverAccessControllerCheck(userAccessControllerID);
                            if (sbeAccessController != null)
                            {

                                string checkPropName = sbeAccessController.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY); }).ValueToString;
                                // True when the private matcher linked this one user.
                                result = (MatchSolutionUsers(solution, sbeUsers, accessControllerType, businessController, checkPropName) > 0);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// MatchSolutionUsers
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="configStore"></param>
        /// <returns></returns>
        public int MatchSolutionUsers(string solutionName, ConfigurationStore configStore)
        {
            int result = 0;
            SilverSolution solution = silverApplication.Solutions.Find(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName && p.ConfigurationManager.ConfigurationStore == configStore); });

            // Returns 0 when the solution is not loaded with this store.
            if (solution == null)
                return result;
            // Every internal or external access controller of the solution adds the number of
            // users it linked, and the sum is returned.
            SilverBusinessEntityList sbeAccessControllers = accessControllerFacade.GetSilverAccessControllers(solutionName);
            foreach (SilverBusinessEntity sbeAccessController in sbeAccessControllers)
            {
                string accessControllerID = sbeAccessController.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID); }).ValueToString;
                string accessControllerType = sbeAccessController.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE); }).ValueToString;
                string businessController = sbeAccessController.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER); }).ValueToString;
                if (accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER || accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
                {
                    SilverBusinessEntity sbeAccessControllerCheck = accessControllerFacade.GetSilverAccessControllerCheck(accessControllerID);
                    if (sbeAccessControllerCheck != null)
                    {
                        SilverBusinessEntityList sbeSilverUsers = accessControllerFacade.GetSilverUsersForMatching(solution.Configuration.Name, accessControllerType, "");
                        if (sbeSilverUsers.Count > 0)
                        {
                            string checkPropName = sbeAccessControllerCheck.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY); }).ValueToString;
                            result += MatchSolutionUsers(solution, sbeSilverUsers, accessControllerType, businessController, checkPropName);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// GetSolutionSettings
        /// </summary>
        /// <param name="solutionName"></param>
        /// <returns></returns>
        public SilverSolutionSettings GetSolutionSettings(string solutionName)
        {
            // A loaded solution answers from its configuration manager. Otherwise the settings are
            // read from the configuration file, and null comes back when the solution is unknown
            // or the file cannot be read.
            SilverSolution solution = silverApplication.Solutions.Find(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName); });
            if (solution != null)
                return solution.ConfigurationManager.Settings;
            else
            {
                return GetSolutionSettings(silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == solutionName; }));
            }
        }

        /// <summary>
        /// GetSolutionSettings
        /// </summary>
        /// <param name="solutionName"></param>
        /// <param name="configStore"></param>
        /// <returns></returns>
        public SilverSolutionSettings GetSolutionSettings(string solutionName, ConfigurationStore configStore)
        {
            // Same fallback, but the loaded solution must also match the configuration store.
            SilverSolution result = silverApplication.Solutions.Find(delegate (SilverSolution p) { return (p.Configuration.Name == solutionName && p.ConfigurationManager.ConfigurationStore == configStore); });
            if (result != null)
                return result.ConfigurationManager.Settings;
            else
            {
                return GetSolutionSettings(silverApplication.Configuration.Solutions.Find(delegate (SilverSolutionConfiguration p) { return p.Name == solutionName; }));
            }

        }

        /// <summary>
        /// GetSolutionSettings
        /// </summary>
        /// <param name="solutionConfiguration"></param>
        /// <returns></returns>
        public SilverSolutionSettings GetSolutionSettings(SilverSolutionConfiguration solutionConfiguration)
        {
            SilverSolutionSettings result = null;
            XmlDocument doc = new XmlDocument();
            // Any exception while loading or parsing, including one caused by a null
            // configuration, yields null instead of being thrown.
            try
            {
                doc.Load(Path.Combine(rootDirectory, "Xml", solutionConfiguration.BusinessControllersConfigurationFile));
                result = new SilverSolutionSettings(doc.DocumentElement.SelectSingleNode("SolutionSettings"));

            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Passed to the controller cache and to ChangeUserControllerID when users are matched. It
        /// is null until a caller sets it.
        /// </summary>
        private BusinessEntityProperties securityProperties = null;

        /// <summary>
        /// SecurityProperties
        /// </summary>
        public BusinessEntityProperties SecurityProperties
        {
            get { return securityProperties; }
            set { securityProperties = value; }
        }

        /// <summary>
        /// One list shared by all operations on this instance. RenameSolution and DeleteSolution
        /// clear it, while the other operations only add to it, so callers may need to clear it
        /// between calls.
        /// </summary>
        private Silver.Core.Errors errors = new Silver.Core.Errors();

        /// <summary>
        /// Errors
        /// </summary>
        public Silver.Core.Errors Errors
        {
            get { return this.errors; }
        }

        #region Private Methods
        private string CreateOleDBConnectionString(string serverName, string databaseName)
        {
            // Builds a SQL Server OLE DB string with Windows authentication for the given catalog.
            // UpdateSolution uses it for connection tests and for the domain connection strings it
            // registers.
            OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder();
            sb.Add("Provider", "SQLOLEDB");
            sb.Add("Data Source", serverName);
            sb.Add("Integrated Security", "SSPI");
            sb.Add("Initial Catalog", databaseName);
            return sb.ToString();
        }

        private string CreateSQLConnectionString(string serverName, string databaseName)
        {
            // Same target as the OLE DB form but for SqlClient. It is used to create databases
            // against master and to run template scripts.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.Add("Server", serverName);
            sb.Add("Integrated security", "SSPI");
            sb.Add("database", databaseName);
            return sb.ToString();
        }

        private bool TestDatabaseConnection(string oleDBConnectionString, int connectionTimeOut, bool addErrors)
        {
            string databaseName = "";
            bool result = false;
            try
            {
                // A Connect Timeout already present in the string wins. Otherwise the given number
                // of seconds is added.
                OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder(oleDBConnectionString);
                if (!sb.ContainsKey("Connect Timeout"))
                {
                    sb.Add("Connect Timeout", connectionTimeOut);
                    oleDBConnectionString = sb.ToString();
                }

                OleDbConnection conn = new OleDbConnection(oleDBConnectionString);
                // A newly built connection is closed, so the open branch runs. The result is true
                // only when Open and Close both succeed.
                if (conn != null && (conn.State != System.Data.ConnectionState.Connecting))
                {
                    databaseName = conn.Database;
                    conn.Open();
                    conn.Close();
                    result = true;
                }
                else
                {
                    if (addErrors)
                        this.errors.Add(new Error("Connecting do database failed or timed out."));
                }
            }
            catch (Exception)
            {
                // Errors are only added when asked for. UpdateSolution's first probe passes false,
                // while ConnectDatabase passes true.
                if (addErrors)
                    if (databaseName != "")
                        this.errors.Add(new Error(String.Format("Connection to database '{0}' failed.", databaseName)));
                    else
                        this.errors.Add(new Error("Connection to database failed."));
            }
            return result;
        }

        private bool CreateDatabase(string serverName, string databaseName, string logDir, string logFile)
        {
            bool result = false;
            try
            {
                using SqlConnection conn = new SqlConnection(CreateSQLConnectionString(serverName, "master"));
                // Any ] in the name is doubled inside the brackets. Example: a]b yields CREATE
                // DATABASE [a]]b].
                string createCommandString = "CREATE DATABASE [" + databaseName.Replace("]", "]]") + "]";
                SqlCommand createCommand = new SqlCommand(createCommandString, conn);
                conn.Open();
                createCommand.ExecuteNonQuery();
                conn.Close();
                LogLine(logDir, logFile, false, "Database " + databaseName + " was created on Server " + serverName, false);
                result = true;
            }
            catch (SqlException)
            {
                // Only a SqlException, such as an existing database or missing rights, is turned
                // into false. Other exceptions reach the caller.
                LogLine(logDir, logFile, false, "Database " + databaseName + " can not be created on Server " + serverName, false);
                return false;
            }
            return result;
        }

        private bool ConnectDatabase(string serverName, string databaseName, bool claim, string logDir, string logFile)
        {
            // The claim flag only changes the log text.
            if (TestDatabaseConnection(CreateOleDBConnectionString(serverName, databaseName), 5, true))
            {
                if (claim)
                    LogLine(logDir, logFile, false, String.Format("Connected to database {0} successfully, claim the database", databaseName), false);
                else
                    LogLine(logDir, logFile, false, String.Format("Connected to database {0} successfully", databaseName), false);
                return true;
            }
            else
            {
                LogLine(logDir, logFile, false, String.Format("Connection to database {0} failed", databaseName), false);
                return false;
            }
        }

        private bool LinkFirstUser(SilverBusinessEntity sbeFirstUser, XmlDocument silverSolutionDoc, SilverTemplateConfiguration solutionTemplate, string oleDBConnectionString, string identifier)
        {
            // assuming all namenodes are correctly named, check if script is successfull
            bool passed = true;
            // passed stays true when there is no user, no internal controller, or a missing node
            // anywhere in the chain. Only the database checks further down can make it false, and
            // callers treat true as a completed link.
            string solutionName = silverSolutionDoc.DocumentElement.SelectSingleNode("SolutionSettings/SolutionName").InnerText;
            if (sbeFirstUser != null && solutionTemplate.InternalBusinessController.Length > 0)
            {
                Guid userKeyValue = (Guid)sbeFirstUser.Data.KeyProperty.Value;
                // The first user is found by walking the solution configuration: the internal
                // business controller, its main silver business entity, that entity's business
                // entity, its main base entity, then the key property and the OleDB domain. The
                // link only happens when that domain's identifier equals the database just
                // scripted.
                XmlNode bcNode = silverSolutionDoc.DocumentElement.SelectSingleNode("BusinessControllers/BusinessController[@name='" + solutionTemplate.InternalBusinessController + "']");
                if (bcNode != null)
                {
                    string sbeName = bcNode.SelectSingleNode("SilverBusinessEntities/SilverBusinessEntity[@behaviour='Main']").Attributes["name"].Value;
                    XmlNode sbeNode = silverSolutionDoc.DocumentElement.SelectSingleNode("SilverBusinessEntities/SilverBusinessEntity[@name='" + sbeName + "']");
                    if (sbeNode != null)
                    {
                        string beName = sbeNode.Attributes["businessEntityName"].Value;
                        XmlNode beNode = silverSolutionDoc.DocumentElement.SelectSingleNode("BusinessEntities/BusinessEntity[@name='" + beName + "']");
                        if (beNode != null)
                        {
                            string baseEntityName = beNode.SelectSingleNode("BaseEntity[@behaviour='Main']").Attributes["name"].Value;
                            XmlNode baseEntityNode = silverSolutionDoc.DocumentElement.SelectSingleNode("BaseEntities/BaseEntity[@name='" + baseEntityName + "']");

                            if (baseEntityNode != null)
                            {
                                XmlNode keyPropNode = baseEntityNode.SelectSingleNode("Properties/Property[@primaryKey='true']");
                                XmlNode domainNode = baseEntityNode.SelectSingleNode("Domain/OleDB");
                                if (domainNode != null && domainNode.Attributes["oleDBIdentifier"].Value == identifier)
                                {
                                    // the corresponding node for first user is found
                                    string dataTableSchema = "";
                                    if (domainNode.Attributes["schema"] != null)
                                        dataTableSchema = domainNode.Attributes["schema"].Value;
                                    string dataTableName = domainNode.Attributes["dataTableName"].Value;
                                    string dataColumnName = keyPropNode.SelectSingleNode("Domain/OleDB/@dataColumnName").Value;
                                    string foundKeyValue = "";
                                    OleDbConnection dbc = new OleDbConnection(oleDBConnectionString);
                                    try
                                    {
                                        int userCount = 0;
                                        // Failure is assumed until a single user is confirmed and
                                        // its key has been read.
                                        passed = false;
                                        dbc.Open();
                                        // check if there is a single user
                                        SilverQueryBuilder query = new SilverQueryBuilder(OLEDBTYPES.MSSQLSERVER, true);
                                        query.AppendFrom(query.SQLNameQualifier.QualifyTableName(dataTableSchema, dataTableName));
                                        DataSet ds = new DataSet();
                                        System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter(query.SQL, dbc);
                                        adapter.Fill(ds);
                                        if (ds.Tables[0].Rows.Count == 1)
                                        {
                                            object val = ds.Tables[0].Rows[0][0];
                                            if (val != DBNull.Value && val != null)
                                                userCount = (int)val;
                                        }

                                        if (userCount == 1)
                                        {
                                            // read the key of the first user

                                            query = new SilverQueryBuilder(OLEDBTYPES.MSSQLSERVER);
                                            // The second query reads the key column. Its value, as
                                            // text, is linked to the central user's key.
                                            query.AppendSelect(query.SQLNameQualifier.QualifyColumnName(dataColumnName));
                                            query.AppendFrom(query.SQLNameQualifier.QualifyTableName(dataTableSchema, dataTableName));

                                            ds = new DataSet();
                                            adapter = new System.Data.OleDb.OleDbDataAdapter(query.SQL, dbc);
                                            adapter.Fill(ds);
                                            if (ds.Tables[0].Rows.Count == 1)
                                            {
                                                object val = ds.Tables[0].Rows[0][dataColumnName];
                                                if (val != null && (!(Convert.IsDBNull(val))))
                                                {
                                                    foundKeyValue = val.ToString();
                                                    passed = true;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        passed = false;
                                    }
                                    finally
                                    {
                                        // The connection is closed on every path before the
                                        // central link is made.
                                        dbc.Close();
                                    }
                                    if (passed)
                                    {
                                        SilverUserController suc = new SilverUserController(this.accessControllerFacade);
                                        suc.LinkUserControllerID(userKeyValue, foundKeyValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return passed;
        }

        private string Recrypt(string str, string target, string source)
        {
            // An empty str is returned unchanged. Otherwise, when a source is given, str is first
            // decrypted with the source key and then encrypted with the target key. Example: a
            // plain connection string passed with an empty source is only encrypted.
            string result = str;
            if (str.Length > 0)
            {
                IDecryptor decryptor = new Decryptor(GenerateKey(source, 1));
                IEncryptor encryptor = new Encryptor(GenerateKey(target, 1));
                if (source.Length > 0)
                    result = decryptor.Decrypt(result);
                result = encryptor.Encrypt(result);
            }
            return result;
        }

        private string GenerateKey(Guid seed, int iterations)
        {
            // The GUID becomes upper-case text before hashing, matching what GenerateKey receives
            // from an upper-cased ID string in the same format.
            return GenerateKey(seed.ToString().ToUpper(), iterations);
        }

        private string GenerateKey(string seed, int iterations)
        {  // generate x hashcode of a 'seeded' static string
            // The seed is hashed once per iteration, each round hashing the previous result. Every
            // caller in this class asks for one round.
            string result = "";
            if (seed.Length > 0)
            {
                result = seed;
                for (int i = 0; i < iterations; i++)
                    result = SecurityUtils.HashCode(result);
            }
            return result;
        }

        private int MatchSolutionUsers(SilverSolution silverSolution, SilverBusinessEntityList sbelUsers, string accessControllerType, string businessController, string checkProperty)
        {
            int result = 0;
            if (sbelUsers.Count > 0)
            {
                // The business controller named by the access controller comes from the solution's
                // controller cache. It is built with the application document, the security
                // properties and the application's access controller cache.
                SilverBusinessController sbc = silverSolution.ConfigurationManager.ControllerCache.Controller(businessController, silverSolution.ConfigurationManager.ConfigurationFile, silverApplication.Configuration.ApplicationDocument, securityProperties, silverSolution.TranslationsCache, silverSolution.Configuration, silverApplication.AccessControllerCache, null, null);
                if (sbc != null)
                {
                    foreach (SilverBusinessEntity sbeUser in sbelUsers)
                    {
                        // Each user's e-mail is the value searched for in the check property of
                        // the controller's main entity.
                        string userCheckProperty = sbeUser.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL); }).ValueToString;
                        sbc.MainBusinessEntity.MakeSearchEntity();
                        sbc.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == checkProperty); }).Value = userCheckProperty;
                        SilverBusinessEntityList sbelMatchedUsers = sbc.InstantiateSilverBusinessEntityList(sbc.MainList.Configuration);
                        sbelMatchedUsers.GetEntities(sbc.MainBusinessEntity, sbc.BusinessObjects, 0, 2);
                        // Only an unambiguous match of exactly one entity links the user. No
                        // match, or several matches, leave the user unlinked and uncounted.
                        if (sbelMatchedUsers.Count == 1)
                        {
                            string userID = sbeUser.Data.Properties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID); }).ValueToString;
                            string controllerUserID = sbelMatchedUsers[0].Data.KeyProperty.ValueToString;
                            // The matched entity's key becomes the user's controller ID.
                            accessControllerFacade.ChangeUserControllerID(userID, controllerUserID, accessControllerType, silverSolution.Configuration, securityProperties);
                            result++;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// MoveDirectory
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        private void MoveDirectory(string sourceDirectory, string targetDirectory)
        {
            if (Directory.Exists(sourceDirectory))
            {
                try
                {
                    // An existing target is deleted with its content first, so the move replaces
                    // it. A missing source does nothing.
                    if (Directory.Exists(targetDirectory))
                        Directory.Delete(targetDirectory, true);
                    Directory.Move(sourceDirectory, targetDirectory);
                }
                catch (Exception e)
                {
                    this.errors.Add(new Error("Unpack solution, can not move directory: " + e.Message));
                }
            }
        }

        private void MoveFile(string sourceFile, string targetFile)
        {
            if (File.Exists(sourceFile))
            {
                try
                {
                    // An existing target file is deleted first, so the move replaces it. A missing
                    // source does nothing.
                    if (File.Exists(targetFile))
                        File.Delete(targetFile);
                    File.Move(sourceFile, targetFile);
                }
                catch (Exception e)
                {
                    this.errors.Add(new Error("Unpack solution, can not move file: " + e.Message));
                }
            }
        }

        private void FileCopy(string sourceDirectory, string sourceFileName, string targetDirectory, string targetFileName)
        {
            // Null or empty names skip the copy, so optional template entries can be passed in
            // directly.
            if (sourceFileName != null && sourceFileName.Length > 0 && targetFileName != null && targetFileName.Length > 0)
            {
                FileCopy(Path.Combine(sourceDirectory, sourceFileName), Path.Combine(targetDirectory, targetFileName));
            }
        }

        private void FileCopy(string sourceFileName, string targetFileName)
        {
            try
            {
                // Overwrites the target. Any failure, such as a missing source or folder, is
                // swallowed and leaves no error.
                File.Copy(sourceFileName, targetFileName, true);
            }
            catch (Exception)
            {
                // just ignore
            }
        }

        private string GetTranslation(string text)
        {
            if (translation != null)
                return translation.GetTranslation(text, false, false);
            else
                return text;
        }

        private static bool IsValidSolutionName(string solutionName)
        {
            // Names become file and folder names, so null, ".", ".." and anything with invalid
            // file name characters are refused. Slashes are tested separately because
            // GetInvalidFileNameChars on non-Windows systems leaves out the backslash. Example:
            // Beta passes, while Beta/x and Beta\x fail. An empty string is accepted by this
            // check.
            if (solutionName == null)
                return false;
            if (solutionName == "." || solutionName == "..")
                return false;
            return solutionName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && solutionName.IndexOf('/') < 0
                && solutionName.IndexOf('\\') < 0;
        }

        private bool ReservedSolutionName(string solutionName)
        {
            // The comparison ignores case, so "toolbox" is as reserved as "ToolBox".
            foreach (string r in reservedSolutionNames)
            {
                if (solutionName.Equals(r, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Controller factory for the central business controllers
        /// </summary>
        private SilverCentralControllerFactory ControllerFactory
        {
            get
            {
                // A new factory is built on every access, each one bound to the current facade.
                return new SilverCentralControllerFactory(this.accessControllerFacade);
            }
        }

        /// <summary>
        /// RenameSolution refuses these as new names in any case. Three of them also cannot be
        /// renamed away.
        /// </summary>
        private string[] reservedSolutionNames = new string[] { "Silver", "SilverCentral", "EssenceCore", "SilverSolutions", "ToolBox", "SilverEditor", "SilverSumatra", "SilverCircleMenu", "SilverEnterprise" };

        private Guid? GetCurrentPartnerID
        {
            get
            {
                // Only partner sessions have a partner ID, and other sessions get null.
                // DeleteSolution reads the value only inside its partner branch.
                if (this.accessControllerFacade.SessionType == SessionTypes.Partner)
                    return (Guid?)this.accessControllerFacade.SecurityProperties.Find(delegate (BusinessEntityProperty p) { return (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID); }).Value;
                else
                    return null;
            }
        }
        #endregion
    }
}
