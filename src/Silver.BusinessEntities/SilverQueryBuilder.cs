/*
 * Assembles a SELECT statement from pieces appended in any order and renders it only when SQL is
 * read. The clause order therefore comes from the getter, not from the order of calls. Names are
 * quoted through the builder's own SQLNameQualifierEx, which is exposed so that callers quote with
 * the same rules. A condition either embeds a literal or uses a positional ? placeholder whose
 * value the caller binds separately.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Join types
    /// </summary>
    public enum JoinType
    {
        Inner
    }

    /// <summary>
    /// A condition that compares two expressions
    /// </summary>
    public class JoinPredicate
    {
        private string sql = "";

        public JoinPredicate(string leftExpression, string rightExpression)
        {
            // For example, "[a].[Id]" and "[b].[ParentId]" give "[a].[Id] = [b].[ParentId]". Both
            // sides are used verbatim.
            sql = leftExpression + " = " + rightExpression;
        }

        public string SQL
        {
            get { return sql; }
        }
    }

    /// <summary>
    /// A condition that compares a column with an OLE DB parameter (bound in order)
    /// </summary>
    public class ParameterPredicate
    {
        private string sql = "";

        public ParameterPredicate(string columnName, string parameterName)
        {
            // Yields "column = ?". Because the placeholder is positional, values must be bound in
            // the same order the predicates are appended.
            sql = columnName + " = ?";
        }

        public string SQL
        {
            get { return sql; }
        }
    }

    /// <summary>
    /// Conditions that all must hold
    /// </summary>
    public class AndBuilder
    {
        private List<string> predicates = new List<string>();

        public void AppendWhere(JoinPredicate predicate)
        {
            predicates.Add(predicate.SQL);
        }

        public string SQL
        {
            // All conditions are joined with AND, and an empty builder gives an empty string.
            get { return string.Join(" AND ", predicates); }
        }
    }

    /// <summary>
    /// Builds a SELECT statement in the SQL of an OLE DB database type
    /// </summary>
    public class SilverQueryBuilder
    {
        /// <summary>
        /// Only EQ is known, so any other operator key makes the literal AppendWhere throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> compareOperators = new Dictionary<string, string>()
        {
            { "EQ", "=" }
        };

        private bool countOnly = false;
        private SQLNameQualifierEx sqlNameQualifier = null;
        private List<string> selects = new List<string>();
        private string from = "";
        private List<string> joins = new List<string>();
        private List<string> wheres = new List<string>();
        private List<string> orderBys = new List<string>();

        public SilverQueryBuilder(string oleDBType) : this(oleDBType, false)
        {
        }

        public SilverQueryBuilder(string oleDBType, bool countOnly)
        {
            this.countOnly = countOnly;
            this.sqlNameQualifier = new SQLNameQualifierEx(oleDBType);
        }

        public void AppendSelect(string expression)
        {
            selects.Add(expression);
        }

        public void AppendSelect(string expression, string alias)
        {
            selects.Add(expression + " AS " + sqlNameQualifier.QualifyColumnName(alias));
        }

        public void AppendFrom(string tableName)
        {
            // Replaces any earlier FROM, since the statement has a single base table.
            from = tableName;
        }

        public void AppendFrom(string tableName, string alias)
        {
            from = tableName + " " + alias;
        }

        public void AppendJoin(string tableName, string alias, AndBuilder joinCondition)
        {
            AppendJoin(JoinType.Inner, tableName, alias, joinCondition);
        }

        public void AppendJoin(JoinType joinType, string tableName, string alias, AndBuilder joinCondition)
        {
            // JoinType.Inner renders as INNER, giving "INNER JOIN table alias ON conditions".
            joins.Add(joinType.ToString().ToUpper() + " JOIN " + tableName + " " + alias + " ON " + joinCondition.SQL);
        }

        public void AppendWhere(string columnName, string dataType, string value, string compareOperator)
        {
            // A string value is quoted with its embedded quotes doubled, so it's becomes 'it''s'.
            // A value of any other data type is inserted as given.
            wheres.Add(columnName + " " + compareOperators[compareOperator] + " " + (dataType == "string" ? SQLLiteral.LiteralString(value) : value));
        }

        public void AppendWhere(ParameterPredicate predicate)
        {
            wheres.Add(predicate.SQL);
        }

        public void AppendOrderBy(string columnName, string direction)
        {
            orderBys.Add(columnName + " " + direction);
        }

        public SQLNameQualifierEx SQLNameQualifier
        {
            get { return sqlNameQualifier; }
        }

        public string SQL
        {
            get
            {
                // With countOnly, the select list is replaced by COUNT(*). An empty from leaves
                // out the FROM clause.
                string sql = "SELECT " + (countOnly ? "COUNT(*)" : string.Join(", ", selects)) + (from.Length > 0 ? " FROM " + from : "");
                foreach (string join in joins)
                {
                    sql += " " + join;
                }
                if (wheres.Count > 0)
                {
                    // All WHERE conditions are ANDed in the order they were appended, which is
                    // also the order in which their ? placeholders must be bound.
                    sql += " WHERE " + string.Join(" AND ", wheres);
                }
                // ORDER BY is dropped for a count, whose single result row needs no ordering.
                if (orderBys.Count > 0 && !countOnly)
                {
                    sql += " ORDER BY " + string.Join(", ", orderBys);
                }
                return sql;
            }
        }
    }
}
