/*
 * Describes which verification checks each database engine supports. The base class allows every
 * check, and CreateDifferences picks a subclass from the engine's type. The OleDb variant keeps
 * all the defaults, while the MySQL variant turns off the schema, security, null primary key and
 * invalid double checks.
 */
namespace Simply.Conversion.Verification
{
	#region DbEngineDifferences
	abstract class DbEngineDifferences
	{
		public DbEngineDifferences()
		{
		}

		#region Methods
		public virtual bool CanVerifySchema
		{
			get { return true; }
		}
		public virtual bool CanVerifyDataTables
		{
			get { return true; }
		}
		public virtual bool CanVerifySecurity
		{
			get { return true; }
		}
		public virtual bool CanVerifyNullRecords
		{
			get { return true; }
		}
		public virtual bool CanVerifyDuplicatedRecords
		{
			get { return true; }
		}

		public virtual bool CanVerifyNullPrimaryKeys
		{
			get { return true; }
		}
		public virtual bool CanVerifyInvalidDoubles
		{
			get { return true; }
		}
		public virtual bool CanVerifyOrphanedRecords
		{
			get { return true; }
		}
		#endregion

		#region Implementation
		public static DbEngineDifferences CreateDifferences(DbEngine dbEngine)
		{
			// Any engine that is not a MySqlDbEngine, including a null reference, gets the OleDb
			// rules, with every check allowed.
			if (dbEngine is MySqlDbEngine)
				return new MySqlDifferences();
			else
				return new OleDbDifferences();
		}

		#endregion
	}
	#endregion
	#region OleDbDifferences
	class OleDbDifferences : DbEngineDifferences
	{
		public OleDbDifferences()
		{
		}
	}
	#endregion
	#region MySqlDifferences
	/// <summary>
	/// Data table, null record, duplicated record and orphaned record checks stay allowed here.
	/// </summary>
	class MySqlDifferences : DbEngineDifferences
	{
		public MySqlDifferences()
		{
		}
		public override bool CanVerifySchema
		{
			get { return false; }
		}
		public override bool CanVerifySecurity
		{
			get { return false; }
		}
		public override bool CanVerifyNullPrimaryKeys
		{
			get { return false; }
		}
		public override bool CanVerifyInvalidDoubles
		{
			get { return false; }
		}
	}
	#endregion
}
