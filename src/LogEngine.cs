using System;
using System.IO;
using System.Diagnostics;
using System.Data;
using ADOX;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Provide logging capabilities to a rollback/reverse log file
    /// </summary>
    class LogEngine
    {
        /// <summary>
        /// This is the name of the log file currently being logged to.
        /// </summary>
        private string m_logFileName;
        /// <summary>
        /// This is the log file currently being logged to.
        /// </summary>
        private TextWriter m_logWriter;
        /// <summary>
        /// This is the log file being logged to as a trace
        /// </summary>
        private TraceListener m_traceListener;

        /// <summary>
        /// Returns the file name of the log file being written to.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return m_logFileName;
            }
        }

        /// <summary>
        /// Constructs a LogEngine object.
        /// </summary>
        public LogEngine()
        {
            m_logFileName = "";
            m_logWriter = null;
            m_traceListener = null;
        }

        #region Log Operations

        /// <summary>
        /// Starts the log to the specified file. Either deletes the file if it already
        /// exists, or creates a new file. Write operations to log will not be performed
        /// until StartLog is called.
        /// 
        /// If the log operation is already started, no action is taken.
        /// </summary>
        /// <param name="logFileName">The file name to log to</param>
        public virtual void StartLog(string logFileName)
        {
            // A second call while a log is open is ignored, so the first file keeps receiving
            // output until EndLog; the new file name is not recorded.
            if (m_logWriter == null)
            {
                try
                {
                    m_logFileName = logFileName;
                    // StreamWriter with no append flag truncates an existing file, so each
                    // StartLog begins an empty log.
                    m_logWriter = new StreamWriter(m_logFileName);
                    // Output reaches the file only through the global Trace listeners, so every
                    // Trace write anywhere in the process also lands in this log while it is open.
                    m_traceListener = new TextWriterTraceListener(m_logWriter);
                    Trace.Listeners.Add(m_traceListener);
                }
                catch (IOException)
                {
                    // If the file cannot be opened, the writer stays null and StartLog can be
                    // tried again. m_logFileName already holds the failed name, and any listener
                    // created before the failure is left unset.
                    m_logWriter = null;
                }
            }
        }

        /// <summary>
        /// Ends the log file and releases all resources for the file.
        /// If the log operation has not been started, no action is taken.
        /// </summary>
        public virtual void EndLog()
        {
            if (m_logWriter != null)
            {
                // The listener is removed before the writer is closed, so a Trace call made in
                // between cannot write to a closed stream.
                Trace.Listeners.Remove(m_traceListener);
                m_traceListener.Close();
                m_logWriter.Close();
                // Resetting the name marks the engine as not logging, so the next StartLog starts
                // a fresh file.
                m_logFileName = "";
                m_logWriter = null;
                m_traceListener = null;
            }
        }

        /// <summary>
        /// Saves the log file to disk, opening the file back up for writing if necessary.
        /// </summary>
        public virtual void SaveLog()
        {
            if (m_logWriter != null)
            {
                // Closing and reopening is what forces buffered text onto the disk. The listener
                // is taken out first so no Trace call reaches the closed writer in between.
                Trace.Listeners.Remove(m_traceListener);
                m_traceListener.Close();
                m_logWriter.Close();
                // The append flag is true here, unlike in StartLog, so text already saved is kept
                // and later lines follow it.
                m_logWriter = new StreamWriter(m_logFileName, true);
                m_traceListener = new TextWriterTraceListener(m_logWriter);
                Trace.Listeners.Add(m_traceListener);
            }
        }

        /// <summary>
        /// Increments the Trace indentation level.
        /// </summary>
        public virtual void Indent()
        {
            // Trace indentation is process-wide, so every Indent needs a matching Unindent or all
            // later log lines stay shifted.
            Trace.Indent();
        }

        /// <summary>
        /// Decrements the Trace indentation level.
        /// </summary>
        public virtual void Unindent()
        {
            Trace.Unindent();
        }

        /// <summary>
        /// Writes text to the log without message symbols
        /// </summary>
        /// <param name="text">The text to write to the log</param>
        public virtual void WriteRawText(string text)
        {
            // Before StartLog, or after EndLog, this text goes only to whatever other Trace
            // listeners are registered.
            Trace.Write(text);
        }

        /// <summary>
        /// Writes a line of text to the log without message symbols
        /// </summary>
        /// <param name="line">The text to write to the log</param>
        public virtual void WriteRawLine(string line)
        {
            Trace.WriteLine(line);
        }

        /// <summary>
        /// Write an exception to the log file.
        /// </summary>
        /// <param name="exception">The exception to write to the log file</param>
        public virtual void WriteException(Exception exception)
        {
            // Only the message and stack trace are written; inner exceptions are not logged.
            WriteRawLine(exception.Message);
            WriteRawLine(exception.StackTrace);
        }

        /// <summary>
        /// This describes the types of literal data operations that the
        /// LogEngine will write.
        /// </summary>
        /// <remarks>
        /// This is used as a parameter to WriteXXXOperation.
        /// </remarks>
        public enum LogDbDataOperation
        {
            Add,
            Delete,
            Modify
        };
        /// <summary>
        /// This describes the types of database operations that will be performed
        /// and logged.
        /// 
        /// Only one parameter is expected for remove and repair.
        /// Two parameters are expected for backup, restore and reverse.
        /// </summary>
        /// <remarks>
        /// This is used as a parameter to WriteDbOperation.
        /// </remarks>
        public enum LogDbOperation
        {
            Backup,		// The database is backed up to the saved version.
            Restore,	// The database is restored to the backup version.
            Reverse,	// The database is restored to the reversed version.
            Remove,		// The database is only restored to the saved version.
            Repair		// The database is repaired.
        };
        /// <summary>
        /// This describes the different types of data verification found in
        /// the database.
        /// </summary>
        /// <remarks>
        /// This should be used with the WriteXXXStatus method.
        /// </remarks>
        public enum LogDbDataStatus
        {
            /// <summary>
            /// Extra, Missing and Corrupted are handled by most Write...Status methods. Mapped is
            /// handled only for columns and keys, and Orphaned only for records.
            /// </summary>
            Extra,		// There are extra xxx in the database.
            Missing,	// There are missing xxx in the database.
            Mapped,		// There are miss-mapped xxx in the database.
            Corrupted,	// There are corrupt xxx in the database.
            Orphaned	// There are records which do not correspond in relations.
        };
        /// <summary>
        /// This describes the types of operations that were performed on
        /// the database essentially.  This simplifies the Log API interface
        /// making it simple both to call and to interpret.
        /// </summary>
        public enum LogSqlStatementType
        {
            Query,
            Update
        }

        #endregion

        #region Access Rights
        /// <summary>
        /// Writes access rights as they are now.
        /// </summary>
        /// <param name="dbSecurity">The DbSecurity object referenced</param>
        /// <param name="bGroupRights">Is this a group or user access right setting</param>
        /// <param name="ownerName">The group or user name</param>
        public virtual void WriteSecurityRights(DbSecurity dbSecurity, bool bGroupRights, string ownerName)
        {
            // Two Indent calls here are matched by the two Unindent calls at the end, so the
            // caller's indentation level is left unchanged.
            Indent();

            ADOX.RightsEnum rights;

            if (bGroupRights)
            {
                // Casting the stored rights to RightsEnum lets each flag be tested bit by bit
                // below.
                rights = (ADOX.RightsEnum)dbSecurity.GroupRights[ownerName];
                WriteRawLine(String.Format("{0}->Group[{1}]:", dbSecurity.TableName, ownerName));
            }
            else
            {
                rights = (ADOX.RightsEnum)dbSecurity.UserRights[ownerName];
                WriteRawLine(String.Format("{0}->User[{1}]:", dbSecurity.TableName, ownerName));
            }

            Indent();

            // Each flag is tested on its own, so a value with several bits set writes one line per
            // bit. For example, Read plus Update gives two lines.
            if ((rights & ADOX.RightsEnum.adRightCreate) != 0)
                WriteRawLine("adRightCreate");
            if ((rights & ADOX.RightsEnum.adRightDelete) != 0)
                WriteRawLine("adRightDelete");
            if ((rights & ADOX.RightsEnum.adRightDrop) != 0)
                WriteRawLine("adRightDrop");
            if ((rights & ADOX.RightsEnum.adRightExclusive) != 0)
                WriteRawLine("adRightExclusive");
            if ((rights & ADOX.RightsEnum.adRightExecute) != 0)
                WriteRawLine("adRightExecute");
            if ((rights & ADOX.RightsEnum.adRightFull) != 0)
                WriteRawLine("adRightFull");
            if ((rights & ADOX.RightsEnum.adRightInsert) != 0)
                WriteRawLine("adRightInsert");
            if ((rights & ADOX.RightsEnum.adRightMaximumAllowed) != 0)
                WriteRawLine("adRightMaximumAllowed");
            // adRightNone is zero, so it is tested for equality; a mask test against it could
            // never be true.
            if (rights == ADOX.RightsEnum.adRightNone)
                WriteRawLine("adRightNone");
            if ((rights & ADOX.RightsEnum.adRightRead) != 0)
                WriteRawLine("adRightRead");
            if ((rights & ADOX.RightsEnum.adRightReadDesign) != 0)
                WriteRawLine("adRightReadDesign");
            if ((rights & ADOX.RightsEnum.adRightReadPermissions) != 0)
                WriteRawLine("adRightReadPermissions");
            if ((rights & ADOX.RightsEnum.adRightReference) != 0)
                WriteRawLine("adRightReference");
            if ((rights & ADOX.RightsEnum.adRightUpdate) != 0)
                WriteRawLine("adRightUpdate");
            if ((rights & ADOX.RightsEnum.adRightWithGrant) != 0)
                WriteRawLine("adRightWithGrant");
            if ((rights & ADOX.RightsEnum.adRightWriteDesign) != 0)
                WriteRawLine("adRightWriteDesign");
            if ((rights & ADOX.RightsEnum.adRightWriteOwner) != 0)
                WriteRawLine("adRightWriteOwner");
            if ((rights & ADOX.RightsEnum.adRightWritePermissions) != 0)
                WriteRawLine("adRightWritePermissions");

            Unindent();
            Unindent();
        }
        /// <summary>
        /// Write a security status found to the file.  This should be used
        /// to log when a user or group is found to have missing or corrupted
        /// security.
        /// </summary>
        /// <param name="status">The security needs status</param>
        /// <param name="tableName">The table that has the problem</param>
        /// <param name="securityName">The security name that has the problem</param>
        /// <remarks>
        /// The status string writtent for the LogSecurityNeedsStatus parameter
        /// will only be written for Missing and Corrupted.
        /// Any other value will cause either no text to be written, or unexpected
        /// messages to be displayed.
        /// </remarks>
        public virtual void WriteSecurityStatus(LogEngine.LogDbDataStatus status, string tableName, string securityName)
        {
            // Any status not matched below leaves the label empty, and the line is still written
            // with only ": table->name".
            string statusString = "";

            switch (status)
            {
                case LogEngine.LogDbDataStatus.Corrupted:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_SECURITY_CORRUPTED;
                    break;
                case LogEngine.LogDbDataStatus.Missing:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_SECURITY_MISSING;
                    break;
            }

            // Output has the form "label: table->securityName".
            WriteRawLine(String.Format("{0}: {1}->{2}", statusString, tableName, securityName));
        }

        /// <summary>
        /// Write a security operation performed to the file.
        /// </summary>
        /// <param name="operation">The operation performed</param>
        /// <param name="tableName">The table that the operation was performed on</param>
        /// <param name="securityName">The security name of the operationi performed</param>
        /// <remarks>
        /// The operation string written for the LogSecurityOperation parameter
        /// will only be written for Add and Modify operations.  Any other
        /// opertations will cause either no text to be written, or unexpected
        /// messages to be displayed.
        /// </remarks>
        public virtual void WriteSecurityOperation(LogEngine.LogDbDataOperation operation, string tableName, string securityName)
        {
            // Delete, and any other value, falls through with an empty label, yet a line is still
            // written.
            string operationString = "";

            switch (operation)
            {
                case LogEngine.LogDbDataOperation.Add:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_SECURITY_ADD;
                    break;
                case LogEngine.LogDbDataOperation.Modify:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_SECURITY_MODIFY;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}->{2}", operationString, tableName, securityName));
        }
        #endregion

        #region Table Methods

        /// <summary>
        /// Write a table status found to the file.  This should be used
        /// to log when a table is found to have extra, missing, or
        /// corrupted tables.
        /// </summary>
        /// <param name="status">The table needs status</param>
        /// <param name="tableName">The table that has the problem</param>
        /// <remarks>
        /// The status string writtent for the LogTableNeedsStatus parameter
        /// will only be written for Extra, Missing, and Corrupted.
        /// Any other value will cause either no text to be written, or unexpected
        /// messages to be displayed.
        /// </remarks>
        public virtual void WriteTableStatus(LogEngine.LogDbDataStatus status, string tableName)
        {
            // Mapped and Orphaned match no case here, so the line is written with an empty label.
            string statusString = "";

            switch (status)
            {
                case LogEngine.LogDbDataStatus.Corrupted:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_TABLE_CORRUPTED;
                    break;
                case LogEngine.LogDbDataStatus.Extra:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_TABLE_EXTRA;
                    break;
                case LogEngine.LogDbDataStatus.Missing:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_TABLE_MISSING;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}", statusString, tableName));
        }

        /// <summary>
        /// Write a table operation performed to the file.
        /// </summary>
        /// <param name="operation">The operation performed</param>
        /// <param name="tableName">The table that the operation was performed on</param>
        /// <remarks>
        /// The operation string written for the LogTableOperation parameter
        /// will only be written for Add, Delete, and Modify operations.
        /// Any other opertations will cause either no text to be written,
        /// or unexpected messages to be displayed.
        /// </remarks>
        public virtual void WriteTableOperation(LogEngine.LogDbDataOperation operation, string tableName)
        {
            string operationString = "";

            switch (operation)
            {
                case LogEngine.LogDbDataOperation.Add:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_TABLE_ADD;
                    break;
                case LogEngine.LogDbDataOperation.Delete:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_TABLE_REMOVE;
                    break;
                case LogEngine.LogDbDataOperation.Modify:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_TABLE_MODIFY;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}", operationString, tableName));
        }
        #endregion

        #region Constraint Methods
        /// <summary>
        /// Write a constraint status found to the file.  This should be used
        /// to log when a constraint is found to have extra, missing, or
        /// corrupted keys.
        /// </summary>
        /// <param name="status">The constraint needs status</param>
        /// <param name="tableName">The table that problem was found in</param>
        /// <param name="constraintNames">The constraint names that have the problem</param>
        /// <remarks>
        /// The status string writtent for the LogConstraintNeedsStatus parameter
        /// will only be written for Extra, Missing, Mapped, and Corrupted.
        /// Any other value will cause either no text to be written, or unexpected
        /// messages to be displayed.
        /// </remarks>
        public virtual void WriteConstraintStatus(LogEngine.LogDbDataStatus status, string tableName, params string[] constraintNames)
        {
            string statusString = "";

            switch (status)
            {
                case LogEngine.LogDbDataStatus.Corrupted:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_KEY_CORRUPTED;
                    break;
                case LogEngine.LogDbDataStatus.Extra:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_KEY_EXTRA;
                    break;
                case LogEngine.LogDbDataStatus.Missing:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_KEY_MISSING;
                    break;
                case LogEngine.LogDbDataStatus.Mapped:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_KEY_MAPPED;
                    break;
            }

            // Mapped expects two names, the old and the new, written as old->new. Every other
            // status expects exactly one name. A call with the wrong count writes nothing at all.
            if (status == LogEngine.LogDbDataStatus.Mapped)
            {
                if (constraintNames.Length == 2)
                {
                    WriteRawLine(String.Format("{0}: {1}({2}->{3})", statusString,
                        tableName, constraintNames[0], constraintNames[1]));
                }
            }
            else
            {
                if (constraintNames.Length == 1)
                {
                    WriteRawLine(String.Format("{0}: {1}({2})", statusString,
                        tableName, constraintNames[0]));
                }
            }
        }

        /// <summary>
        /// Write a constraint operation performed to the file.
        /// </summary>
        /// <param name="operation">The operation performed</param>
        /// <param name="tableName">The table that the operation was performed on</param>
        /// <param name="constraintName">The constraint that the operation was performed on</param>
        /// <remarks>
        /// The operation string written for the LogConstraintOperation parameter
        /// will only be written for Add, Delete, and Modify operations.
        /// Any other opertations will cause either no text to be written,
        /// or unexpected messages to be displayed.
        /// </remarks>
        public virtual void WriteConstraintOperation(LogEngine.LogDbDataOperation operation, string tableName, string constraintName)
        {
            string operationString = "";

            switch (operation)
            {
                case LogEngine.LogDbDataOperation.Add:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_KEY_ADD;
                    break;
                case LogEngine.LogDbDataOperation.Delete:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_KEY_REMOVE;
                    break;
                case LogEngine.LogDbDataOperation.Modify:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_KEY_MODIFY;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}({2})", operationString,
                tableName, constraintName));
        }
        #endregion

        #region Column Methods
        /// <summary>
        /// Write a column status found to the file.  This should be used
        /// to log when a column is found to have extra, missing, mapped,
        /// or corrupted columns.
        /// </summary>
        /// <param name="status">The column needs status</param>
        /// <param name="tableName">The table that problem was found in</param>
        /// <param name="columnNames">The columns that have the problem</param>
        /// <remarks>
        /// The status string writtent for the LogColumnNeedsStatus parameter
        /// will only be written for Extra, Missing, Mapped, and Corrupted.
        /// Any other value will cause either no text to be written, or unexpected
        /// messages to be displayed.
        /// </remarks>
        public virtual void WriteColumnStatus(LogEngine.LogDbDataStatus status, string tableName, params string[] columnNames)
        {
            string statusString = "";

            switch (status)
            {
                case LogEngine.LogDbDataStatus.Corrupted:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_COLUMN_CORRUPTED;
                    break;
                case LogEngine.LogDbDataStatus.Extra:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_COLUMN_EXTRA;
                    break;
                case LogEngine.LogDbDataStatus.Missing:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_COLUMN_MISSING;
                    break;
                case LogEngine.LogDbDataStatus.Mapped:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_COLUMN_MAPPED;
                    break;
            }

            // Same rule as for constraints: two names for Mapped, one for any other status, and a
            // wrong count writes nothing.
            if (status == LogEngine.LogDbDataStatus.Mapped)
            {
                if (columnNames.Length == 2)
                {
                    WriteRawLine(String.Format("{0}: {1}({2}->{3})", statusString,
                        tableName, columnNames[0], columnNames[1]));
                }
            }
            else
            {
                if (columnNames.Length == 1)
                {
                    WriteRawLine(String.Format("{0}: {1}({2})", statusString,
                        tableName, columnNames[0]));
                }
            }
        }

        /// <summary>
        /// Write a column operation performed to the file.
        /// </summary>
        /// <param name="operation">The operation performed</param>
        /// <param name="tableName">The table that the operation was performed on</param>
        /// <param name="columnName">The column that the operation was performed on</param>
        /// <remarks>
        /// The operation string written for the LogColumnOperation parameter
        /// will only be written for Add, Delete, and Modify operations.
        /// Any other opertations will cause either no text to be written,
        /// or unexpected messages to be displayed.
        /// </remarks>
        public virtual void WriteColumnOperation(LogEngine.LogDbDataOperation operation, string tableName, string columnName)
        {
            string operationString = "";

            switch (operation)
            {
                case LogEngine.LogDbDataOperation.Add:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_COLUMN_ADD;
                    break;
                case LogEngine.LogDbDataOperation.Delete:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_COLUMN_REMOVE;
                    break;
                case LogEngine.LogDbDataOperation.Modify:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_COLUMN_MODIFY;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}({2})", operationString,
                tableName, columnName));
        }
        #endregion

        #region Row Methods

        /// <summary>
        /// Write a record status found to the file.  This should be used
        /// to log when a record is found to have extra, missing, or
        /// corrupted fields. This also is used when records are found
        /// to be orphans meaning they no longer map correctly,
        /// and it is unsafe to just delete them.
        /// </summary>
        /// <param name="status">The record needs status</param>
        /// <param name="values">The records that has the problem as a collection
        /// of values</param>
        /// <param name="tableName">The table that the problem was found in</param>
        /// <remarks>
        /// The status string writtent for the LogRecordNeedsStatus parameter
        /// will only be written for Extra, Missing, Orphaned and Corrupted.
        /// Any other value will cause either no text to be written,
        /// or unexpected messages to be displayed.
        /// </remarks>
        public virtual void WriteRecordStatus(LogEngine.LogDbDataStatus status, string tableName, object[] values)
        {
            string statusString = "";

            switch (status)
            {
                case LogEngine.LogDbDataStatus.Corrupted:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_RECORD_CORRUPTED;
                    break;
                case LogEngine.LogDbDataStatus.Extra:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_RECORD_EXTRA;
                    break;
                case LogEngine.LogDbDataStatus.Missing:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_RECORD_MISSING;
                    break;
                case LogEngine.LogDbDataStatus.Orphaned:
                    statusString = Simply.Conversion.Verification.Resources.Strings.LOGSTATUS_RECORD_ORPHANED;
                    break;
            }

            // The values are joined by GetValuesString, so the line reads like "label: Table(1,
            // abc)".
            WriteRawLine(String.Format("{0}: {1}({2})", statusString, tableName, GetValuesString(values)));
        }

        /// <summary>
        /// Write a record operation performed to the file.
        /// </summary>
        /// <param name="operation">The operation performed</param>
        /// <param name="values">The records that has the problem as a collection
        /// of values</param>
        /// <param name="tableName">The table that the operation was performed on</param>
        /// <remarks>
        /// The operation string written for the LogRecordOperation parameter
        /// will only be written for Add, Delete, and Modify operations.
        /// Any other opertations will cause either no text to be written,
        /// or unexpected messages to be displayed.
        /// </remarks>
        public virtual void WriteRecordOperation(LogEngine.LogDbDataOperation operation, string tableName, object[] values)
        {
            string operationString = "";

            switch (operation)
            {
                case LogEngine.LogDbDataOperation.Add:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_RECORD_ADD;
                    break;
                case LogEngine.LogDbDataOperation.Delete:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_RECORD_REMOVE;
                    break;
                case LogEngine.LogDbDataOperation.Modify:
                    operationString = Simply.Conversion.Verification.Resources.Strings.LOGOPERATION_RECORD_MODIFY;
                    break;
            }

            WriteRawLine(String.Format("{0}: {1}({2})", operationString, tableName, GetValuesString(values)));
        }
        #endregion

        #region Database Level Methods

        /// <summary>
        /// Write an SQL statement to the log file.
        /// </summary>
        /// <param name="sqlStatement">The SQL statement as a string</param>
        /// <param name="sqlType">The type of SQL statement</param>
        public virtual void WriteSqlStatement(LogEngine.LogSqlStatementType sqlType, string sqlStatement)
        {
            // The statement type is ignored; only the SQL text is written.
            WriteRawLine(sqlStatement);
        }

        /// <summary>
        /// Write a database operation performed to the file. This is
        /// specifically to log when the database is repaired, reversed,
        /// backed up, restored, or simply removed from disk.
        /// </summary>
        /// <param name="operation">The operation performed to the database as a whole</param>
        /// <param name="fileNames">Depending on the operation, either one or two file names</param>
        /// <remarks>
        /// Remove and Repair operations require one file name, while Backup, Restore
        /// and Reverse operations require two. Otherwise nothing is written.
        /// </remarks>
        public virtual void WriteDbOperation(LogEngine.LogDbOperation operation, params string[] fileNames)
        {
            // Each operation writes only when the expected number of file names is given: two for
            // Backup, Restore and Reverse, one for Remove and Repair. Any other count writes
            // nothing.
            switch (operation)
            {
                case LogEngine.LogDbOperation.Backup:
                    if (fileNames.Length == 2)
                        WriteRawLine(String.Format(Resources.Strings.LOGDBOPERATION_BACKUP, fileNames[0], fileNames[1]));
                    break;
                case LogEngine.LogDbOperation.Remove:
                    if (fileNames.Length == 1)
                        WriteRawLine(String.Format(Resources.Strings.LOGDBOPERATION_REMOVE, fileNames[0]));
                    break;
                case LogEngine.LogDbOperation.Restore:
                    if (fileNames.Length == 2)
                        WriteRawLine(String.Format(Resources.Strings.LOGDBOPERATION_RESTORE, fileNames[0], fileNames[1]));
                    break;
                case LogEngine.LogDbOperation.Reverse:
                    if (fileNames.Length == 2)
                        WriteRawLine(String.Format(Resources.Strings.LOGDBOPERATION_REVERSE, fileNames[0], fileNames[1]));
                    break;
                case LogEngine.LogDbOperation.Repair:
                    if (fileNames.Length == 1)
                        WriteRawLine(String.Format(Resources.Strings.LOGDBOPERATION_REPAIR, fileNames[0]));
                    break;
            }
        }

        /// <summary>
        /// Log an internal message to the Rollback log.
        /// </summary>
        /// <param name="msg">The message to write to the log.</param>
        public virtual void LogInternalMsg(string msg)
        {
            WriteRawLine(msg);
        }
        #endregion

        #region Logging Helper Methods
        /// <summary>
        /// Builds a single string by concatenating the strings for all object values
        /// seperated by a ", ".
        /// </summary>
        /// <param name="values">The object values to concatenate</param>
        /// <returns>The concatenated object values string</returns>
        protected virtual string GetValuesString(object[] values)
        {
            string valuesString = "";
            // Each value has ToString called on it, so a null element throws
            // NullReferenceException. A DBNull element prints as an empty string. For example, {5,
            // "x"} becomes "5, x".
            foreach (object value in values)
            {
                // Add a space seperator
                if (valuesString.Length > 0)
                    valuesString += ", ";

                // Force object to string conversion
                valuesString += value.ToString();
            }
            // Return the concatenated value
            return valuesString;
        }
        #endregion
    }
}
