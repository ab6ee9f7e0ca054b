using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Defines a instance that asks if they want to fix a problem.
	/// </summary>
	public partial class FixProblemsPrompt : Form
	{
		#region Members

		/// <summary>
		/// The list of messages to display in the detail screen.
		/// </summary>
		protected List<String> m_messages;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the FixProblemsPrompt class.
		/// </summary>
		/// <param name="messages">The messages to display in the detail screen.</param>
		public FixProblemsPrompt(List<String> messages)
		{
			// The list is kept by reference, not copied, so caller changes made later appear in
			// the details view. Fix returns OK; no-fix and Escape return Cancel.
			m_messages = messages;

			InitializeComponent();
		}

		/// <summary>
		/// Disposes of the resources used in this instance.
		/// </summary>
		/// <param name="disposing">True to dispose of the managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Event Handlers

		private void detailsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			DisplayText displayText = new DisplayText(Strings.VERIFICATION_PROMPTTOFIX_TITLE, null,
													  Strings.VERIFICATION_PROMPTTOFIX_CLOSE, "", m_messages, true, true);
			displayText.ShowDialog();
			// ShowDialog does not dispose the form, so each click builds a new dialog and disposes
			// it here.
			displayText.Dispose();
		}

		#endregion
	}
}
