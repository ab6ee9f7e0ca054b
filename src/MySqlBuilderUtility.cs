using System;
using System.Globalization;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Renders values, columns and functions as MySQL writes them.
    /// </summary>
    class MySqlBuilderUtility : SqlBuilderUtility
    {
        #region Helper Methods
        /// <summary>
        /// Renders a value as a MySQL literal. For example, null gives NULL, a column with no
        /// name gives Table.*, a column gives `Table`.`Column`, and O'Brien gives 'O''Brien'.
        /// </summary>
        protected override string GetObjectString(Object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            else if (value is SqlColumnNameDataType)
            {
                SqlColumnNameDataType val = (SqlColumnNameDataType)value;
                string strColumnRef = "";

                if (val.TableName != null)
                    strColumnRef += val.TableName + ".";
                if (val.ColumnName == null)
                    strColumnRef += "*";
                else
                    strColumnRef += "`" + val.ColumnName + "`";

                return strColumnRef;
            }
            else if (value is System.Data.DataColumn)
            {
                System.Data.DataColumn dtcolumn = (System.Data.DataColumn)value;
                return String.Format("{0}.`{1}`", dtcolumn.Table.TableName, dtcolumn.ColumnName);
            }
            else if (value is string)
            {
                string strObject = (string)value;
                return String.Format("'{0}'", strObject.Replace("\\", "\\\\").Replace("'", "''"));
            }
            else if (value is DateTime)
            {
                // The time of day is dropped, as for Jet.
                return String.Format("'{0:D4}-{1:D2}-{2:D2}'", ((DateTime)value).Year, ((DateTime)value).Month, ((DateTime)value).Day);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// MySQL counts characters with CHAR_LENGTH and makes strings with CAST.
        /// </summary>
        public override string GetFunctionString(SqlFunctionType function, string operand)
        {
            switch (function)
            {
                case SqlFunctionType.LENGTH:
                    return String.Format("CHAR_LENGTH({0})", operand);
                case SqlFunctionType.STR:
                    return String.Format("CAST({0} AS CHAR)", operand);
            }
            return base.GetFunctionString(function, operand);
        }
        #endregion
    }
}
