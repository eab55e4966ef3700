/*
 * Tests the XML configuration classes on the sample folder: reading SilverApplication.xml into
 * application and solution settings, collecting errors for missing or malformed files instead of
 * throwing, connection strings stored encrypted under a key derived from the solution ID,
 * CreateNode and UpdateNode round trips, template configuration, database schema folders, and the
 * Encryptor, Decryptor and HashCode helpers. Most tests copy the sample, change one file and build
 * a fresh configuration from it, so each result comes from the file on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Silver.Configuration;
using Silver.Security;
using Xunit;

namespace Silver.Application.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// The Demo solution's id in SilverApplication.xml; its connection string is encrypted
        /// under SecurityUtils.HashCode of this value.
        /// </summary>
        private const string DemoID = "1A25B663-98E7-4A45-8D31-78EBBBFED58C";
        /// <summary>
        /// The plain connection string the Demo domain must yield once decrypted.
        /// </summary>
        private const string DemoConnectionString = "Provider=SQLOLEDB;Data Source=localhost;Integrated Security=SSPI;Initial Catalog=Silver_Demo";

        private static string ApplicationFile(string folder)
        {
            return Path.Combine(folder, "Xml", "SilverApplication.xml");
        }

        private static XmlNode TemplateNode(string folder)
        {
            XmlDocument templates = new XmlDocument();
            templates.Load(Path.Combine(folder, "Templates", "Templates.xml"));
            // Selects the Starter template from Templates.xml.
            return templates.SelectSingleNode("Templates/Template[@name='Starter']");
        }

        [Fact]
        public void ApplicationFolderLoads()
        {
            SilverApplicationConfiguration configuration = new SilverApplicationConfiguration(Sample.CopyApplication());

            Assert.Empty(configuration.Errors);
            Assert.Equal(new[] { "1EC83F0D-FEAA-4906-911F-99CB9A665566", "localhost", "Silver_" }, new[] { configuration.InstanceID, configuration.DefaultDatabaseServer, configuration.DefaultDatabasePrefix });
            Assert.False(configuration.LocalUserDatabase || configuration.UseDynamicWebserviceURL);
            Assert.Equal(new[] { "SilverSolutions", "Demo" }, configuration.Themes.Select(p => p.Name));
            Assert.Equal(30, configuration.SilverUserManagement.ExternalUserAccountDefaultDurationDays);

            // Solutions keep file order: Demo first, Archive second.
            SilverSolutionConfiguration demo = configuration.Solutions[0];
            Assert.Equal(new[] { "Demo", DemoID, "1.0", "Demo", "Demo_Solution.xml", "Demo" }, new[] { demo.Name, demo.ID, demo.Version, demo.SilverThemeName, demo.BusinessControllersConfigurationFile, demo.SilverTranslationsIdentifier });
            Assert.True(demo.Active && demo.HasCustomTheme && demo.UpdateSettings.ExportTemplates);
            // The solution's own user management gives 90 days, distinct from the application's
            // 30.
            Assert.Equal(90, demo.SolutionUserManagement.ExternalUserAccountDefaultDurationDays);
            SilverSolutionDomainOleDB domain = Assert.Single(demo.Domains.OleDB);
            // The stored connection string is decrypted while loading, so the domain already holds
            // the plain text.
            Assert.Equal(new[] { "Data", "MSSQLSERVER", DemoConnectionString }, new[] { domain.Identifier, domain.OleDBType, domain.ConnectionString });

            SilverSolutionConfiguration archive = configuration.Solutions[1];
            Assert.Equal(new[] { "Archive", "2.3", "SilverSolutions" }, new[] { archive.Name, archive.Version, archive.SilverThemeName });
            // Archive is neither active nor custom-themed and has no OleDB domain, the opposite of
            // Demo in each of these.
            Assert.False(archive.Active || archive.HasCustomTheme);
            Assert.Empty(archive.Domains.OleDB);
        }

        [Fact]
        public void MissingOrMalformedApplicationFileGivesErrors()
        {
            Assert.Single(new SilverApplicationConfiguration(Sample.NewFolder()).Errors);

            string folder = Sample.CopyApplication();
            // Unclosed elements make the file malformed: construction still succeeds with one
            // error and an empty solution list.
            File.WriteAllText(ApplicationFile(folder), "<SilverApplication><Solutions>");
            SilverApplicationConfiguration configuration = new SilverApplicationConfiguration(folder);
            Assert.Single(configuration.Errors);
            Assert.Empty(configuration.Solutions);
        }

        [Fact]
        public void ConnectionStringEncryptedUnderAnotherKeyGivesAnError()
        {
            string folder = Sample.CopyApplication();
            // Giving Demo a new id changes the key its encrypted connection string needs;
            // decryption fails, which is recorded as one error on the solution and leaves the
            // connection string empty.
            string text = File.ReadAllText(ApplicationFile(folder)).Replace("id=\"" + DemoID, "id=\"" + Guid.NewGuid().ToString().ToUpper());
            File.WriteAllText(ApplicationFile(folder), text);

            SilverSolutionConfiguration demo = new SilverApplicationConfiguration(folder).Solutions[0];

            Assert.Single(demo.Errors);
            Assert.Equal("", demo.Domains.OleDB[0].ConnectionString);
        }

        [Fact]
        public void EncodeInstanceDataEncryptsPlainConnectionStrings()
        {
            string folder = Sample.CopyApplication();
            XmlDocument document = new XmlDocument();
            document.Load(ApplicationFile(folder));
            // Writes the connection string in plain text so EncodeInstanceData has something to
            // encrypt.
            document.SelectSingleNode("//OleDBDomain/@connectionString").Value = DemoConnectionString;
            document.Save(ApplicationFile(folder));

            // After encoding, the file no longer shows the catalog name, the value decrypts under
            // HashCode(DemoID), and a new configuration reads the plain string back.
            new SilverApplicationConfiguration(folder).EncodeInstanceData(true);

            document.Load(ApplicationFile(folder));
            string stored = document.SelectSingleNode("//OleDBDomain/@connectionString").Value;
            Assert.DoesNotContain("Silver_Demo", stored);
            Assert.Equal(DemoConnectionString, new Decryptor(SecurityUtils.HashCode(DemoID)).Decrypt(stored));
            Assert.Equal(DemoConnectionString, new SilverApplicationConfiguration(folder).Solutions[0].Domains.OleDB[0].ConnectionString);
        }

        [Fact]
        public void SolutionNodeWrittenByCreateNodeReadsBack()
        {
            SilverApplicationConfiguration configuration = new SilverApplicationConfiguration(Sample.CopyApplication());
            SilverSolutionConfiguration demo = configuration.Solutions[0];
            // An ExactOnline domain is added under OData to check that CreateNode writes it and
            // the reading constructor restores the same subtype with its fields.
            demo.Domains.OData.Add(new SilverSolutionDomainExactOnline() { Identifier = "Exact", BaseURL = "https://start.exactonline.nl", Division = "42" });
            XmlDocument document = new XmlDocument();

            // The node is created in an empty, unrelated document, so the copy depends only on
            // what CreateNode writes.
            SilverSolutionConfiguration copy = new SilverSolutionConfiguration(demo.CreateNode(document), "root");

            Assert.Equal(new[] { demo.Name, demo.ID, demo.Version, demo.SilverThemeName, demo.BusinessControllersConfigurationFile, demo.SilverTranslationsIdentifier },
                new[] { copy.Name, copy.ID, copy.Version, copy.SilverThemeName, copy.BusinessControllersConfigurationFile, copy.SilverTranslationsIdentifier });
            // Flags come back as written: active, export and print template updates on, start page
            // off.
            Assert.True(copy.Active && copy.UpdateSettings.ExportTemplates && copy.UpdateSettings.PrintTemplates && !copy.UpdateSettings.StartPage);
            Assert.Equal(90, copy.SolutionUserManagement.ExternalUserAccountDefaultDurationDays);
            // The connection string comes back plain, so whatever form CreateNode stores it in is
            // undone when the node is read.
            Assert.Equal(DemoConnectionString, copy.Domains.OleDB[0].ConnectionString);
            SilverSolutionDomainExactOnline exact = Assert.IsType<SilverSolutionDomainExactOnline>(copy.Domains.OData[0]);
            Assert.Equal(new[] { "Exact", "https://start.exactonline.nl", "42" }, new[] { exact.Identifier, exact.BaseURL, exact.Division });

            // A domain node on its own round-trips through its constructor as well.
            SilverSolutionDomainOleDB domain = new SilverSolutionDomainOleDB(demo.Domains.OleDB[0].CreateNode(document));
            Assert.Equal(new[] { "Data", "MSSQLSERVER", DemoConnectionString }, new[] { domain.Identifier, domain.OleDBType, domain.ConnectionString });
        }

        [Fact]
        public void SolutionSettingsRoundTrip()
        {
            XmlDocument document = new XmlDocument();
            // The settings XML has no CircleMenuFile or ID elements, and SilverTemplateUpdate is
            // false; the properties set below are what UpdateNode must add or change.
            document.LoadXml("<SilverConfiguration><SolutionSettings><SolutionName>Demo</SolutionName><SolutionFileName>Demo_Solution.xml</SolutionFileName>" +
                "<SilverTemplateUpdate>false</SilverTemplateUpdate><SilverSolutionDateFormat>dd-MM-yyyy</SilverSolutionDateFormat>" +
                "<SilverSolutionDateTimeFormat>dd-MM-yyyy HH:mm</SilverSolutionDateTimeFormat><SilverSolutionTimeFormat>HH:mm</SilverSolutionTimeFormat></SolutionSettings></SilverConfiguration>");
            XmlNode node = document.SelectSingleNode("SilverConfiguration/SolutionSettings");
            SilverSolutionSettings settings = new SilverSolutionSettings(node);
            settings.CircleMenuFile = "Demo_Circles.xml";
            settings.SilverSolutionID = DemoID;
            settings.SilverPartnerID = "partner";
            settings.SilverSourceTemplateID = "source";
            settings.SilverTemplateID = "template";
            settings.SilverTemplateUpdate = true;

            // UpdateNode writes into the same node, so a new SilverSolutionSettings over it sees
            // both the original and the added values, and the IDs can be read back as child
            // elements named after the properties.
            settings.UpdateNode(node);
            SilverSolutionSettings copy = new SilverSolutionSettings(node);

            Assert.Equal(new[] { "Demo", "Demo_Solution.xml", "Demo_Circles.xml", "dd-MM-yyyy", "dd-MM-yyyy HH:mm", "HH:mm" },
                new[] { copy.SolutionName, copy.SolutionFileName, copy.CircleMenuFile, copy.SilverSolutionDateFormat, copy.SilverSolutionDateTimeFormat, copy.SilverSolutionTimeFormat });
            Assert.True(copy.SilverTemplateUpdate);
            Assert.Equal(new[] { DemoID, "partner", "source", "template" }, new[] { "SilverSolutionID", "SilverPartnerID", "SilverSourceTemplateID", "SilverTemplateID" }.Select(p => node.SelectSingleNode(p).InnerText));
        }

        [Fact]
        public void TemplateConfigurationReadsTheTemplate()
        {
            SilverTemplateConfiguration template = new SilverTemplateConfiguration(TemplateNode(Sample.CopyApplication()));

            // The Starter template's names and files, with an empty string for the license file.
            Assert.Equal(new[] { "Starter", "Starter_Solution.xml", "Starter_Circles.xml", "", "Starter_Reports.xml", "Starter" },
                new[] { template.Name, template.SolutionFile, template.CirclesFile, template.LicenseFile, template.ReportDefinitionsFile, template.TranslationsIdentifier });
            Assert.Equal(new[] { "Employees", "EmployeeLookup", "Contacts", "ContactLookup", "Internal" },
                new[] { template.InternalBusinessController, template.InternalBusinessControllerLookupName, template.ExternalBusinessController, template.ExternalBusinessControllerLookupName, template.DefaultAccessControllerType });
            TemplateDatabase database = Assert.Single(template.TemplateDatabases);
            // One database, with empty server and name prefix; its two scripts are expected in
            // this order.
            Assert.Equal(new[] { "Data", "", "", "MSSQLSERVER" }, new[] { database.Identifier, database.DatabaseServer, database.DatabaseNamePrefix, database.DatabaseType });
            Assert.Equal(new[] { "Starter_Tables.sql", "Starter_FirstUser.sql" }, database.DatabaseScripts.Select(p => p.Filename));
            Assert.Equal("Employees.csv", Assert.Single(template.ExportTemplateFiles).Filename);
            Assert.Equal("Employee.html", Assert.Single(template.PrintTemplateFiles).Filename);
            Assert.Equal("start.html", Assert.Single(template.TemplateUXFiles).Filename);
        }

        [Fact]
        public void SolutionDatabasesReadTheSchemasOfAFolder()
        {
            string folder = Sample.CopyApplication();
            SilverTemplateConfiguration template = new SilverTemplateConfiguration(TemplateNode(folder));
            SilverSolutionConfiguration demo = new SilverApplicationConfiguration(folder).Solutions[0];
            // Demo gets an Xml/Demo folder holding a schema copied from the Starter template, so
            // both sources read from a folder named after the template or solution under their
            // base folder.
            Directory.CreateDirectory(Path.Combine(folder, "Xml", "Demo"));
            File.Copy(Path.Combine(folder, "Templates", "Starter", "DatabaseSchema_Data.xml"), Path.Combine(folder, "Xml", "Demo", "DatabaseSchema_Data.xml"));

            SolutionDatabases templateDatabases = new SolutionDatabases(template, Path.Combine(folder, "Templates"));
            SolutionDatabases solutionDatabases = new SolutionDatabases(demo, Path.Combine(folder, "Xml"));

            Assert.Empty(templateDatabases.Errors);
            // The Starter schema defines two tables.
            Assert.Equal(2, Assert.Single(templateDatabases.DatabaseDefinitions).TableList.Count);
            Assert.Equal("Data", Assert.Single(solutionDatabases.DatabaseDefinitions).Identifier);

            // With the template folder or the base folder missing, construction reports one error
            // with a fixed message rather than throwing.
            Directory.Delete(Path.Combine(folder, "Templates", "Starter"), true);
            Assert.Equal("Can't locate: Template folder (Starter)", Assert.Single(new SolutionDatabases(template, Path.Combine(folder, "Templates")).Errors).Message);
            Assert.Equal("Can't locate: Solutions base folder", Assert.Single(new SolutionDatabases(demo, Path.Combine(folder, "Missing")).Errors).Message);
        }

        [Fact]
        public void EncryptedTextDecryptsWithItsKeyOnly()
        {
            string encrypted = new Encryptor("key").Encrypt(DemoConnectionString);

            Assert.Equal(DemoConnectionString, new Decryptor("key").Decrypt(encrypted));
            string other;
            try
            {
                other = new Decryptor("other key").Decrypt(encrypted);
            }
            catch (CryptographicException)
            {
                other = null;
            }
            // NotEqual also passes when other is null.
            Assert.NotEqual(DemoConnectionString, other);
        }

        [Fact]
        public void HashCodeOfDocumentsFollowsTheirContent()
        {
            XmlDocument first = new XmlDocument();
            first.LoadXml("<a><b>1</b></a>");
            XmlDocument same = new XmlDocument();
            same.LoadXml("<a><b>1</b></a>");
            XmlDocument other = new XmlDocument();
            other.LoadXml("<a><b>2</b></a>");

            // HashCode of a document follows its content: two separately loaded identical
            // documents hash alike, a changed value does not, and hashing strings is
            // case-sensitive.
            Assert.Equal(SecurityUtils.HashCode(first), SecurityUtils.HashCode(same));
            Assert.NotEqual(SecurityUtils.HashCode(first), SecurityUtils.HashCode(other));
            Assert.NotEqual(SecurityUtils.HashCode("Demo"), SecurityUtils.HashCode("demo"));
        }
    }
}
