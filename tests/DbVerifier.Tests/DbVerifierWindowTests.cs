/*
 * Checks that the window enables both check buttons only while the path box holds text other than
 * white space, reaching the controls by name through window.Controls.
 */
using System.Windows.Forms;
using Simply.Conversion.Verification;
using Xunit;

namespace DbVerifier.Tests
{
	public class DbVerifierWindowTests
	{
		[Fact]
		public void CheckButtonsFollowThePathBox()
		{
			using (Simply.Conversion.Verification.DbVerifier window = new Simply.Conversion.Verification.DbVerifier(null, ""))
			{
				Control pathBox = window.Controls["filePathTextBox"];
				Control basicCheck = window.Controls["basicCheckButton"];
				Control advancedCheck = window.Controls["advanceCheckButton"];
				Assert.False(basicCheck.Enabled || advancedCheck.Enabled);

				pathBox.Text = "   ";
				Assert.False(basicCheck.Enabled || advancedCheck.Enabled);

				pathBox.Text = "/tmp/Company.SAI";
				Assert.True(basicCheck.Enabled && advancedCheck.Enabled);

				pathBox.Text = "";
				Assert.False(basicCheck.Enabled || advancedCheck.Enabled);
			}
		}
	}
}
