using System;
using System.Windows.Forms;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Handles the form for the verification.
	/// </summary>
	public partial class DbVerifier : Form
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the DbVerifier class.
		/// </summary>
		public DbVerifier(Form ownerWindow,
						  string dbFilePath)
		{
			InitializeComponent();

			SetOwnerWindow(ownerWindow);

			filePathTextBox.Text = String.Copy(dbFilePath);

			// Called directly because an empty path leaves the text unchanged and raises no
			// TextChanged, so the check buttons would not be updated.
			CheckFilePaths();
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

		private void BrowseFilePathButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();

			// Set the filter for the dialog.
			openDialog.Filter = Strings.OPEN_FILTER;

			// Open the dialog, putting the result in the original text box if the user
			// has chosen a file.
			if (openDialog.ShowDialog() == DialogResult.OK)
			{
				this.filePathTextBox.Text = String.Copy(openDialog.FileName);
			}

			openDialog.Dispose();
		}

		private void BasicCheckButton_Click(object sender, EventArgs e)
		{
			string dbPath = filePathTextBox.Text;

			// Polish the form.
			Enabled = false;
			// The form is disabled and hidden while the verification shows its own progress and
			// message windows. It is restored only after RunVerification returns.
			Visible = false;

			// Basic verification.
			Program.RunVerification(true,
									false,
									dbPath,
									"",
									null,
									true,
                                    false);

			Enabled = true;
			Visible = true;
		}

		private void AdvanceCheckButton_Click(object sender, EventArgs e)
		{
			// The password is empty and promptForPassword is true. In RunVerification this flag
			// only changes the logged "Password Provided" line.
			string dbPath = filePathTextBox.Text;

			// Polish the form.
			Enabled = false;
			Visible = false;

			// Advanced verification.
			Program.RunVerification(true,
									true,
									dbPath,
									"",
									null,
									true,
                                    false);

			Enabled = true;
			Visible = true;
		}

		private void GenerateSchemaButton_Click(object sender, EventArgs e)
		{
			string dbPath = filePathTextBox.Text;
			DbEngine dbEngine = DbManager.Instance.GetDbEngine(dbPath, false);

			if (SimplySchemaXmlManager.Instance.GenerateSchemaXml(dbEngine))
			{
				MessageBox.Show("Schema successfully generated!",
								"Internal Message");
			}
			else
			{
				MessageBox.Show("Error generating schema. Make sure the database has exactly 1 year of historical data.",
								"Internal Message");
			}
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void FilePathTextBox_TextChanged(object sender, EventArgs e)
		{
			CheckFilePaths();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets the provided form to be the owner window form.
		/// </summary>
		/// <param name="ownerWindow">The form to become the owner form.</param>
		protected void SetOwnerWindow(Form ownerWindow)
		{
			if (ownerWindow != null)
			{
				Owner = ownerWindow;
			}
		}

		/// <summary>
		/// Checks to see if any of the file paths are valid and then performs the approprirate action.
		/// </summary>
		protected void CheckFilePaths()
		{
			// A path of only spaces counts as empty. The trim applies only to this test; the
			// buttons pass on the untrimmed text.
			bool hasDatabaseFilePath = (filePathTextBox.Text.Trim().Length > 0);

			advanceCheckButton.Enabled = hasDatabaseFilePath;
			basicCheckButton.Enabled = hasDatabaseFilePath;
		}

		#endregion
	}
}
