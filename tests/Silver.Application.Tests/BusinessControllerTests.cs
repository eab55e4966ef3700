/*
 * Tests that SilverBusinessControllerCache builds the Employees controller from Demo_Solution.xml
 * and that its list search pages through rows. Search must call MakeSearchEntity before setting
 * the filter value, and only then creates the list and fetches the page starting at startIndex.
 */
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
        /// <summary>
        /// Only the loaded document and the first solution of SilverApplication.xml are passed; all
        /// other arguments are null.
        /// </summary>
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
        public void GetEntitiesReturnsTheRowsFromStartIndex()
        {
            SilverBusinessController controller = Employees(Sample.CopyApplication("Silver_Demo"));

            // With Email set to null all three employees come back.
            Assert.Equal(3, Search(controller, "Email", null, 0, 10).Count);
            // Two employees are active; names are sorted before comparing, so row order is not
            // checked, and starting at index 1 leaves just the second row of the first page.
            Assert.Equal(new[] { "Bob Jones", "Ann Smith" }, Search(controller, "Active", true, 0, 2).Select(p => p.Data.Property("Name").ValueToString).OrderByDescending(p => p));
            SilverBusinessEntity second = Assert.Single(Search(controller, "Active", true, 1, 5));
            Assert.Equal(Search(controller, "Active", true, 0, 2)[1].Data.KeyProperty.Value, second.Data.KeyProperty.Value);
        }

        [Fact]
        public void UnknownControllerGivesNullAndMissingDatabaseFails()
        {
            string folder = Sample.CopyApplication();

            Assert.Null(Employees(folder, "Unknown"));
            // On the plain copy, unlike Silver_Demo, the controller builds but the search throws
            // OleDbException.
            Assert.Throws<OleDbException>(() => Search(Employees(folder), "Email", "bob@demo.example", 0, 2));
        }
    }
}
