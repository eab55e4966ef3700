/*
 * Turns a Table XML element into column and index definitions, and writes the same element shape
 * back. The XML constructor reads every attribute through Read and ReadInt, so a missing attribute
 * becomes "" or 0 instead of an error. Write emits every attribute, so a written table reads back
 * with the same values. TableModifications is neither read from nor written to XML; callers fill
 * it. ClusteredIndex and PrimaryKey search the index list on each access.
 */
using System.Collections.Generic;
using System.Xml;

namespace Silver.Application
{
    /// <summary>
    /// A table in a database definition (DatabaseSchema/Tables/Table)
    /// </summary>
    public class TableDefinition
    {
        #region Private fields

        private string schemaName = "";
        private string tableName = "";
        private List<ColumnDefinition> columns = new List<ColumnDefinition>();
        private List<IndexDefinition> indexes = new List<IndexDefinition>();
        private List<TableModification> tableModifications = new List<TableModification>();

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every list empty and both names as "", for tables built in code.
        /// </summary>
        public TableDefinition()
        {
        }

        public TableDefinition(XmlNode nodTable)
        {
            // A missing schemaName or tableName attribute gives "", not null.
            schemaName = Read(nodTable, "schemaName");
            tableName = Read(nodTable, "tableName");

            foreach (XmlNode nodColumn in nodTable.SelectNodes("Columns/Column"))
            {
                ColumnDefinition column = new ColumnDefinition();
                column.ColumnName = Read(nodColumn, "columnName");
                column.DataType = Read(nodColumn, "dataType");
                // ReadInt turns a missing, non-integer or out-of-range value into 0. For example,
                // maxLength="x" reads as 0.
                column.MaxLength = ReadInt(nodColumn, "maxLength");
                column.Precision = ReadInt(nodColumn, "precision");
                column.Scale = ReadInt(nodColumn, "scale");
                // Nullable defaults to true. Only the exact, case-sensitive string "false" makes a
                // column not nullable, so a missing attribute or "False" both give true.
                column.Nullable = Read(nodColumn, "nullable") != "false";
                column.DefaultValue = Read(nodColumn, "defaultValue");
                column.Collation = Read(nodColumn, "collation");
                column.IdentitySeed = ReadInt(nodColumn, "identitySeed");
                column.IdentityStep = ReadInt(nodColumn, "identityStep");
                // Only the exact string "true" sets the flag. Any other value, or none, gives
                // false. The index flags below follow the same rule.
                column.RowGuidCol = Read(nodColumn, "rowGuidCol") == "true";
                columns.Add(column);
            }

            foreach (XmlNode nodIndex in nodTable.SelectNodes("Indexes/Index"))
            {
                IndexDefinition index = new IndexDefinition();
                index.IndexName = Read(nodIndex, "indexName");
                index.IsPrimary = Read(nodIndex, "isPrimary") == "true";
                index.IsUnique = Read(nodIndex, "isUnique") == "true";
                index.IsClustered = Read(nodIndex, "isClustered") == "true";
                // Key elements sit directly under Index with no wrapper element. Their document
                // order becomes the key order that IndexDefinition.Equals compares.
                foreach (XmlNode nodKey in nodIndex.SelectNodes("IndexKey"))
                {
                    index.IndexKeys.Add(new IndexKeyDefinition() { ColumnName = Read(nodKey, "columnName"), SortDescending = Read(nodKey, "sortDescending") == "true" });
                }
                indexes.Add(index);
            }
        }

        #endregion

        #region Public methods

