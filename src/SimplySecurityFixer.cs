/*
 * Gives each table that the security checker collected the reference's rights through
 * DbEngine.SetTableSecurity, and logs one Modify entry per group and per user of every table that
 * was set.
 */
namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Gives each table that SimplySecurityChecker found the reference's rights.
	/// </summary>
	class SimplySecurityFixer : SimplySchemaXmlFixer
	{
		public SimplySecurityFixer(DbEngine dbEngine) : base(dbEngine)
		{
		}

		protected override bool Fix(SimplySchemaXmlComparer comparer)
		{
			bool result = true;
			foreach (DbSecurity security in ((SimplySecurityChecker)comparer).TablesWithBadSecurity)
			{
				bool isSet = DbEngine.SetTableSecurity(security);
				result &= isSet;
				// A failed table makes the result false but the loop goes on to the rest; that
				// table's rights are not logged.
				if (!isSet)
					continue;

				foreach (string groupName in security.GroupRights.Keys)
					LogManager.Instance.LogEngine.WriteSecurityOperation(LogEngine.LogDbDataOperation.Modify, security.TableName, groupName);
				foreach (string userName in security.UserRights.Keys)
					LogManager.Instance.LogEngine.WriteSecurityOperation(LogEngine.LogDbDataOperation.Modify, security.TableName, userName);
			}
			return result;
		}
	}
}
