using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// tVerLog, which holds a row for each day a verification fixed the company.
	/// </summary>
	class SimplyDbVerLog : DbTable
	{
		public const string TABLE_NAME = "tVerLog";
		public const string FIELD_LASTRAN = "dtLastRan";

		public SimplyDbVerLog() : base(TABLE_NAME)
		{
		}

		/// <summary>
		/// The layout of the table, built anew on every call.
		/// </summary>
		public DataTable TableSchema
		{
			get
			{
				DataTable result = new DataTable(TABLE_NAME);
				result.Columns.Add(FIELD_LASTRAN, typeof(DateTime));
				return result;
			}
		}
	}
}
