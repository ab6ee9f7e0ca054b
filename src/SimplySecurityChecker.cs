/*
 * Checks table security by comparing, for every table in the destination schema, the DBRIGHTS
 * entries in the source XML data against those in the destination XML data. Initialize must run
 * before Compare; it creates the result list, and HasDifferences stays false until then. Each
 * table whose destination lacks or changes source rights yields a DbSecurity holding the source
 * values for just those names, and these are kept for the fixer that CreateSchemaXmlFixer
 * supplies.
 */
namespace Simply.Conversion.Verification
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Security.Cryptography;

    class SimplySecurityChecker : SimplySchemaXmlComparer
    {
        private List<DbSecurity> m_tableWithBadSecurity;

        public override string CheckerName
        {
            get
            {
                return Resources.Strings.VERIFICATION_SECURITY;
            }
        }

        public List<DbSecurity> TablesWithBadSecurity
        {
            get { return m_tableWithBadSecurity; }
        }

        public override bool HasDifferences
        {
            // IsInitialized is checked first because the list is null until Initialize runs.
            get { return IsInitialized && TablesWithBadSecurity.Count > 0; }
        }

        public SimplySecurityChecker()
            : base()
        {
        }

        public override bool IsValidForEngine(DbEngine dbEngine)
        {
            return DbEngineDifferences.CreateDifferences(dbEngine).CanVerifySecurity;
        }

        public override void Initialize(SimplySchemaXml source, SimplySchemaXml destination)
        {
            base.Initialize(source, destination);

            // Sizes the list by the destination table count when there are tables; a zero count
            // gets a default list.
            m_tableWithBadSecurity = (DestSchema.Tables.Count > 0) ?
                new List<DbSecurity>(DestSchema.Tables.Count) : new List<DbSecurity>();
        }

        public override void Compare()
        {
            if (!IsInitialized)
                return;

            // The progress bar gets one step per destination table, advanced at the top of each
            // loop pass and removed when the loop ends.
            VerificationEngine.Instance.Progress.AddProgress(CheckerName, DestSchema.Tables.Count, false);

            foreach (DataTable destTable in DestSchema.Tables)
            {
                VerificationEngine.Instance.Progress.UpdateProgress(1);

                // Both objects take the destination table's name, so CompareSecurity's name check
                // always passes in this loop.
                DbSecurity srcTableSecurity = new DbSecurity(destTable.TableName);
                DbSecurity destTableSecurity = new DbSecurity(destTable.TableName);

                // A table is skipped rather than reported when either side has no DBRIGHTS table
                // or its rows fail to load; the destination is not read if the source fails.
                if (srcTableSecurity.GetFromDataSet(SrcXmlData) &&
                    destTableSecurity.GetFromDataSet(DestXmlData))
                {
                    DbSecurity results = CompareSecurity(srcTableSecurity, destTableSecurity);
                    if (results != null)
                    {
                        // 'results' will have only invalid user/group rights
                        if (results.GroupRights.Count > 0 || results.UserRights.Count > 0)
                            TablesWithBadSecurity.Add(results);
                    }
                }
            }

            VerificationEngine.Instance.Progress.RemoveProgress();
        }

        public override SimplySchemaXmlFixer CreateSchemaXmlFixer(DbEngine dbEngine)
        {
            return new SimplySecurityFixer(dbEngine);
        }

        /// <summary>
        /// Left is the expected side. The result carries the left value for every group and
        /// every user whose rights differ or which the right lacks. Names found only on the
        /// right are not reported.
        /// </summary>
        private DbSecurity CompareSecurity(DbSecurity leftSecurity, DbSecurity rightSecurity)
        {
            DbSecurity results = new DbSecurity(leftSecurity.TableName);

            // Mismatched table names return null rather than an empty result.
            if (leftSecurity.TableName.CompareTo(rightSecurity.TableName) != 0)
                return null;

            // Example: left group A has 3 and right has 1, so a Corrupted status and both sides'
            // rights are logged and results gets A=3; if right has no A, a Missing status is
            // logged and results still gets A=3.
            foreach (string leftGroupName in leftSecurity.GroupRights.Keys)
            {
                if (rightSecurity.GroupRights.ContainsKey(leftGroupName))
                {
                    if (leftSecurity.GroupRights[leftGroupName] != rightSecurity.GroupRights[leftGroupName])
                    {
                        LogManager.Instance.LogEngine.WriteSecurityStatus(LogEngine.LogDbDataStatus.Corrupted,
                            leftSecurity.TableName, leftGroupName);
                        LogManager.Instance.LogEngine.WriteSecurityRights(leftSecurity, true, leftGroupName);
                        LogManager.Instance.LogEngine.WriteSecurityRights(rightSecurity, true, leftGroupName);

                        results.AddGroupPermission(leftGroupName, leftSecurity.GroupRights[leftGroupName]);
                    }
                }
                else
                {
                    LogManager.Instance.LogEngine.WriteSecurityStatus(LogEngine.LogDbDataStatus.Missing,
                        leftSecurity.TableName, leftGroupName);
                        results.AddGroupPermission(leftGroupName, leftSecurity.GroupRights[leftGroupName]);
                }
            }

            // Users follow the same rules as groups, with false passed to WriteSecurityRights to
            // mark user rights.
            foreach (string leftUserName in leftSecurity.UserRights.Keys)
            {
                if (rightSecurity.UserRights.ContainsKey(leftUserName))
                {
                    if (leftSecurity.UserRights[leftUserName] != rightSecurity.UserRights[leftUserName])
                    {
                        LogManager.Instance.LogEngine.WriteSecurityStatus(LogEngine.LogDbDataStatus.Corrupted,
                            leftSecurity.TableName, leftUserName);
                        LogManager.Instance.LogEngine.WriteSecurityRights(leftSecurity, false, leftUserName);
                        LogManager.Instance.LogEngine.WriteSecurityRights(rightSecurity, false, leftUserName);

                        results.AddUserPermission(leftUserName, leftSecurity.UserRights[leftUserName]);
                    }
                }
                else
                {
                    LogManager.Instance.LogEngine.WriteSecurityStatus(LogEngine.LogDbDataStatus.Missing,
                        leftSecurity.TableName, leftUserName);
                    results.AddUserPermission(leftUserName, leftSecurity.UserRights[leftUserName]);
                }
            }

            // An empty result means both sides agree on every name the left holds.
            return results;
        }
    }
}
