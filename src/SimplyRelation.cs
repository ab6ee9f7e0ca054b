using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The program's known parent/child relations between tables.
	/// </summary>
	class SimplyRelation
	{
		#region Constants
		/// <summary>
		/// Stands for the two-digit year in the names of the archived-year tables.
		/// </summary>
		private const string YEAR = "##";

		/// <summary>
		/// Each relation: parent table, parent column, child table, child column.
		/// </summary>
		private static readonly string[,] RELATIONS = new string[,]
		{
			{ "tJourEnt", "lId", "tJEntAct", "lJEntId" },
			{ "tJEntLY", "lId", "tJEntLYA", "lJEntId" },
			{ "tJEH" + YEAR, "lId", "tJEAH" + YEAR, "lJEntId" }
		};
		#endregion

		#region Construction
		private SimplyRelation()
		{
		}

		public static SimplyRelation CreateSimplyRelation(SimplySchemaXml schemaXml)
		{
			return new SimplyRelation();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds each relation whose tables and columns are in the set, without constraints.
		/// </summary>
		public void SetupRelationships(DataSet dataSet)
		{
			for (int i = 0; i < RELATIONS.GetLength(0); i++)
			{
				bool isYearly = RELATIONS[i, 0].EndsWith(YEAR);
				for (int year = 1; year <= (isYearly ? 99 : 1); year++)
				{
					string yearText = year.ToString("00");
					AddRelation(dataSet, RELATIONS[i, 0].Replace(YEAR, yearText), RELATIONS[i, 1],
						RELATIONS[i, 2].Replace(YEAR, yearText), RELATIONS[i, 3]);
				}
			}
		}

		private void AddRelation(DataSet dataSet, string parentTable, string parentColumn, string childTable, string childColumn)
		{
			if (!dataSet.Tables.Contains(parentTable) || !dataSet.Tables.Contains(childTable))
				return;

			DataTable parent = dataSet.Tables[parentTable];
			DataTable child = dataSet.Tables[childTable];
			if (!parent.Columns.Contains(parentColumn) || !child.Columns.Contains(childColumn))
				return;

			dataSet.Relations.Add(String.Format("{0}_{1}", parent.TableName, child.TableName),
				parent.Columns[parentColumn], child.Columns[childColumn], false);
		}
		#endregion
	}
}
