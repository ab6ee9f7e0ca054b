using System.Collections.Generic;
using System.IO;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// A MySQL company: the NAME.SAI file and the NAME.SAJ data folder beside it.
    /// </summary>
    internal class MySqlFiles : DbFiles
    {
        public const string FOLDER_EXTENSION = ".SAJ";

        public MySqlFiles(string dbPath) : base(dbPath)
        {
        }

        /// <summary>
        /// Full path of the company's data folder, by which the connection manager knows it.
        /// </summary>
        public string FullFolderFilePath
        {
            get { return Path.ChangeExtension(Path.GetFullPath(DbPath), FOLDER_EXTENSION); }
        }

        public override List<string> FilePaths
        {
            get
            {
                List<string> paths = base.FilePaths;
                paths.Add(FullFolderFilePath);
                return paths;
            }
        }
    }
}
