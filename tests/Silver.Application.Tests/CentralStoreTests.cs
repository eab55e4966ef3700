using System;
using System.Data.OleDb;
using System.Linq;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Xunit;
using C = Silver.BusinessControllers.AccessControllerFacadeConstants;

namespace Silver.Application.Tests
{
    public class CentralStoreTests
    {
        internal const string PartnerID = "2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B";
        internal const string InternalAccessControllerID = "B23276D3-49AF-494A-84FE-FD8D57B0C38F";
        internal const string AnnID = "B02A1915-28BD-4254-81EE-0EFFB00DBDC4";
        private const string CentralConnectionString = "Provider=SQLOLEDB;Data Source=localhost;Integrated Security=SSPI;Initial Catalog=SilverCentral";

        internal static AccessControllerNewFacade Facade(string folder)
        {
            SilverApplicationConfiguration configuration = new SilverApplicationConfiguration(folder);
            return new AccessControllerNewFacade(new AccessControllerCache(configuration, folder), configuration.ApplicationDocument, folder);
        }

        /// <summary>
        /// Runs a statement on the central database; the first value it selects, or null
        /// </summary>
        internal static object CentralValue(string sql)
        {
            OleDbConnection connection = new OleDbConnection(CentralConnectionString);
            connection.Open();
            OleDbDataReader reader = new OleDbCommand(sql, connection).ExecuteReader();
            object value = reader.Read() ? reader.GetValue(0) : null;
            reader.Close();
            connection.Close();
            return value;
        }

        [Fact]
        public void SolutionControllerSearchesAndUpdatesSolutions()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            SilverSolutionController controller = new SilverSolutionController(facade);

            SilverBusinessEntity demo = controller.SearchEntity("Demo");
            Assert.Equal(Guid.Parse("1A25B663-98E7-4A45-8D31-78EBBBFED58C"), demo.Data.KeyProperty.Value);
            Assert.Equal(Guid.Parse(PartnerID), demo.Data.Property(C.COLUMNNAME_SOLUTIONS_PARTNERID).Value);
            Assert.Equal(Guid.Empty, demo.Data.Property(C.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value);
            Assert.Null(controller.SearchEntity("Starter").Data.Property(C.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value);
            Assert.Equal(new[] { "1", "0" }, new[] { demo.Data.Property(C.COLUMNNAME_SOLUTIONS_ACTIVE).ValueToString, demo.Data.Property(C.COLUMNNAME_SOLUTIONS_DELETED).ValueToString });
            Assert.Null(controller.SearchEntity("Unknown"));

            demo.Data.Property(C.COLUMNNAME_SOLUTIONS_REALM).Value = "demo.example";
            controller.UpdateEntity(demo.Data);
            controller.UpdateConfigHash("Demo", "HASH");
            controller.MarkForDeletion("Archive");

            demo = controller.SearchEntity("Demo");
            Assert.Equal(new[] { "demo.example", "HASH" }, new[] { demo.Data.Property(C.COLUMNNAME_SOLUTIONS_REALM).ValueToString, demo.Data.Property(C.COLUMNNAME_SOLUTIONS_CONFIGHASH).ValueToString });
            Assert.Equal("1", controller.SearchEntity("Archive").Data.Property(C.COLUMNNAME_SOLUTIONS_DELETED).ValueToString);
            Assert.Equal("0", demo.Data.Property(C.COLUMNNAME_SOLUTIONS_DELETED).ValueToString);
        }

        [Fact]
        public void AccessControllerControllerUpdatesOrAddsAccessControllers()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            SilverAccessControllerController controller = new SilverAccessControllerController(facade);
            Assert.Equal(2, controller.SearchEntities("Demo").Count);

            controller.UpdateEntity("Demo", C.ACCESSCONTROLLERTYPE_INTERNALUSER, "Staff", "StaffLookup", false);
            controller.UpdateEntity("Archive", C.ACCESSCONTROLLERTYPE_EXTERNALUSER, "Contacts", "ContactLookup", true);

            SilverBusinessEntity demoInternal = controller.SearchEntities("Demo").Find(p => p.Data.KeyProperty.ValueToString == InternalAccessControllerID);
            Assert.Equal(new[] { "Staff", "StaffLookup", "0", "Email" }, new[] { C.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER, C.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME,
                C.COLUMNNAME_ACCESSCONTROLLER_ISDEFAULT, C.COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY }.Select(p => demoInternal.Data.Property(p).ValueToString));
            Assert.Equal(2, controller.SearchEntities("Demo").Count);
            SilverBusinessEntity archive = Assert.Single(controller.SearchEntities("Archive"));
            Assert.Equal(new[] { "ExternalUser", "Contacts", "1" }, new[] { C.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE, C.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER,
                C.COLUMNNAME_ACCESSCONTROLLER_ISDEFAULT }.Select(p => archive.Data.Property(p).ValueToString));
            Assert.IsType<Guid>(archive.Data.KeyProperty.Value);
        }

        [Fact]
        public void TemplateAndInstanceControllersRetrieveByKeyAndName()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            SilverTemplateController templates = new SilverTemplateController(facade);
            Guid templateID = Guid.Parse("06536635-B75A-4A2F-9462-B02059BF8FB8");

            Assert.Equal("Starter", templates.RetrieveEntity(templateID).Data.Property(C.COLUMNNAME_TEMPLATES_TEMPLATENAME).ValueToString);
            Assert.Equal(templateID, templates.SearchEntity("Starter").Data.KeyProperty.Value);
            Assert.Null(templates.SearchEntity("Demo"));
            Assert.Null(templates.RetrieveEntity(Guid.NewGuid()));
            SilverBusinessEntity instance = new SilverInstanceController(facade).RetrieveEntity(Guid.Parse("1EC83F0D-FEAA-4906-911F-99CB9A665566"));
            Assert.Equal(Guid.Parse(PartnerID), instance.Data.Property(C.COLUMNNAME_INSTANCE_PARTNERID).Value);
        }

