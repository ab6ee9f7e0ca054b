using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The data dictionary of a schema: the TABLEDATA description of each table, and the
	/// archived-year (historical) tables, whose names end in a two-digit year.
	/// </summary>
	class SimplyDataDictionary
	{
		#region Constants
		/// <summary>
		/// The bytes of a description that hold the table's name, padded with 0 or 32.
		/// </summary>
		public const int NAME_FIRST_BYTE = 4;
		public const int NAME_LAST_BYTE = 12;

		private static readonly Regex HISTORICAL_TABLE = new Regex(@"^(.*\D)(\d\d)$");
		#endregion

		#region Members
		private Dictionary<string, byte[]> m_tableDescs;
		#endregion

		#region Construction
		private SimplyDataDictionary()
		{
			m_tableDescs = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads the descriptions from the schema's DATADICT.
		/// </summary>
		public static SimplyDataDictionary CreateSimplyDataDictionary(SimplySchemaXml schemaXml)
		{
			SimplyDataDictionary dataDictionary = new SimplyDataDictionary();
			DataTable table = schemaXml.XmlData == null ? null : schemaXml.XmlData.Tables[SimplyDbDataDict.TABLE_NAME];
			if (table != null)
			{
				foreach (DataRow row in table.Rows)
				{
					dataDictionary.m_tableDescs[(string)row[SimplyDbDataDict.FIELD_TABLENAME]] =
						row[SimplyDbDataDict.FIELD_TABLEDATA] as byte[];
				}
			}
			return dataDictionary;
		}
		#endregion

		#region Methods
		public bool IsHistoricalTable(string tableName)
		{
			return tableName != null && HISTORICAL_TABLE.IsMatch(tableName);
		}

		/// <summary>
		/// Logs where two descriptions differ; a 0 against a 32 in the name bytes is no
		/// difference.
		/// </summary>
		public bool AreTableDescsEqual(byte[] tableDesc1, byte[] tableDesc2)
		{
			if (tableDesc1.Length != tableDesc2.Length)
			{
				LogManager.Instance.LogEngine.LogInternalMsg(String.Format("Table description sizes differ: {0}->{1}.",
					tableDesc1.Length, tableDesc2.Length));
				return false;
			}

			int differences = 0;
			for (int i = 0; i < tableDesc1.Length; i++)
			{
				bool isPadding = i >= NAME_FIRST_BYTE && i <= NAME_LAST_BYTE &&
					(tableDesc1[i] | tableDesc2[i]) == 32 && (tableDesc1[i] & tableDesc2[i]) == 0;
				if (tableDesc1[i] != tableDesc2[i] && !isPadding)
					differences++;
			}
			if (differences > 0)
				LogManager.Instance.LogEngine.LogInternalMsg(String.Format("Table descriptions differ in {0} byte(s).", differences));
			return differences == 0;
		}

		/// <summary>
		/// Shapes a reference made with one archived year for the company's count of years:
		/// the archived-year tables of years 01 to historicalYears, and none for 0.
		/// </summary>
		public void SetupHistoricalTables(SimplySchemaXml schemaXml, int historicalYears)
		{
			DataSet schema = schemaXml.Schema;
			List<DataTable> firstYearTables = new List<DataTable>();
			foreach (DataTable table in schema.Tables)
			{
				Match match = HISTORICAL_TABLE.Match(table.TableName);
				if (match.Success && match.Groups[2].Value == "01")
					firstYearTables.Add(table);
			}

			foreach (DataTable table in firstYearTables)
			{
				string baseName = HISTORICAL_TABLE.Match(table.TableName).Groups[1].Value;
				for (int year = 2; year <= historicalYears; year++)
				{
					DataTable yearTable = table.Clone();
					yearTable.TableName = String.Format("{0}{1:00}", baseName, year);
					if (!schema.Tables.Contains(yearTable.TableName))
						schema.Tables.Add(yearTable);
				}
				if (historicalYears < 1)
					schema.Tables.Remove(table);
			}
		}
		#endregion
	}
}
