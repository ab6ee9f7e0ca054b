using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Reads a company into the schema and data sets that the checkers compare, and reads and
	/// writes them as files.
	/// </summary>
	sealed class SchemaXmlEngine
	{
		#region Singleton
		private static SchemaXmlEngine m_instance = null;
		private static readonly Object m_lock = new Object();

		private SchemaXmlEngine()
		{
		}

		public static SchemaXmlEngine Instance
		{
			get
			{
				lock (m_lock)
				{
					if (m_instance == null)
						m_instance = new SchemaXmlEngine();
					return m_instance;
				}
			}
		}
		#endregion

		#region Generation
		/// <summary>
		/// Puts every table of the company in the set, with its columns and its primary and
		/// unique keys, and no rows.
		/// </summary>
		public void GenerateSchema(DbEngine dbEngine, DataSet dataSet)
		{
			List<string> tableList = dbEngine.GetTableList();
			if (tableList == null)
				throw new DataException("The company's tables cannot be read.");
			if (!dbEngine.OpenConnection())
				throw new DataException("The company cannot be opened.");

			try
			{
				foreach (string tableName in tableList)
				{
					DataTable table = new DataTable(tableName);
					dbEngine.GetDataAdapterForTable(tableName).FillSchema(table, SchemaType.Source);
					table.PrimaryKey = null;
					table.Constraints.Clear();
					foreach (DataColumn column in table.Columns)
					{
						column.AutoIncrement = false;
						column.ReadOnly = false;
					}

					foreach (DbTableConstraint key in dbEngine.GetTableConstraints(tableName))
					{
						if (!key.IsUnique)
							continue;
						DataColumn[] columns = new DataColumn[key.Columns.Count];
						for (int i = 0; i < columns.Length; i++)
							columns[i] = table.Columns[key.Columns[i]];
						table.Constraints.Add(new UniqueConstraint(key.Name, columns, key.IsPrimaryKey));
					}
					dataSet.Tables.Add(table);
				}
			}
			finally
			{
				dbEngine.CloseConnection();
			}
		}

		/// <summary>
		/// Puts in the set the data the checks compare: version, historical years, data
		/// dictionary, ID counters, table rights where the engine has any, and the layout of
		/// tVerLog.
		/// </summary>
		public void GenerateXml(DbEngine dbEngine, DataSet dataSet)
		{
			DbTable[] tables = new DbTable[] { new SimplyDbFileVer(), new SimplyDbCompOth(),
				new SimplyDbDataDict(), new SimplyDbNxtPIds() };
			foreach (DbTable table in tables)
			{
				if (!table.AddToDataSet(dbEngine, dataSet))
					throw new DataException(String.Format("{0} cannot be read.", table.TableName));
			}

			foreach (string tableName in dbEngine.GetTableList())
			{
				DbSecurity security = dbEngine.GetTableSecurity(tableName);
				if (security != null)
					security.AddToDataSet(dataSet);
			}

			dataSet.Tables.Add(new SimplyDbVerLog().TableSchema);
		}
		#endregion

		#region Files
		/// <summary>
		/// A file that cannot be read is logged and leaves the set as it was, so a missing
		/// reference is found by what the set lacks.
		/// </summary>
		public void ReadSchema(string fileName, DataSet dataSet)
		{
			try
			{
				dataSet.ReadXmlSchema(fileName);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
			}
		}

		public void ReadXml(string fileName, DataSet dataSet)
		{
			try
			{
				dataSet.ReadXml(fileName, XmlReadMode.IgnoreSchema);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
			}
		}

		public void WriteSchema(DataSet dataSet, string fileName)
		{
			dataSet.WriteXmlSchema(fileName);
		}

		public void WriteXml(DataSet dataSet, string fileName)
		{
			dataSet.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
		}
		#endregion
	}
}
