using System;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Helper object to get data from tCompOth.
	/// </summary>
	class SimplyDbCompOth : DbCustomTable
	{
		#region Constants

		/// <summary>
		/// Name of the table in the database.
		/// </summary>
		public const string TABLE_NAME = "tCompOth";

		/// <summary>
		/// Field in the table that represents the amount of historical data stored.
		/// </summary>
		public const string FIELD_HISTSTOR = "nActHistSt";

		#endregion

		#region Enumerations

		/// <summary>
		/// Fields defined in the table.
		/// </summary>
		public enum Fields
		{
			/// <summary>
			/// The base query selects only nActHistSt from tCompOth, so the loaded table has this
			/// single column. SimplyVersionInfo reads it from row 0 and treats the whole table as
			/// optional.
			/// </summary>
			HistStor
		}

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the SimplyDbCompOth class.
		/// </summary>
		public SimplyDbCompOth() : base(TABLE_NAME,
										String.Format("SELECT {0} FROM {1}", FIELD_HISTSTOR, TABLE_NAME))
		{
		}

		#endregion
	}
}
