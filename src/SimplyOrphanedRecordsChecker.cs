using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// This class handles the orphaned records for a specified engine.
	/// </summary>
	class SimplyOrphanedRecordsChecker : SimplyRecordsChecker
	{
		#region Protected Members
		/// <summary>
		/// Stores the orphaned records found so that they can be fixed later.
		/// </summary>
		private List<SimplyDataRowInvalidRecord> m_orphanedRecordList;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs a SimplyOrphanedRecordsChecker using the specified engine.
		/// </summary>
		/// <param name="dbEngine">The database engine to access</param>
		public SimplyOrphanedRecordsChecker(DbEngine dbEngine)
			: base(dbEngine)
		{
			m_orphanedRecordList = new List<SimplyDataRowInvalidRecord>();
		}
		#endregion
		#region Properties
		/// <summary>
		/// Return the name of this checker.
		/// </summary>
		public override string CheckerName
		{
			get
			{
                return Simply.Conversion.Verification.Resources.Strings.VERIFICATION_RECORDS_ORPHANED;
			}
		}

		/// <summary>
		/// Returns a list of all orphaned records found.
		/// </summary>
		public override List<SimplyInvalidRecord> RecordsToFixList
		{
			get
			{
				// A new list is built on each read, so callers cannot add to or remove from the
				// checker's internal list through this property.
				List<SimplyInvalidRecord> invalidRecordList =
					new List<SimplyInvalidRecord>();

				// Create a list of invalid records from the orphaned array.
				foreach (SimplyDataRowInvalidRecord invalidRecord in
					OrphanedRecordList)
				{
					invalidRecordList.Add(invalidRecord);
				}

				return invalidRecordList;
			}
		}

		/// <summary>
		/// Return if there are any orphaned records found to fix.
		/// </summary>
		public override bool HasRecordsToFix
		{
			get
			{
				return m_orphanedRecordList.Count > 0;
			}
		}

		/// <summary>
		/// Allow access to the protected OrphanedRecordList property
		/// for derived classes.
		/// </summary>
		protected List<SimplyDataRowInvalidRecord> OrphanedRecordList
		{
			get
			{
				return m_orphanedRecordList;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Determines if this checker can work with the database engine.
		/// </summary>
		/// <param name="dbEngine">The database engine to verify against</param>
		/// <returns>True if this checker can verify the engine, or false if it cannot</returns>
		public override bool IsValidForEngine(DbEngine dbEngine)
        {
            // Whether orphan checking applies depends on the engine's differences object; this
            // checker itself has no per-engine rules.
            return Simply.Conversion.Verification.DbEngineDifferences.CreateDifferences(dbEngine).CanVerifyOrphanedRecords;
        }

		/// <summary>
		/// Checks for all orphaned records in the dbEngine.
		/// </summary>
		public override void CheckRecords()
		{
			// Load the schema with mapped relationships to check if any of the mapped records are orphaned.
			SimplySchemaXml dataSchema = new SimplySchemaXml();
			// Relationships are added to the schema after loading, so the relations scanned below
			// come from SimplyRelation and not only from the raw schema.
			dataSchema.LoadSchemaXml(DbEngine);
			dataSchema.ModifySchemaForRelationships(SimplyRelation.CreateSimplyRelation(dataSchema));

			// Perform the check for orphaned records.
			CheckForOrphanedRecords(dataSchema.Schema);
		}

		/// <summary>
		/// Create a SimplyRecordsFixer appropriate for this checker.
		/// </summary>
		/// <returns>A SimplyRecordsFixer object</returns>
		public override SimplyRecordsFixer CreateRecordsFixer()
		{
			return new SimplyOrphanedRecordsFixer(DbEngine);
		}

		/// <summary>
		/// Check for all orphaned records using the parameterized dataSet.
		/// The method checks relationships between child tables and their
		/// parent tables, and makes sure that no orphanded records exist.
		/// </summary>
		/// <param name="dataSet">The schema to check for orphaned records</param>
		private void CheckForOrphanedRecords(DataSet dataSet)
		{
			// Add a progress item for each relation
			VerificationEngine.Instance.Progress.AddProgress(CheckerName,
				dataSet.Relations.Count, false);
			// Scan all of the relations in the schema
			foreach (DataRelation relation in dataSet.Relations)
			{
				// Progress moves forward once per relation, including relations that are skipped,
				// so the bar reaches its maximum exactly when the loop ends.
				VerificationEngine.Instance.Progress.UpdateProgress(1);
				// Ignore all self-relations
				if (relation.ParentTable != relation.ChildTable &&
					relation.ParentColumns.Length > 0)
				{
					{
						// The stack holds each relation visited on the way up the parent chain. It
						// is used to stop at cycles.
						Stack<System.Data.DataRelation> relationStack =
							new Stack<System.Data.DataRelation>();
						DataRelation parentRelation = relation;
						relationStack.Push(parentRelation);
						string parentTableSqlString = "";

						// Build the SQL left join where the child table can see the
						// first parent table or relation
						SqlBuilder sqlBuilder = DbEngine.GetSqlBuilder();
						// The query starts from the child table, and each loop pass below
						// left-joins the next ancestor. Child rows therefore stay in the result
						// even when a parent row is missing.
						sqlBuilder.BeginBuildJoinSubQueriesSqlString(
							relation.ChildTable.TableName);

						// Build the join SQL statements for the relation parent tables
						while (parentRelation != null)
						{
							// Insert the child table's relation
							sqlBuilder.InsertJoinSqlString(
								parentRelation.ChildTable.TableName,
								parentRelation.ParentTable.TableName,
								SqlBuilder.JoinTypes.JoinType_Left,
								parentRelation.ChildColumns,
								parentRelation.ParentColumns);

							// Get the next parent table relation
							parentRelation = GetParentRelation(dataSet, parentRelation);

							// Did we find a parent table relation?
							if (parentRelation != null)
							{
								// This is a circular relation
								if (relationStack.Contains(parentRelation))
								{
									// Skip the circular relation
									parentRelation = null;
								}
								else
								{
									// Save the relation for backtracking if
									// this is a circular relation
									relationStack.Push(parentRelation);
								}
							}
						}

						// Build the partial SQL statement
						parentTableSqlString = sqlBuilder.EndBuildJoinSubQueriesSqlString();

						// Build the where clause statement for the SQL query
						string whereClause = "";
						whereClause = sqlBuilder.BuildSelectSqlString(
							parentTableSqlString,
							relation.ChildTable.PrimaryKey);
						
						// Build the additional SQL where clause for the SQL query
						SqlClauseBuilder sqlClauseBuilder =
							sqlBuilder.CreateSqlClauseBuilder();
						// After a left join, a null parent key column marks a row with no matching
						// parent record. Only the first column of a composite key is tested. The
						// IS NULL test is placed on the direct parent of the child table, so a
						// child whose parent exists is not flagged for a missing higher ancestor.
						sqlClauseBuilder.BuildSqlClauseString(
							SqlFunctionType.ISNULL,
							relation.ParentColumns[0]);

						whereClause = sqlBuilder.InsertWhereClause(sqlClauseBuilder);

						CheckRecordsFromSqlStatement(
							relation.ChildTable.TableName, whereClause);
					}
				}
			}
			VerificationEngine.Instance.Progress.RemoveProgress();
		}

		/// <summary>
		/// Returns the parent relation, or null, for a child relation in
		/// the parameterized dataSet.
		/// </summary>
		/// <param name="dataSet">The DataSet to search through</param>
		/// <param name="childRelation">The relation that the child table
		/// references</param>
		/// <returns>The first relation whose child table is the parent table
		/// of childRelation, or null if there is none</returns>
		private DataRelation GetParentRelation(DataSet dataSet, DataRelation childRelation)
		{
			foreach (DataRelation relation in dataSet.Relations)
			{
				if (relation.ChildTable == childRelation.ParentTable)
					return relation;
			}
			return null;
		}

		/// <summary>
		/// Check records from a specified table name with the DbEngine given
		/// the SQL statement as the SQL where clause that was built earlier.
		/// </summary>
		/// <param name="tableName">The table name to check orphaned records in</param>
		/// <param name="sqlStatement">The SQL where clause for the table to finally check</param>
		private void CheckRecordsFromSqlStatement(string tableName, string sqlStatement)
		{
			DataSet dataSet = new DataSet();
			DbTable dbTable = new DbCustomTable(tableName, sqlStatement);

			// If the table cannot be loaded, nothing is reported and no records are listed for
			// this relation.
			if (!dbTable.AddToDataSet(DbEngine, dataSet))
				return;

			DataTable dataTable = dataSet.Tables[tableName];
			// Check how many invalid records were found to report to the log file
			foreach (DataRow row in dataTable.Rows)
			{
				LogManager.Instance.LogEngine.WriteRecordStatus(
					LogEngine.LogDbDataStatus.Orphaned, row.Table.TableName,
					GetRecordRowFields(row));
				// The DataRow is kept together with its DataTable and DataSet, and the fixer later
				// deletes through that same DataSet.
				OrphanedRecordList.Add(new SimplyDataRowInvalidRecord(
					row, SimplyInvalidRecord.SimplyRecordOperation.Remove));
			}
		}
		#endregion

		#region Protected Classes
		/// <summary>
		/// Describes an object to handle invalid records and their associated
		/// operations to fix the orphaned records. It consists of the DataRow of the
		/// record in DataSet, and the operation to fix the record in the database.
		/// </summary>
		protected class SimplyDataRowInvalidRecord : SimplyInvalidRecord
		{
			/// <summary>
			/// Specifies the dataRow for the record in an orphaned record.
			/// </summary>
			private DataRow m_dataRow;

			/// <summary>
			/// Constructs an orphaned SimplyInvalidRecord object referencing the
			/// specified record from the DataSet and with a Remove operation attribute.
			/// </summary>
			/// <param name="row">The DataRow record that is orphaned</param>
			/// <param name="operation">The necessary operation to remove the record</param>
			public SimplyDataRowInvalidRecord(DataRow row, SimplyRecordOperation operation)
				: base(row.Table.TableName, operation)
			{
				m_dataRow = row;
			}

			/// <summary>
			/// Gets or sets the record referenced.
			/// </summary>
			public DataRow DataRow
			{
				get
				{
					return m_dataRow;
				}
				set
				{
					m_dataRow = value;
				}
			}
		}
		#endregion

		#region Private Classes
		#region Fixer Classes
		/// <summary>
		/// This class handles the orphaned records for a specified engine.
		/// </summary>
		protected class SimplyOrphanedRecordsFixer : SimplyRecordsFixer
		{
			#region Constructor
			/// <summary>
			/// Constructs a SimplyOrphanedRecordsFixer using the specified engine.
			/// </summary>
			/// <param name="dbEngine">The database engine to access</param>
			public SimplyOrphanedRecordsFixer(DbEngine dbEngine)
				: base(dbEngine)
			{
			}
			#endregion

			#region Methods
			/// <summary>
			/// Fix the records referenced by the checker.
			/// </summary>
			/// <param name="checker">The checker that has referenced the
			/// needed fixes for the database</param>
			/// <returns>True if the invalid items were fixed, or False otherwise</returns>
			public override bool FixInvalidRecords(SimplyRecordsChecker checker)
			{
				// The "as" cast gives null for a checker of another type, and FixOrphanedRecords
				// would then throw when it reads the list.
				checker.HasFixedProblems = FixOrphanedRecords(checker as
					SimplyOrphanedRecordsChecker);
				return checker.HasFixedProblems;
			}

			/// <summary>
			/// Fix all of the orphaned records.
			/// </summary>
			/// <param name="checker">The checker class</param>
			/// <returns>True, or false when an exception was logged</returns>
			private bool FixOrphanedRecords(SimplyOrphanedRecordsChecker checker)
			{
				bool result = true;
				List<SimplyDataRowInvalidRecord> invalidRecordList =
					checker.OrphanedRecordList;

				// The list holds distinct DataTables only, so each table's rows are deleted and
				// saved in one batch and progress moves once per table.
				List<DataTable> tableList = GetTablesFromRecordList(
					invalidRecordList);
				VerificationEngine.Instance.Progress.AddProgress(checker.CheckerName,
					tableList.Count, false);

				// A failure opening the connection is logged, and the finally block still closes
				// it.
				try
				{
                    DbEngine.OpenConnection();

                    foreach (DataTable dataTable in tableList)
					{
						VerificationEngine.Instance.Progress.UpdateProgress(1);
						// Create an update statement and query SQL statement
						List<DataRow> dataRowList = GetRowsForTableFromRecordList(
							dataTable, invalidRecordList);

						// Try to do the update for the dataTable statements
						if (dataRowList != null)
						{
							// Each table has its own try, so a failed update is logged and the
							// remaining tables are still processed.
							try
							{
								// Build a SELECT SQL statement on the table's primary key
								// for the DataAdapter to work with.
								string sqlStatement = DbEngine.GetSqlBuilder().
									BuildSelectSqlString(dataTable.TableName,
									dataTable.PrimaryKey);

								// Get the DataAdapter associated to the dataTable
								DbDataAdapter dataAdapter = DbEngine.GetDataAdapterForTable(
									dataTable.TableName, sqlStatement);

								// Delete all of the relevant rows
								foreach (DataRow row in dataRowList)
								{
									// Log that this record was deleted.
									LogManager.Instance.LogEngine.WriteRecordOperation(
										LogEngine.LogDbDataOperation.Delete, row.Table.TableName,
										GetRecordRowFields(row));

									// Delete each row that is to be removed.
									row.Delete();
								}

								// Collect the pending changes of the DataSet
								DataSet changesDataSet = dataTable.DataSet.GetChanges();

								// Write the changes to the database.
								dataAdapter.Update(changesDataSet);

								// Ensure is up to date with any modified schema values.
								dataTable.DataSet.AcceptChanges();
							}
							catch (Exception e)
							{
								LogManager.Instance.LogEngine.WriteException(e);
								result = false;
							}
						}
					}
				}
				catch (Exception e)
				{
					LogManager.Instance.LogEngine.WriteException(e);
					result = false;
                }
				finally
				{
                    DbEngine.CloseConnection();
				}
				VerificationEngine.Instance.Progress.RemoveProgress();
				// False is returned when any exception was logged, so HasFixedProblems shows
				// partial failures.
				return result;
			}

			/// <summary>
			/// Retrieves a list of all the DataTables that are referenced by the
			/// DataRows in the invalidRecordList.
			/// </summary>
			/// <param name="recordList">The list of invalid records with DataRow
			/// references</param>
			/// <returns>A list of all the invalid records</returns>
			private List<DataTable> GetTablesFromRecordList(
				List<SimplyDataRowInvalidRecord> recordList)
			{
				List<DataTable> tableList = new List<DataTable>();

				// Check if an invalidRecord's DataTable for orphaned
				// record rows is already in the list.
				foreach (SimplyDataRowInvalidRecord invalidRecord in recordList)
				{
					// Tables are compared by reference, so two DataTables with the same name from
					// different DataSets count as separate entries.
					if (tableList.Contains(invalidRecord.DataRow.Table) == false)
						tableList.Add(invalidRecord.DataRow.Table);
				}

				return tableList;
			}

			/// <summary>
			/// Retrieves a list of all the DataRows that are specified by the
			/// DataTable object.
			/// </summary>
			/// <param name="table">The DataTable object to scan for</param>
			/// <param name="recordList">The list of invalid records with
			/// DataRow references</param>
			/// <returns>A list of all of the DataRows that refer to the
			/// table in the recordList</returns>
			private List<DataRow> GetRowsForTableFromRecordList(DataTable table,
				List<SimplyDataRowInvalidRecord> recordList)
			{
				// Null, not an empty list, is returned when the table holds no rows, and the
				// caller skips that table.
				List<DataRow> rows = null;

				// Verify that the dataTable actually has any rows at all?
				if (table.Rows.Count > 0)
				{
					rows = new List<DataRow>(table.Rows.Count);

					// Check if an invalidRecord's DataTable for orphaned
					// record rows is already in the list.
					foreach (SimplyDataRowInvalidRecord invalidRecord in recordList)
					{
						if (invalidRecord.DataRow.Table == table)
							rows.Add(invalidRecord.DataRow);
					}
				}

				// Return if there are any rows for the table.
				return rows;
			}
			#endregion
		}
		#endregion
		#endregion
	}
}
