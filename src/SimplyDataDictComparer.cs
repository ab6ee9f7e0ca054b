/*
 * Compares data dictionary rows from a source and a destination database, relying on the base
 * table comparer to decide which records to add or modify. Initialize must run before any
 * comparison, because it builds the dictionary helper from the source schema. Rows whose table
 * name is historical are not queued for adding. Rows named tJEntAct or tJEntLYA are not queued for
 * modifying. Two rows match when their TABLEDATA bytes are equal, with one tolerance in the name
 * bytes.
 */
using System;
using System.Data;

namespace Simply.Conversion.Verification
{
    internal class SimplyDataDictComparer : SimplyTableDataComparer
    {
        public SimplyDataDictComparer() : base()
        {
            m_dataDictionary = null;
        }

        #region Properties
        public override string CheckerName
        {
            get
            {
                return Simply.Conversion.Verification.Resources.Strings.VERIFICATION_DATADICT;
            }
        }

        public override DbTable DatabaseTable
        {
            get
            {
                // Each read returns a new SimplyDbDataDict instance.
                return new SimplyDbDataDict();
            }
        }

        private SimplyDataDictionary DataDictionary
        {
            get
            {
                return m_dataDictionary;
            }
            set
            {
                m_dataDictionary = value;
            }
        }
        #endregion
        #region Initializers
        public override void Initialize(SimplySchemaXml source, SimplySchemaXml destination)
        {
            base.Initialize(source, destination);

            // The dictionary is built from the source schema only. It stays null until this runs,
            // so the add and compare overrides need Initialize first.
            DataDictionary = SimplyDataDictionary.CreateSimplyDataDictionary(source);
        }
        #endregion

        #region Add
        protected override void AddRecordToAdd(Object[] keys)
        {
            // The first key is the table name; a value that is not a string becomes null.
            string keyValue = keys[0] as string;

            if (DataDictionary.IsHistoricalTable(keyValue))
            {
                LogManager.Instance.LogEngine.WriteRawLine("Not necessary to create historical table entries");
                return;
            }

            base.AddRecordToAdd(keys);
        }

        protected override void AddRecordToModify(object[] keys)
        {
            string keyValue = keys[0] as string;

            // Lowercasing makes the match case-insensitive, so "TJENTACT" is skipped as well.
            if ((keyValue.ToLower() == "tjentact") || (keyValue.ToLower() == "tjentlya"))
            {
                LogManager.Instance.LogEngine.WriteRawLine("Skiping tJEntAct or tJEntLYA tables");
                return;
            }

            base.AddRecordToModify(keys);
        }
        #endregion
        #region Comparison
        protected override bool AreRecordsSame(DataRow row1, DataRow row2)
        {
            LogManager.Instance.LogEngine.LogInternalMsg("checking " + (string)row1["TABLENAME"]);
            bool returnValue = AreBinariesSame(row1["TABLEDATA"], row2["TABLEDATA"]);
            // The descriptions are compared only when both TABLEDATA values are byte arrays; a
            // null or other value already made AreBinariesSame return false.
            if (row1["TABLEDATA"] is byte[] && row2["TABLEDATA"] is byte[])
                DataDictionary.AreTableDescsEqual((byte[])row1["TABLEDATA"], (byte[])row2["TABLEDATA"]);
            LogManager.Instance.LogEngine.LogInternalMsg("end checking " + (string)row1["TABLENAME"]);

            return returnValue;
        }

        private bool AreBinariesSame(Object objectA, Object objectB)
        {
            // DBNull or any other non-array value counts as a difference.
            if (!(objectA is Byte[]) ||
                !(objectB is Byte[]))
            {
                return false;
            }

            byte[] binaryA = (byte[])objectA;
            byte[] binaryB = (byte[])objectB;

            // Arrays of different lengths never match, so no byte-by-byte check is made.
            if (binaryA.Length != binaryB.Length)
            {
                LogManager.Instance.LogEngine.LogInternalMsg("datadict record length is different.");
                return false;
            }

            bool result = true;
            // The loop keeps going after a mismatch, so every differing byte is logged.
            for (int i = 0; i < binaryA.Length; ++i)
            {
                if (binaryA[i] != binaryB[i])
                {
                    LogManager.Instance.LogEngine.LogInternalMsg(string.Format("{0}th byte is different: {1}->{2}.", i.ToString(), binaryA[i].ToString(), binaryB[i].ToString()));
                    // allow for some exception ( 0 vs 32 for field name spaces greater than 9 )
                    if (i >= SimplyDataDictionary.NAME_FIRST_BYTE && i <= SimplyDataDictionary.NAME_LAST_BYTE)
                    {
                        if ((binaryA[i] == 32 && binaryB[i] == 0) ||
                            binaryA[i] == 0 && binaryB[i] == 32)
                        {
                            LogManager.Instance.LogEngine.LogInternalMsg("    0/32 difference allowed in name.");
                            continue;
                        }
                    }

                    // Any other difference fails the comparison, but the loop still runs to the
                    // last byte.
                    result = false;
                }
            }

            return result;
        }
        #endregion

        /*----------------------------------------------------------------
                                private data members
        ----------------------------------------------------------------*/
        private SimplyDataDictionary m_dataDictionary;
    }
}
