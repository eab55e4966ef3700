using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.Application
{
    /// <summary>
    /// Holds the internal and external access controller entities of one solution, found by
    /// LoadSettings, and exposes their properties. Call LoadSettings first; until then every getter
    /// returns "" and every count is 0.
    /// </summary>
    public class SolutionAccessControllers
    {
        // Access Controllers are Named relationships (sub name set), they get a Type (System/Internal, Project/External) and LookUpName

        private int externalSilverUserCount = 0;
        private int internalSilverUserCount = 0;

        private SilverBusinessEntity externalAccessControllerEntity = null;
        private SilverBusinessEntity internalAccessControllerEntity = null;
        private AccessControllerNewFacade acnf = null;

        public void LoadSettings(AccessControllerNewFacade acnf, SilverSolutionSettings silverSolutionSettings)
        {
            // Kept so that the user counts can query through the same facade.
            this.acnf = acnf;

            SilverSolutionController ssc = new SilverSolutionController(acnf);
            SilverBusinessEntity solutionEntity = ssc.SearchEntity(silverSolutionSettings.SolutionName);
            SilverSolutionProxy s = new SilverSolutionProxy(solutionEntity);

            SilverAccessControllerController sacc = new SilverAccessControllerController(acnf);
            SilverBusinessEntityList result = sacc.SearchEntities(silverSolutionSettings.SolutionName);

            foreach (SilverBusinessEntity acEntity in result)
            {
                // Every access controller entity must carry the type property; Find returns null
                // when it is missing, and reading ValueToString would then throw.
                string type = acEntity.Data.Properties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).ValueToString;
                // Types other than internal and external are ignored. If several entities share a
                // type, the last one in the result wins.
                if (type == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER)
                {
                    internalAccessControllerEntity = acEntity;
                }
                if (type == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
                {
                    externalAccessControllerEntity = acEntity;
                }
            }

            // Counts are taken once, here, after both entities are chosen. Later property changes
            // do not refresh them. A type with no matching entity counts as 0.
            internalSilverUserCount = CountSilverUsersPerAccessControllerID(internalAccessControllerEntity);
            externalSilverUserCount = CountSilverUsersPerAccessControllerID(externalAccessControllerEntity);

        }

        private int CountSilverUsersPerAccessControllerID(SilverBusinessEntity accessControllerEntity)
        {
            // Lets LoadSettings pass a type that was never found without a separate check.
            if (accessControllerEntity == null)
                return 0;

            return acnf.CountSilverUsersPerAccessControllerID(accessControllerEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).ValueToString, accessControllerEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).ValueToString);
        }

        /// <summary>
        /// Writes only to the loaded entity in memory. Does nothing when that entity was not found,
        /// so the value is silently dropped.
        /// </summary>
        private void SetPropertyValue(SilverBusinessEntity sbe, string propertyName, object value)
        {
            if (sbe != null)
            {
                sbe.Data.Property(propertyName).Value = value;
            }
        }

        /// <summary>
        /// Returns "" for a missing entity, so callers cannot tell "not found" from an empty value.
        /// </summary>
        private string GetPropertyValue(SilverBusinessEntity sbe, string propertyName)
        {
            if (sbe != null)
                return sbe.Data.Property(propertyName).ValueToString;
            else
                return "";
        }

        /// <summary>
        /// Read-only, unlike the controller and lookup-name properties.
        /// </summary>
        public string InternalAccessControllerID
        {
            get
            {
                return GetPropertyValue(internalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID);
            }

        }

        public string InternalAccessController
        {
            get
            {
                return GetPropertyValue(internalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER);
            }
            set
            {
                SetPropertyValue(internalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER, value);
            }
        }

        public string InternalAccessControllerLookUp
        {
            get
            {
                return GetPropertyValue(internalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME);
            }
            set
            {
                SetPropertyValue(internalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME, value);
            }
        }

        public string ExternalAccessControllerID
        {
            get
            {
                return GetPropertyValue(externalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID);
            }
        }

        public string ExternalAccessController
        {
            get
            {
                return GetPropertyValue(externalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER);
            }
            set
            {
                SetPropertyValue(externalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER, value);
            }
        }

        public string ExternalAccessControllerLookUp
        {
            get
            {
                return GetPropertyValue(externalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME);
            }
            set
            {
                SetPropertyValue(externalAccessControllerEntity, AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME, value);
            }
        }

        public int InternalSilverUserCount
        {
            get
            {
                return internalSilverUserCount;
            }
        }

        public int ExternalSilverUserCount
        {
            get
            {
                return externalSilverUserCount;
            }
        }

        public SilverSolutionConfiguration MyProperty { get; set; }
    }
}