        [Fact]
        public void UserAndPreferenceControllersSearchAndUpdate()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            SilverUserController users = new SilverUserController(facade);
            BasicSilverUserController basicUsers = new BasicSilverUserController(facade);
            SilverPreferenceController preferences = new SilverPreferenceController(facade);

            SilverBusinessEntity ann = users.SearchByUsername("ann");
            Assert.Equal(Guid.Parse(AnnID), ann.Data.KeyProperty.Value);
            Assert.Null(users.SearchByUsername("nobody"));
            users.LinkUserControllerID(Guid.Parse(AnnID), "BF9B99E2-1AB8-424B-9E5C-CED242CE6252");
            Assert.Equal("BF9B99E2-1AB8-424B-9E5C-CED242CE6252", users.SearchByUsername("ann").Data.Property(C.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString);

            SilverBusinessEntityList demoUsers = basicUsers.SearchBySolution("Demo");
            Assert.Equal(new[] { "bob", "ann", "carol" }.OrderBy(p => p), demoUsers.Select(p => p.Data.Property(C.COLUMNNAME_BASICUSER_USERNAME).ValueToString).OrderBy(p => p));
            demoUsers[0].Data.Property(C.COLUMNNAME_BASICUSER_SOLUTION).Value = "Other";
            basicUsers.UpdateEntity(demoUsers[0].Data);
            Assert.Equal(2, basicUsers.SearchBySolution("Demo").Count);

            SilverBusinessEntity preference = Assert.Single(preferences.SearchEntities("Demo"));
            preference.Data.Property(C.COLUMNNAME_PREFERENCES_SOLUTION).Value = "Other";
            preferences.UpdateEntity(preference.Data);
            Assert.Empty(preferences.SearchEntities("Demo"));
            Assert.Single(preferences.SearchEntities("Other"));
        }

        [Fact]
        public void RecoderControllerRecordsTheRenaming()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            SilverRecoderController recoders = new SilverCentralControllerFactory(facade).SilverRecoderController;

            recoders.CreateRecoder(Guid.Parse("1A25B663-98E7-4A45-8D31-78EBBBFED58C"), "Demo", "Showcase", Guid.Parse(PartnerID));

            Assert.Empty(recoders.Errors);
            string key = recoders.Controller.MainBusinessEntity.Data.KeyProperty.ValueToString;
            Assert.Equal("Showcase", CentralValue("SELECT [NewSolutionName] FROM [SilverRecoders] WHERE [RecoderID] = '" + key + "'"));
        }

        [Fact]
        public void FacadeCountsMatchesAndLinksUsers()
        {
            string folder = Sample.CopyApplication();
            AccessControllerNewFacade facade = Facade(folder);
            SilverSolutionConfiguration demo = new SilverApplicationConfiguration(folder).Solutions[0];

            Assert.Equal(2, facade.CountSilverUsersPerAccessControllerID("Demo", InternalAccessControllerID));
            Assert.Equal(0, facade.CountSilverUsersPerAccessControllerID("Archive", InternalAccessControllerID));
            Assert.Equal(2, facade.GetSilverAccessControllers("Demo").Count);
            Assert.Equal("Email", facade.GetSilverAccessControllerCheck(InternalAccessControllerID).Data.Property(C.COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY).ValueToString);
            Assert.Equal(AnnID, Assert.Single(facade.GetSilverUserByUsername("ann")).Data.KeyProperty.ValueToString);
            Assert.Equal(2, facade.GetSilverUsersForMatching("Demo", C.ACCESSCONTROLLERTYPE_INTERNALUSER, "").Count);
            Assert.Equal("bob", Assert.Single(facade.GetSilverUsersForMatching("Demo", C.ACCESSCONTROLLERTYPE_INTERNALUSER, "bo")).Data.Property(C.COLUMNNAME_USERS_USERNAME).ValueToString);

            facade.ChangeUserControllerID(AnnID, "ANN", C.ACCESSCONTROLLERTYPE_EXTERNALUSER, demo, null);
            Assert.Equal(2, facade.GetSilverUsersForMatching("Demo", C.ACCESSCONTROLLERTYPE_INTERNALUSER, "").Count);
            facade.ChangeUserControllerID(AnnID, "ANN", C.ACCESSCONTROLLERTYPE_INTERNALUSER, demo, null);
            Assert.Equal("bob", Assert.Single(facade.GetSilverUsersForMatching("Demo", C.ACCESSCONTROLLERTYPE_INTERNALUSER, "")).Data.Property(C.COLUMNNAME_USERS_USERNAME).ValueToString);
        }

        [Fact]
        public void FacadeRecordsDeployments()
        {
            AccessControllerNewFacade facade = Facade(Sample.CopyApplication());
            string solutionID = Guid.NewGuid().ToString().ToUpper();

            facade.UpdateSolutionDeployment(solutionID, PartnerID, "06536635-B75A-4A2F-9462-B02059BF8FB8", "HASH", 0);
            facade.UpdateSolutionDeployment(solutionID, PartnerID, "06536635-B75A-4A2F-9462-B02059BF8FB8", "HASH2", 1);

            Assert.Equal(1, CentralValue("SELECT [DeploymentState] FROM [SilverDeployments] WHERE [SolutionID] = '" + solutionID + "'"));
            Assert.Equal("HASH2", CentralValue("SELECT [ConfigHash] FROM [SilverDeployments] WHERE [SolutionID] = '" + solutionID + "'"));
            Assert.Equal(1, CentralValue("SELECT COUNT(*) FROM [SilverDeployments]"));
        }
    }
}
