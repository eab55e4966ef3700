/*
 * Loads the application settings file under basePath into an in-memory XmlDocument and reads its
 * attributes and user management. It builds one solution configuration per Solutions/Solution
 * entry and, when the file exists, reads the themes file. The document stays the source for
 * solutions: SynchronizeWithDocument rebuilds the list from it, reusing existing solution objects
 * by name. It also remembers which document element it last saw, so the Solutions getter can catch
 * up after the document is reloaded. EncodeInstanceData and SaveConfiguration write the in-memory
 * document back to the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Silver.Core;

namespace Silver.Configuration
{
    /// <summary>
    /// The configuration of the application: Xml/SilverApplication.xml and Xml/SilverThemes.xml of its folder
    /// </summary>
    public class SilverApplicationConfiguration
    {
        #region Private fields

        private string basePath = "";
        private XmlDocument applicationDocument = new XmlDocument();
        private XmlElement synchronizedDocumentElement = null;
        private List<SilverSolutionConfiguration> solutions = new List<SilverSolutionConfiguration>();
        private List<SilverThemeConfiguration> themes = new List<SilverThemeConfiguration>();
        private SilverUserManagement silverUserManagement = new SilverUserManagement();
        private Errors errors = new Errors();
        private string instanceID = "";
        private string defaultDatabaseServer = "";
        private string defaultDatabasePrefix = "";
        private string dynamicWebserviceURL = "";
        private bool useDynamicWebserviceURL = false;
        private bool localUserDatabase = false;

        #endregion

        public SilverApplicationConfiguration(string basePath)
        {
            this.basePath = basePath;
            // Any failure in this block, such as a missing file, malformed XML or a missing root,
            // is recorded in Errors instead of being thrown. The object keeps whatever was read
            // before the failure, so callers must check Errors.
            try
            {
                applicationDocument.Load(ApplicationPath);
                XmlNode nodApplication = applicationDocument.SelectSingleNode("SilverApplication");
                instanceID = ConfigurationXml.Attribute(nodApplication, "instanceID");
                defaultDatabaseServer = ConfigurationXml.Attribute(nodApplication, "defaultDatabaseServer");
                defaultDatabasePrefix = ConfigurationXml.Attribute(nodApplication, "defaultDatabasePrefix");
                dynamicWebserviceURL = ConfigurationXml.Attribute(nodApplication, "dynamicWebserviceURL");
                // These flags are true only for the exact lowercase text true; "True" or "1" read
                // as false.
                useDynamicWebserviceURL = ConfigurationXml.Attribute(nodApplication, "useDynamicWebserviceURL") == "true";
                localUserDatabase = ConfigurationXml.Attribute(nodApplication, "localUserDatabase") == "true";

                XmlNode nodUserManagement = nodApplication.SelectSingleNode("SilverUserManagement");
                if (nodUserManagement != null)
                {
                    silverUserManagement = new SilverUserManagement(nodUserManagement);
                }
                // Runs after user management is read, so each solution gets the application's
                // SilverUserManagement rather than the default empty one.
                SynchronizeWithDocument(null);

                string themesPath = Path.Combine(basePath, "Xml", "SilverThemes.xml");
                // The themes file is optional. Without it, Themes stays empty and no error is
                // recorded.
                if (File.Exists(themesPath))
                {
                    XmlDocument themesDocument = new XmlDocument();
                    themesDocument.Load(themesPath);
                    foreach (XmlNode nodTheme in themesDocument.SelectNodes("SilverThemes/SilverTheme"))
                    {
                        themes.Add(new SilverThemeConfiguration(nodTheme));
                    }
                }
            }
            catch (Exception e)
            {
                errors.Add(new Error("Can not load the application configuration: " + e.Message));
            }
        }

        #region Public methods

        /// <summary>
        /// Brings the solutions in line with SilverApplication.xml: new ones are added, removed ones dropped
        /// </summary>
        public void SynchronizeSolutions()
        {
            // Unlike the constructor, load errors here reach the caller. The in-memory document is
            // replaced before the solutions are rebuilt from it.
            applicationDocument.Load(ApplicationPath);
            SynchronizeWithDocument(null);
        }

        /// <summary>
        /// Reads one solution again from SilverApplication.xml, or drops it when it is gone
        /// </summary>
        public void SynchronizeSolution(string solutionName)
        {
            applicationDocument.Load(ApplicationPath);
            SynchronizeWithDocument(solutionName);
        }

        /// <summary>
        /// Stores the connection strings that SilverApplication.xml holds in plain text encrypted (encode)
        /// or the other way round, and saves the file when it changed
        /// </summary>
        public void EncodeInstanceData(bool encode)
        {
            bool changed = false;
            foreach (XmlNode nodSolution in applicationDocument.SelectNodes("SilverApplication/Solutions/Solution"))
            {
                // The compound |= always runs Encode, even after an earlier solution has changed,
                // so every entry is converted in one pass.
                changed |= SilverSolutionConfiguration.Encode(nodSolution, encode);
            }
            if (changed)
            {
                // Writes the whole in-memory document, including any edits made through
                // ApplicationDocument that were not saved yet.
                SaveConfiguration();
            }
        }

        public void SaveConfiguration()
        {
            applicationDocument.Save(ApplicationPath);
        }

        #endregion

        #region Properties

        public Errors Errors
        {
            get { return errors; }
        }

        public XmlDocument ApplicationDocument
        {
            get { return applicationDocument; }
        }

        /// <summary>
        /// The solutions; when the application document was loaded again, they follow it
        /// </summary>
        public List<SilverSolutionConfiguration> Solutions
        {
            get
            {
                // This is a reference comparison. Loading the publicly exposed ApplicationDocument
                // replaces its document element, which triggers a rebuild here. If the constructor
                // failed to load, both values are null and no rebuild happens.
                if (applicationDocument.DocumentElement != synchronizedDocumentElement)
                {
                    SynchronizeWithDocument(null);
                }
                return solutions;
            }
        }

        public List<SilverThemeConfiguration> Themes
        {
            get { return themes; }
        }

        public SilverUserManagement SilverUserManagement
        {
            get { return silverUserManagement; }
        }

        public string InstanceID
        {
            get { return instanceID; }
        }

        public string DefaultDatabaseServer
        {
            get { return defaultDatabaseServer; }
        }

        public string DefaultDatabasePrefix
        {
            get { return defaultDatabasePrefix; }
        }

        public bool UseDynamicWebserviceURL
        {
            get { return useDynamicWebserviceURL; }
        }

        public string DynamicWebserviceURL
        {
            get { return dynamicWebserviceURL; }
            // Changes only this field. The value is not written to the document, so
            // SaveConfiguration does not store it.
            set { dynamicWebserviceURL = value; }
        }

        public bool LocalUserDatabase
        {
            get { return localUserDatabase; }
        }

        #endregion

        #region Private helpers

        private string ApplicationPath
        {
            get { return Path.Combine(basePath, "Xml", "SilverApplication.xml"); }
        }

        private SilverSolutionConfiguration LoadSolution(XmlNode nodSolution)
        {
            SilverSolutionConfiguration solution = new SilverSolutionConfiguration(nodSolution, basePath);
            // The application's user-management object is shared by reference with the solution.
            solution.ApplicationUserManagement = silverUserManagement;
            return solution;
        }

        /// <summary>
        /// Makes the solutions those of the application document, in its order; existing configurations
        /// are kept, and the one to read again reads its entry into the same object
        /// </summary>
        private void SynchronizeWithDocument(string reloadSolutionName)
        {
            List<SilverSolutionConfiguration> synchronized = new List<SilverSolutionConfiguration>();
            foreach (XmlNode nodSolution in applicationDocument.SelectNodes("SilverApplication/Solutions/Solution"))
            {
                string name = ConfigurationXml.Attribute(nodSolution, "name");
                // Solutions are matched by name against the previous list. Callers holding a
                // solution object therefore keep a live reference across synchronizations.
                SilverSolutionConfiguration solution = solutions.Find(p => p.Name == name);
                // Only the named solution is re-read in place; the others keep their in-memory
                // state even if their XML changed. Example: with solutions [A, B], a document
                // listing B then C, and reload name B, B is re-read, C is loaded new and A is
                // dropped, giving [B, C].
                if (solution != null && name == reloadSolutionName)
                {
                    solution.Read(nodSolution);
                }
                synchronized.Add(solution ?? LoadSolution(nodSolution));
            }
            solutions.Clear();
            solutions.AddRange(synchronized);
            // Recorded last, so the Solutions getter treats this document as synchronized.
            synchronizedDocumentElement = applicationDocument.DocumentElement;
        }

        #endregion
    }
}
