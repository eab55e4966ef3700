using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Xunit;

namespace Silver.Application.Tests
{
    public class BusinessControllerTests
    {
        private static SilverBusinessController Employees(string folder, string controllerName = "Employees")
        {
            XmlDocument configuration = new XmlDocument();
            configuration.Load(Path.Combine(folder, "Xml", "Demo_Solution.xml"));
            SilverSolutionConfiguration demo = new SilverApplicationConfiguration(folder).Solutions[0];
            return new SilverBusinessControllerCache(folder).Controller(controllerName, configuration, null, null, null, demo, null, null, null);
        }

        private static SilverBusinessEntityList Search(SilverBusinessController controller, string propertyName, object value, int startIndex, int count)
        {
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == propertyName).Value = value;
            SilverBusinessEntityList list = controller.InstantiateSilverBusinessEntityList(controller.MainList.Configuration);
            list.GetEntities(controller.MainBusinessEntity, controller.BusinessObjects, startIndex, count);
            return list;
        }

        [Fact]
        public void ControllerFindsTheSolutionsEntities()
        {
            SilverBusinessController controller = Employees(Sample.CopyApplication("Silver_Demo"));

            SilverBusinessEntity bob = Assert.Single(Search(controller, "Email", "bob@demo.example", 0, 2));

            Assert.Equal(Guid.Parse("F5F63FC2-7055-4D73-A46A-8C63125962F3"), bob.Data.KeyProperty.Value);
            Assert.Equal(new[] { "Bob Jones", "1" }, new[] { bob.Data.Property("Name").ValueToString, bob.Data.Property("Active").ValueToString });
            Assert.Empty(Search(controller, "Email", "nobody@demo.example", 0, 2));
        }

        [Fact]
        public void GetEntitiesReturnsTheRowsFromStartIndex()
        {
            SilverBusinessController controller = Employees(Sample.CopyApplication("Silver_Demo"));

            Assert.Equal(3, Search(controller, "Email", null, 0, 10).Count);
            Assert.Equal(new[] { "Bob Jones", "Ann Smith" }, Search(controller, "Active", true, 0, 2).Select(p => p.Data.Property("Name").ValueToString).OrderByDescending(p => p));
            SilverBusinessEntity second = Assert.Single(Search(controller, "Active", true, 1, 5));
            Assert.Equal(Search(controller, "Active", true, 0, 2)[1].Data.KeyProperty.Value, second.Data.KeyProperty.Value);
        }

        [Fact]
        public void UnknownControllerGivesNullAndMissingDatabaseFails()
        {
            string folder = Sample.CopyApplication();

            Assert.Null(Employees(folder, "Unknown"));
            Assert.Throws<OleDbException>(() => Search(Employees(folder), "Email", "bob@demo.example", 0, 2));
        }

        [Fact]
        public void AccessControllersOfASolutionLoad()
        {
            string folder = Sample.CopyApplication();
            AccessControllerNewFacade facade = CentralStoreTests.Facade(folder);
            XmlDocument configuration = new XmlDocument();
            configuration.Load(Path.Combine(folder, "Xml", "Demo_Solution.xml"));
            SolutionAccessControllers accessControllers = new SolutionAccessControllers();

            accessControllers.LoadSettings(facade, new SilverSolutionSettings(configuration.SelectSingleNode("SilverConfiguration/SolutionSettings")));

            Assert.Equal(new[] { CentralStoreTests.InternalAccessControllerID, "Employees", "EmployeeLookup", "A830E036-2CD8-4B94-8707-382E4DE0F70D", "Contacts", "ContactLookup" },
                new[] { accessControllers.InternalAccessControllerID, accessControllers.InternalAccessController, accessControllers.InternalAccessControllerLookUp,
                    accessControllers.ExternalAccessControllerID, accessControllers.ExternalAccessController, accessControllers.ExternalAccessControllerLookUp });
            Assert.Equal(new[] { 2, 1 }, new[] { accessControllers.InternalSilverUserCount, accessControllers.ExternalSilverUserCount });

            accessControllers.InternalAccessController = "Staff";
            accessControllers.ExternalAccessControllerLookUp = "PeopleLookup";
            Assert.Equal(new[] { "Staff", "PeopleLookup" }, new[] { accessControllers.InternalAccessController, accessControllers.ExternalAccessControllerLookUp });
        }

        [Fact]
        public void SolutionWithoutAccessControllersGivesEmptyValues()
        {
            string folder = Sample.CopyApplication();
            XmlDocument settings = new XmlDocument();
            settings.LoadXml("<SolutionSettings><SolutionName>Archive</SolutionName></SolutionSettings>");
            SolutionAccessControllers accessControllers = new SolutionAccessControllers();

            accessControllers.LoadSettings(CentralStoreTests.Facade(folder), new SilverSolutionSettings(settings.DocumentElement));
            accessControllers.InternalAccessController = "Staff";

            Assert.Equal(new[] { "", "", "", "" }, new[] { accessControllers.InternalAccessControllerID, accessControllers.InternalAccessController, accessControllers.ExternalAccessController, accessControllers.ExternalAccessControllerLookUp });
            Assert.Equal(new[] { 0, 0 }, new[] { accessControllers.InternalSilverUserCount, accessControllers.ExternalSilverUserCount });
        }
    }
}
