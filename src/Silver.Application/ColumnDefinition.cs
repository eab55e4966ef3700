/*
 * Holds one table column's settings as plain fields behind matching get/set properties, with no
 * checks on the values set. Two definitions are equal when all eleven fields match, and strings
 * compare by value. The hash is built from the column name and data type alone.
 */
namespace Silver.Application
{
    /// <summary>
    /// A column of a table in a database definition
    /// </summary>
    public class ColumnDefinition
    {
        #region Private fields

        private string columnName = "";
        private string dataType = "";
        private int maxLength = 0;
        private int precision = 0;
        private int scale = 0;
        /// <summary>
        /// A new column counts as nullable until set otherwise. The other fields start empty, zero
        /// or false.
        /// </summary>
        private bool nullable = true;
        private string defaultValue = "";
        private string collation = "";
        private int identitySeed = 0;
        private int identityStep = 0;
        private bool rowGuidCol = false;

        #endregion

        #region Public methods

        public override bool Equals(object obj)
        {
            // Null, or an object of another type, turns into null here, so Equals returns false
            // instead of throwing.
            ColumnDefinition other = obj as ColumnDefinition;
            return other != null &&
                columnName == other.columnName &&
                dataType == other.dataType &&
                maxLength == other.maxLength &&
                precision == other.precision &&
                scale == other.scale &&
                nullable == other.nullable &&
                defaultValue == other.defaultValue &&
                collation == other.collation &&
                identitySeed == other.identitySeed &&
                identityStep == other.identityStep &&
                rowGuidCol == other.rowGuidCol;
        }

        public override int GetHashCode()
        {
            // Only the name and the data type feed the hash. Definitions that Equals accepts
            // always share these two, so they get the same hash even when other fields differ. For
            // example, name "Id" and type "int" hash the text "Id|int". A null name or type joins
            // the text as empty.
            return (columnName + "|" + dataType).GetHashCode();
        }

        #endregion

        #region Properties

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public int Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public bool Nullable
        {
            get { return nullable; }
            set { nullable = value; }
        }

        public string DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public string Collation
        {
            get { return collation; }
            set { collation = value; }
        }

        public int IdentitySeed
        {
            get { return identitySeed; }
            set { identitySeed = value; }
        }

        public int IdentityStep
        {
            get { return identityStep; }
            set { identityStep = value; }
        }

        public bool RowGuidCol
        {
            get { return rowGuidCol; }
            set { rowGuidCol = value; }
        }

        #endregion
    }
}
