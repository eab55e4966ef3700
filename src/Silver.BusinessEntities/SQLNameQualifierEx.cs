namespace Silver.BusinessEntities
{
    /// <summary>
    /// Quotes the names of tables, columns and indexes for an OLE DB database type
    /// </summary>
    public class SQLNameQualifierEx
    {
        public SQLNameQualifierEx(string oleDBType)
        {
            // MSSQLSERVER is the only OLE DB type: names are quoted in brackets
        }

        public string QualifyTableName(string schemaName, string tableName)
        {
            if (schemaName == null || schemaName.Length == 0)
                return Quote(tableName);
            else
                return Quote(schemaName) + "." + Quote(tableName);
        }

        public string QualifyIndexName(string indexName)
        {
            return Quote(indexName);
        }

        public string QualifyColumnName(string columnName)
        {
            return Quote(columnName);
        }

        private string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    /// <summary>
    /// SQL literals
    /// </summary>
    public static class SQLLiteral
    {
        public static string LiteralString(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
