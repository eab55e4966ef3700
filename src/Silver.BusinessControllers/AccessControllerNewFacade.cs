using System;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// The central access-controller store: solutions, access controllers, users and deployments. The host
    /// sets the signed-in session (SessionType, SecurityProperties).
    /// </summary>
    public class AccessControllerNewFacade
    {
        private AccessControllerCache accessControllerCache;

        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string basePath)
        {
            this.accessControllerCache = accessControllerCache;
        }

        public int CountSilverUsersPerAccessControllerID(string solutionName, string accessControllerID)
        {
            return CentralController("SilverUser").SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION, solutionName), (AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID, Guid.Parse(accessControllerID))).Count;
        }

        /// <summary>
        /// Records the deployment state and configuration hash of a solution
        /// </summary>
        public void UpdateSolutionDeployment(string solutionID, string partnerID, string templateID, string configHash, int deploymentState)
        {
            SilverBusinessController controller = CentralController("SilverDeployment");
            SilverBusinessEntity deployment = controller.RetrieveEntity(Guid.Parse(solutionID));
            BusinessEntity data = deployment == null ? controller.MainBusinessEntity.Data : deployment.Data;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_DEPLOYMENTS_SOLUTIONID).Value = Guid.Parse(solutionID);
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_DEPLOYMENTS_PARTNERID).Value = Guid.Parse(partnerID);
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_DEPLOYMENTS_TEMPLATEID).Value = Guid.Parse(templateID);
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_DEPLOYMENTS_CONFIGHASH).Value = configHash;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_DEPLOYMENTS_DEPLOYMENTSTATE).Value = deploymentState;
            if (deployment == null)
                controller.InsertEntity(data);
            else
                controller.UpdateEntity(data);
        }

        public SilverBusinessEntityList GetSilverUserByUsername(string userName)
        {
            return CentralController("SilverUser").SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME, userName));
        }

        /// <summary>
        /// The access controller with its check property: the property of the solution's users that
        /// matches a central user's e-mail address; null when it has none
        /// </summary>
        public SilverBusinessEntity GetSilverAccessControllerCheck(string accessControllerID)
        {
            SilverBusinessEntity accessController = CentralController("SilverAccessController").RetrieveEntity(Guid.Parse(accessControllerID));
            return accessController == null || accessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY).ValueToString.Length == 0 ? null : accessController;
        }

        public SilverBusinessEntityList GetSilverAccessControllers(string solutionName)
        {
            return CentralController("SilverAccessController").SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION, solutionName));
        }

        /// <summary>
        /// The users of a solution and access-controller type that are not linked to a solution user yet,
        /// whose user name contains the filter
        /// </summary>
        public SilverBusinessEntityList GetSilverUsersForMatching(string solutionName, string accessControllerType, string filter)
        {
            SilverBusinessEntityList users = CentralController("SilverUser").SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION, solutionName), (AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE, accessControllerType));
            users.RemoveAll(p => p.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).ValueToString.Length > 0 || !p.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).ValueToString.Contains(filter));
            return users;
        }

        /// <summary>
        /// Links a central user of the solution and access-controller type to a user of the solution
        /// </summary>
        public void ChangeUserControllerID(string userID, string controllerUserID, string accessControllerType, SilverSolutionConfiguration solutionConfiguration, BusinessEntityProperties securityProperties)
        {
            SilverBusinessController controller = CentralController("SilverUser");
            SilverBusinessEntity user = controller.RetrieveEntity(Guid.Parse(userID));
            if (user != null && user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString == accessControllerType &&
                user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString == solutionConfiguration.Name)
            {
                user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = controllerUserID;
                controller.UpdateEntity(user.Data);
            }
        }

        /// <summary>
        /// A controller of the central configuration
        /// </summary>
        internal SilverBusinessController CentralController(string controllerName)
        {
            return accessControllerCache.Controller(controllerName);
        }

        public SessionTypes SessionType { get; set; }

        public BusinessEntityProperties SecurityProperties { get; set; }
    }
}
