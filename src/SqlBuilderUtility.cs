/*
 * Builds one SQL statement in a single StringBuilder and renders values, operators and functions
 * as text. Subclasses decide how a value is written by overriding GetObjectString. A statement
 * starts with Reset and grows by appends. BeginList, AddValueToList or AddColumnToList, and
 * EndList produce a parenthesised list separated by commas.
 */
using System;
using System.Text;

namespace Simply.Conversion.Verification
{
	#region SqlBuilderUtility
	/// <summary>
	/// Holds the SQL statement being built and renders values and functions in an engine's
	/// dialect.
	/// </summary>
	abstract class SqlBuilderUtility
	{
		#region Members
		private StringBuilder m_sqlString = new StringBuilder();
		private bool m_isListEmpty;
		#endregion

		#region Statement
		public void Reset()
		{
			// Setting Length to zero empties the builder but keeps its buffer; the list flag is
			// left alone because BeginList resets it.
			m_sqlString.Length = 0;
		}

		public void AppendString(string text)
		{
			m_sqlString.Append(text);
		}

		public void AppendObject(Object value)
		{
			AppendString(GetObjectString(value));
		}

		public void BeginList()
		{
			AppendString("(");
			// A single flag tracks the open list, so lists cannot nest. Example: BeginList,
			// AddColumnToList for a, AddValueToList 5, EndList appends "(A, B)", where A and B are
			// what GetObjectString makes of the column a and of 5.
			m_isListEmpty = true;
		}

		public void AddColumnToList(string columnName)
		{
			// Wrapping the name in SqlColumnNameDataType passes it to GetObjectString as a column
			// object rather than as a plain string value.
			AddValueToList(new SqlColumnNameDataType(columnName));
		}

		public void AddValueToList(Object value)
		{
			if (!m_isListEmpty)
				AppendString(", ");
			AppendObject(value);
			m_isListEmpty = false;
		}

		public void EndList()
		{
			AppendString(")");
		}

		public string GetSqlString()
		{
			return m_sqlString.ToString();
		}
		#endregion

		#region Helper Methods
		public string GetValueString(Object value)
		{
			return GetObjectString(value);
		}

		/// <summary>
		/// Renders a value, a column or a DataColumn as the engine's SQL writes it.
		/// </summary>
		protected abstract string GetObjectString(Object value);

		/// <summary>
		/// Wraps a function around an operand; LEN and STR are Jet's names.
		/// </summary>
		public virtual string GetFunctionString(SqlFunctionType function, string operand)
		{
			switch (function)
			{
				case SqlFunctionType.NOT:
					return String.Format("NOT ({0})", operand);
				case SqlFunctionType.ISNULL:
					return String.Format("{0} IS NULL", operand);
				case SqlFunctionType.STR:
					return String.Format("STR({0})", operand);
				case SqlFunctionType.COUNT:
					return String.Format("COUNT({0})", operand);
				case SqlFunctionType.LENGTH:
					return String.Format("LEN({0})", operand);
			}
			// Any function value with no case above returns the operand unchanged.
			return operand;
		}

		public virtual string GetOperatorString(SqlOperatorType sqlOperator)
		{
			switch (sqlOperator)
			{
				case SqlOperatorType.ADD: return "+";
				case SqlOperatorType.MINUS: return "-";
				case SqlOperatorType.MULTIPLY: return "*";
				case SqlOperatorType.DIVIDE: return "/";
				case SqlOperatorType.AND: return "AND";
				case SqlOperatorType.OR: return "OR";
				case SqlOperatorType.GREATER: return ">";
				case SqlOperatorType.GREATEREQUAL: return ">=";
				case SqlOperatorType.LESSER: return "<";
				case SqlOperatorType.LESSEREQUAL: return "<=";
			}
			// Any operator not listed above becomes "=".
			return "=";
		}
		#endregion
	}
	#endregion
}
