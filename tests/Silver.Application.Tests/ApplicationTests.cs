/*
 * Exercises SilverApplication on a sample folder from Sample.CopyApplication: startup, a missing
 * solution file, synchronizing and reloading after SilverApplication.xml is rewritten, report
 * definition reload, the static reload event, controller creation from a session, the JSON
 * building configuration and ConfigurationManager. Start goes through the static
 * SilverApplication.Instance, and static objects such as SilverBusinessRulesCache.Instance and
 * GlobalConfiguration.Instance are shared across tests. Several tests edit files in the copied
 * folder and then start or synchronize, so the order of writes and calls is part of what they
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;
using Xunit;

namespace Silver.Application.Tests
{
    public class ApplicationTests
    {
        private static SilverApplication Start(string folder)
        {
            SilverApplication.InitiateInstance(folder);
            return SilverApplication.Instance;
        }

        /// <summary>
        /// Gives null when no loaded solution has the name, which the check after Archive leaves
        /// the configuration depends on.
        /// </summary>
        private static SilverSolution Solution(SilverApplication application, string name)
        {
            return application.Solutions.Find(p => p.Configuration.Name == name);
        }

        [Fact]
        public void StartLoadsReportDefinitionsAndSolutions()
        {
            SilverApplication application = Start(Sample.CopyApplication());

            Assert.Empty(application.Errors);
            Assert.Equal(3, Assert.Single(application.ReportDefinitionsList).ReportDefinitionList.Count);
            Assert.Equal(new[] { "Demo", "Archive" }, application.Solutions.Select(p => p.Configuration.Name));
            Assert.Equal(Guid.Parse("1EC83F0D-FEAA-4906-911F-99CB9A665566"), application.InstanceID);

            SilverSolution demo = Solution(application, "Demo");
            Assert.Empty(demo.Errors);
            Assert.Equal("Demo", demo.ConfigurationManager.Settings.SolutionName);
            Assert.Equal(new[] { "Employees", "Contacts" }, new[] { demo.AccessControllers.InternalAccessController, demo.AccessControllers.ExternalAccessController });
            Assert.Equal(2, demo.AccessControllers.InternalSilverUserCount);
            Assert.True(SilverBusinessRulesCache.Instance.ContainsKey("Demo"));

            XmlDocument archive = Solution(application, "Archive").ConfigurationManager.ConfigurationFile;
            // Archive's legacy ExactOnline controller is skipped with exactly one error, and the
            // XPath union confirms no ExactOnline-domain, entity, controller or upload action node
            // is left; with no controllers, the internal access controller name is empty.
            Assert.Equal("Skipped legacy ExactOnline controller ExactAccounts", Assert.Single(Solution(application, "Archive").Errors).Message);
            Assert.Equal(0, archive.SelectNodes("//*[@domain='ExactOnline'] | //SilverBusinessEntity | //BusinessController | //UploadAction").Count);
            Assert.Equal("", Solution(application, "Archive").AccessControllers.InternalAccessController);
        }

        [Fact]
        public void SolutionWithoutConfigurationFileIsReportedAndTheOtherLoads()
        {
            string folder = Sample.CopyApplication();
            // Without its solution file Archive reports one error naming the file and gets no
            // access controllers, while Demo still loads fully.
            File.Delete(Path.Combine(folder, "Xml", "Archive_Solution.xml"));

            SilverApplication application = Start(folder);

            Assert.Contains("Archive_Solution.xml", Assert.Single(Solution(application, "Archive").Errors).Message);
            Assert.Null(Solution(application, "Archive").AccessControllers);
            Assert.Empty(Solution(application, "Demo").Errors);
            Assert.Equal("Employees", Solution(application, "Demo").AccessControllers.InternalAccessController);
        }

        [Fact]
        public void SynchronizeAndReloadFollowSilverApplicationXml()
        {
            string folder = Sample.CopyApplication();
            SilverApplication application = Start(folder);
            SilverSolution archive = Solution(application, "Archive");
            // Seeds Archive's controller cache so the emptied cache further down proves that
            // dropping the solution clears it.
            archive.ConfigurationManager.ControllerCache.Configurations["Any"] = null;
            // A separate configuration object on the same folder edits and saves
            // SilverApplication.xml; the running application sees the change only when it
            // synchronizes.
            SilverApplicationConfiguration writer = new SilverApplicationConfiguration(folder);
            XmlNode solutions = writer.ApplicationDocument.SelectSingleNode("SilverApplication/Solutions");
            XmlNode archiveNode = solutions.RemoveChild(solutions.SelectSingleNode("Solution[@name='Archive']"));
            solutions.AppendChild(new SilverSolutionConfiguration(folder) { Name = "Added", BusinessControllersConfigurationFile = "Added_Solution.xml" }.CreateNode(writer.ApplicationDocument));
            writer.SaveConfiguration();

            // Rereading the configuration comes first: SynchronizeSolution then finds Archive no
            // longer configured and drops it from the loaded solutions and from the business rules
            // cache.
            application.Configuration.SynchronizeSolutions();
            application.SynchronizeSolution("Archive", folder);

            Assert.Equal(new[] { "Demo", "Added" }, application.Configuration.Solutions.Select(p => p.Name));
            Assert.Null(Solution(application, "Archive"));
            Assert.Empty(archive.ConfigurationManager.ControllerCache.Configurations);
            Assert.False(SilverBusinessRulesCache.Instance.ContainsKey("Archive"));

            // Added is the last child, so ReplaceChild puts Archive back in its place; Demo's
            // version and active flag change in the same save.
            solutions.ReplaceChild(archiveNode, solutions.LastChild);
            writer.ApplicationDocument.SelectSingleNode("//Solution[@name='Demo']/@version").Value = "1.7";
            writer.ApplicationDocument.SelectSingleNode("//Solution[@name='Demo']/@active").Value = "false";
            writer.SaveConfiguration();
            application.Configuration.SynchronizeSolutions();
            // Synchronizing loads Archive again but leaves the already loaded Demo at version 1.0;
            // only ReloadSolution swaps in a new Demo reading 1.7 and inactive, keeping the count
            // at two.
            application.SynchronizeSolutions();
            Assert.Equal(new[] { "Demo", "Archive" }, application.Solutions.Select(p => p.Configuration.Name));
            Assert.Equal("1.0", Solution(application, "Demo").Configuration.Version);

            SilverSolution demo = Solution(application, "Demo");
            application.ReloadSolution("Demo", folder);
            Assert.NotSame(demo, Solution(application, "Demo"));
            Assert.Equal(2, application.Solutions.Count);
            Assert.Equal("1.7", Solution(application, "Demo").Configuration.Version);
            Assert.False(Solution(application, "Demo").Configuration.Active);
        }

        [Fact]
        public void ReloadReportDefinitionReplacesTheFileOfItsTemplate()
        {
            string folder = Sample.CopyApplication();
            SilverApplication application = Start(folder);
            SilverSolution demo = Solution(application, "Demo");
            // Gives Demo a report instance manager built on the current definitions so the reload
            // can be seen to clear it.
            demo.ReportInstanceManager = new ReportInstanceManager(application.ReportDefinitionsList[0], new List<Report>(), null);
            string file = Path.Combine(folder, "Xml", "ReportDefinitions", "Demo_Reports.xml");
            XmlDocument document = new XmlDocument();
            document.Load(file);
            document.DocumentElement.RemoveChild(document.DocumentElement.LastChild);
            document.Save(file);

            // The reloaded definitions replace the entry for the same file rather than being
            // added, so the list still holds one entry, now with two definitions.
            application.ReloadReportDefinition(new ReportDefinitions(document, file));

            Assert.Equal(2, Assert.Single(application.ReportDefinitionsList).ReportDefinitionList.Count);
            Assert.Null(demo.ReportInstanceManager);
        }

        [Fact]
        public void SetAppReloadRaisesOnAppReload()
        {
            List<string> raised = new List<string>();
            // OnAppReload is static, so the handler is removed right after raising to keep it from
            // collecting events raised elsewhere.
            Action<string> handler = p => raised.Add(p);
            SilverApplication.OnAppReload += handler;

            SilverApplication.SetAppReload();
            SilverApplication.OnAppReload -= handler;

            Assert.Equal(new[] { "AppReload" }, raised);
        }

        [Fact]
        public void CreateBusinessControllerFindsTheSessionsSolutionEntities()
        {
            Start(Sample.CopyApplication("Silver_Demo"));

            // The controller is looked up in the solution named by the session, so a session for
            // an unknown solution gives null.
            SilverBusinessController controller = SilverApplication.CreateBusinessController("Employees", new SilverUserSession("Demo", new BusinessEntityProperties()));
            // MakeSearchEntity turns the main entity into a filter; with Name set, the page from
            // index 0 of up to 10 rows holds Ann Smith alone.
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Property("Name").Value = "Ann Smith";
            SilverBusinessEntityList employees = controller.InstantiateSilverBusinessEntityList(controller.MainList.Configuration);
            employees.GetEntities(controller.MainBusinessEntity, controller.BusinessObjects, 0, 10);

            Assert.Equal("ann@demo.example", Assert.Single(employees).Data.Property("Email").ValueToString);
            Assert.Null(SilverApplication.CreateBusinessController("Employees", new SilverUserSession("Unknown", null)));
        }

        [Fact]
        public void BuildingConfigurationComesFromTheJsonFile()
        {
            string folder = Sample.CopyApplication();
            SilverApplication application = Start(folder);
            SilverSolution demo = Solution(application, "Demo");

            // Read once and cached: the same object comes back even after the JSON file is
            // rewritten, until ReloadBuildingConfiguration reads the file again.
            BuildingConfiguration building = demo.BuildingConfiguration;

            Assert.Same(building, demo.BuildingConfiguration);
            Assert.Equal(new[] { "Employee" }, building.BusinessEntityConfigurations.Select(p => p.Name));
            Assert.NotNull(building.BusinessEntityConfigurations[0].Security);

            // The rewritten file also names Unknown, which the reloaded configuration leaves out,
            // keeping only Employee.
            File.WriteAllText(Path.Combine(folder, "Xml", "Demo_Solution.json"), "{ \"Building\": { \"Name\": \"Demo\", \"BusinessEntities\": [ \"Employee\", \"Unknown\" ] } }");
            Assert.Same(building, demo.BuildingConfiguration);
            demo.ReloadBuildingConfiguration();
            Assert.NotSame(building, demo.BuildingConfiguration);
            Assert.Equal(new[] { "Employee" }, demo.BuildingConfiguration.BusinessEntityConfigurations.Select(p => p.Name));
        }

        [Fact]
        public void MissingBuildingFileIsCreatedEmpty()
        {
            string folder = Sample.CopyApplication();
            // With the JSON file deleted, a new one is written, taking name and version from the
            // Archive solution entry, with no entities.
            File.Delete(Path.Combine(folder, "Xml", "Archive_Solution.json"));

            BuildingConfiguration building = Solution(Start(folder), "Archive").BuildingConfiguration;

            Assert.True(File.Exists(Path.Combine(folder, "Xml", "Archive_Solution.json")));
            Assert.Equal(new[] { "Archive", "2.3" }, new[] { building.Name, building.Version });
            Assert.Empty(building.BusinessEntityConfigurations);
        }

        [Fact]
        public void ConfigurationManagerLoadsReloadsAndSaves()
        {
            string folder = Sample.CopyApplication();
            // The manager is built without a folder, so the global PhysicalApplicationPath is
            // pointed at the copy before construction.
            GlobalConfiguration.Instance = new GlobalConfiguration() { PhysicalApplicationPath = folder };
            ConfigurationManager manager = new ConfigurationManager();

            // ReLoad before any Load returns false and records an error instead of throwing.
            Assert.False(manager.ReLoad());
            Assert.Equal("ConfigurationManager.ReLoad(): Solution was not loaded before.", Assert.Single(manager.Errors).Message);

            Assert.True(manager.Load(ConfigurationStore.FILE, "Demo_Solution.xml"));
            Assert.Equal(1, manager.ExternalBusinessEntitySecurityCount);
            Assert.Equal(new[] { "dd-MM-yyyy", "dd-MM-yyyy HH:mm", "HH:mm", "0,0.00" }, new[] { manager.GetDataFormatter().SilverSolutionDateFormat, manager.GetDataFormatter().SilverSolutionDateTimeFormat,
                manager.GetDataFormatter().SilverSolutionTimeFormat, manager.GetDataFormatter().SilverSolutionFloatFormat });

            // Editing the loaded document changes the recount at once; SaveConfiguration writes
            // the edit to the file, so ReLoad reads it back and the count stays 0.
            manager.ConfigurationFile.SelectSingleNode("//BusinessEntity/Security/@allowExternalUser").Value = "false";
            Assert.Equal(0, manager.CountExternalBusinessEntitySecurity());
            manager.SaveConfiguration();
            Assert.True(manager.ReLoad());
            Assert.Equal(0, manager.CountExternalBusinessEntitySecurity());
        }
    }
}
