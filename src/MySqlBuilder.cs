/*
 * Turns schema changes into MySQL statements: each method resets the shared SqlBuilderUtility,
 * appends one formatted statement and returns its text. Key definitions are rendered on a fresh
 * utility from CreateSqlBuilderUtility, so they do not disturb the statement being built. Table
 * names are written as given, while index and column names are wrapped in backticks.
 */
using System;
using System.Data;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Handles creating SQL strings for MySQL databases.
    /// </summary>
    class MySqlBuilder : SqlBuilder
    {
        #region Constructors

        public MySqlBuilder() : base()
        {
        }

        #endregion

        #region Methods

        public override string BuildRenameTableSqlString(string tableName, string renameTo)
        {
            SqlBuilderUtility.Reset();
            SqlBuilderUtility.AppendString(String.Format("RENAME TABLE {0} TO {1}", tableName, renameTo));

            return SqlBuilderUtility.GetSqlString();
        }

        public override string BuildCopyTableSqlString(string tableName, string copyTo)
        {
            SqlBuilderUtility.Reset();
            // The new table name comes first; CREATE TABLE ... AS SELECT copies columns and rows
            // but not the source's keys or indexes.
            SqlBuilderUtility.AppendString(String.Format("CREATE TABLE {0} AS SELECT * FROM {1}", copyTo, tableName));

            return SqlBuilderUtility.GetSqlString();
        }

        /// <summary>
        /// A primary key is added as such; any other unique constraint becomes a unique index
        /// with the same name.
        /// </summary>
        public override string BuildAddConstraintSqlString(string tableName, UniqueConstraint constraint)
        {
            SqlBuilderUtility.Reset();

            // A constraint with no columns gets no statement appended after the reset.
            if (constraint.Columns.Length > 0)
            {
                SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} ADD {1}", tableName,
                    GetKeyDefinitionString(constraint)));
            }

            return SqlBuilderUtility.GetSqlString();
        }

        /// <summary>
        /// MySQL names the primary key PRIMARY and drops it as such.
        /// </summary>
        public override string BuildDropConstraintSqlString(string tableName, string constraintName)
        {
            SqlBuilderUtility.Reset();

            // The name is compared without regard to case, so primary or Primary also drops the
            // primary key.
            if (String.Compare(constraintName, "PRIMARY", true) == 0)
                SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} DROP PRIMARY KEY", tableName));
            else
                SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} DROP INDEX `{1}`", tableName, constraintName));

            return SqlBuilderUtility.GetSqlString();
        }

        /// <summary>
        /// One statement that drops the key and adds it again.
        /// </summary>
        public override string BuildModifyConstraintSqlString(string tableName, UniqueConstraint constraint)
        {
            // The drop text is built first because that call resets the shared utility. The result
            // is one statement such as ALTER TABLE T DROP INDEX `U1`, ADD UNIQUE INDEX `U1`
            // followed by its column list.
            string dropSql = BuildDropConstraintSqlString(tableName, constraint.ConstraintName);

            SqlBuilderUtility.Reset();
            SqlBuilderUtility.AppendString(String.Format("{0}, ADD {1}", dropSql, GetKeyDefinitionString(constraint)));

            return SqlBuilderUtility.GetSqlString();
        }

        /// <summary>
        /// The column goes after insertAfter, or first when insertAfter is empty.
        /// </summary>
        public override string BuildAddColumnSqlString(string tableName, DataColumn column, string insertAfter)
        {
            SqlBuilderUtility.Reset();
            // For example, insertAfter Name gives ALTER TABLE T ADD COLUMN <column info> AFTER
            // `Name`; a null or empty insertAfter gives FIRST.
            SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", tableName,
                GetColumnInfoString(column), String.IsNullOrEmpty(insertAfter) ? "FIRST" : String.Format("AFTER `{0}`", insertAfter)));

            return SqlBuilderUtility.GetSqlString();
        }

        public override string BuildDropColumnSqlString(string tableName, string columnName)
        {
            SqlBuilderUtility.Reset();
            SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} DROP COLUMN `{1}`", tableName, columnName));

            return SqlBuilderUtility.GetSqlString();
        }

        public override string BuildModifyColumnSqlString(string tableName, DataColumn column)
        {
            SqlBuilderUtility.Reset();
            // MODIFY COLUMN restates the whole column, so the column takes whatever definition
            // GetColumnInfoString builds from the DataColumn.
            SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} MODIFY COLUMN {1}", tableName, GetColumnInfoString(column)));

            return SqlBuilderUtility.GetSqlString();
        }

        public override SqlBuilderUtility CreateSqlBuilderUtility()
        {
            // GetKeyDefinitionString calls this, so key column lists are rendered with MySQL's
            // backtick quoting.
            return new MySqlBuilderUtility();
        }

        protected override string GetKeyDefinitionString(UniqueConstraint constraint)
        {
            SqlBuilderUtility utility = CreateSqlBuilderUtility();
            // A primary key is written without a name, matching the drop method's use of PRIMARY;
            // any other key becomes a named unique index.
            utility.AppendString(constraint.IsPrimaryKey ? "PRIMARY KEY " :
                String.Format("UNIQUE INDEX `{0}` ", constraint.ConstraintName));
            utility.BeginList();
            foreach (DataColumn column in constraint.Columns)
                utility.AddColumnToList(column.ColumnName);
            utility.EndList();
            return utility.GetSqlString();
        }

        /// <summary>
        /// Matching is on the CLR type's short name; a string longer than a varchar holds is
        /// written as text of the size it needs.
        /// </summary>
        protected override string GetDataTypeString(DataColumn column)
        {
            // Name is the short type name, so a byte array matches Byte[].
            switch (column.DataType.Name)
            {
                case "Boolean": return "tinyint(1)";
                case "Byte": return "tinyint unsigned";
                case "SByte": return "tinyint";
                case "Byte[]": return "longblob";
                case "DateTime": return "datetime";
                case "TimeSpan": return "time";
                case "Decimal": return "decimal(19,4)";
                case "Double": return "double";
                case "Single": return "float";
                case "Int16": return "smallint";
                case "Int32": return "int";
                case "Int64": return "bigint";
                case "String":
                    // For example, MaxLength 100 gives varchar(100), 1000 gives text and 70000
                    // gives mediumtext. A MaxLength of -1, meaning no limit, or of 0 gives
                    // longtext.
                    if (column.MaxLength > 0 && column.MaxLength < 256)
                        return String.Format("varchar({0})", column.MaxLength);
                    if (column.MaxLength > 0 && column.MaxLength < 65536)
                        return "text";
                    if (column.MaxLength > 0 && column.MaxLength < 16777216)
                        return "mediumtext";
                    return "longtext";
            }
            // Any type not listed, such as Guid, gives an empty string.
            return "";
        }

        #endregion
    }
}
