/*
 * Checks ReportInstanceManager against the demo report definitions and the Demo solution's report
 * entries. It covers general reports, reports bound to a business entity, lookups that find
 * nothing, and the security settings read from the definitions file. Manager builds a new manager
 * for each test from the files on disk, optionally altering the card definition in memory first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Silver.Configuration;
using Xunit;

namespace Silver.Application.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// definitionID values the tests look up in Demo_Reports.xml.
        /// </summary>
        private static readonly Guid Overview = Guid.Parse("D3B375D0-7A25-4E80-8511-497B08ACD872");
        private static readonly Guid Card = Guid.Parse("CA4011EA-D4E5-4F96-AF36-273DA705E295");
        private static readonly Guid DepartmentList = Guid.Parse("471870EA-845B-49E2-AEBC-905184209BE8");

        private static ReportInstanceManager Manager(string addedBusinessEntity = null)
        {
            string folder = Path.Combine(Sample.Root, "app", "Xml");
            XmlDocument definitions = new XmlDocument();
            definitions.Load(Path.Combine(folder, "ReportDefinitions", "Demo_Reports.xml"));
            if (addedBusinessEntity != null)
            {
                XmlElement businessEntity = definitions.CreateElement("BusinessEntity");
                businessEntity.SetAttribute("name", addedBusinessEntity);
                // Guid.ToString gives lowercase hex, so the id is upper-cased to match the
                // attribute's text, since XPath string comparison is case-sensitive.
                XmlNode businessEntities = definitions.SelectSingleNode("//ReportDefinition[@definitionID='" + Card.ToString().ToUpper() + "']/BusinessEntities");
                // Prepending puts the added entity first in the card's list, ahead of Employee, so
                // the later lookup must pass over an entity the solution does not have.
                businessEntities.PrependChild(businessEntity);
            }
            XmlDocument configuration = new XmlDocument();
            configuration.Load(Path.Combine(folder, "Demo_Solution.xml"));
            List<Report> reports = configuration.SelectNodes("SilverConfiguration/Reports/Report").Cast<XmlNode>().Select(p => new Report(p)).ToList();
            return new ReportInstanceManager(new ReportDefinitions(definitions, "Demo_Reports.xml"), reports, new ConfigurationEnricher("Demo", configuration));
        }

        [Fact]
        public void GeneralReportResolvesItsSecurityThroughTheEnricher()
        {
            ReportInstanceManager manager = Manager();

            ReportInstance overview = Assert.Single(manager.GetGeneralReports());

            Assert.Same(overview, manager.GetReport(Overview));
            Assert.Equal(Overview, manager.GetReportDefinition(Overview).DefinitionID);
            Assert.Equal("Employee", overview.BusinessControllerSecurity);
            Assert.NotNull(overview.BusinessEntitySecurity);
            Assert.NotNull(overview.BasementCallSecurity);
            Assert.Equal("Top", overview.Position);
            // The general report shares its definition's DomainSumatra object, while the card
            // below gets one of its own.
            Assert.Same(overview.ReportDefinition.DomainSumatra, overview.DomainSumatra);
        }

        [Fact]
        public void BusinessEntityReportsAreFoundByEntity()
        {
            ReportInstanceManager manager = Manager();

            ReportInstance card = Assert.Single(manager.GetBusinesEntityReports("Employee"));

            Assert.Same(card, manager.GetReport(Card, "Employee"));
            Assert.Equal("Employee", card.BusinessEntityConfiguration.Name);
            Assert.Equal("Employee", card.ReportBusinessEntity.BusinessEntity);
            // The card has no BasementCallSecurity and an empty, not null,
            // BusinessControllerSecurity.
            Assert.Null(card.BasementCallSecurity);
            Assert.Equal("", card.BusinessControllerSecurity);
            Assert.NotNull(card.DomainSumatra);
            Assert.NotSame(card.ReportDefinition.DomainSumatra, card.DomainSumatra);
            Assert.NotNull(card.DomainMSSR);
            Assert.Empty(manager.GetBusinesEntityReports("Department"));

            // the card also names a business entity that the solution does not have
            Assert.Equal("Employee", Manager("Unknown").GetReport(Card, "Employee").BusinessEntityConfiguration.Name);
        }

        [Fact]
        public void UnknownReportsGiveNull()
        {
            ReportInstanceManager manager = Manager();

            Assert.Null(manager.GetReportDefinition(Guid.Empty));
            Assert.Null(manager.GetReport(Guid.NewGuid()));
            // DepartmentList has a definition, as checked below, but GetReport still gives null
            // for it.
            Assert.Null(manager.GetReport(DepartmentList));
            // The card is reported only for Employee, so asking for it under Department gives
            // null.
            Assert.Null(manager.GetReport(Card, "Department"));
            Assert.NotNull(manager.GetReportDefinition(DepartmentList));
        }

        [Fact]
        public void SecurityConfigurationComesFromTheDefinitionsFile()
        {
            SecurityConfiguration security = Manager().SecurityConfiguration;

            Assert.Equal("EmployeeReport", security.Method);
            Assert.NotNull(security.BasementCall);
            // A manager built without arguments has no security configuration.
            Assert.Null(new ReportInstanceManager().SecurityConfiguration);
        }
    }
}
