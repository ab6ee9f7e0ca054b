using System;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Builds one condition of a WHERE clause: a function of an operand, a comparison of two
	/// operands, or two clauses joined by an operator.
	/// </summary>
	class SqlClauseBuilder
	{
		#region Members
		private SqlBuilderUtility m_sqlBuilderUtility;
		private string m_clauseString;
		#endregion

		#region Constructors
		public SqlClauseBuilder(SqlBuilderUtility sqlBuilderUtility)
		{
			m_sqlBuilderUtility = sqlBuilderUtility;
			m_clauseString = "";
		}
		#endregion

		#region Properties
		public string ClauseString
		{
			get { return m_clauseString; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// For example ISNULL of a column gives "column IS NULL".
		/// </summary>
		public string BuildSqlClauseString(SqlFunctionType function, Object operand)
		{
			m_clauseString = GetOperandString(function, operand);
			return m_clauseString;
		}

		/// <summary>
		/// For example LENGTH of sRef, GREATER, 15 gives "LENGTH(sRef) > 15".
		/// </summary>
		public string BuildSqlClauseString(SqlFunctionType leftFunction, Object leftOperand, SqlOperatorType sqlOperator,
			SqlFunctionType rightFunction, Object rightOperand)
		{
			m_clauseString = String.Format("{0} {1} {2}", GetOperandString(leftFunction, leftOperand),
				m_sqlBuilderUtility.GetOperatorString(sqlOperator), GetOperandString(rightFunction, rightOperand));
			return m_clauseString;
		}

		public string BuildSqlClauseString(SqlClauseBuilder leftClause, SqlOperatorType sqlOperator, SqlClauseBuilder rightClause)
		{
			m_clauseString = String.Format("({0}) {1} ({2})", leftClause.ClauseString,
				m_sqlBuilderUtility.GetOperatorString(sqlOperator), rightClause.ClauseString);
			return m_clauseString;
		}

		private string GetOperandString(SqlFunctionType function, Object operand)
		{
			return m_sqlBuilderUtility.GetFunctionString(function, m_sqlBuilderUtility.GetValueString(operand));
		}
		#endregion
	}
}
