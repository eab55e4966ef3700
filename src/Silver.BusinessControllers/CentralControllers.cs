/*
 * Wraps named business controllers of the central configuration in typed classes. Each class asks
 * the facade for its controller once, at construction, and searches it by column-value pairs from
 * AccessControllerFacadeConstants. Name lookups return the first match or null, and updates for
 * names that are not found do nothing. Records missing from a search are inserted, built on the
 * controller's main entity data. SilverRecoderController collects insert failures in its own error
 * list instead of throwing. The factory builds a new wrapper on every property read.
 */
using System;
using System.Linq;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// A controller of the central store, over the business controller of the same name in the central configuration
    /// </summary>
    public abstract class SilverCentralController
    {
        /// <summary>
        /// Resolved once in the constructor. A wrapper keeps whatever controller the facade's cache
        /// gave it at that moment.
        /// </summary>
        protected SilverBusinessController controller;

        protected SilverCentralController(AccessControllerNewFacade accessControllerFacade, string controllerName)
        {
            controller = accessControllerFacade.CentralController(controllerName);
        }

        /// <summary>
        /// Passes the data straight through, with no lookup or existence check.
        /// </summary>
        public void UpdateEntity(BusinessEntity data)
        {
            controller.UpdateEntity(data);
        }
    }

    public class SilverSolutionController : SilverCentralController
    {
        public SilverSolutionController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverSolution")
        {
        }

        public SilverBusinessEntity SearchEntity(string solutionName)
        {
            // Returns the first solution with this SolutionName, or null when none matches.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME, solutionName)).FirstOrDefault();
        }

        public void UpdateConfigHash(string solutionName, string configHash)
        {
            // Routed through Change, so an unknown solution name leaves everything untouched.
            Change(solutionName, AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_CONFIGHASH, configHash);
        }

        /// <summary>
        /// Marks the solution deleted, which can be undone
        /// </summary>
        public void MarkForDeletion(string solutionName)
        {
            // Sets Deleted to true through Change. An unknown solution name is skipped silently.
            Change(solutionName, AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DELETED, true);
        }

        private void Change(string solutionName, string propertyName, object value)
        {
            // Searches by name on every call, so two changes in a row run two searches.
            SilverBusinessEntity solution = SearchEntity(solutionName);
            if (solution != null)
            {
                solution.Data.Property(propertyName).Value = value;
                controller.UpdateEntity(solution.Data);
            }
        }
    }

    /// <summary>
    /// The central entity of a solution
    /// </summary>
    public class SilverSolutionProxy
    {
        private SilverBusinessEntity solutionEntity;

        public SilverSolutionProxy(SilverBusinessEntity solutionEntity)
        {
            // Stores the entity as given, without a null check.
            this.solutionEntity = solutionEntity;
        }
    }

    public class SilverAccessControllerController : SilverCentralController
    {
        public SilverAccessControllerController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverAccessController")
        {
        }

        public SilverBusinessEntityList SearchEntities(string solutionName)
        {
            // Returns every access controller whose Solution column equals the name.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION, solutionName));
        }

        /// <summary>
        /// Sets the business controller of a solution's access controller of a type, adding it when missing
        /// </summary>
        public void UpdateEntity(string solutionName, string accessControllerType, string businessController, string businessControllerLookupName, bool isDefault)
        {
            // Narrows the search by both solution and type. When several records match, the first
            // in list order is updated.
            SilverBusinessEntity accessController = controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION, solutionName), (AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE, accessControllerType)).FirstOrDefault();
            // When no record matches, the controller's main entity data becomes the new record
            // instead of a freshly made object.
            BusinessEntity data = accessController == null ? controller.MainBusinessEntity.Data : accessController.Data;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value = businessController;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).Value = businessControllerLookupName;
            // BusinessController, lookup name and IsDefault are written on both the insert and the
            // update path.
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ISDEFAULT).Value = isDefault;
            if (accessController == null)
            {
                // Only a new record gets a fresh AccessControllerID. An existing record keeps its
                // key.
                data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).Value = Guid.NewGuid();
                controller.InsertEntity(data);
            }
            else
            {
                controller.UpdateEntity(data);
            }
        }
    }

    public class SilverUserController : SilverCentralController
    {
        public SilverUserController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverUser")
        {
        }

        public SilverBusinessEntity SearchByUsername(string userName)
        {
            // Returns the first user with this UserName, or null.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME, userName)).FirstOrDefault();
        }

        /// <summary>
        /// Links a central user to the key of its user in a solution
        /// </summary>
        public void LinkUserControllerID(Guid userID, string userControllerID)
        {
            // Looks the user up by key. An unknown ID gives null, and nothing is changed.
            SilverBusinessEntity user = controller.RetrieveEntity(userID);
            if (user != null)
            {
                // Overwrites any existing link without checking the solution or the
                // access-controller type.
                user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;
                controller.UpdateEntity(user.Data);
            }
        }
    }

    public class BasicSilverUserController : SilverCentralController
    {
        public BasicSilverUserController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverUser")
        {
        }

        public SilverBusinessEntityList SearchBySolution(string solutionName)
        {
            // Uses the SilverUser controller and the same "Solution" column as
            // SilverUserController, so it returns every central user of the solution.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_BASICUSER_SOLUTION, solutionName));
        }
    }

    public class SilverPreferenceController : SilverCentralController
    {
        public SilverPreferenceController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverPreference")
        {
        }

        public SilverBusinessEntityList SearchEntities(string solutionName)
        {
            // Returns every preference whose Solution column equals the name.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_PREFERENCES_SOLUTION, solutionName));
        }
    }

    public class SilverTemplateController : SilverCentralController
    {
        public SilverTemplateController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverTemplate")
        {
        }

        public SilverBusinessEntity RetrieveEntity(Guid templateID)
        {
            return controller.RetrieveEntity(templateID);
        }

        public SilverBusinessEntity SearchEntity(string templateName)
        {
            // Returns the first template with this TemplateName, or null.
            return controller.SearchEntities((AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME, templateName)).FirstOrDefault();
        }
    }

    public class SilverInstanceController : SilverCentralController
    {
        public SilverInstanceController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverInstance")
        {
        }

        public SilverBusinessEntity RetrieveEntity(Guid instanceID)
        {
            // Retrieves the instance by its key.
            return controller.RetrieveEntity(instanceID);
        }
    }

    public class SilverRecoderController : SilverCentralController
    {
        /// <summary>
        /// Belongs to this instance only. It grows with each failed CreateRecoder and is never
        /// cleared.
        /// </summary>
        private Errors errors = new Errors();

        public SilverRecoderController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, "SilverRecoder")
        {
        }

        /// <summary>
        /// Records the renaming of a solution; the controller's main entity holds the new record
        /// </summary>
        public void CreateRecoder(Guid solutionID, string orgSolutionName, string newSolutionName, Guid partnerID)
        {
            // The new record is written into the controller's main entity data, overwriting
            // whatever that data held before.
            BusinessEntity data = controller.MainBusinessEntity.Data;
            // Every call gets a new RecoderID, so calling twice for the same rename inserts two
            // records.
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_RECODERID).Value = Guid.NewGuid();
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_SOLUTIONID).Value = solutionID;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_ORGSOLUTIONNAME).Value = orgSolutionName;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_NEWSOLUTIONNAME).Value = newSolutionName;
            data.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_PARTNERID).Value = partnerID;
            try
            {
                controller.InsertEntity(data);
            }
            catch (Exception e)
            {
                // Any exception from the insert is turned into an Error and not rethrown. Callers
                // must check Errors to learn of the failure.
                errors.Add(new Error("Can not create the recoder record: " + e.Message));
            }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        public SilverBusinessController Controller
        {
            // Exposes the underlying controller, for calls this wrapper does not offer.
            get { return controller; }
        }
    }

    /// <summary>
    /// The controllers of the central store
    /// </summary>
    public class SilverCentralControllerFactory
    {
        private AccessControllerNewFacade accessControllerFacade;

        public SilverCentralControllerFactory(AccessControllerNewFacade accessControllerFacade)
        {
            // Held so each property below can build a wrapper over the same facade.
            this.accessControllerFacade = accessControllerFacade;
        }

        /// <summary>
        /// Each read builds a new wrapper that resolves its controller again. Keep the instance
        /// when its state matters, such as SilverRecoderController's Errors.
        /// </summary>
        public SilverSolutionController SilverSolutionController => new SilverSolutionController(accessControllerFacade);

        public SilverAccessControllerController SilverAccessControllerController => new SilverAccessControllerController(accessControllerFacade);

        public SilverTemplateController SilverTemplateController => new SilverTemplateController(accessControllerFacade);

        public BasicSilverUserController BasicSilverUserController => new BasicSilverUserController(accessControllerFacade);

        public SilverPreferenceController SilverPreferenceController => new SilverPreferenceController(accessControllerFacade);

        /// <summary>
        /// A new recoder controller on each read means each one starts with an empty error list.
        /// </summary>
        public SilverRecoderController SilverRecoderController => new SilverRecoderController(accessControllerFacade);
    }
}