        public XmlNode Write(XmlDocument document)
        {
            // The element is created in the given document but not attached. The caller must
            // append the returned node itself.
            XmlElement nodTable = document.CreateElement("Table");
            nodTable.SetAttribute("schemaName", schemaName);
            nodTable.SetAttribute("tableName", tableName);

            // AppendChild returns the node it appended, so the cast gives the new Columns element
            // for adding children.
            XmlElement nodColumns = (XmlElement)nodTable.AppendChild(document.CreateElement("Columns"));
            foreach (ColumnDefinition column in columns)
            {
                XmlElement nodColumn = (XmlElement)nodColumns.AppendChild(document.CreateElement("Column"));
                nodColumn.SetAttribute("columnName", column.ColumnName);
                nodColumn.SetAttribute("dataType", column.DataType);
                // Numbers are written with ToString. A 0 written here reads back as 0 through
                // ReadInt.
                nodColumn.SetAttribute("maxLength", column.MaxLength.ToString());
                nodColumn.SetAttribute("precision", column.Precision.ToString());
                nodColumn.SetAttribute("scale", column.Scale.ToString());
                // Written as exactly "true" or "false", which matches the string tests in the
                // constructor, so the flag round-trips.
                nodColumn.SetAttribute("nullable", column.Nullable ? "true" : "false");
                nodColumn.SetAttribute("defaultValue", column.DefaultValue);
                nodColumn.SetAttribute("collation", column.Collation);
                nodColumn.SetAttribute("identitySeed", column.IdentitySeed.ToString());
                nodColumn.SetAttribute("identityStep", column.IdentityStep.ToString());
                nodColumn.SetAttribute("rowGuidCol", column.RowGuidCol ? "true" : "false");
            }

            // An Indexes element is written even when there are no indexes, matching the Columns
            // element above.
            XmlElement nodIndexes = (XmlElement)nodTable.AppendChild(document.CreateElement("Indexes"));
            foreach (IndexDefinition index in indexes)
            {
                XmlElement nodIndex = (XmlElement)nodIndexes.AppendChild(document.CreateElement("Index"));
                nodIndex.SetAttribute("indexName", index.IndexName);
                nodIndex.SetAttribute("isPrimary", index.IsPrimary ? "true" : "false");
                nodIndex.SetAttribute("isUnique", index.IsUnique ? "true" : "false");
                nodIndex.SetAttribute("isClustered", index.IsClustered ? "true" : "false");
                foreach (IndexKeyDefinition key in index.IndexKeys)
                {
                    XmlElement nodKey = (XmlElement)nodIndex.AppendChild(document.CreateElement("IndexKey"));
                    nodKey.SetAttribute("columnName", key.ColumnName);
                    // Inverts SortAscending back to the stored descending flag. An ascending key
                    // is written as "false".
                    nodKey.SetAttribute("sortDescending", key.SortAscending ? "false" : "true");
                }
            }

            return nodTable;
        }

        #endregion

        #region Properties

        public string SchemaName
        {
            get { return schemaName; }
            set { schemaName = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public List<ColumnDefinition> Columns
        {
            get { return columns; }
        }

        public List<IndexDefinition> Indexes
        {
            get { return indexes; }
        }

        /// <summary>
        /// Kept only in memory: neither the XML constructor nor Write touches it.
        /// </summary>
        public List<TableModification> TableModifications
        {
            get { return tableModifications; }
        }

        public IndexDefinition ClusteredIndex
        {
            // Returns the first clustered index in list order, or null when none is flagged.
            get { return indexes.Find(p => p.IsClustered); }
        }

        public IndexDefinition PrimaryKey
        {
            // Returns the first index flagged primary, or null when the table has none.
            get { return indexes.Find(p => p.IsPrimary); }
        }

        #endregion

        #region Private helpers

        private static string Read(XmlNode node, string attributeName)
        {
            // The attribute indexer gives null for a missing attribute, which is mapped to "".
            XmlAttribute attribute = node.Attributes[attributeName];
            return attribute == null ? "" : attribute.Value;
        }

        private static int ReadInt(XmlNode node, string attributeName)
        {
            int value;
            // Any value TryParse rejects, including an empty string from a missing attribute,
            // becomes 0.
            return int.TryParse(Read(node, attributeName), out value) ? value : 0;
        }

        #endregion
    }
}
