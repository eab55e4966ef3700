/*
 * Names the three access-controller types and the column names used to search and fill entities of
 * the central configuration's controllers. Each constant's middle word names the controller whose
 * entity the column belongs to. Several constants share one value on purpose, so the same column
 * name can be reached from each table's group.
 */
namespace Silver.BusinessControllers
{
    /// <summary>
    /// The access-controller types, and the property names of the central configuration (Xml/AccessController.xml)
    /// </summary>
    public static class AccessControllerFacadeConstants
    {
        /// <summary>
        /// Values of the AccessControllerType column. GetSilverUsersForMatching and
        /// SilverAccessControllerController.UpdateEntity match on them as plain strings.
        /// </summary>
        public const string ACCESSCONTROLLERTYPE_CONSUMERUSER = "ConsumerUser";
        public const string ACCESSCONTROLLERTYPE_EXTERNALUSER = "ExternalUser";
        public const string ACCESSCONTROLLERTYPE_INTERNALUSER = "InternalUser";

        /// <summary>
        /// Read from a SilverAccessController entity by GetSilverAccessControllerCheck. An empty
        /// value makes that method return null.
        /// </summary>
        public const string COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY = "CheckProperty";
        /// <summary>
        /// Set to a new Guid only when SilverAccessControllerController.UpdateEntity inserts a
        /// record.
        /// </summary>
        public const string COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID = "AccessControllerID";
        public const string COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE = "AccessControllerType";
        public const string COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER = "BusinessController";
        public const string COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME = "BusinessControllerLookupName";
        public const string COLUMNNAME_ACCESSCONTROLLER_ISDEFAULT = "IsDefault";
        public const string COLUMNNAME_ACCESSCONTROLLER_SOLUTION = "Solution";
        /// <summary>
        /// These carry the same strings as the matching USERS constants. BasicSilverUserController
        /// searches the SilverUser controller with them.
        /// </summary>
        public const string COLUMNNAME_BASICUSER_ACCESSCONTROLLERID = "AccessControllerID";
        public const string COLUMNNAME_BASICUSER_SOLUTION = "Solution";
        public const string COLUMNNAME_BASICUSER_USERNAME = "UserName";
        /// <summary>
        /// All five DEPLOYMENTS columns are written on every call of UpdateSolutionDeployment,
        /// whether it inserts or updates.
        /// </summary>
        public const string COLUMNNAME_DEPLOYMENTS_CONFIGHASH = "ConfigHash";
        public const string COLUMNNAME_DEPLOYMENTS_DEPLOYMENTSTATE = "DeploymentState";
        public const string COLUMNNAME_DEPLOYMENTS_PARTNERID = "PartnerID";
        public const string COLUMNNAME_DEPLOYMENTS_SOLUTIONID = "SolutionID";
        public const string COLUMNNAME_DEPLOYMENTS_TEMPLATEID = "TemplateID";
        public const string COLUMNNAME_INSTANCE_PARTNERID = "PartnerID";
        public const string COLUMNNAME_PREFERENCES_SOLUTION = "Solution";
        /// <summary>
        /// Filled by SilverRecoderController.CreateRecoder when a solution's rename is recorded.
        /// </summary>
        public const string COLUMNNAME_RECODERS_NEWSOLUTIONNAME = "NewSolutionName";
        public const string COLUMNNAME_RECODERS_ORGSOLUTIONNAME = "OrgSolutionName";
        public const string COLUMNNAME_RECODERS_PARTNERID = "PartnerID";
        public const string COLUMNNAME_RECODERS_RECODERID = "RecoderID";
        public const string COLUMNNAME_RECODERS_SOLUTIONID = "SolutionID";
        /// <summary>
        /// SolutionName is the lookup key for SilverSolutionController. ConfigHash and Deleted are
        /// the columns its Change method sets.
        /// </summary>
        public const string COLUMNNAME_SOLUTIONS_ACTIVE = "Active";
        public const string COLUMNNAME_SOLUTIONS_CONFIGHASH = "ConfigHash";
        public const string COLUMNNAME_SOLUTIONS_DELETED = "Deleted";
        public const string COLUMNNAME_SOLUTIONS_PARTNERID = "PartnerID";
        public const string COLUMNNAME_SOLUTIONS_REALM = "Realm";
        public const string COLUMNNAME_SOLUTIONS_SOLUTIONID = "SolutionID";
        public const string COLUMNNAME_SOLUTIONS_SOLUTIONNAME = "SolutionName";
        public const string COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID = "SourceTemplateID";
        public const string COLUMNNAME_SOLUTIONS_TEMPLATEID = "TemplateID";
        /// <summary>
        /// The lookup column of SilverTemplateController.SearchEntity.
        /// </summary>
        public const string COLUMNNAME_TEMPLATES_TEMPLATENAME = "TemplateName";
        public const string COLUMNNAME_USERS_ACCESSCONTROLLERID = "AccessControllerID";
        public const string COLUMNNAME_USERS_ACCESSCONTROLLERTYPE = "AccessControllerType";
        public const string COLUMNNAME_USERS_BUSINESSCONTROLLER = "BusinessController";
        public const string COLUMNNAME_USERS_EMAIL = "Email";
        public const string COLUMNNAME_USERS_PARTNERID = "PartnerID";
        public const string COLUMNNAME_USERS_SOLUTION = "Solution";
        /// <summary>
        /// Empty until a user is linked. GetSilverUsersForMatching drops every user whose value
        /// here is non-empty.
        /// </summary>
        public const string COLUMNNAME_USERS_USERCONTROLLERID = "UserControllerID";
        public const string COLUMNNAME_USERS_USERID = "UserID";
        public const string COLUMNNAME_USERS_USERNAME = "UserName";
    }
}
