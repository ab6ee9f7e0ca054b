using System;
using System.Collections.Generic;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Applies to the company what SimplySchemaComparer found, through the engine's SqlBuilder:
	/// missing tables are created from the reference, columns and keys are added, changed and
	/// removed, and a table whose columns are renamed or out of order is rebuilt in the
	/// reference's column order. Extra tables are left, as the comparer only logs them.
	/// </summary>
	class SimplySchemaFixer : SimplySchemaXmlFixer
	{
		#region Constants
		/// <summary>
		/// Added to a table's name to name the table it is rebuilt in.
		/// </summary>
		private const string REBUILD_SUFFIX = "_ver";
		#endregion

		#region Construction
		public SimplySchemaFixer(DbEngine dbEngine) : base(dbEngine)
		{
		}
		#endregion

		#region Methods
		protected override bool Fix(SimplySchemaXmlComparer comparer)
		{
			SimplySchemaComparer schemaComparer = (SimplySchemaComparer)comparer;
			bool result = DbEngine.OpenConnection();
			try
			{
				foreach (string tableName in schemaComparer.TablesToAdd)
				{
					result &= DbEngine.CreateTable(schemaComparer.SrcSchema.Tables[tableName]);
					LogManager.Instance.LogEngine.WriteTableOperation(LogEngine.LogDbDataOperation.Add, tableName);
				}

				foreach (string tableName in schemaComparer.TablesToModify)
					result &= RebuildTable(schemaComparer, tableName);

				foreach (SimplySchemaComparer.TableDifference difference in schemaComparer.TableDifferences.Values)
				{
					if (!schemaComparer.TablesToModify.Contains(difference.TableName))
						result &= FixTable(schemaComparer.SrcSchema.Tables[difference.TableName], difference);
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				result = false;
			}
			finally
			{
				DbEngine.CloseConnection();
			}
			return result;
		}

		/// <summary>
		/// Removes, adds and changes the columns, then the keys, of a table in place.
		/// </summary>
		private bool FixTable(DataTable srcTable, SimplySchemaComparer.TableDifference difference)
		{
			SqlBuilder sqlBuilder = DbEngine.GetSqlBuilder();
			string tableName = difference.TableName;
			bool result = true;

			foreach (string keyName in difference.KeysToRemove)
			{
				result &= DbEngine.DropUniqueConstraint(tableName, keyName);
				LogManager.Instance.LogEngine.WriteConstraintOperation(LogEngine.LogDbDataOperation.Delete, tableName, keyName);
			}
			foreach (string columnName in difference.ColumnsToRemove)
			{
				result &= DbEngine.ExecuteCommand(sqlBuilder.BuildDropColumnSqlString(tableName, columnName));
				LogManager.Instance.LogEngine.WriteColumnOperation(LogEngine.LogDbDataOperation.Delete, tableName, columnName);
			}
			foreach (string columnName in difference.ColumnsToAdd)
			{
				int position = srcTable.Columns.IndexOf(columnName);
				string insertAfter = position > 0 ? srcTable.Columns[position - 1].ColumnName : "";
				result &= DbEngine.ExecuteCommand(sqlBuilder.BuildAddColumnSqlString(tableName, srcTable.Columns[columnName], insertAfter));
				LogManager.Instance.LogEngine.WriteColumnOperation(LogEngine.LogDbDataOperation.Add, tableName, columnName);
			}
			foreach (string columnName in difference.ColumnsToModify)
			{
				result &= DbEngine.ExecuteCommand(sqlBuilder.BuildModifyColumnSqlString(tableName, srcTable.Columns[columnName]));
				LogManager.Instance.LogEngine.WriteColumnOperation(LogEngine.LogDbDataOperation.Modify, tableName, columnName);
			}
			foreach (string keyName in difference.KeysToAdd)
			{
				result &= DbEngine.AddUniqueConstraint(tableName, (UniqueConstraint)srcTable.Constraints[keyName]);
				LogManager.Instance.LogEngine.WriteConstraintOperation(LogEngine.LogDbDataOperation.Add, tableName, keyName);
			}
			foreach (string keyName in difference.KeysToModify)
			{
				result &= DbEngine.ModifyUniqueConstraint(tableName, (UniqueConstraint)srcTable.Constraints[keyName]);
				LogManager.Instance.LogEngine.WriteConstraintOperation(LogEngine.LogDbDataOperation.Modify, tableName, keyName);
			}
			return result;
		}

		/// <summary>
		/// Creates the table anew from the reference, copies the rows of the columns it keeps
		/// (renamed ones under their new names), and puts it in the old table's place.
		/// </summary>
		private bool RebuildTable(SimplySchemaComparer comparer, string tableName)
		{
			SqlBuilder sqlBuilder = DbEngine.GetSqlBuilder();
			SimplySchemaComparer.TableDifference difference = null;
			comparer.TableDifferences.TryGetValue(tableName, out difference);

			DataTable rebuilt = comparer.SrcSchema.Tables[tableName].Clone();
			rebuilt.TableName = tableName + REBUILD_SUFFIX;

			List<string> srcColumns = new List<string>();
			List<string> destColumns = new List<string>();
			foreach (DataColumn column in comparer.DestSchema.Tables[tableName].Columns)
			{
				string newName = column.ColumnName;
				if (difference != null && difference.ColumnsToRename.ContainsKey(newName))
					newName = difference.ColumnsToRename[newName];
				if (rebuilt.Columns.Contains(newName))
				{
					srcColumns.Add(column.ColumnName);
					destColumns.Add(rebuilt.Columns[newName].ColumnName);
				}
			}

			bool result = DbEngine.ExecuteCommand(sqlBuilder.BuildCreateTableSqlString(rebuilt)) &&
				DbEngine.ExecuteCommand(sqlBuilder.BuildInsertSelectSqlString(rebuilt.TableName, destColumns.ToArray(),
					sqlBuilder.BuildSelectSqlString(tableName, srcColumns.ToArray()))) &&
				DbEngine.ExecuteCommand(sqlBuilder.BuildDropTableSqlString(tableName)) &&
				DbEngine.ExecuteCommand(sqlBuilder.BuildRenameTableSqlString(rebuilt.TableName, tableName));
			LogManager.Instance.LogEngine.WriteTableOperation(LogEngine.LogDbDataOperation.Modify, tableName);
			return result;
		}
		#endregion
	}
}
