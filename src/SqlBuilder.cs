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
}
