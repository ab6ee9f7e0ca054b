using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Compares the ID counters of tNxtPIds: a counter missing from the company is added, and
	/// one below the reference's is raised to it.
	/// </summary>
	class SimplyNxtPIdsComparer : SimplyTableDataComparer
	{
		public SimplyNxtPIdsComparer() : base()
		{
		}

		public override string CheckerName
		{
			get { return Simply.Conversion.Verification.Resources.Strings.VERIFICATION_NEXTPIDS; }
		}

		public override DbTable DatabaseTable
		{
			get { return new SimplyDbNxtPIds(); }
		}

		/// <summary>
		/// A counter at or above the reference's needs nothing.
		/// </summary>
		protected override bool AreRecordsSame(DataRow srcRow, DataRow destRow)
		{
			return Convert.ToInt64(destRow[SimplyDbNxtPIds.FIELD_NEXTID]) >=
				Convert.ToInt64(srcRow[SimplyDbNxtPIds.FIELD_NEXTID]);
		}
	}
}
