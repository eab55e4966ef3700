/*
 * Gives callers one entry point for reading and writing the entities of a single configuration.
 * Searches reuse the controller's own main entity to hold the criteria: its values are cleared,
 * the requested values are set, and a fresh list is filled from the rows that BusinessObjects
 * selects. Updates and inserts go straight to BusinessObjects.
 */
using System.Linq;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// A business controller of a configuration: its main entity and list, and the data access that
    /// searches, retrieves, updates and inserts them
    /// </summary>
    public class SilverBusinessController
    {
        /// <summary>
        /// This entity holds the search criteria. Every SearchEntities call overwrites its values,
        /// so after a search it holds that search's criteria rather than loaded data.
        /// </summary>
        private SilverBusinessEntity mainBusinessEntity;
        private SilverBusinessEntityList mainList;
        private BusinessObjects businessObjects;

        public SilverBusinessController(SilverBusinessEntityListConfiguration configuration, BusinessObjects businessObjects)
        {
            this.mainBusinessEntity = new SilverBusinessEntity(configuration);
            this.mainList = new SilverBusinessEntityList(configuration);
            this.businessObjects = businessObjects;
        }

        public SilverBusinessEntityList InstantiateSilverBusinessEntityList(SilverBusinessEntityListConfiguration configuration)
        {
            return new SilverBusinessEntityList(configuration);
        }

        /// <summary>
        /// The entities whose properties have the given values
        /// </summary>
        public SilverBusinessEntityList SearchEntities(params (string Property, object Value)[] criteria)
        {
            // Clearing first keeps the criteria of an earlier search from narrowing this one. Only
            // the values set below become WHERE conditions.
            mainBusinessEntity.MakeSearchEntity();
            foreach (var criterion in criteria)
            {
                // Property returns null for an unknown name, so an unknown property name throws
                // here instead of being ignored.
                mainBusinessEntity.Data.Property(criterion.Property).Value = criterion.Value;
            }
            SilverBusinessEntityList entities = InstantiateSilverBusinessEntityList(mainList.Configuration);
            // A start of 0 and a count of int.MaxValue take every selected row.
            entities.GetEntities(mainBusinessEntity, businessObjects, 0, int.MaxValue);
            return entities;
        }

        /// <summary>
        /// The entity with a key, or null
        /// </summary>
        public SilverBusinessEntity RetrieveEntity(object key)
        {
            // Needs a property marked primaryKey, otherwise KeyProperty is null and this throws.
            // When no row matches, FirstOrDefault yields null.
            return SearchEntities((mainBusinessEntity.Data.KeyProperty.Mapping.PropertyName, key)).FirstOrDefault();
        }

        public void UpdateEntity(BusinessEntity data)
        {
            businessObjects.Update(data);
        }

        public void InsertEntity(BusinessEntity data)
        {
            businessObjects.Insert(data);
        }

        public SilverBusinessEntity MainBusinessEntity
        {
            get { return mainBusinessEntity; }
        }

        public SilverBusinessEntityList MainList
        {
            get { return mainList; }
        }

        public BusinessObjects BusinessObjects
        {
            get { return businessObjects; }
        }
    }
}
