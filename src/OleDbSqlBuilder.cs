using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Handles creating SQL strings to open access databases.
	/// 
	/// Data Type		OLEDB Data Type
	/// Bool			Byte
	/// Binary			OLEObject
	/// Date			DateTime
	/// Float			Float
	/// Long			Int32
	/// Short			Int16
	/// Text(x)			String
	/// </summary>
	class OleDbSqlBuilder : SqlBuilder
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the OleDbSqlBuilder.
		/// </summary>
		public OleDbSqlBuilder() : base()
		{
		}

		#endregion

		#region Methods

		public override string BuildRenameTableSqlString(string tableName,
													     string renameTo)
		{
			// Both helper strings are built before Reset, because each helper resets and
			// overwrites the shared SqlBuilderUtility. Rename is done by copying to the new name
			// and then dropping the old table, in one statement string joined by ";".
			string copySql = BuildCopyTableSqlString(tableName, renameTo);
			string deleteSql = BuildDropTableSqlString(tableName);

			SqlBuilderUtility.Reset();

			SqlBuilderUtility.AppendString(copySql);
			SqlBuilderUtility.AppendString(";");
			SqlBuilderUtility.AppendString(deleteSql);

			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildAddConstraintSqlString(string tableName,
														   UniqueConstraint constraint)
		{
			SqlBuilderUtility.Reset();

			// A constraint with no columns produces whatever Reset leaves in the builder, and no
			// SQL statement.
			if (constraint.Columns.Length > 0)
			{
				// See if the constraint is a primary key.
				if (constraint.IsPrimaryKey)
				{
					// A primary key is added with ALTER TABLE. Any other unique constraint becomes
					// a unique index with the same name.
					SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY CLUSTERED", tableName, constraint.ConstraintName));
				}
				else
				{
					SqlBuilderUtility.AppendString(String.Format("CREATE UNIQUE INDEX {0} ON {1}", constraint.ConstraintName, tableName));
				}

				// Begin list.
				SqlBuilderUtility.BeginList();

				// Add the columns to the constraint to the SQL.
				for (int i = 0; i < constraint.Columns.Length; i++)
				{
					SqlBuilderUtility.AddColumnToList(constraint.Columns[i].ColumnName);
				}

				SqlBuilderUtility.EndList();
			}

			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildDropConstraintSqlString(string tableName,
														    string constraintName)
		{
			SqlBuilderUtility.Reset();

			SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", tableName, constraintName));

			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildModifyConstraintSqlString(string tableName,
															  UniqueConstraint constraint)
		{
			// The drop comes before the add because the add reuses the same constraint name. Both
			// strings are captured before Reset.
			string dropSql = BuildDropConstraintSqlString(tableName, constraint.ConstraintName);
			string addSql = BuildAddConstraintSqlString(tableName, constraint);

			SqlBuilderUtility.Reset();

			SqlBuilderUtility.AppendString(dropSql);
			SqlBuilderUtility.AppendString(";");
			SqlBuilderUtility.AppendString(addSql);
			
			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildAddColumnSqlString(string tableName,
													   DataColumn column,
													   string insertAfter)
		{
			// insertAfter is not used; the ADD statement places the column at the end of the
			// table.
			SqlBuilderUtility.Reset();

			// ALTER TABLE MyTable ADD MyColumn1 TEXT(20);
			SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} ADD {1}", tableName, GetColumnInfoString(column)));

			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildDropColumnSqlString(string tableName,
													    string columnName)
		{
			SqlBuilderUtility.Reset();

			// ALTER TABLE MyTable DROP MyColumn1;
			SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} DROP {1}", tableName, columnName));
				
			return SqlBuilderUtility.GetSqlString();
		}

		public override string BuildModifyColumnSqlString(string tableName,
														  DataColumn column)
		{
			SqlBuilderUtility.Reset();

			// ALTER TABLE MyTable ALTER COLUMN MyColumn1 TEXT(20);
			SqlBuilderUtility.AppendString(String.Format("ALTER TABLE {0} ALTER COLUMN {1}", tableName, GetColumnInfoString(column)));

			return SqlBuilderUtility.GetSqlString();
		}

		public override SqlBuilderUtility CreateSqlBuilderUtility()
		{
			return new OleDbSqlBuilderUtility();
		}

		protected override string GetDataTypeString(DataColumn column)
		{
			string dataType = "";

			// Matching is on the CLR type's short name. An unlisted type returns an empty
			// string.
			if (column.DataType.Name.Equals("Byte"))
			{
				dataType = "byte";
			}
			else if (column.DataType.Name.Equals("Boolean"))
			{
				dataType = "bit";
			}
			else if (column.DataType.Name.Equals("Decimal"))
			{
				dataType = "currency";
			}
			else if (column.DataType.Name.Equals("Byte[]"))
			{
				dataType = "OLEOBJECT";
			}
			else if (column.DataType.Name.Equals("DateTime"))
			{
				dataType = "datetime";
			}
			else if (column.DataType.Name.Equals("Double"))
			{
				dataType = "float";
			}
			else if (column.DataType.Name.Equals("Int16"))
			{
				dataType = "smallint";
			}
			else if (column.DataType.Name.Equals("Int32"))
			{
				dataType = "int";
			}
			else if (column.DataType.Name.Equals("String"))
			{
				// A string column with no MaxLength (-1) or one above Jet's text limit of 255,
				// such as a memo's 536870910, is written as memo. Any other length becomes
				// TEXT(n); for example, MaxLength 20 gives TEXT(20).
				if (column.MaxLength < 0 || column.MaxLength > 255)
				{
					dataType = "memo";
				}
				else
				{
					dataType = String.Format("TEXT({0})", column.MaxLength);
				}
			}

			return dataType;
		}

		#endregion

	}
}
