using System;
using System.Data;


namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Handles version information for a database for conversion purposes.
	/// </summary>
	class SimplyVersionInfo
	{
		#region Enumerations

		/// <summary>
		/// Constant country IDs which are used by the simply DBs.
		/// </summary>
		public enum Countries
		{
			Country_EnglishCanada = 1,
			Country_US = 2,
			Country_FrenchCanada = 3,
			Country_International = 7
		}

		#endregion

		#region Members

		/// <summary>
		/// Short representing the version of the instance.
		/// </summary>
		private short m_version;

		/// <summary>
		/// Short representing the country ID of the instance.
		/// </summary>
		private short m_country;

		/// <summary>
		/// The amount of historical DBs stored in the database.
		/// </summary>
		private short m_histStored;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the SimplyVersionInfo class.
		/// </summary>
		public SimplyVersionInfo()
		{
			m_version = 0;
			m_country = 0;
			m_histStored = 0;
		}

		#endregion


		public short Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}

		public short MajorVersion
		{
			get
			{
				// Rounds down to a multiple of 10 and adds 1. For example, 2034 gives 2031 and
				// 2030 also gives 2031. Integer division truncates toward zero.
				return (short)(((Version/10) * 10) + 1);
			}
		}

		public Countries Country
		{
			get
			{
				// The cast is unchecked, so undefined IDs pass through unchanged. French Canada is
				// folded only on read: m_country keeps 3, and UpdateToDataSet writes 3 back.
				Countries country = (Countries)m_country;

				// The French Canadian database is treated as the English Canadian version.
				if (country == Countries.Country_FrenchCanada)
				{
					country = Countries.Country_EnglishCanada;
				}

				return country;
			}
			set
			{
				m_country = (short)value;
			}
		}

		public short HistoricalYearsStored
		{
			get
			{
				// Bah: In version less than the _100 we know that they will only store 
				// up to 1 year of historical data. So we'll just set the value manually.
				if (m_version <= 9000)
				{
					return 1;
				}

				return m_histStored;
			}
			set
			{
				m_histStored = value;
			}
		}

		/// <summary>
		/// Updates the DataSet's tFileVer table with the version information from this instance.
		/// </summary>
		/// <param name="dataSet">The DataSet to update.</param>
		/// <returns>True if update is successful; false otherwise.</returns>
		public bool UpdateToDataSet(DataSet dataSet)
		{
			try
			{
				DataRow row;
				DataTable fileVerTable = dataSet.Tables["tFileVer"];

				// Get the info and store it in the DataSet.
				row = fileVerTable.Rows[0];
				// Only the first row is written. An empty table or a missing column is logged and
				// returns false. Only the in-memory DataSet changes.
				row["nVers"] = m_version;
				row["nDataType"] = m_country;
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Initializes this instance with the version information from the provided DataSet.
		/// </summary>
		/// <param name="dataSet">The DataSet to extract the information from.</param>
		/// <returns>True if extraction is successful; false otherwise.</returns>
		public bool SetVersion(DataSet dataSet)
		{
			// Attempt to extract the required DataTable from the DataSet.
			DataTable fileVerTable;
			DataRow fileVerRow;
			try
			{
				fileVerTable = dataSet.Tables["tFileVer"];
				fileVerRow = fileVerTable.Rows[0];
				// These are unboxing casts, so the columns must be exactly Int16. Any other type,
				// or an empty table, is logged and returns false.
				m_version = (short)fileVerRow["nVers"];
				m_country = (short)fileVerRow["nDataType"];
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}

			// Attempt to extract the optional DataTable, tCompOth from the DataSet.
			try
			{
				// tCompOth is optional. If it is absent, m_histStored keeps its previous value. If
				// it is present but unreadable, the value resets to 0 and true is still returned.
				if (dataSet.Tables.Contains(SimplyDbCompOth.TABLE_NAME))
				{
					DataTable compOthTable = dataSet.Tables[SimplyDbCompOth.TABLE_NAME];
					DataRow compOthRow = compOthTable.Rows[0];
					m_histStored = (short)compOthRow[SimplyDbCompOth.FIELD_HISTSTOR];
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				m_histStored = 0;
			}

			return true;
		}

		/// <summary>
		/// Initializes this instance with the version information from the DbEngine.
		/// </summary>
		/// <param name="dbEngine">The DbEngine containing tFileVer and tCompOth.</param>
		/// <returns>True if the version's were set; false otherwise.</returns>
		public bool SetVersion(DbEngine dbEngine)
		{
			// Get data from tFileVer.
			DataSet dataSet = new DataSet();
			try
			{
				// Both tables go into one new DataSet. If either load throws, nothing is read and
				// the current values stay as they are.
				new SimplyDbFileVer().AddToDataSet(dbEngine, dataSet);
				new SimplyDbCompOth().AddToDataSet(dbEngine, dataSet);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}

			return SetVersion(dataSet);
		}
	}
}
