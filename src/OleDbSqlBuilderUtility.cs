/*
 * Turns values into SQL literal text for the OleDb builder. Null, column references, strings and
 * dates get their own forms, and every other type is converted with the invariant culture.
 */
using System;
using System.Globalization;

namespace Simply.Conversion.Verification
{
	#region OleDbSqlBuilderUtility
	class OleDbSqlBuilderUtility : SqlBuilderUtility
	{
		#region Create/Init
		public OleDbSqlBuilderUtility()
		{
		}
		#endregion

		#region Helper Methods
		protected override string GetObjectString(Object value)
		{
			if (value == null)
			{
				return "NULL";
			}
			else if (value is SqlColumnNameDataType)
			{
				SqlColumnNameDataType val = (SqlColumnNameDataType)(value);
				string strColumnRef = "";

				// A table name prefixes the column without brackets, and a null column name
				// selects all columns. Table tA with no column gives tA.*, and column x gives
				// tA.[x].
				if (val.TableName != null)
				{
					strColumnRef += val.TableName + ".";
				}
				if (val.ColumnName == null)
				{
					strColumnRef += "*";
				}
				else
				{
					strColumnRef += "[" + val.ColumnName + "]";
				}

				return strColumnRef;
			}
			else if (value is System.Data.DataColumn)
			{
				System.Data.DataColumn dtcolumn = (System.Data.DataColumn)value;
				return String.Format("{0}.[{1}]", dtcolumn.Table.TableName, dtcolumn.ColumnName);
			}
			else if (value is string)
			{
				string strObject = (string)value;
				// Embedded double quotes are doubled inside the double-quoted literal, so the
				// value a"b becomes "a""b".
				return String.Format("\"{0}\"", strObject.Replace("\"", "\"\""));
			}
			else if (value is DateTime)
			{
				DateTime dtObject = (DateTime)value;
				// Written as #month/day/year# with no zero padding; the time of day is dropped.
				return String.Format("#{0}/{1}/{2}#", dtObject.Month, dtObject.Day, dtObject.Year);
			}
			// Other types are written in the invariant culture, so a fraction keeps its dot
			// whatever the current culture.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		#endregion
	}
	#endregion
}
