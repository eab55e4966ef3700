using System.Collections.Generic;
using System.Xml;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// What the entities of a business controller's list are: its main base entity
    /// </summary>
    public class SilverBusinessEntityListConfiguration
    {
        private XmlNode nodBaseEntity;

        public SilverBusinessEntityListConfiguration(XmlNode nodBaseEntity)
        {
            this.nodBaseEntity = nodBaseEntity;
        }

        /// <summary>
        /// Follows BusinessController → SilverBusinessEntity (Main) → BusinessEntity → BaseEntity (Main) in a
        /// configuration document; null when the document has no such controller
        /// </summary>
        public static SilverBusinessEntityListConfiguration Load(XmlDocument configurationDocument, string controllerName)
        {
            XmlElement root = configurationDocument.DocumentElement;
            XmlNode nodController = root.SelectSingleNode("BusinessControllers/BusinessController[@name='" + controllerName + "']");
            XmlNode nodMain = nodController == null ? null : nodController.SelectSingleNode("SilverBusinessEntities/SilverBusinessEntity[@behaviour='Main']/@name");
            XmlNode nodSilverEntity = nodMain == null ? null : root.SelectSingleNode("SilverBusinessEntities/SilverBusinessEntity[@name='" + nodMain.Value + "']/@businessEntityName");
            XmlNode nodBaseName = nodSilverEntity == null ? null : root.SelectSingleNode("BusinessEntities/BusinessEntity[@name='" + nodSilverEntity.Value + "']/BaseEntity[@behaviour='Main']/@name");
            XmlNode nodBaseEntity = nodBaseName == null ? null : root.SelectSingleNode("BaseEntities/BaseEntity[@name='" + nodBaseName.Value + "']");
            return nodBaseEntity == null ? null : new SilverBusinessEntityListConfiguration(nodBaseEntity);
        }

        internal XmlNode BaseEntity
        {
            get { return nodBaseEntity; }
        }
    }

    /// <summary>
    /// A business entity of a business controller
    /// </summary>
    public class SilverBusinessEntity
    {
        private BusinessEntity data;

        public SilverBusinessEntity(SilverBusinessEntityListConfiguration configuration)
        {
            data = new BusinessEntity(configuration.BaseEntity);
        }

        /// <summary>
        /// Clears the values: the values set afterwards are the criteria of a search
        /// </summary>
        public void MakeSearchEntity()
        {
            data.Properties.ForEach(p => p.Value = null);
        }

        public BusinessEntity Data
        {
            get { return data; }
        }
    }

    /// <summary>
    /// A list of business entities read from the database
    /// </summary>
    public class SilverBusinessEntityList : List<SilverBusinessEntity>
    {
        private SilverBusinessEntityListConfiguration configuration;

        public SilverBusinessEntityList(SilverBusinessEntityListConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Reads the entities whose values equal the values set in the search entity, rows startIndex to
        /// startIndex + count - 1
        /// </summary>
        public void GetEntities(SilverBusinessEntity searchEntity, BusinessObjects businessObjects, int startIndex, int count)
        {
            Clear();
            List<object[]> rows = businessObjects.Select(searchEntity.Data);
            for (int row = startIndex; row < rows.Count && row - startIndex < count; row++)
            {
                SilverBusinessEntity entity = new SilverBusinessEntity(configuration);
                for (int i = 0; i < rows[row].Length; i++)
                {
                    entity.Data.Properties[i].Value = rows[row][i];
                }
                Add(entity);
            }
        }

        public SilverBusinessEntityListConfiguration Configuration
        {
            get { return configuration; }
        }
    }
}
