/*
 * Keeps a pair of DataSets for one database: a schema set and an XML data set. They are either
 * generated from a live DbEngine or read from a fileName.xsd and fileName.xml pair, and
 * SaveSchemaXml writes them back the same way. Both stay null until a Load overload runs, so the
 * Modify methods that touch the schema need a load first.
 */
namespace Simply.Conversion.Verification
{
    using System;
    using System.Data;
    using System.IO;
    using System.Windows.Forms;

    class SimplySchemaXml
    {
        private const string XMLSCHEMA_FILE = "general.xsd";

        private const string XML_EXTENSION = ".xml";
        private const string XSD_EXTENSION = ".xsd";
        
        private DataSet m_schema;
        private DataSet m_xmlData;

        public DataSet Schema
        {
            get { return m_schema; }
        }

        public DataSet XmlData
        {
            get { return m_xmlData; }
        }

        public SimplySchemaXml()
        {
            m_schema = null;
            m_xmlData = null;
        }

        public void LoadSchemaXml(DbEngine dbEngine)
        {
            m_schema = new DataSet();
            SchemaXmlEngine.Instance.GenerateSchema(dbEngine, m_schema);

            m_xmlData = new DataSet();
            SchemaXmlEngine.Instance.GenerateXml(dbEngine, m_xmlData);
        }

        public void LoadSchemaXml(string fileName)
        {
            m_schema = new DataSet();
            SchemaXmlEngine.Instance.ReadSchema(String.Format("{0}{1}", fileName, XSD_EXTENSION), m_schema);

            m_xmlData = new DataSet();
            // The data set first takes its structure from general.xsd in the application folder,
            // so the XML read next is typed by that schema.
            SchemaXmlEngine.Instance.ReadSchema(GetXmlSchemaFileName(), m_xmlData);
            SchemaXmlEngine.Instance.ReadXml(String.Format("{0}{1}", fileName, XML_EXTENSION), m_xmlData);
        }

        public void SaveSchemaXml(string fileName)
        {
            // Saving is skipped without notice until both sets are loaded.
            if (m_schema == null || m_xmlData == null)
                return;

            SchemaXmlEngine.Instance.WriteSchema(m_schema, String.Format("{0}{1}", fileName, XSD_EXTENSION));
            SchemaXmlEngine.Instance.WriteXml(m_xmlData, String.Format("{0}{1}", fileName, XML_EXTENSION));

            // general.xsd is written from the data set's schema only when the file does not exist
            // yet, so an existing file is never overwritten here.
            if (!File.Exists(GetXmlSchemaFileName()))
                SchemaXmlEngine.Instance.WriteSchema(m_xmlData, GetXmlSchemaFileName());
        }

        public virtual void ModifySchemaXmlForHistoricalData(int historicalYears)
        {
            SimplyDataDictionary dataDictionary = SimplyDataDictionary.CreateSimplyDataDictionary(this);
            dataDictionary.SetupHistoricalTables(this, historicalYears);
        }

        public virtual void ModifySchemaForRelationships(SimplyRelation relation)
        {
            relation.SetupRelationships(m_schema);
        }

        public virtual void ModifySchemaByAddingTable(DataTable dataTable)
        {
            // Clone copies the table's structure without its rows, so only the definition joins
            // the schema.
            m_schema.Tables.Add(dataTable.Clone());
        }

        protected string GetXmlSchemaFileName()
        {
            return String.Format("{0}\\{1}", Application.StartupPath, XMLSCHEMA_FILE);
        }
    }
}
