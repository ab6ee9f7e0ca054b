/*
 * Table definition for DATADICT; adding it to a dataset leaves one primary key on TABLENAME as its
 * only constraint.
 */
using System.Data;

namespace Simply.Conversion.Verification
{
	class SimplyDbDataDict : DbTable
	{
		public enum Fields { TableName, TableData };

		public const string TABLE_NAME = "DATADICT";
		public const string FIELD_TABLENAME = "TABLENAME";
		public const string FIELD_TABLEDATA = "TABLEDATA";

		public SimplyDbDataDict() : base(TABLE_NAME)
		{
		}

		public override bool AddToDataSet(DbEngine dbEngine, DataSet dataSet)
		{
			if (!base.AddToDataSet(dbEngine, dataSet))
				return false;

			DataTable table = dataSet.Tables[m_tableName];

			// Clearing first drops whatever constraints the base added.
			table.Constraints.Clear();

			table.Constraints.Add("Primary", table.Columns[FIELD_TABLENAME], true);

			return true;
		}
	}
}
