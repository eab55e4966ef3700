/*
 * Runs SolutionManager against a fresh copy of the sample application. It covers creating a
 * solution from a template, updating it from its template, renaming, deleting, unpacking, matching
 * users and reading settings. Each test first calls Start, which copies app/, creates the central
 * database and any named databases, starts the SilverApplication singleton on the copy and gives
 * the facade a partner session. The folder, application and facade fields it sets are what the
 * helpers and assertions use afterwards. Results are checked on disk, in the central database
 * through DatabaseValue and the controllers, and in the loaded application configuration.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Xml;
using Silver.BusinessControllers;
using Silver.Configuration;
using Silver.Security;
using Xunit;
using C = Silver.BusinessControllers.AccessControllerFacadeConstants;

namespace Silver.Application.Tests
{
    public class SolutionManagerTests
    {
        /// <summary>
        /// Identifiers from the sample files: the partner the tests act for, the Starter template
        /// and the Archive solution.
        /// </summary>
        private const string PartnerID = "2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B";
        private const string StarterTemplateID = "06536635-B75A-4A2F-9462-B02059BF8FB8";
        private const string ArchiveID = "740E22E8-105D-40CF-8A62-D0B49EB35279";

        /// <summary>
        /// Set by Start; every helper that builds paths or reaches the application needs Start to
        /// have run first.
        /// </summary>
        private string folder;
        private SilverApplication application;
        private AccessControllerNewFacade facade;

        /// <summary>
        /// The host's way: the application started on a copy of app/, a facade with the partner's session
        /// </summary>
        private SolutionManager Start(params string[] databases)
        {
            folder = Sample.CopyApplication(databases);
            SilverApplication.InitiateInstance(folder);
            application = SilverApplication.Instance;
            // The facade is built on the started application's access controller cache and
            // application document, and on the copied folder.
            facade = new AccessControllerNewFacade(application.AccessControllerCache, application.Configuration.ApplicationDocument, folder);
            facade.SessionType = SessionTypes.Partner;
            // The session takes the security properties of the partner user.
            facade.SecurityProperties = new SilverUserController(facade).SearchByUsername("partner").Data.Properties;
            return new SolutionManager(application, facade, folder);
        }

        private string Xml(params string[] path)
        {
            // Builds a path under the copy's Xml folder; for example, Xml("Deploy") gives
            // folder/Xml/Deploy.
            return Path.Combine(new[] { folder, "Xml" }.Concat(path).ToArray());
        }

        private XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        private static object DatabaseValue(string database, string sql)
        {
            OleDbConnection connection = new OleDbConnection("Provider=SQLOLEDB;Data Source=localhost;Initial Catalog=" + database);
            connection.Open();
            OleDbDataReader reader = new OleDbCommand(sql, connection).ExecuteReader();
            // Returns the first column of the first row, or null when there is no row. UPDATE and
            // INSERT statements are run through it too and give null.
            object value = reader.Read() ? reader.GetValue(0) : null;
            reader.Close();
            connection.Close();
            return value;
        }

        /// <summary>
        /// Puts the template's index batch before the tables it needs, so that it only runs when retried
        /// </summary>
        private void IndexBeforeTables()
        {
            // The index batch is moved to the front, so on the first pass it runs before the
            // Employees table exists.
            string script = Path.Combine(folder, "Templates", "Starter", "Starter_Tables.sql");
            string index = "CREATE INDEX [IX_Employees_Department] ON [Employees] ([DepartmentID], [Name] DESC)\nGO\n";
            // Replace removes the batch only where the script holds it with exactly these \n line
            // endings.
            File.WriteAllText(script, index + File.ReadAllText(script).Replace(index, ""));
        }

        private static string Messages(SolutionManager manager)
        {
            // Joins the error messages with | so one string can be compared exactly or shown as
            // the failure message of Assert.True.
            return string.Join("|", manager.Errors.Select(p => p.Message));
        }

        [Fact]
        public void CreateNewSolutionDeploysTheTemplate()
        {
            SolutionManager manager = Start();
            string id = Guid.NewGuid().ToString();
            // With the index batch moved first, a passing deployment shows the batch that failed
            // is run again once the tables exist.
            IndexBeforeTables();

            Assert.True(manager.CreateNewSolution("Fresh", id, PartnerID, "Starter", "", "partner", true));

            Assert.Empty(manager.Errors);
            XmlNode settings = Load(Xml("Fresh_Solution.xml")).SelectSingleNode("SilverConfiguration/SolutionSettings");
            // The solution id is stored upper-cased, and the template's id and the update flag are
            // written into the new solution's settings.
            Assert.Equal(new[] { "Fresh", "Fresh_Circles.xml", id.ToUpper(), PartnerID, StarterTemplateID, "true" },
                new[] { "SolutionName", "CircleMenuFile", "SilverSolutionID", "SilverPartnerID", "SilverTemplateID", "SilverTemplateUpdate" }.Select(p => settings.SelectSingleNode(p).InnerText));
            Assert.True(File.Exists(Xml("Fresh_Circles.xml")) && File.Exists(Xml("ReportDefinitions", "Starter_Reports.xml")));
            Assert.True(File.Exists(Xml("Fresh", "ExportTemplates", "Employees.csv")) && File.Exists(Xml("Fresh", "PrintingTemplates", "Employee.html")));
            Assert.True(File.Exists(Path.Combine(folder, "Portal", "Solutions", "Fresh", "start.html")) && File.Exists(Path.Combine(folder, "Portal", "css", "Starter.css")));
            Assert.NotNull(Load(Xml("SilverThemes.xml")).SelectSingleNode("SilverThemes/SilverTheme[@name='Starter']"));

            XmlNode solutionNode = Load(Xml("SilverApplication.xml")).SelectSingleNode("//Solution[@name='Fresh']");
            Assert.Equal("Starter", solutionNode.Attributes["silverTheme"].Value);
            // The domain connection string is stored encrypted with a key derived from the
            // upper-cased solution id, so decrypting it confirms both the key and the database
            // name Silver_Fresh.
            string connectionString = new Decryptor(SecurityUtils.HashCode(id.ToUpper())).Decrypt(solutionNode.SelectSingleNode("Domains/OleDBDomains/OleDBDomain/@connectionString").Value);
            Assert.EndsWith("Initial Catalog=Silver_Fresh", connectionString);
            Assert.Contains(application.Configuration.Solutions, p => p.Name == "Fresh");

            // The template's first-user script ran in the new database and inserted the
            // Administrator row.
            Assert.Equal("Administrator", DatabaseValue("Silver_Fresh", "SELECT [Name] FROM [Employees]"));
            // After the Fresh deployment the partner's user carries this controller id.
            Assert.Equal("E1A1C2D3-0000-4000-8000-000000000001", new SilverUserController(facade).SearchByUsername("partner").Data.Property(C.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString.ToUpper());
            // The deployment is recorded in the central SilverDeployments table under the
            // upper-cased id.
            Assert.Equal(1, DatabaseValue("SilverCentral", "SELECT [DeploymentState] FROM [SilverDeployments] WHERE [SolutionID] = '" + id.ToUpper() + "'"));
            Assert.Equal(2, new SilverAccessControllerController(facade).SearchEntities("Fresh").Count);
            // Exactly one log file named after the solution is written to Xml/Deploy; Single fails
            // if there are none or several.
            string log = File.ReadAllText(Directory.GetFiles(Xml("Deploy"), "Fresh_*.txt").Single());
            Assert.Contains("Template found for Starter", log);
            Assert.Contains("DatabaseScripts were executed", log);
            Assert.Contains("Deployment Finished", log);

            // a first-user script that gives two users links none of them
            File.AppendAllText(Path.Combine(folder, "Templates", "Starter", "Starter_FirstUser.sql"), "INSERT INTO [dbo].[Employees] ([EmployeeID], [Name], [Active]) VALUES ('" + Guid.NewGuid() + "', 'Second', 1)\nGO\n");
            // Deploying Twin with the two-user script leaves the partner's link as Fresh set it,
            // as the next line checks.
            Assert.True(manager.CreateNewSolution("Twin", Guid.NewGuid().ToString(), PartnerID, "Starter", "", "partner", true));
            Assert.Equal("E1A1C2D3-0000-4000-8000-000000000001", new SilverUserController(facade).SearchByUsername("partner").Data.Property(C.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString.ToUpper());
        }

        [Fact]
        public void CreateNewSolutionRefusesAnExistingOrInvalidName()
        {
            SolutionManager manager = Start();

            // Demo already exists both as a configuration file and in SilverApplication.xml, and
            // both reasons are written to the deploy log.
            Assert.False(manager.CreateNewSolution("Demo", Guid.NewGuid().ToString(), PartnerID, "Starter", "", "partner", true));
            string log = File.ReadAllText(Directory.GetFiles(Xml("Deploy"), "Demo_*.txt").Single());
            Assert.Contains("Demo_Solution.xml already exists", log);
            Assert.Contains("A Solution with this name already exists in the SilverApplication.xml", log);

            Assert.False(manager.CreateNewSolution("a/b", Guid.NewGuid().ToString(), PartnerID, "Starter", "", "partner", true));
            // A name with a path separator is refused, and the error list then holds only this
            // message.
            Assert.Equal("CreateNewSolution: Solution or template name is not a valid name.", Messages(manager));

            Assert.False(manager.CreateNewSolution("Other", Guid.NewGuid().ToString(), PartnerID, "Missing", "", "partner", true));
            // An unknown template name is reported in the log of the solution being created.
            Assert.Contains("Template not found for Missing", File.ReadAllText(Directory.GetFiles(Xml("Deploy"), "Other_*.txt").Single()));
        }

        [Fact]
        public void UpdateSolutionRefreshesFilesAndAddsTheTemplatesDatabases()
        {
            SolutionManager manager = Start();
            string templates = Path.Combine(folder, "Templates", "Templates.xml");
            XmlDocument templatesDocument = Load(templates);
            XmlNode databases = templatesDocument.SelectSingleNode("//Template[@name='Starter']/Databases");
            // Clones the template's first database entry as a second one with its own identifier
            // and name prefix, so the update has a database to add that the solution did not have.
            XmlElement docs = (XmlElement)databases.AppendChild(databases.FirstChild.CloneNode(true));
            docs.SetAttribute("identifier", "Docs");
            docs.SetAttribute("databaseNamePrefix", "Docs_");
            templatesDocument.Save(templates);
            string solutionFile = Path.Combine(folder, "Templates", "Starter", "Starter_Solution.xml");
            // Renaming a business controller in the template's solution file shows afterwards
            // whether the update carried the template configuration into the solution.
            File.WriteAllText(solutionFile, File.ReadAllText(solutionFile).Replace("<BusinessController name=\"Employees\">", "<BusinessController name=\"Staff\">"));
            // Kept so the test can show afterwards that the update replaced the loaded solution
            // object.
            SilverSolution archive = application.Solutions.Find(p => p.Configuration.Name == "Archive");
            IndexBeforeTables();

            // Messages is the failure text, so a false result shows the recorded errors.
            Assert.True(manager.UpdateSolution("Archive"), Messages(manager));

            XmlDocument configuration = Load(Xml("Archive_Solution.xml"));
            Assert.NotNull(configuration.SelectSingleNode("//BusinessController[@name='Staff']"));
            // The solution keeps its own name, id and circle file even though the rest of the
            // configuration came from the template.
            Assert.Equal(new[] { "Archive", ArchiveID, "Archive_Circles.xml" }, new[] { "SolutionName", "SilverSolutionID", "CircleMenuFile" }.Select(p => configuration.SelectSingleNode("SilverConfiguration/SolutionSettings/" + p).InnerText));
            Assert.Equal("Administrator", DatabaseValue("Silver_Archive", "SELECT [Name] FROM [Employees]"));
            // Both databases exist and hold the first-user row. The second one's name is Silver_,
            // then the Docs_ prefix, then the solution name.
            Assert.Equal("Administrator", DatabaseValue("Silver_Docs_Archive", "SELECT [Name] FROM [Employees]"));

            XmlNode solutionNode = Load(Xml("SilverApplication.xml")).SelectSingleNode("//Solution[@name='Archive']");
            Decryptor decryptor = new Decryptor(SecurityUtils.HashCode(ArchiveID));
            Assert.Equal(new[] { "Silver_Archive", "Silver_Docs_Archive" }, solutionNode.SelectNodes("Domains/OleDBDomains/OleDBDomain/@connectionString").Cast<XmlNode>()
                .Select(p => new OleDbConnectionStringBuilder(decryptor.Decrypt(p.Value))["Initial Catalog"]));
            Assert.Equal(new[] { "Starter", "Starter" }, new[] { solutionNode.Attributes["silverTheme"].Value, solutionNode.SelectSingleNode("SilverTranslationsIdentifier").InnerText });
            // The central record's configuration hash matches the hash of the updated
            // configuration file.
            Assert.Equal(SecurityUtils.HashCode(configuration), new SilverSolutionController(facade).SearchEntity("Archive").Data.Property(C.COLUMNNAME_SOLUTIONS_CONFIGHASH).ValueToString);
            Assert.Equal(2, new SilverAccessControllerController(facade).SearchEntities("Archive").Count);
            // After the update the application holds a new SilverSolution object for Archive.
            Assert.NotSame(archive, application.Solutions.Find(p => p.Configuration.Name == "Archive"));
            Assert.Equal("Starter", application.Configuration.Solutions.Find(p => p.Name == "Archive").SilverThemeName);
        }

        [Fact]
        public void UpdateSolutionRefusesSolutionsWithoutTemplateUpdates()
        {
            SolutionManager manager = Start();

            // Demo's settings do not allow template updates, so the call returns false without
            // recording an error.
            Assert.False(manager.UpdateSolution("Demo"));
            Assert.Empty(manager.Errors);

            // Allowing updates in the file, clearing the template id in the central database and
            // reloading moves the refusal on to the next check.
            File.WriteAllText(Xml("Demo_Solution.xml"), File.ReadAllText(Xml("Demo_Solution.xml")).Replace("<SilverTemplateUpdate>false", "<SilverTemplateUpdate>true"));
            DatabaseValue("SilverCentral", "UPDATE [SilverSolutions] SET [TemplateID] = NULL WHERE [SolutionName] = 'Demo'");
            application.ReloadSolution("Demo", folder);
            Assert.False(manager.UpdateSolution("Demo"));
            Assert.Equal("UpdateSolution: Can not update Solution 'Demo', it is not based on a template", Messages(manager));
        }

        [Fact]
        public void RenameSolutionValidatesTheNames()
        {
            SolutionManager manager = Start();
            Guid partner = Guid.Parse(PartnerID);

            // Each refusal is checked in turn: a system solution name, an identical name, a name
            // differing only in case, a reserved name, a name already in use and a partner that is
            // not the solution's main partner.
            Assert.False(manager.RenameSolution("SilverCentral", "Other", partner, true));
            Assert.Equal("System solution names can not be renamed.", Messages(manager));
            Assert.False(manager.RenameSolution("Demo", "Demo", partner, true));
            Assert.Equal("Solution names are equal.", Messages(manager));
            Assert.False(manager.RenameSolution("Demo", "DEMO", partner, true));
            Assert.Equal("Solution names differs in case only.", Messages(manager));
            Assert.False(manager.RenameSolution("Demo", "ToolBox", partner, true));
            Assert.Equal("New solution name is a reserved name", Messages(manager));
            Assert.False(manager.RenameSolution("Demo", "Archive", partner, true));
            Assert.Equal("A solution with the new name already exists", Messages(manager));
            Assert.False(manager.RenameSolution("Demo", "Showcase", Guid.NewGuid(), true));
            Assert.Equal("Partner is not main partner of this solution: Demo", Messages(manager));

            // With the last argument true, the rename is accepted but nothing moves: the old file
            // stays and no Showcase record exists.
            Assert.True(manager.RenameSolution("Demo", "Showcase", partner, true));
            Assert.True(File.Exists(Xml("Demo_Solution.xml")));
            Assert.Null(new SilverSolutionController(facade).SearchEntity("Showcase"));
        }

        [Fact]
        public void RenameSolutionMovesFilesEntitiesAndTheme()
        {
            SolutionManager manager = Start();
            // Creates the solution's optional folders so the rename has each of them to move.
            foreach (string path in new[] { Xml("Demo"), Path.Combine(folder, "Portal", "Solutions", "Demo"), Path.Combine(folder, "Upload", "Demo") })
            {
                Directory.CreateDirectory(path);
            }

            // With the last argument false, the rename is carried out.
            Assert.True(manager.RenameSolution("Demo", "Showcase", Guid.Parse(PartnerID), false), Messages(manager));

            Assert.True(File.Exists(Xml("Showcase_Solution.xml")) && File.Exists(Xml("Showcase_Circles.xml")) && !File.Exists(Xml("Demo_Solution.xml")));
            Assert.True(Directory.Exists(Xml("Showcase")) && Directory.Exists(Path.Combine(folder, "Portal", "Solutions", "Showcase")) && Directory.Exists(Path.Combine(folder, "Upload", "Showcase")));
            Assert.Equal("Showcase", Load(Xml("Showcase_Solution.xml")).SelectSingleNode("//SolutionSettings/SolutionName").InnerText);
            // The central records follow the new name: the solution's realm, two access controller
            // entities, three users and one preference.
            Assert.Equal("Showcase", new SilverSolutionController(facade).SearchEntity("Showcase").Data.Property(C.COLUMNNAME_SOLUTIONS_REALM).ValueToString);
            Assert.Equal(2, new SilverAccessControllerController(facade).SearchEntities("Showcase").Count);
            Assert.Equal(3, new BasicSilverUserController(facade).SearchBySolution("Showcase").Count);
            Assert.Single(new SilverPreferenceController(facade).SearchEntities("Showcase"));
            // One SilverRecoders row records the new name.
            Assert.Equal(1, DatabaseValue("SilverCentral", "SELECT COUNT(*) FROM [SilverRecoders] WHERE [NewSolutionName] = 'Showcase'"));
            // The theme is stored under the new name with its own stylesheet, and the
            // configuration reports a custom theme for the solution.
            Assert.Equal("Showcase.css", Load(Xml("SilverThemes.xml")).SelectSingleNode("//SilverTheme[@name='Showcase']/@stylesheet").Value);
            Assert.True(File.Exists(Path.Combine(folder, "Portal", "css", "Showcase.css")));
            XmlNode solutionNode = Load(Xml("SilverApplication.xml")).SelectSingleNode("//Solution[@name='Showcase']");
            Assert.Equal(new[] { "Showcase", "Showcase_Solution.xml" }, new[] { solutionNode.Attributes["silverTheme"].Value, solutionNode.SelectSingleNode("SilverBusinessControllerConfigurationFile").InnerText });
            Assert.NotNull(Load(Xml("SilverSchedule.xml")).SelectSingleNode("//Solution[@name='Showcase']"));
            // The loaded solutions are now Archive and Showcase, in that order.
            Assert.Equal(new[] { "Archive", "Showcase" }, application.Solutions.Select(p => p.Configuration.Name));
            Assert.True(application.Configuration.Solutions.Find(p => p.Name == "Showcase").HasCustomTheme);
        }

        [Fact]
        public void DeleteSolutionIsRefusedUnlessAllowed()
        {
            SolutionManager manager = Start();

            // Demo is still active, which gives the first refusal.
            Assert.False(manager.DeleteSolution("Demo"));
            Assert.Equal("Solution should be deactivated first.", Messages(manager));
            // Pointing every template at Archive makes Archive the source of a template.
            DatabaseValue("SilverCentral", "UPDATE [SilverTemplates] SET [TemplateName] = 'Archive'");
            Assert.False(manager.DeleteSolution("Archive"));
            Assert.Equal("A template is based on this solution.", Messages(manager));
            // Changing the session's partner id removes the right to delete Demo.
            facade.SecurityProperties.Find(p => p.Mapping.PropertyName == C.COLUMNNAME_USERS_PARTNERID).Value = Guid.NewGuid();
            Assert.False(manager.DeleteSolution("Demo"));
            Assert.Equal("Not allowed to delete solution.", Messages(manager));
            // A user session may not delete any solution.
            facade.SessionType = SessionTypes.User;
            Assert.False(manager.DeleteSolution("Archive"));
            Assert.Equal("Not allowed to delete solutions", Messages(manager));
            // None of the refusals removed files.
            Assert.True(File.Exists(Xml("Archive_Solution.xml")));
        }

        [Fact]
        public void DeleteSolutionRemovesFilesDatabaseAndConfiguration()
        {
            // Silver_Demo is created so there is a database for the delete to drop.
            SolutionManager manager = Start("Silver_Demo");
            // Deactivating Demo first gets past the check that refused it in the other delete
            // test.
            DatabaseValue("SilverCentral", "UPDATE [SilverSolutions] SET [Active] = 0 WHERE [SolutionName] = 'Demo'");
            Directory.CreateDirectory(Xml("Demo", "ExportTemplates"));

            Assert.True(manager.DeleteSolution("Demo"), Messages(manager));

            // The central record remains, with its deleted flag set to 1.
            Assert.Equal("1", new SilverSolutionController(facade).SearchEntity("Demo").Data.Property(C.COLUMNNAME_SOLUTIONS_DELETED).ValueToString);
            Assert.False(Directory.Exists(Xml("Demo")) || File.Exists(Xml("Demo_Solution.xml")) || File.Exists(Xml("Demo_Circles.xml")));
            // The database is gone, so connecting to it fails.
            Assert.Throws<OleDbException>(() => DatabaseValue("Silver_Demo", "SELECT 1"));
            Assert.DoesNotContain(application.Solutions, p => p.Configuration.Name == "Demo");
            Assert.DoesNotContain(application.Configuration.Solutions, p => p.Name == "Demo");
            Assert.Null(Load(Xml("SilverApplication.xml")).SelectSingleNode("//Solution[@name='Demo']"));
        }

        [Fact]
        public void UnpackSolutionCompleteAddsTheUnpackedSolution()
        {
            SolutionManager manager = Start();
            // Lays out unpacked solution files by hand: the configuration files under
            // Unpack/Starter/SolutionFiles, the UX files under Unpack/Starter/Starter, and a
            // SolutionNode.xml holding the solution's configuration node.
            string files = Xml("Unpack", "Starter", "SolutionFiles");
            Directory.CreateDirectory(files);
            string template = Path.Combine(folder, "Templates", "Starter");
            File.Copy(Path.Combine(template, "Starter_Solution.xml"), Path.Combine(files, "Starter_Solution.xml"));
            File.Copy(Path.Combine(template, "Starter_Circles.xml"), Path.Combine(files, "Starter_Circles.xml"));
            File.WriteAllText(Path.Combine(files, "Starter_Building.xml"), "<Building />");
            File.Copy(Path.Combine(template, "SilverThemes.xml"), Path.Combine(files, "SilverTheme.xml"));
            File.Copy(Path.Combine(template, "Starter.css"), Path.Combine(files, "Starter.css"));
            Directory.CreateDirectory(Xml("Unpack", "Starter", "Starter"));
            File.Copy(Path.Combine(template, "UXFiles", "start.html"), Xml("Unpack", "Starter", "Starter", "start.html"));
            XmlDocument node = new XmlDocument();
            node.AppendChild(node.CreateElement("SolutionNode"));
            // Serialized into SolutionNode.xml with the same name and configuration file name as
            // the files laid out above.
            SilverSolutionConfiguration starter = new SilverSolutionConfiguration(folder) { Name = "Starter", ID = "31FBEC0B-3ED9-40A7-A912-1E282DA5BF07", Version = "1.0", BusinessControllersConfigurationFile = "Starter_Solution.xml" };
            node.DocumentElement.AppendChild(starter.CreateNode(node));
            node.Save(Path.Combine(files, "SolutionNode.xml"));
            // An existing Starter theme with another stylesheet, so the test can show the unpack
            // leaves a single entry pointing at Starter.css.
            File.WriteAllText(Xml("SilverThemes.xml"), File.ReadAllText(Xml("SilverThemes.xml")).Replace("</SilverThemes>", "<SilverTheme name=\"Starter\" stylesheet=\"Old.css\" /></SilverThemes>"));

            // Demo is already installed, so unpacking it is refused.
            Assert.False(manager.UnpackSolutionComplete("Demo", true));
            Assert.Contains("Solution already exists on this server: Demo", Messages(manager));
            // Errors are cleared by hand so the later checks see only new messages.
            manager.Errors.Clear();
            // With the second argument true the call succeeds without installing the solution
            // file.
            Assert.True(manager.UnpackSolutionComplete("Starter", true));
            Assert.False(File.Exists(Xml("Starter_Solution.xml")));

            // With the second argument false the solution is installed.
            Assert.True(manager.UnpackSolutionComplete("Starter", false), Messages(manager));

            Assert.True(File.Exists(Xml("Starter_Solution.xml")) && File.Exists(Xml("Starter_Circles.xml")) && File.Exists(Path.Combine(folder, "Portal", "css", "Starter.css")));
            Assert.True(File.Exists(Path.Combine(folder, "Portal", "Solutions", "Starter", "start.html")));
            // The unpack folder is removed afterwards.
            Assert.False(Directory.Exists(Xml("Unpack", "Starter")));
            Assert.Equal("Starter.css", Assert.Single(Load(Xml("SilverThemes.xml")).SelectNodes("//SilverTheme[@name='Starter']/@stylesheet").Cast<XmlNode>()).Value);
            Assert.Contains(application.Configuration.Themes, p => p.Name == "Starter");
            Assert.NotNull(Load(Xml("SilverApplication.xml")).SelectSingleNode("//Solution[@name='Starter']"));
            Assert.Contains(application.Configuration.Solutions, p => p.Name == "Starter");
        }

        [Fact]
        public void ArchiveHandlingIsNotAvailable()
        {
            SolutionManager manager = Start();

            // Both archive calls fail, and each adds its own error, joined in call order.
            Assert.Null(manager.PackSolution("Demo", ConfigurationStore.XmlDocument));
            Assert.False(manager.UnpackSolution("", Xml("Demo_Solution.xml"), false));
            Assert.Equal("Can not create solution archive: archive handling is not available|Unpack solution: Can not read archive: archive handling is not available", Messages(manager));
        }

        [Fact]
        public void MatchSolutionUsersLinksCentralUsersByEmail()
        {
            SolutionManager manager = Start("Silver_Demo");

            // The first match of bob succeeds; a second try for bob and a try for carol both give
            // false.
            Assert.True(manager.MatchSolutionUser("Demo", ConfigurationStore.XmlDocument, "bob"));
            Assert.False(manager.MatchSolutionUser("Demo", ConfigurationStore.XmlDocument, "bob"));
            Assert.False(manager.MatchSolutionUser("Demo", ConfigurationStore.XmlDocument, "carol"));
            // MatchSolutionUsers returns how many users it linked in this call, one here.
            Assert.Equal(1, manager.MatchSolutionUsers("Demo", ConfigurationStore.XmlDocument));

            SilverUserController users = new SilverUserController(facade);
            Assert.Equal("F5F63FC2-7055-4D73-A46A-8C63125962F3", users.SearchByUsername("bob").Data.Property(C.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString);
            Assert.Equal("BF9B99E2-1AB8-424B-9E5C-CED242CE6252", users.SearchByUsername("ann").Data.Property(C.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString);
            // An unknown solution links nobody.
            Assert.Equal(0, manager.MatchSolutionUsers("Unknown", ConfigurationStore.XmlDocument));

            Assert.True(manager.CreateNewSolution("Fresh", Guid.NewGuid().ToString(), PartnerID, "Starter", "", "partner", true), Messages(manager));
            // Fresh is synchronized into the application, then a central user dan is added for it;
            // no user is linked.
            application.SynchronizeSolution("Fresh", folder);
            DatabaseValue("SilverCentral", "INSERT INTO [SilverUsers] ([UserID], [UserName], [Email], [Solution], [AccessControllerType]) VALUES ('" + Guid.NewGuid().ToString().ToUpper() + "', 'dan', 'dan@demo.example', 'Fresh', 'InternalUser')");
            Assert.Equal(0, manager.MatchSolutionUsers("Fresh", ConfigurationStore.XmlDocument));
        }

        [Fact]
        public void GetSolutionSettingsInItsThreeForms()
        {
            SolutionManager manager = Start();

            // The name form and the name-and-store form return the very settings object the first
            // loaded solution holds.
            Assert.Same(application.Solutions[0].ConfigurationManager.Settings, manager.GetSolutionSettings("Demo"));
            Assert.Same(application.Solutions[0].ConfigurationManager.Settings, manager.GetSolutionSettings("Demo", ConfigurationStore.XmlDocument));
            // The configuration form reads the settings of the second configured solution, whose
            // circle file is Archive_Circles.xml.
            Assert.Equal("Archive_Circles.xml", manager.GetSolutionSettings(application.Configuration.Solutions[1]).CircleMenuFile);
            Assert.Null(manager.GetSolutionSettings("Unknown"));
        }
    }
}
