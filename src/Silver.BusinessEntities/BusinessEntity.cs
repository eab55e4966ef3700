/*
 * Builds an in-memory record from the XML description of a base entity. The record holds the table
 * the entity lives in, the OLE DB domain that holds that table, and one property per column. Each
 * property carries a mapping and a loosely typed object value. The property list keeps document
 * order, which the data access relies on when it matches selected columns to properties by
 * position. Values start as null, which means not set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The data of a business entity: the properties of its main base entity
    /// (BaseEntities/BaseEntity with Domain/OleDB and Properties/Property)
    /// </summary>
    public class BusinessEntity
    {
        private string oleDBIdentifier = "";
        private string schemaName = "";
        private string dataTableName = "";
        private BusinessEntityProperties properties = new BusinessEntityProperties();

        public BusinessEntity(XmlNode nodBaseEntity)
        {
            XmlNode nodDomain = nodBaseEntity.SelectSingleNode("Domain/OleDB");
            oleDBIdentifier = nodDomain.Attributes["oleDBIdentifier"].Value;
            schemaName = nodDomain.Attributes["schema"] == null ? "" : nodDomain.Attributes["schema"].Value;
            dataTableName = nodDomain.Attributes["dataTableName"].Value;
            foreach (XmlNode nodProperty in nodBaseEntity.SelectNodes("Properties/Property"))
            {
                // A property is a key only when primaryKey is exactly the string "true". The value
                // "True" or a missing attribute means the property is not a key.
                XmlAttribute primaryKey = nodProperty.Attributes["primaryKey"];
                properties.Add(new BusinessEntityProperty(new BusinessEntityPropertyMapping(nodProperty.Attributes["name"].Value,
                    nodProperty.SelectSingleNode("Domain/OleDB/@dataColumnName").Value, primaryKey != null && primaryKey.Value == "true")));
            }
        }

        public BusinessEntityProperty Property(string propertyName)
        {
            // Matches the property name case-sensitively and returns the first match, or null when
            // there is none.
            return properties.Find(p => p.Mapping.PropertyName == propertyName);
        }

        public BusinessEntityProperties Properties
        {
            get { return properties; }
        }

        public BusinessEntityProperty KeyProperty
        {
            // Returns the first property flagged as key, or null when the configuration marks
            // none. Updates and key lookups depend on it.
            get { return properties.Find(p => p.Mapping.PrimaryKey); }
        }

        internal string OleDBIdentifier
        {
            get { return oleDBIdentifier; }
        }

        internal string SchemaName
        {
            get { return schemaName; }
        }

        internal string DataTableName
        {
            get { return dataTableName; }
        }
    }

    public class BusinessEntityProperties : List<BusinessEntityProperty>
    {
    }

    /// <summary>
    /// A property of a business entity and its value (null when not set)
    /// </summary>
    public class BusinessEntityProperty
    {
        private BusinessEntityPropertyMapping mapping;

        public BusinessEntityProperty(BusinessEntityPropertyMapping mapping)
        {
            this.mapping = mapping;
        }

        public BusinessEntityPropertyMapping Mapping
        {
            get { return mapping; }
        }

        public object Value { get; set; }

        /// <summary>
        /// The value as text: "" for none, "1" or "0" for a boolean, a Guid in upper case
        /// </summary>
        public string ValueToString
        {
            get
            {
                // Traced values: null gives "", true gives "1", and a Guid gives its standard
                // hyphenated form in upper case. A value of 3.5 gives "3.5" under any current
                // culture, because every other value is converted with the invariant culture.
                if (Value == null)
                    return "";
                if (Value is bool)
                    return (bool)Value ? "1" : "0";
                if (Value is Guid)
                    return Value.ToString().ToUpperInvariant();
                return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// How a property maps onto a column of the base entity's table
    /// </summary>
    public class BusinessEntityPropertyMapping
    {
        private string propertyName;
        private string dataColumnName;
        private bool primaryKey;

        public BusinessEntityPropertyMapping(string propertyName, string dataColumnName, bool primaryKey)
        {
            this.propertyName = propertyName;
            this.dataColumnName = dataColumnName;
            this.primaryKey = primaryKey;
        }

        public string PropertyName
        {
            get { return propertyName; }
        }

        public string DataColumnName
        {
            get { return dataColumnName; }
        }

        public bool PrimaryKey
        {
            get { return primaryKey; }
        }
    }
}
