/*
 * Holds the reference and company pair that one comparison works on, and makes the checker's
 * HasProblemsToFix follow HasDifferences. Initialize must supply both sides before Compare runs.
 * Subclasses supply Compare, HasDifferences and the fixer that CreateSchemaXmlFixer returns.
 */
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the checkers that compare the company (the destination) with the reference
	/// (the source), each loaded as a SimplySchemaXml.
	/// </summary>
	abstract class SimplySchemaXmlComparer : SimplyChecker
	{
		#region Members
		private SimplySchemaXml m_source;
		private SimplySchemaXml m_destination;
		#endregion

		#region Properties
		public bool IsInitialized
		{
			get { return m_source != null && m_destination != null; }
		}

		/// <summary>
		/// These four properties read through the fields without a check, so they throw
		/// NullReferenceException until both fields are set; IsInitialized tells the two states
		/// apart.
		/// </summary>
		public DataSet SrcSchema
		{
			get { return m_source.Schema; }
		}

		public DataSet DestSchema
		{
			get { return m_destination.Schema; }
		}

		public DataSet SrcXmlData
		{
			get { return m_source.XmlData; }
		}

		public DataSet DestXmlData
		{
			get { return m_destination.XmlData; }
		}

		public abstract bool HasDifferences { get; }

		public override bool HasProblemsToFix
		{
			get { return HasDifferences; }
		}
		#endregion

		#region Methods
		public virtual void Initialize(SimplySchemaXml source, SimplySchemaXml destination)
		{
			m_source = source;
			m_destination = destination;
		}

		public abstract void Compare();

		public abstract SimplySchemaXmlFixer CreateSchemaXmlFixer(DbEngine dbEngine);
		#endregion
	}
}
