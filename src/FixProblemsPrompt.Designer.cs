namespace Simply.Conversion.Verification
{
	partial class FixProblemsPrompt
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label promptLabel;
		private System.Windows.Forms.LinkLabel detailsLinkLabel;
		private System.Windows.Forms.Button fixButton;
		private System.Windows.Forms.Button nofixButton;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixProblemsPrompt));
			this.promptLabel = new System.Windows.Forms.Label();
			this.detailsLinkLabel = new System.Windows.Forms.LinkLabel();
			this.fixButton = new System.Windows.Forms.Button();
			this.nofixButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// promptLabel
			// 
			this.promptLabel.AccessibleDescription = null;
			this.promptLabel.AccessibleName = null;
			resources.ApplyResources(this.promptLabel, "promptLabel");
			this.promptLabel.Font = null;
			this.promptLabel.Name = "promptLabel";
			// 
			// detailsLinkLabel
			// 
			this.detailsLinkLabel.AccessibleDescription = null;
			this.detailsLinkLabel.AccessibleName = null;
			resources.ApplyResources(this.detailsLinkLabel, "detailsLinkLabel");
			this.detailsLinkLabel.Font = null;
			this.detailsLinkLabel.Name = "detailsLinkLabel";
			this.detailsLinkLabel.TabStop = true;
			this.detailsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.detailsLinkLabel_LinkClicked);
			// 
			// fixButton
			// 
			this.fixButton.AccessibleDescription = null;
			this.fixButton.AccessibleName = null;
			resources.ApplyResources(this.fixButton, "fixButton");
			this.fixButton.BackgroundImage = null;
			this.fixButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fixButton.Font = null;
			this.fixButton.Name = "fixButton";
			this.fixButton.UseVisualStyleBackColor = true;
			// 
			// nofixButton
			// 
			this.nofixButton.AccessibleDescription = null;
			this.nofixButton.AccessibleName = null;
			resources.ApplyResources(this.nofixButton, "nofixButton");
			this.nofixButton.BackgroundImage = null;
			this.nofixButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.nofixButton.Font = null;
			this.nofixButton.Name = "nofixButton";
			this.nofixButton.UseVisualStyleBackColor = true;
			// 
			// FixProblemsPrompt
			// 
			this.AcceptButton = this.fixButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.nofixButton;
			this.Controls.Add(this.nofixButton);
			this.Controls.Add(this.fixButton);
			this.Controls.Add(this.detailsLinkLabel);
			this.Controls.Add(this.promptLabel);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FixProblemsPrompt";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
