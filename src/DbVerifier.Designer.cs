namespace Simply.Conversion.Verification
{
	partial class DbVerifier
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button browseFilePathButton;
		private System.Windows.Forms.Button generateSchemaButton;
		private System.Windows.Forms.Button advanceCheckButton;
		private System.Windows.Forms.TextBox filePathTextBox;
		private System.Windows.Forms.Button basicCheckButton;
		private System.Windows.Forms.Label filePathLabel;
		private System.Windows.Forms.Button closeButton;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbVerifier));
			this.browseFilePathButton = new System.Windows.Forms.Button();
			this.generateSchemaButton = new System.Windows.Forms.Button();
			this.advanceCheckButton = new System.Windows.Forms.Button();
			this.filePathTextBox = new System.Windows.Forms.TextBox();
			this.basicCheckButton = new System.Windows.Forms.Button();
			this.filePathLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// browseFilePathButton
			// 
			this.browseFilePathButton.AccessibleDescription = null;
			this.browseFilePathButton.AccessibleName = null;
			resources.ApplyResources(this.browseFilePathButton, "browseFilePathButton");
			this.browseFilePathButton.BackgroundImage = null;
			this.browseFilePathButton.Font = null;
			this.browseFilePathButton.Name = "browseFilePathButton";
			this.browseFilePathButton.UseVisualStyleBackColor = true;
			this.browseFilePathButton.Click += new System.EventHandler(this.BrowseFilePathButton_Click);
			// 
			// generateSchemaButton
			// 
			this.generateSchemaButton.AccessibleDescription = null;
			this.generateSchemaButton.AccessibleName = null;
			resources.ApplyResources(this.generateSchemaButton, "generateSchemaButton");
			this.generateSchemaButton.BackgroundImage = null;
			this.generateSchemaButton.Font = null;
			this.generateSchemaButton.Name = "generateSchemaButton";
			this.generateSchemaButton.UseVisualStyleBackColor = true;
			this.generateSchemaButton.Click += new System.EventHandler(this.GenerateSchemaButton_Click);
			// 
			// advanceCheckButton
			// 
			this.advanceCheckButton.AccessibleDescription = null;
			this.advanceCheckButton.AccessibleName = null;
			resources.ApplyResources(this.advanceCheckButton, "advanceCheckButton");
			this.advanceCheckButton.BackgroundImage = null;
			this.advanceCheckButton.Font = null;
			this.advanceCheckButton.Name = "advanceCheckButton";
			this.advanceCheckButton.UseVisualStyleBackColor = true;
			this.advanceCheckButton.Click += new System.EventHandler(this.AdvanceCheckButton_Click);
			// 
			// filePathTextBox
			// 
			this.filePathTextBox.AccessibleDescription = null;
			this.filePathTextBox.AccessibleName = null;
			resources.ApplyResources(this.filePathTextBox, "filePathTextBox");
			this.filePathTextBox.BackgroundImage = null;
			this.filePathTextBox.Font = null;
			this.filePathTextBox.Name = "filePathTextBox";
			this.filePathTextBox.TextChanged += new System.EventHandler(this.FilePathTextBox_TextChanged);
			// 
			// basicCheckButton
			// 
			this.basicCheckButton.AccessibleDescription = null;
			this.basicCheckButton.AccessibleName = null;
			resources.ApplyResources(this.basicCheckButton, "basicCheckButton");
			this.basicCheckButton.BackgroundImage = null;
			this.basicCheckButton.Font = null;
			this.basicCheckButton.Name = "basicCheckButton";
			this.basicCheckButton.UseVisualStyleBackColor = true;
			this.basicCheckButton.Click += new System.EventHandler(this.BasicCheckButton_Click);
			// 
			// filePathLabel
			// 
			this.filePathLabel.AccessibleDescription = null;
			this.filePathLabel.AccessibleName = null;
			resources.ApplyResources(this.filePathLabel, "filePathLabel");
			this.filePathLabel.Font = null;
			this.filePathLabel.Name = "filePathLabel";
			// 
			// closeButton
			// 
			this.closeButton.AccessibleDescription = null;
			this.closeButton.AccessibleName = null;
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.BackgroundImage = null;
			this.closeButton.Font = null;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// DbVerifier
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.filePathLabel);
			this.Controls.Add(this.basicCheckButton);
			this.Controls.Add(this.filePathTextBox);
			this.Controls.Add(this.advanceCheckButton);
			this.Controls.Add(this.generateSchemaButton);
			this.Controls.Add(this.browseFilePathButton);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "DbVerifier";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
