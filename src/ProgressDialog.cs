/*
 * Shows a ProgressTracker in a window laid out in code. SetTracker must come before any Tracker
 * update call, because each of those calls reads the tracker. The update calls copy the tracker's
 * name, count and maximum onto the label and onto the bar of its current level, and Cancel only
 * forwards to the tracker's CancelProgress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The window that shows a ProgressTracker: the name of the current step and one bar for
	/// each level of progress, up to the number of levels it was made with.
	/// </summary>
	class ProgressDialog : Form, IProgressBar
	{
		#region Members
		private ProgressTracker m_tracker;
		private Label m_nameLabel;
		private ProgressBar[] m_progressBars;
		private Button m_cancelButton;
		#endregion

		#region Construction
		public ProgressDialog(Form ownerWindow, string title, int numLevels, bool showCancel)
		{
			Text = title;
			Owner = ownerWindow;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ControlBox = false;
			ShowInTaskbar = ownerWindow == null;
			// The height grows by 28 per bar, plus 34 for Cancel; for example, two levels with
			// Cancel give 44 + 56 + 34 = 134.
			ClientSize = new Size(360, 44 + 28 * numLevels + (showCancel ? 34 : 0));

			m_nameLabel = new Label();
			m_nameLabel.SetBounds(12, 12, 336, 20);
			Controls.Add(m_nameLabel);

			m_progressBars = new ProgressBar[numLevels];
			for (int i = 0; i < numLevels; i++)
			{
				m_progressBars[i] = new ProgressBar();
				m_progressBars[i].SetBounds(12, 38 + 28 * i, 336, 20);
				Controls.Add(m_progressBars[i]);
			}

			if (showCancel)
			{
				m_cancelButton = new Button();
				m_cancelButton.Text = "Cancel";
				// The button is placed 32 above the bottom, and its right edge at 348 lines up
				// with the bars' right edge.
				m_cancelButton.SetBounds(273, ClientSize.Height - 32, 75, 23);
				m_cancelButton.Click += new EventHandler(CancelButton_Click);
				Controls.Add(m_cancelButton);
			}
		}
		#endregion

		#region IProgressBar Members
		public void SetTracker(ProgressTracker tracker)
		{
			m_tracker = tracker;
		}

		public new void Show()
		{
			base.Show();
			Refresh();
		}

		public void CloseProgress()
		{
			// The window is disposed after closing, and Update checks IsDisposed, so Update calls
			// made after this do nothing.
			Close();
			Dispose();
		}

		public void TrackerUpdateProgressBars()
		{
			TrackerUpdateProgressName();
			TrackerUpdateMaxCount();
		}

		public void TrackerUpdateProgressName()
		{
			m_nameLabel.Text = m_tracker.Name;
		}

		public void TrackerUpdateCurrentCount()
		{
			ProgressBar bar = CurrentBar;
			if (bar != null)
				bar.Value = Math.Max(0, Math.Min(m_tracker.CurrentCount, bar.Maximum));
		}

		public void TrackerUpdateMaxCount()
		{
			ProgressBar bar = CurrentBar;
			if (bar != null)
			{
				// A MaxCount of 0 or less becomes 1, and the current count is then applied again
				// against the new maximum.
				bar.Maximum = Math.Max(1, m_tracker.MaxCount);
				TrackerUpdateCurrentCount();
			}
		}

		public new void Update()
		{
			if (!IsDisposed)
				Refresh();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The bar of the tracker's top level; levels past the window's bars share the last.
		/// </summary>
		private ProgressBar CurrentBar
		{
			get
			{
				if (m_tracker.ProgressLevels < 1 || m_progressBars.Length == 0)
					return null;
				// For example, with three bars, level 1 uses index 0 and level 5 uses index 2.
				return m_progressBars[Math.Min(m_tracker.ProgressLevels, m_progressBars.Length) - 1];
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			m_tracker.CancelProgress();
		}
		#endregion
	}
}
