using System;
using System.Collections.Generic;
using System.Data;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Compares SimplySchemaXml database schemas.
    /// </summary>
    internal class SimplySchemaComparer : SimplySchemaXmlComparer
    {
        #region TableDifference Class

        /// <summary>
        /// Table difference info, holds all dependent changes.
        /// </summary>
        public class TableDifference
        {
            #region Data Members

            string          m_tableName;
            List<string>    m_columnsToRemove;
            List<string>    m_columnsToAdd;
            List<string>    m_columnsToModify;
            Dictionary<string, string>
                            m_columnsToRename;
            List<string>    m_keysToRemove;
            List<string>    m_keysToAdd;
            List<string>    m_keysToModify;

            #endregion

            #region Public Properties

            /// <summary>
            /// Table name.
            /// </summary>
            public string TableName
            {
                get { return m_tableName; }
            }

            /// <summary>
            /// Columns to remove from the table.
            /// </summary>
            public List<string> ColumnsToRemove
            {
                get { return m_columnsToRemove; }
            }

            /// <summary>
            /// Columns to add to the table.
            /// </summary>
            public List<string> ColumnsToAdd
            {
                get { return m_columnsToAdd; }
            }

            /// <summary>
            /// Columns to modify in the table.
            /// </summary>
            public List<string> ColumnsToModify
            {
                get { return m_columnsToModify; }
            }

            /// <summary>
            /// Columns to rename in the table.
            /// </summary>
            public Dictionary<string, string> ColumnsToRename
            {
                get { return m_columnsToRename; }
            }

            /// <summary>
            /// Keys to remove from the table.
            /// </summary>
            public List<string> KeysToRemove
            {
                get { return m_keysToRemove; }
            }

            /// <summary>
            /// Keys to add to the table.
            /// </summary>
            public List<string> KeysToAdd
            {
                get { return m_keysToAdd; }
            }

            /// <summary>
            /// Keys to modify in the table.
            /// </summary>
            public List<string> KeysToModify
            {
                get { return m_keysToModify; }
            }

            /// <summary>
            /// Returns <b>true</b> if we have found differences of any kind between two schemas.
            /// </summary>
            public bool HasDifferences
            {
                get
                {
                    // The seven counts are added together, so any single entry in any list is
                    // enough to count as a difference.
                    return (m_columnsToAdd.Count +
                        m_columnsToModify.Count +
                        m_columnsToRemove.Count +
                        m_columnsToRename.Count +
                        m_keysToAdd.Count +
                        m_keysToModify.Count +
                        m_keysToRemove.Count > 0);
                }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Class constructor.
            /// </summary>
            /// <param name="srcTable">Source table schema.</param>
            /// <param name="destTable">Destination table schema to be fixed.</param>
            public TableDifference(DataTable srcTable, DataTable destTable)
            {
                // The name comes from the source table; table names match because only tables
                // present in both schemas are paired.
                m_tableName         = srcTable.TableName;
                // Capacities are sized from the schema each list is drawn from: removals from the
                // destination, and additions, changes and renames from the source.
                m_columnsToRemove   = destTable.Columns.Count > 0
                    ? new List<string>(destTable.Columns.Count)
                    : new List<string>();
                m_columnsToAdd      = srcTable.Columns.Count > 0
                    ? new List<string>(srcTable.Columns.Count)
                    : new List<string>();
                m_columnsToModify   = srcTable.Columns.Count > 0
                    ? new List<string>(srcTable.Columns.Count)
                    : new List<string>();
                m_columnsToRename   = srcTable.Columns.Count > 0
                    ? new Dictionary<string, string>(srcTable.Columns.Count)
                    : new Dictionary<string, string>();
                m_keysToRemove      = destTable.Constraints.Count > 0
                    ? new List<string>(destTable.Constraints.Count)
                    : new List<string>();
                m_keysToAdd         = srcTable.Constraints.Count > 0
                    ? new List<string>(srcTable.Constraints.Count)
                    : new List<string>();
                m_keysToModify      = srcTable.Constraints.Count > 0
                    ? new List<string>(srcTable.Constraints.Count)
                    : new List<string>();
            }

            #endregion
        }

        #endregion

        #region Data Members

        List<string>    m_tablesToRemove;
        List<string>    m_tablesToAdd;
        List<string>    m_tablesToModify;
        Dictionary<string, TableDifference>
                        m_tableDifferences;
               
        #endregion


        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public SimplySchemaComparer()
        {}

        #endregion


        #region SimplySchemaXmlComparer Members

        public override string CheckerName
        {
            get { return Resources.Strings.VERIFICATION_SCHEMA; }
        }
        
        /// <summary>
        /// Returns a list of tables that need to get removed from destination.
        /// </summary>
        public List<string> TablesToRemove
        {
            get { return m_tablesToRemove; }
        }

        /// <summary>
        /// Returns a list of tables that need to get added to destination.
        /// </summary>
        public List<string> TablesToAdd
        {
            get { return m_tablesToAdd; }
        }

        /// <summary>
        /// Returns a list of tables that need to get modified in destination.
        /// </summary>
        public List<string> TablesToModify
        {
            get { return m_tablesToModify; }
        }

        /// <summary>
        /// Returns a dictionary of table difference information, maps table name to table difference.
        /// </summary>
        public Dictionary<string, TableDifference> TableDifferences
        {
            get { return m_tableDifferences; }
        }
        
        /// <summary>
        /// TablesToRemove is left out of the count, so extra tables alone never report differences.
        /// The check returns false before Initialize has run.
        /// </summary>
        public override bool HasDifferences
        {
            get 
            {
                if (!IsInitialized) return false;
                int numDiffs = TablesToAdd.Count + TablesToModify.Count + TableDifferences.Count;
                return (numDiffs > 0);
            }
        }

        public override bool IsValidForEngine(DbEngine dbEngine)
        {
            DbEngineDifferences diffs = DbEngineDifferences.CreateDifferences(dbEngine);
            return diffs.CanVerifySchema;
        }

        public override void Initialize(SimplySchemaXml source, SimplySchemaXml destination)
        {
            base.Initialize(source, destination);

            // The lists are rebuilt on every Initialize call, so results from an earlier
            // comparison never carry over.
            m_tablesToRemove        = DestSchema.Tables.Count > 0
                ? new List<string>(DestSchema.Tables.Count)
                : new List<string>();
            m_tablesToAdd           = SrcSchema.Tables.Count > 0
                ? new List<string>(SrcSchema.Tables.Count)
                : new List<string>();
            m_tablesToModify        = SrcSchema.Tables.Count > 0
                ? new List<string>(SrcSchema.Tables.Count)
                : new List<string>();
            m_tableDifferences      = SrcSchema.Tables.Count > 0
                ? new Dictionary<string, TableDifference>(SrcSchema.Tables.Count)
                : new Dictionary<string, TableDifference>();
        }

        public override void Compare()
        {
            if (!IsInitialized) return;

            // One progress step is taken per table in each of the two passes below.
            VerificationEngine.Instance.Progress.AddProgress(CheckerName,
                DestSchema.Tables.Count + SrcSchema.Tables.Count, false);

            // walk destination schema, check tables source schema contains
            foreach (DataTable destinationTable in DestSchema.Tables)
            {
                VerificationEngine.Instance.Progress.UpdateProgress(1);

                if (!SrcSchema.Tables.Contains(destinationTable.TableName))
                {
                    LogManager.Instance.LogEngine.WriteTableStatus(
                            LogEngine.LogDbDataStatus.Extra,
                            destinationTable.TableName);

                    TablesToRemove.Add(destinationTable.TableName);
                }
            }

            // walk source schema across the tables of destination schema
            foreach (DataTable sourceTable in SrcSchema.Tables)
            {
                VerificationEngine.Instance.Progress.UpdateProgress(1);

                if (DestSchema.Tables.Contains(sourceTable.TableName))
                {
                    DataTable destTable = DestSchema.Tables[sourceTable.TableName];
                    TableDifference diff = new TableDifference(sourceTable, destTable);

                    // columns
                    CheckColumns(sourceTable, destTable, diff);
                    // keys
                    CheckKeys(sourceTable, destTable, diff);
                    // column order
                    if ((diff.ColumnsToRename.Count > 0) ||
                        !CheckColumnOrder(sourceTable, destTable, diff))
                    {
                        LogManager.Instance.LogEngine.WriteTableStatus(
                            LogEngine.LogDbDataStatus.Corrupted, sourceTable.TableName);
                        TablesToModify.Add(sourceTable.TableName);
                    }

                    // A table can sit in TablesToModify only because of ordering, and still be
                    // missing from TableDifferences when no column or key differs.
                    if (diff.HasDifferences)
                    {
                        TableDifferences.Add(sourceTable.TableName, diff);
                    }
                }
                else
                {
                    LogManager.Instance.LogEngine.WriteTableStatus(
                            LogEngine.LogDbDataStatus.Missing, sourceTable.TableName);
                    TablesToAdd.Add(sourceTable.TableName);
                }
            }

            VerificationEngine.Instance.Progress.RemoveProgress();
        }

        public override SimplySchemaXmlFixer CreateSchemaXmlFixer(DbEngine dbEngine)
        {
            return new SimplySchemaFixer(dbEngine);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns <b>true</b> if columns in source schema match the ordering 
        /// of columns in destination schema.
        /// </summary>
        /// <param name="srcTable">Source table schema.</param>
        /// <param name="destTable">Destination table schema to be fixed.</param>
        /// <param name="tableDifference">Table difference information.</param>
        private bool CheckColumnOrder(DataTable srcTable, DataTable destTable,
            TableDifference tableDifference)
        {
            // first, check the column that we need to add...
            // this is the main purpose behind matching the column order
            // we need to ensure that the column would be added to appropriate spot
            if ((destTable.Columns.Count > 0) &&
                (tableDifference.ColumnsToAdd.Count > 0))
            {
                string colName = tableDifference.ColumnsToAdd[0];

                int position = srcTable.Columns.IndexOf(colName);
                int destPos = destTable.Columns.Count - 
                    tableDifference.ColumnsToRemove.Count;

                // column to add's '0' ordinal is different 
                // from destination column count ordinal
                if (position != destPos) return false;
            }

            List<string> srcMatchingColNames = BuildMatchingSrcColumnsList(
                srcTable, tableDifference);
            List<string> destMatchingColNames = BuildMatchingDestColumnsList(
                destTable, tableDifference);

            // confirm we have matching counts...
            // in theory we should, since we already checked missing columns
            if (srcMatchingColNames.Count != destMatchingColNames.Count)
            {
                // Both lists should hold the same names, in source order and destination order,
                // once additions, removals and renames are taken out; a count mismatch means the
                // earlier column analysis went wrong.
                throw new Exception("Something weird with matching columns.");
            }

            // finally, walk across columns looking for mismatches
            // if we find one, fixing is required
            for (int i=0; i<srcMatchingColNames.Count; ++i)
            {
                // The names are compared without regard to case.
                if (srcMatchingColNames[i].ToUpper().CompareTo(
                    destMatchingColNames[i].ToUpper()) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        private List<string> BuildMatchingSrcColumnsList(DataTable srcTable,
            TableDifference tableDifferences)
        {
            List<string> list = srcTable.Columns.Count > 0
                ? new List<string>(srcTable.Columns.Count)
                : new List<string>();

            foreach (DataColumn col in srcTable.Columns)
            {
                if (!tableDifferences.ColumnsToAdd.Contains(col.ColumnName))
                {
                    list.Add(col.ColumnName);
                }
            }

            return list;
        }

        private List<string> BuildMatchingDestColumnsList(DataTable destTable,
            TableDifference tableDifferences)
        {
            List<string> list = destTable.Columns.Count > 0
                ? new List<string>(destTable.Columns.Count)
                : new List<string>();

            foreach (DataColumn col in destTable.Columns)
            {
                if (!tableDifferences.ColumnsToRemove.Contains(col.ColumnName))
                {
                    if (tableDifferences.ColumnsToRename.ContainsKey(col.ColumnName))
                    {
                        // A renamed column is listed under its new source name so that it lines up
                        // with the source list.
                        list.Add(tableDifferences.ColumnsToRename[col.ColumnName]);
                    }
                    else
                    {
                        list.Add(col.ColumnName);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Check table columns.
        /// </summary>
        /// <param name="srcTable">Source table schema.</param>
        /// <param name="destTable">Destination table schema to be fixed.</param>
        /// <param name="tableDifference">Table difference information.</param>
        private void CheckColumns(DataTable srcTable, DataTable destTable,
            TableDifference tableDifference)
        {
            // check for columns to be removed
            foreach (DataColumn col in destTable.Columns)
            {
                if (!srcTable.Columns.Contains(col.ColumnName))
                {
                    LogManager.Instance.LogEngine.WriteColumnStatus(
                        LogEngine.LogDbDataStatus.Extra, destTable.TableName,
                        col.ColumnName);
                    tableDifference.ColumnsToRemove.Add(col.ColumnName);
                }
            }

            // check for columns to be added or modified
            foreach (DataColumn col in srcTable.Columns)
            {
                if (destTable.Columns.Contains(col.ColumnName))
                {
                    if (!AreSameColumns(col, destTable.Columns[col.ColumnName]))
                    {
                        LogManager.Instance.LogEngine.WriteColumnStatus(
                            LogEngine.LogDbDataStatus.Corrupted, srcTable.TableName,
                            col.ColumnName);
                        tableDifference.ColumnsToModify.Add(col.ColumnName);
                    }
                }
                else
                {
                    LogManager.Instance.LogEngine.WriteColumnStatus(
                        LogEngine.LogDbDataStatus.Missing, srcTable.TableName,
                        col.ColumnName);
                    tableDifference.ColumnsToAdd.Add(col.ColumnName);
                }
            }

            // check if column to be added to destination
            // is actually a renamed column
            if ((tableDifference.ColumnsToAdd.Count > 0) &&
                (tableDifference.ColumnsToRemove.Count > 0))
            {
                #region check for renamed columns

                // Candidate renames are keyed by a combined score, name difference plus position
                // difference, and lowest scores are taken first. The comparer never calls two
                // scores equal, so pairs with the same score are all kept, in the order found.
                SortedList<int, KeyValuePair<string, string>> diffs
                    = new SortedList<int, KeyValuePair<string, string>>(
                    tableDifference.ColumnsToAdd.Count *
                    tableDifference.ColumnsToRemove.Count,
                    Comparer<int>.Create((score1, score2) => score1 <= score2 ? -1 : 1));

                foreach (string colToAdd in tableDifference.ColumnsToAdd)
                {
                    foreach (string colToRemove in tableDifference.ColumnsToRemove)
                    {
                        if (AreSameColumns(srcTable.Columns[colToAdd],
                            destTable.Columns[colToRemove]))
                        {
                            int diffByName = PercentOfNamesDifferent(
                                colToAdd.ToUpper(), colToRemove.ToUpper());
                            // how far row is from where we expect this column to be; the first
                            // column divides by 1
                            int diffByPos = (100 * System.Math.Abs(
                                destTable.Columns.IndexOf(colToRemove) -
                                srcTable.Columns.IndexOf(colToAdd)) /
                                System.Math.Max(1, srcTable.Columns.IndexOf(colToAdd)));
                            diffs.Add(diffByName + diffByPos,
                                new KeyValuePair<string, string>(colToRemove, colToAdd));
                        }
                    }
                }

                // Pairs are taken from best score to worst, and each column is used at most once;
                // a pair whose column was already matched is skipped.
                foreach(KeyValuePair<string, string> colPair in diffs.Values)
                {
                    string colToRemove = colPair.Key, colToAdd = colPair.Value;

                    if (tableDifference.ColumnsToAdd.Contains(colToAdd) && 
                        tableDifference.ColumnsToRemove.Contains(colToRemove))
                    {
                        tableDifference.ColumnsToAdd.Remove(colToAdd);
                        tableDifference.ColumnsToRemove.Remove(colToRemove);
                        tableDifference.ColumnsToRename.Add(colToRemove, colToAdd);
                        LogManager.Instance.LogEngine.WriteColumnStatus(
                            LogEngine.LogDbDataStatus.Mapped, tableDifference.TableName,
                            colToRemove, colToAdd);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Check table keys.
        /// </summary>
        /// <param name="srcTable">Source table schema.</param>
        /// <param name="destTable">Destination table schema to be fixed.</param>
        /// <param name="tableDifference">Table difference information.</param>
        private void CheckKeys(DataTable srcTable, DataTable destTable,
            TableDifference tableDifference)
        {
            // check for keys to be removed
            foreach (Constraint constr in destTable.Constraints)
            {
                // Constraints carrying the "Duplicate" extended property are ignored on both
                // sides.
                if (!constr.ExtendedProperties.ContainsKey("Duplicate") &&
                    !srcTable.Constraints.Contains(constr.ConstraintName))
                {
                    LogManager.Instance.LogEngine.WriteConstraintStatus(
                        LogEngine.LogDbDataStatus.Extra, destTable.TableName,
                        constr.ConstraintName);
                    tableDifference.KeysToRemove.Add(constr.ConstraintName);
                }
            }

            // check for keys to be added or modified
            foreach (Constraint constr in srcTable.Constraints)
            {
                if (!constr.ExtendedProperties.ContainsKey("Duplicate"))
                {
                    if (destTable.Constraints.Contains(constr.ConstraintName))
                    {
                        if (!AreSameConstraints(constr,
                            destTable.Constraints[constr.ConstraintName]))
                        {
                            LogManager.Instance.LogEngine.WriteConstraintStatus(
                                LogEngine.LogDbDataStatus.Corrupted, srcTable.TableName,
                                constr.ConstraintName);
                            tableDifference.KeysToModify.Add(constr.ConstraintName);
                        }
                    }
                    else
                    {
                        LogManager.Instance.LogEngine.WriteConstraintStatus(
                            LogEngine.LogDbDataStatus.Missing, srcTable.TableName,
                            constr.ConstraintName);
                        tableDifference.KeysToAdd.Add(constr.ConstraintName);
                    }
                }
            }

            // check if key to be added to destination
            // is actually a renamed constraint
            if ((tableDifference.KeysToAdd.Count > 0) &&
                (tableDifference.KeysToRemove.Count > 0))
            {
                Queue<string> keysToRemoveFromAdd =
                    new Queue<string>(tableDifference.KeysToAdd.Count);
                Queue<string> keysToRemoveFromRemove =
                    new Queue<string>(tableDifference.KeysToRemove.Count);

                foreach (string keyToAdd in tableDifference.KeysToAdd)
                {
                    foreach (string keyToRemove in tableDifference.KeysToRemove)
                    {
                        // Each key to remove and each key to add is paired at most once; the
                        // remaining keys to remove are still removed.
                        if (!keysToRemoveFromRemove.Contains(keyToRemove) && 
                            AreSameConstraints(srcTable.Constraints[keyToAdd],
                            destTable.Constraints[keyToRemove]))
                        {
                            keysToRemoveFromAdd.Enqueue(keyToAdd);
                            keysToRemoveFromRemove.Enqueue(keyToRemove);
                            LogManager.Instance.LogEngine.WriteConstraintStatus(
                                LogEngine.LogDbDataStatus.Mapped, tableDifference.TableName,
                                keyToRemove, keyToAdd);
                            break;
                        }
                    }
                }

                foreach (string keyToAdd in keysToRemoveFromAdd)
                {
                    tableDifference.KeysToAdd.Remove(keyToAdd);
                }

                foreach (string keyToRemove in keysToRemoveFromRemove)
                {
                    tableDifference.KeysToRemove.Remove(keyToRemove);
                }
            }
        }

        /// <summary>
        /// Returns <b>true</b> if two data columns are of the same type.
        /// </summary>
        /// <param name="column1">First data column to compare with.</param>
        /// <param name="column2">Second data column to compare with.</param>
        private bool AreSameColumns(DataColumn column1, DataColumn column2)
        {
            // 20% alone of different names on the column may be NOT
            // a correct column to compare this column with!
            if (PercentOfNamesDifferent(column1.ColumnName.ToUpper(),
                column2.ColumnName.ToUpper()) > 20) return false;
            if (column1.AllowDBNull != column2.AllowDBNull) return false;
            if (column1.DataType != column2.DataType) return false;
            if (column1.MaxLength != column2.MaxLength) return false;
            return true;
        }

        /// <summary>
        /// Returns <b>true</b> if two constraints are similar.
        /// </summary>
        /// <param name="constraint1">First constraint to compare with.</param>
        /// <param name="constraint2">Second constraint to compare with.</param>
        private bool AreSameConstraints(
            Constraint constraint1, Constraint constraint2)
        {
            // we only check unique constraints for regular constraint
            // what we mean by constraint here is actually a key
            if (!(constraint1 is UniqueConstraint)) return true;

            // unique constraint cannot be a foreign key constraint
            if (!(constraint2 is UniqueConstraint)) return false;

            UniqueConstraint c1 = (UniqueConstraint)constraint1;
            UniqueConstraint c2 = (UniqueConstraint)constraint2;

            // check type
            if (c1.IsPrimaryKey != c2.IsPrimaryKey) return false;

            // check columns count
            if (c1.Columns.Length != c2.Columns.Length) return false;

            // Two unique constraints with no columns count as the same.
            if (c1.Columns.Length <= 0) return true;

            List<string> constr1ColNames = new List<string>();
            List<string> constr2ColNames = new List<string>();

            // build names list for checking
            for (int i = 0; i < c1.Columns.Length; i++)
            {
                constr1ColNames.Add(c1.Columns[i].ColumnName.ToUpper());
            }

            for (int i = 0; i < c2.Columns.Length; i++)
            {
                constr2ColNames.Add(c2.Columns[i].ColumnName.ToUpper());
            }

            // check columns
            foreach (string colName in constr1ColNames)
            {
                if (!constr2ColNames.Contains(colName)) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the number of nameswise differences. 
        /// Calculated recursively.
        /// </summary>
        /// <param name="name1">First name to compare.</param>
        /// <param name="name2">Second name to compare.</param>
        private int NumberOfNamesDifferences(string name1, string name2)
        {
            string longerName = (name1.Length > name2.Length ? name1 : name2);
            string shorterName = (longerName == name1 ? name2 : name1);

            int lenLonger = longerName.Length;
            int lenShorter = shorterName.Length;

            int result = 0;

            for (int i = 0; i < (lenShorter); i++)
            {
                if (shorterName[i] != longerName[i])
                {
                    /* the 'if' statement here handles the case where the last
                     * letter in the shorter array is different from the
                     * corresponding letter in the longer array.
                     * In this case there will not be a substring to compare.
                     */
                    if (i == lenShorter - 1)
                    {
                        result = 1;
                        break;
                    }
                    else
                    {
                        return System.Math.Min(
                            1 + NumberOfNamesDifferences(shorterName.Substring(i + 1),
                            longerName.Substring(i + 1)),
                            System.Math.Min(
                                NumberOfNamesDifferences(shorterName.Substring(i + 1),
                                longerName.Substring(i)),
                                (shorterName.Length == longerName.Length ? 0 : 1) +
                                NumberOfNamesDifferences(shorterName.Substring(i),
                                longerName.Substring(i + 1))
                                )
                            );
                    }
                }
            }

            result += (lenLonger - lenShorter);

            return result;
        }

        /// <summary>
        /// Returns how different two names are, as a percentage 
        /// of the length of the longer name.
        /// </summary>
        /// <param name="name1">First name to compare.</param>
        /// <param name="name2">Second name to compare.</param>
        private int PercentOfNamesDifferent(string name1, string name2)
        {
            // The divisor is the longer length. Two empty names divide by zero.
            // Example: "AMT" against "AMNT" is 1 edit over 4 letters, which is 25.
            int longerNameSize = System.Math.Max(name1.Length, name2.Length);

            return (100 * NumberOfNamesDifferences(name1, name2) / longerNameSize);
        }

        #endregion
    }
}
