using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Functions that SqlClauseBuilder can wrap around the left operand of a clause.
	/// </summary>
	public enum SqlFunctionType
	{
		NONE,
		NOT,
		ISNULL,
		STR,
		COUNT,
		LENGTH
	}

	public enum SqlOperatorType
	{
		ADD,
		MINUS,
		MULTIPLY,
		DIVIDE,
		AND,
		OR,
		EQUAL,
		GREATER,
		GREATEREQUAL,
		LESSER,
		LESSEREQUAL,
	};

	/// <summary>
	/// Builds the SQL statements of one engine. Each Build method resets the shared
	/// SqlBuilderUtility and leaves the statement in it, so InsertWhereClause can append a
	/// where clause to the statement last built. The base statements are written in Jet's
	/// dialect; an engine overrides what its own dialect writes otherwise.
	/// </summary>
	abstract class SqlBuilder
	{
		#region Join Types

		public enum JoinTypes
		{
			JoinType_Inner,
			JoinType_Left,
			JoinType_Right
		}

		#endregion

		#region Members

		private SqlBuilderUtility m_sqlBuilderUtility;
		private int m_joinCount;

		#endregion

		#region Constructors

		protected SqlBuilder()
		{
			m_sqlBuilderUtility = CreateSqlBuilderUtility();
		}

		#endregion

		#region Properties

		protected SqlBuilderUtility SqlBuilderUtility
		{
			get { return m_sqlBuilderUtility; }
		}

		#endregion

		#region Abstract Methods

		public abstract SqlBuilderUtility CreateSqlBuilderUtility();
		public abstract string BuildRenameTableSqlString(string tableName, string renameTo);
		public abstract string BuildAddConstraintSqlString(string tableName, UniqueConstraint constraint);
		public abstract string BuildDropConstraintSqlString(string tableName, string constraintName);
		public abstract string BuildModifyConstraintSqlString(string tableName, UniqueConstraint constraint);
		public abstract string BuildAddColumnSqlString(string tableName, DataColumn column, string insertAfter);
		public abstract string BuildDropColumnSqlString(string tableName, string columnName);
		public abstract string BuildModifyColumnSqlString(string tableName, DataColumn column);
		protected abstract string GetDataTypeString(DataColumn column);

		#endregion

		#region Queries

		public SqlClauseBuilder CreateSqlClauseBuilder()
		{
			return new SqlClauseBuilder(CreateSqlBuilderUtility());
		}

		/// <summary>
		/// SELECT of the named columns, or of every column when none is named.
		/// </summary>
		public virtual string BuildSelectSqlString(string tableName, params string[] columnNames)
		{
			SqlColumnNameDataType[] columns = new SqlColumnNameDataType[columnNames.Length];
			for (int i = 0; i < columnNames.Length; i++)
				columns[i] = new SqlColumnNameDataType(columnNames[i]);
			return BuildSelectColumnsSqlString(tableName, columns);
		}

		/// <summary>
		/// SELECT of the given columns, each named with its table; tableName may also be a
		/// join built by EndBuildJoinSubQueriesSqlString.
		/// </summary>
		public virtual string BuildSelectSqlString(string tableName, DataColumn[] columns)
		{
			return BuildSelectColumnsSqlString(tableName, columns);
		}

		private string BuildSelectColumnsSqlString(string tableName, object[] columns)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString("SELECT ");
			if (columns.Length == 0)
				SqlBuilderUtility.AppendString("*");
			for (int i = 0; i < columns.Length; i++)
			{
				if (i > 0)
					SqlBuilderUtility.AppendString(", ");
				SqlBuilderUtility.AppendObject(columns[i]);
			}
			SqlBuilderUtility.AppendString(String.Format(" FROM {0}", tableName));

			return SqlBuilderUtility.GetSqlString();
		}

		public virtual string BuildInsertValuesSqlString(string tableName, string[] columnNames, object[] values)
		{
			SqlBuilderUtility valuesUtility = CreateSqlBuilderUtility();
			valuesUtility.AppendString("VALUES ");
			valuesUtility.BeginList();
			foreach (object value in values)
				valuesUtility.AddValueToList(value);
			valuesUtility.EndList();

			return BuildInsertSelectSqlString(tableName, columnNames, valuesUtility.GetSqlString());
		}

		/// <summary>
		/// INSERT into the named columns of the rows a SELECT statement, or a VALUES list, gives.
		/// </summary>
		public virtual string BuildInsertSelectSqlString(string tableName, string[] columnNames, string selectSqlString)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(String.Format("INSERT INTO {0} ", tableName));
			SqlBuilderUtility.BeginList();
			foreach (string columnName in columnNames)
				SqlBuilderUtility.AddColumnToList(columnName);
			SqlBuilderUtility.EndList();
			SqlBuilderUtility.AppendString(" " + selectSqlString);

			return SqlBuilderUtility.GetSqlString();
		}

		/// <summary>
		/// UPDATE setting one column to a raw SQL expression, such as LEFT(sRef,15).
		/// </summary>
		public virtual string BuildUpdateSqlString(string tableName, string columnName, string sqlExpression)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(String.Format("UPDATE {0} SET ", tableName));
			SqlBuilderUtility.AppendObject(new SqlColumnNameDataType(columnName));
			SqlBuilderUtility.AppendString(String.Format(" = {0}", sqlExpression));

			return SqlBuilderUtility.GetSqlString();
		}

		/// <summary>
		/// Appends the clause as the WHERE clause of the statement last built.
		/// </summary>
		public virtual string InsertWhereClause(SqlClauseBuilder clause)
		{
			SqlBuilderUtility.AppendString(String.Format(" WHERE {0}", clause.ClauseString));

			return SqlBuilderUtility.GetSqlString();
		}

		public virtual void BeginBuildJoinSubQueriesSqlString(string tableName)
		{
			m_joinCount = 0;
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(tableName);
		}

		/// <summary>
		/// Joins the parent table to what is built so far; each earlier join is put in
		/// parentheses, as Jet requires.
		/// </summary>
		public virtual void InsertJoinSqlString(string childTableName, string parentTableName, JoinTypes joinType,
			DataColumn[] childColumns, DataColumn[] parentColumns)
		{
			string joined = SqlBuilderUtility.GetSqlString();
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(m_joinCount > 0 ? String.Format("({0})", joined) : joined);
			SqlBuilderUtility.AppendString(String.Format(" {0} {1} ON ", GetJoinTypeString(joinType), parentTableName));
			for (int i = 0; i < childColumns.Length; i++)
			{
				if (i > 0)
					SqlBuilderUtility.AppendString(" AND ");
				SqlBuilderUtility.AppendObject(childColumns[i]);
				SqlBuilderUtility.AppendString(" = ");
				SqlBuilderUtility.AppendObject(parentColumns[i]);
			}
			m_joinCount++;
		}

		public virtual string EndBuildJoinSubQueriesSqlString()
		{
			return SqlBuilderUtility.GetSqlString();
		}

		protected virtual string GetJoinTypeString(JoinTypes joinType)
		{
			switch (joinType)
			{
				case JoinTypes.JoinType_Left:
					return "LEFT JOIN";
				case JoinTypes.JoinType_Right:
					return "RIGHT JOIN";
			}
			return "INNER JOIN";
		}

		#endregion

		#region Tables

		public virtual string BuildCreateTableSqlString(DataTable table)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(String.Format("CREATE TABLE {0} (", table.TableName));
			for (int i = 0; i < table.Columns.Count; i++)
			{
				if (i > 0)
					SqlBuilderUtility.AppendString(", ");
				SqlBuilderUtility.AppendString(GetColumnInfoString(table.Columns[i]));
			}
			foreach (Constraint constraint in table.Constraints)
			{
				if (constraint is UniqueConstraint)
					SqlBuilderUtility.AppendString(", " + GetKeyDefinitionString((UniqueConstraint)constraint));
			}
			SqlBuilderUtility.AppendString(")");

			return SqlBuilderUtility.GetSqlString();
		}

		public virtual string BuildDropTableSqlString(string tableName)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(String.Format("DROP TABLE {0}", tableName));

			return SqlBuilderUtility.GetSqlString();
		}

		public virtual string BuildCopyTableSqlString(string tableName, string copyTo)
		{
			SqlBuilderUtility.Reset();
			SqlBuilderUtility.AppendString(String.Format("SELECT * INTO {0} FROM {1}", copyTo, tableName));

			return SqlBuilderUtility.GetSqlString();
		}

		/// <summary>
		/// The column's name, type and nullability, as a table definition writes it.
		/// </summary>
		protected virtual string GetColumnInfoString(DataColumn column)
		{
			return String.Format("{0} {1} {2}", SqlBuilderUtility.GetValueString(new SqlColumnNameDataType(column.ColumnName)),
				GetDataTypeString(column), column.AllowDBNull ? "NULL" : "NOT NULL");
		}

		/// <summary>
		/// A key as a table definition writes it.
		/// </summary>
		protected virtual string GetKeyDefinitionString(UniqueConstraint constraint)
		{
			SqlBuilderUtility utility = CreateSqlBuilderUtility();
			utility.AppendString(String.Format("CONSTRAINT {0} {1} ", constraint.ConstraintName,
				constraint.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE"));
			utility.BeginList();
			foreach (DataColumn column in constraint.Columns)
				utility.AddColumnToList(column.ColumnName);
			utility.EndList();
			return utility.GetSqlString();
		}

		#endregion
	}
}
