/*
 * Shows a dialog with a title, a prompt label, a read-only list of message lines and up to two
 * buttons. Clicking either button closes a form opened with ShowDialog and returns OK or Cancel.
 * The constructor calls InitializeComponent first, so every control exists before the caller's
 * arguments are applied. Most layout and default text come from the form's resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Simply.Conversion.Verification
{
    public class DisplayText : System.Windows.Forms.Form
    {
        /* UI Components */
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel buttonsLayoutPanel;
        /// <summary>
        /// Carries DialogResult.Cancel, so clicking it closes the dialog with Cancel.
        /// </summary>
        private System.Windows.Forms.Button noButton;
        /// <summary>
        /// Carries DialogResult.OK and is the form's AcceptButton, so Enter presses it.
        /// </summary>
        private System.Windows.Forms.Button yesButton;
        private System.Windows.Forms.TextBox messageTextBox;
        private System.Windows.Forms.Label promptTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources sets each control's size, position and text from the resource entry with
        /// the control's name. SuspendLayout and ResumeLayout keep layout from running until every
        /// control is set up.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayText));
            this.buttonsLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.noButton = new System.Windows.Forms.Button();
            this.yesButton = new System.Windows.Forms.Button();
            this.promptTextBox = new System.Windows.Forms.Label();
            this.messageTextBox = new System.Windows.Forms.TextBox();
            this.buttonsLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonsLayoutPanel
            // 
            this.buttonsLayoutPanel.AccessibleDescription = null;
            this.buttonsLayoutPanel.AccessibleName = null;
            resources.ApplyResources(this.buttonsLayoutPanel, "buttonsLayoutPanel");
            this.buttonsLayoutPanel.BackgroundImage = null;
            this.buttonsLayoutPanel.Controls.Add(this.noButton);
            this.buttonsLayoutPanel.Controls.Add(this.yesButton);
            this.buttonsLayoutPanel.Controls.Add(this.promptTextBox);
            this.buttonsLayoutPanel.Font = null;
            this.buttonsLayoutPanel.Name = "buttonsLayoutPanel";
            // 
            // noButton
            // 
            this.noButton.AccessibleDescription = null;
            this.noButton.AccessibleName = null;
            resources.ApplyResources(this.noButton, "noButton");
            this.noButton.BackgroundImage = null;
            this.noButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.noButton.Font = null;
            this.noButton.Name = "noButton";
            this.noButton.UseVisualStyleBackColor = true;
            // 
            // yesButton
            // 
            this.yesButton.AccessibleDescription = null;
            this.yesButton.AccessibleName = null;
            resources.ApplyResources(this.yesButton, "yesButton");
            this.yesButton.BackgroundImage = null;
            this.yesButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.yesButton.Font = null;
            this.yesButton.Name = "yesButton";
            this.yesButton.UseVisualStyleBackColor = true;
            // 
            // promptTextBox
            // 
            this.promptTextBox.AccessibleDescription = null;
            this.promptTextBox.AccessibleName = null;
            resources.ApplyResources(this.promptTextBox, "promptTextBox");
            this.promptTextBox.Font = null;
            this.promptTextBox.Name = "promptTextBox";
            // 
            // messageTextBox
            // 
            this.messageTextBox.AccessibleDescription = null;
            this.messageTextBox.AccessibleName = null;
            resources.ApplyResources(this.messageTextBox, "messageTextBox");
            this.messageTextBox.BackgroundImage = null;
            this.messageTextBox.Font = null;
            this.messageTextBox.Name = "messageTextBox";
            this.messageTextBox.ReadOnly = true;
            // 
            // DisplayText
            // 
            this.AcceptButton = this.yesButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.messageTextBox);
            this.Controls.Add(this.buttonsLayoutPanel);
            this.Font = null;
            this.Name = "DisplayText";
            this.buttonsLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /**
        * This method displays a message that is passed in.
        * The method initializes the UI.
        *
	    * @param title Displays the title text
	    * @param okButtonText  Displays the  text for the "Ok" button
	    * @param cancelButtonText String that displays the text for "Cancel" button
	    * @param prompt string 
		* @param messages List<string> 
   		* @param wrapText bool
		* @param fixedWidth bool
        */

        public DisplayText(string title,
                    string okButtonText,
                    string cancelButtonText,
                    string prompt,
                    List <string> messages,
                    bool wrapText,
                    bool fixedWidth)

        {
            InitializeComponent();

            if (title == null)
                this.Text = "";
            else
                this.Text = string.Copy(title);

            // A null label removes the button from the panel; the other button stays in the panel.
            if (okButtonText == null)
            {
                buttonsLayoutPanel.Controls.Remove(yesButton);
                // Enter would otherwise press the removed button.
                AcceptButton = null;
            }
            else
                yesButton.Text = string.Copy(okButtonText);

            if (cancelButtonText == null)
                buttonsLayoutPanel.Controls.Remove(noButton);
            else
                noButton.Text = string.Copy(cancelButtonText);

            if (prompt == null)
                promptTextBox.Text = "";
            else
                promptTextBox.Text = string.Copy(prompt);

            // With null messages the text box keeps its text from the resources.
            if (messages != null)
            {
                messageTextBox.Lines = messages.ToArray();
            }

            if (wrapText)
                messageTextBox.WordWrap = true;
            else
                messageTextBox.WordWrap = false;

            // When fixedWidth is false, the border style from the resources stays in place.
            if (fixedWidth)
                this.FormBorderStyle = FormBorderStyle.FixedDialog;

        }
    }
}
