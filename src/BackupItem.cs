namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Backup item and restoration information for backup restoration
    /// in backup model. For internal use.
    /// </summary>
    internal class BackupItem
    {
        DbFiles m_originalFiles;
        DbFiles m_backupFiles;

        /// <summary>
        /// Original files for this backup item.
        /// </summary>
        public DbFiles OriginalFiles
        {
            get { return m_originalFiles; }
        }

        /// <summary>
        /// Backup files for this backup item.
        /// </summary>
        public DbFiles BackupFiles
        {
            get { return m_backupFiles; }
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="originalFiles">Original files for this backup item.</param>
        /// <param name="backupFiles">Backup files for this backup item.</param>
        public BackupItem(DbFiles originalFiles, DbFiles backupFiles)
        {
            m_originalFiles = originalFiles;
            m_backupFiles = backupFiles;
        }
    }
}
