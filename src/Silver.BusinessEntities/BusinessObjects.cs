/*
 * Turns business entities into parameterized SQL Server statements and runs them over OLE DB. Each
 * call opens its own connection to the domain whose identifier matches the entity's, runs one
 * statement, and closes the connection in a finally block. Placeholders are positional question
 * marks, so every method adds its values in exactly the order the placeholders appear in the
 * statement text.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The data access of business entities over the OLE DB domains of a solution
    /// </summary>
    public class BusinessObjects
    {
        private List<SilverSolutionDomainOleDB> domains;

        public BusinessObjects(List<SilverSolutionDomainOleDB> domains)
        {
            this.domains = domains;
        }

        /// <summary>
        /// The values of the rows whose columns equal the values set in the criteria, in key order
        /// </summary>
        internal List<object[]> Select(BusinessEntity criteria)
        {
            // Example: take properties Id (the key) and Name, with only Name set to "A". This
            // builds SELECT [Id], [Name] FROM [T] WHERE [Name] = ? ORDER BY [Id] ASC and binds the
            // single value "A". With no value set, there is no WHERE clause and every row is
            // returned.
            SilverQueryBuilder query = new SilverQueryBuilder(OLEDBTYPES.MSSQLSERVER);
            List<object> values = new List<object>();
            foreach (BusinessEntityProperty property in criteria.Properties)
            {
                query.AppendSelect(query.SQLNameQualifier.QualifyColumnName(property.Mapping.DataColumnName));
                // A null value means no criterion, so a search cannot select rows where a column
                // is NULL.
                if (property.Value != null)
                {
                    query.AppendWhere(new ParameterPredicate(query.SQLNameQualifier.QualifyColumnName(property.Mapping.DataColumnName), "@" + property.Mapping.PropertyName));
                    values.Add(property.Value);
                }
            }
            query.AppendFrom(query.SQLNameQualifier.QualifyTableName(criteria.SchemaName, criteria.DataTableName));
            // Ordering by the key makes the row order repeatable, which GetEntities' start and
            // count rely on. A missing key property throws here.
            query.AppendOrderBy(query.SQLNameQualifier.QualifyColumnName(criteria.KeyProperty.Mapping.DataColumnName), "ASC");

            List<object[]> rows = new List<object[]>();
            OleDbConnection connection = Open(criteria);
            try
            {
                OleDbDataReader reader = Command(query.SQL, values, connection).ExecuteReader();
                while (reader.Read())
                {
                    // Columns come back in the same order as criteria.Properties, which lets
                    // GetEntities assign them to properties by index.
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // DBNull becomes null, so a NULL column looks the same as an unset
                        // property.
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
                reader.Close();
            }
            finally
            {
                connection.Close();
            }
            return rows;
        }

        /// <summary>
        /// Writes the values of an entity into its row
        /// </summary>
        internal void Update(BusinessEntity data)
        {
            SQLNameQualifierEx qualifier = new SQLNameQualifierEx(OLEDBTYPES.MSSQLSERVER);
            List<string> assignments = new List<string>();
            List<object> values = new List<object>();
            // Every non-key property is written, including null ones, which set their columns to
            // NULL.
            foreach (BusinessEntityProperty property in data.Properties.FindAll(p => !p.Mapping.PrimaryKey))
            {
                assignments.Add(qualifier.QualifyColumnName(property.Mapping.DataColumnName) + " = ?");
                values.Add(property.Value);
            }
            // The key value goes last to match the final ? in the WHERE clause.
            values.Add(data.KeyProperty.Value);
            Execute(data, "UPDATE " + qualifier.QualifyTableName(data.SchemaName, data.DataTableName) + " SET " + string.Join(", ", assignments) +
                " WHERE " + qualifier.QualifyColumnName(data.KeyProperty.Mapping.DataColumnName) + " = ?", values);
        }

        /// <summary>
        /// Adds a row with the values of an entity
        /// </summary>
        internal void Insert(BusinessEntity data)
        {
            SQLNameQualifierEx qualifier = new SQLNameQualifierEx(OLEDBTYPES.MSSQLSERVER);
            // Unset properties are left out of the statement. The column list, placeholder list
            // and value list are all built from this one filtered list, so they stay aligned.
            List<BusinessEntityProperty> properties = data.Properties.FindAll(p => p.Value != null);
            Execute(data, "INSERT INTO " + qualifier.QualifyTableName(data.SchemaName, data.DataTableName) +
                " (" + string.Join(", ", properties.ConvertAll(p => qualifier.QualifyColumnName(p.Mapping.DataColumnName))) + ")" +
                " VALUES (" + string.Join(", ", properties.ConvertAll(p => "?")) + ")", properties.ConvertAll(p => p.Value));
        }

        private void Execute(BusinessEntity data, string statement, List<object> values)
        {
            OleDbConnection connection = Open(data);
            try
            {
                Command(statement, values, connection).ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        private OleDbConnection Open(BusinessEntity data)
        {
            // The first domain with the entity's identifier is used, and an
            // InvalidOperationException is thrown when none has it.
            SilverSolutionDomainOleDB domain = domains.Find(p => p.Identifier == data.OleDBIdentifier);
            if (domain == null)
            {
                throw new InvalidOperationException("No OLE DB domain with identifier " + data.OleDBIdentifier);
            }
            OleDbConnection connection = new OleDbConnection(domain.ConnectionString);
            connection.Open();
            return connection;
        }

        private static OleDbCommand Command(string statement, List<object> values, OleDbConnection connection)
        {
            OleDbCommand command = new OleDbCommand(statement, connection);
            for (int i = 0; i < values.Count; i++)
            {
                // The names are only labels, because OLE DB binds parameters by position.
                command.Parameters.Add(new OleDbParameter("@p" + i, values[i]));
            }
            return command;
        }
    }
}
