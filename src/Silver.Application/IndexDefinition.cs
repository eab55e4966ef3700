/*
 * Describes a table index in memory and compares or copies it. IndexDefinition holds a name,
 * primary, unique and clustered flags, and an ordered list of key columns. IndexKeyDefinition
 * stores each key's sort order as a descending flag that is only read back as SortAscending.
 * TableModification pairs a TableModifier with either one column or one index. IndexKeysContains
 * lets a caller ask whether any pending column change touches this index's keys. Clone and Equals
 * both walk the key list position by position.
 */
using System.Collections.Generic;

namespace Silver.Application
{
    /// <summary>
    /// An index of a table in a database definition
    /// </summary>
    public class IndexDefinition
    {
        #region Private fields

        /// <summary>
        /// Starts as "" rather than null, so GetHashCode on a new index does not throw unless a
        /// caller sets the name to null.
        /// </summary>
        private string indexName = "";
        private bool isPrimary = false;
        private bool isUnique = false;
        private bool isClustered = false;
        /// <summary>
        /// The list order is the key order. Equals compares keys by position, so reordering the
        /// list changes equality.
        /// </summary>
        private List<IndexKeyDefinition> indexKeys = new List<IndexKeyDefinition>();

        #endregion

        #region Public methods

        public bool IndexKeysContains(ColumnDefinition column)
        {
            // Matches on column name only, with case-sensitive string equality. Sort order and the
            // column's other attributes are ignored.
            return indexKeys.Exists(p => p.ColumnName == column.ColumnName);
        }

        public bool IndexKeysContains(List<TableModification> modifications)
        {
            // Modifications that carry an index have a null Column and are skipped. Example: keys
            // A and B, with modifications [index X, column B], gives true because of column B.
            return modifications.Exists(p => p.Column != null && IndexKeysContains(p.Column));
        }

        public IndexDefinition Clone()
        {
            // MemberwiseClone copies the name and the flags, but it would leave both objects
            // sharing one key list, so the list is replaced on the next line.
            IndexDefinition clone = (IndexDefinition)MemberwiseClone();
            // Builds new key objects. Inverting SortAscending restores the stored flag: a
            // descending key has SortAscending false, which sets SortDescending true.
            clone.indexKeys = indexKeys.ConvertAll(p => new IndexKeyDefinition() { ColumnName = p.ColumnName, SortDescending = !p.SortAscending });
            return clone;
        }

        public override bool Equals(object obj)
        {
            IndexDefinition other = obj as IndexDefinition;
            // Cheap field and count checks run first, so the key loop only runs for indexes with
            // the same number of keys.
            if (other == null || indexName != other.indexName || isPrimary != other.isPrimary || isUnique != other.isUnique ||
                isClustered != other.isClustered || indexKeys.Count != other.indexKeys.Count)
            {
                return false;
            }
            // The comparison is positional: keys (A, B) and (B, A) make two indexes unequal.
            for (int i = 0; i < indexKeys.Count; i++)
            {
                if (indexKeys[i].ColumnName != other.indexKeys[i].ColumnName || indexKeys[i].SortAscending != other.indexKeys[i].SortAscending)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the name alone. Equal indexes must share a name, so they always get equal
            // hashes, as Equals and GetHashCode require.
            return indexName.GetHashCode();
        }

        #endregion

        #region Properties

        public string IndexName
        {
            get { return indexName; }
            set { indexName = value; }
        }

        public bool IsPrimary
        {
            get { return isPrimary; }
            set { isPrimary = value; }
        }

        public bool IsUnique
        {
            get { return isUnique; }
            set { isUnique = value; }
        }

        public bool IsClustered
        {
            get { return isClustered; }
            set { isClustered = value; }
        }

        public List<IndexKeyDefinition> IndexKeys
        {
            // There is no setter. Callers fill the list in place, as the TableDefinition
            // constructor does.
            get { return indexKeys; }
        }

        #endregion
    }

    /// <summary>
    /// A key column of an index
    /// </summary>
    public class IndexKeyDefinition
    {
        private string columnName = "";
        /// <summary>
        /// Written only through SortDescending and read only through SortAscending, which returns
        /// its inverse.
        /// </summary>
        private bool sortDescending = false;

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public bool SortDescending
        {
            // A set-only property. Readers must use SortAscending.
            set { sortDescending = value; }
        }

        public bool SortAscending
        {
            get { return !sortDescending; }
        }
    }

    /// <summary>
    /// A change of a column or an index that a table needs
    /// </summary>
    public class TableModification
    {
        private TableModifier tableModifier;
        private ColumnDefinition column = null;
        private IndexDefinition index = null;

        /// <summary>
        /// Exactly one of column or index is set by each constructor, and the other stays null.
        /// IndexKeysContains relies on this when it skips null columns.
        /// </summary>
        public TableModification(TableModifier tableModifier, ColumnDefinition column)
        {
            this.tableModifier = tableModifier;
            this.column = column;
        }

        public TableModification(TableModifier tableModifier, IndexDefinition index)
        {
            this.tableModifier = tableModifier;
            this.index = index;
        }

        public TableModifier TableModifier
        {
            get { return tableModifier; }
        }

        public ColumnDefinition Column
        {
            get { return column; }
        }

        public IndexDefinition Index
        {
            get { return index; }
        }
    }
}
