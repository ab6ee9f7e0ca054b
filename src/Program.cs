using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Main program that does all the work.
	/// </summary>
	static class Program
	{
		#region Mode Definition

		/// <summary>
		/// Defines all the different operations that the program can perform.
		/// </summary>
		private enum RunMode
		{
			/// <summary>
			/// Run the program with a UI.
			/// </summary>
			Normal = 0,

			/// <summary>
			/// Do the basic verification with no UI.
			/// </summary>
			BasicBackground = 1,

			/// <summary>
			/// Do the advanced verification with no UI.
			/// </summary>
			AdvancedBackground = 2,

			/// <summary>
			/// Do the basic verification with no UI and no messages.
			/// </summary>
			BasicBackgroundSilent = 3,

			/// <summary>
			/// Do the advanced verification with no UI and no messages.
			/// </summary>
			AdvancedBackgroundSilent = 4
		}

		#endregion

		#region Methods

		/// <summary>
		/// The entry point for the application.
		/// </summary>
		/// <param name="args">
		/// The arguments are:
		/// args[0] = The run mode:
		///             0 = Normal with UI, 
		///             1 = Basic verification without UI, 
		///             2 = Advanced verification without UI,
		///             3 = Silent basic verification without UI,
		///             4 = Silent advanced verification without UI
		/// args[1] = Path to database.
		/// args[2] = Password for the database.
		/// args[3] = The handle of the active form.
		/// </param>
		[STAThread]
		static void Main(string[] args)
		{
			// Members that contain the arg's values.
			RunMode runMode = RunMode.Normal;
			string databasePath = "";
			string password = "";
			IntPtr ownerHandle = IntPtr.Zero;
			Form ownerWindow = null;

			// Set the language based on the registry value.
			SetCulture();

			// Extract the arguments if they have been provided.
			if (args.Length > 0 && args.Length <= 4)
			{
				// Arguments are read only when 1 to 4 are given. If any one fails to parse, all of
				// them reset to defaults, so a bad handle also discards a valid mode and path. A
				// mode such as 9 still parses; it is not Normal, so it runs as a non-silent basic
				// check.
				try
				{
					runMode = (RunMode)Int32.Parse(args[0]);
					if (args.Length > 1) databasePath = String.Copy(args[1]);
					if (args.Length > 2) password = String.Copy(args[2]);
					// The handle is parsed as a 32-bit integer.
					if (args.Length > 3) ownerHandle = (IntPtr)Int32.Parse(args[3]);
				}
				catch (Exception)
				{
					runMode = RunMode.Normal;
					databasePath = "";
					password = "";
					ownerHandle = IntPtr.Zero;
				}
			}

			// Only silent verification may run alongside another instance.
			if (runMode == RunMode.Normal ||
				runMode == RunMode.BasicBackground ||
				runMode == RunMode.AdvancedBackground)
			{
				// Check to see if there are multiple instances running of our cluster ID.
				// If there are then we must throw an error and not allow this instance to run.
				Process[] theProcesses = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
				// The list includes this process, so more than one entry means another process
				// with the same name is running. Silent modes skip this check.
				if (theProcesses.Length > 1)
				{
					MessageBox.Show(Strings.ERROR_ALREADYRUNNING, Strings.ERROR_TITLE, MessageBoxButtons.OK);
					return;
				}
			}


			// Get the owner window to suspend it while we do our thing.
			if (ownerHandle != IntPtr.Zero)
			{
				// Control.FromHandle returns null when no Control in this process owns the handle.
				// In that case ownerWindow stays null.
				ownerWindow = (Form)Control.FromHandle(ownerHandle);
			}


			// Check to see what mode we should run in.  If we're running normally, then display a
			// GUI.
			if (runMode == RunMode.Normal)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);


				// Display GUI.
				Application.Run(new DbVerifier(ownerWindow,
											   databasePath));
			}
			else    // Otherwise, perform the background verification.
			{
				// A background mode with no path does nothing and exits without any message.
				if (databasePath.Length > 0)
				{
					bool nonSilentMode = true;
					bool advancedMode = false;

					// Determine modes.
					// BasicBackground keeps both defaults: non-silent and basic.
					switch (runMode)
					{
						case RunMode.AdvancedBackground:
							{
								advancedMode = true;
								break;
							}
						case RunMode.BasicBackgroundSilent:
							{
								nonSilentMode = false;
								break;
							}
						case RunMode.AdvancedBackgroundSilent:
							{
								advancedMode = true;
								nonSilentMode = false;
								break;
							}
					}

					// Do the verification.
					RunVerification(nonSilentMode,
									advancedMode,
									databasePath,
									password,
									ownerWindow,
									false,
                                    true);
				}
			}
		}

		/// <summary>
		/// Sets the culture of the thread to F if the registry says it's French, otherwise sets it to E.
		/// </summary>
		public static void SetCulture()
		{
			// A missing key or value falls back to "0". A stored value that is not a numeric
			// string throws here at startup, before any arguments are read.
			int language = Int32.Parse((string)Registry.GetValue(Strings.REGISTRY_LANGUAGE_KEY, Strings.REGISTRY_LANGUAGE_VALUE, "0") ?? "0");

			// Only 2 switches to French, and only the UI culture changes. Number and date
			// formatting keep the current culture.
			if (language == 2)	// French
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("FR");
			}
		}

		/// <summary>
		/// Runs the verification with the specified parameters.
		/// </summary>
		/// <param name="nonSilentMode">Boolean whether or not to do verification in a non-silent mode.</param>
		/// <param name="advancedMode">Boolean whether or not to do advanced verification.</param>
		/// <param name="databasePath">Path to database to be verified.</param>
		/// <param name="password">Password of the database.</param>
		/// <param name="ownerWindow">Form which owns the owned forms.</param>
		/// <param name="promptForPassword">True if the user needs to be prompted for password; false otherwise.</param>
		/// <param name="fromSimply">Boolean of whether or not we're running from Simply, for logging purposes.</param>
		/// <returns>True if a file was fixed; false otherwise.</returns>
		public static bool RunVerification(bool nonSilentMode,
										   bool advancedMode,
										   string databasePath,
										   string password,
										   Form ownerWindow,
										   bool promptForPassword,
                                           bool fromSimply)
		{
			// Create the message box manager using whether or not we're in non-silent mode,
			// but if we are in silent mode, we want to say Yes to any questions.
			MessageBoxManager mbManager = MessageBoxManager.CreateMessageBoxManager(nonSilentMode, DialogResult.Yes);

			// Work members.
			DbEngine sourceDb = null;
			bool backup = false;
			bool isFileCorrupt = false;
			bool success = false;
			FileStream fs = null;

			// Log the beginnings.
			LogManager.Instance.StartLog();
			LogManager.Instance.LogEngine.WriteRawLine(String.Format("Silent Mode: {0}", !nonSilentMode));
			LogManager.Instance.LogEngine.WriteRawLine(String.Format("Advanced Mode: {0}", advancedMode));
			// This logs the inverse of the flag, not whether the password is non-empty.
			LogManager.Instance.LogEngine.WriteRawLine(String.Format("Password Provided: {0}", !promptForPassword));
			LogManager.Instance.LogEngine.WriteRawLine(String.Format("Database Path: {0}", databasePath));

			LogManager.Instance.LogEngine.WriteRawLine("Internal Version");
			LogManager.Instance.LogEngine.WriteRawLine("");
			LogManager.Instance.LogEngine.WriteRawLine("********** BEGIN **********");

			// Start the progress.
			VerificationEngine.Instance.InitializeProgressTracker(ownerWindow,
																  Strings.VERIFICATION_PROGRESS_TITLE,
																  1,
																  false);

			// Credit the backing up progress.
			VerificationEngine.Instance.Progress.AddProgress(Strings.VERIFICATION_BACKINGUP,
															 2,
															 false);

			// First we must backup the database so we don't lose anything.
			DbEngine dbEngine = DbManager.Instance.GetDbEngine(databasePath, DbManager.DEFAULT_USERNAME, password, true);

			// Skip the backup in silent mode.
			if (nonSilentMode)
			{
				// Attempt to backup the database.
				backup = dbEngine.Backup();
				// Check for failed backup.
				if (!backup)
				{
					// Display an message.
					mbManager.ShowMessageBox(Strings.ERROR_CANNOTBACKUP, Strings.ERROR_TITLE, MessageBoxButtons.OK);

					// End the progress tracker.
					VerificationEngine.Instance.TerminateProgressTracker();

					// Log the final chuck.
					LogManager.Instance.EndLog();
					return false;
				}
				else
				{
					// Complete the progress.
					VerificationEngine.Instance.Progress.UpdateProgress(1);
				}

				// Non-silent mode works on the backup copy. The original is replaced only by
				// Restore at the end, and only on success.
				sourceDb = dbEngine.BackupCopy;
			}
			else
			{
				// Complete the progress.
				VerificationEngine.Instance.Progress.UpdateProgress(1);

				sourceDb = dbEngine;
			}

			// Update the progress to reflect that we're working on the database.
			VerificationEngine.Instance.Progress.UpdateProgressName(Strings.VERIFICATION_DATABASE);

			// Open a connection with the database to check for corruption.
			if (!sourceDb.OpenConnection())
			{
				// A failed connection is treated as corruption. In silent mode this prompt is
				// answered Yes, so repair always proceeds.
				if (mbManager.ShowMessageBox(Strings.PROMPT_REPAIR_DB,
										     Strings.ERROR_TITLE,
										     MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					if (backup)
					{
						// Remove the backup.
						dbEngine.RemoveBackup();
					}

					// End the progress tracker.
					VerificationEngine.Instance.TerminateProgressTracker();

					// Log the final chuck.
					LogManager.Instance.EndLog();
					return false;
				}
				if (!sourceDb.RepairDb())
				{
					// Display an error message.
					mbManager.ShowMessageBox(Strings.ERROR_INVALIDDBFILE,
											 Strings.ERROR_TITLE,
											 MessageBoxButtons.OK);

					if (backup)
					{
						// Remove the backup.
						dbEngine.RemoveBackup();
					}

					// End the progress tracker.
					VerificationEngine.Instance.TerminateProgressTracker();

					// Log the final chuck.
					LogManager.Instance.EndLog();
					return false;
				}

				// The file is reopened to confirm the repair actually produced an openable file.
				if (!sourceDb.OpenConnection())
				{
					// Display an error message.
					mbManager.ShowMessageBox(Strings.ERROR_INVALIDDBFILE,
											 Strings.ERROR_TITLE,
											 MessageBoxButtons.OK);

					if (backup)
					{
						// Remove the backup.
						dbEngine.RemoveBackup();
					}

					// End the progress tracker.
					VerificationEngine.Instance.TerminateProgressTracker();

					// Log the final chuck.
					LogManager.Instance.EndLog();
					return false;
				}

				// This is set only after a successful repair. It lets a corrupt original be locked
				// later through a raw file stream.
				isFileCorrupt = true;
			}

			// Close the database and we'll reopen it later.
			sourceDb.CloseConnection();

			// Complete the progress.
			VerificationEngine.Instance.Progress.UpdateProgress(1);

			// End the progress tracker.
			VerificationEngine.Instance.TerminateProgressTracker();

			// See if there's a backup and we're going to modify the main database.
			if (backup)
			{
				// Now see if we can open the original database.  If the app is open and writing 
				// data to it, we should stop.  We would have still been able to backup the database if it was
				// almost already closed.
				if (!dbEngine.OpenConnection())
				{
					if (isFileCorrupt)
					{
						// We'll have to see if we can open the file in its corrupt way.  We can't use
						// the connection manager because it does not know what's wrong with the file yet,
						// so we'll just open it conventionally.
						try
						{
							// File.Open with these arguments shares nothing, so the stream keeps
							// others from opening the original until it is closed before the
							// restore.
							fs = File.Open(dbEngine.DbPath, FileMode.Open, FileAccess.Write);
						}
						catch (IOException)
						{
							fs = null;
						}
					}
					if (fs == null)
					{
						// The progress tracker is already terminated at this point, so this exit
						// only clears state, removes the backup and ends the log.
						sourceDb.ClearConnection();

						mbManager.ShowMessageBox(Strings.ERROR_DBLOCKED,
												 Strings.ERROR_TITLE,
												 MessageBoxButtons.OK);

						// Remove the backup.
						dbEngine.RemoveBackup();

						LogManager.Instance.EndLog();
						return false;
					}
				}
			}

			// Start the progress to do the verification.
			VerificationEngine.Instance.InitializeProgressTracker(ownerWindow,
																  Strings.VERIFICATION_PROGRESS_TITLE,
																  2,
																  false);

			BasicVerificationMode verificationMode = null;

			// Set the verification mode based on the requested mode.
			if (advancedMode)
			{
				verificationMode = new AdvancedVerificationMode();
			}
			else
			{
				verificationMode = new BasicVerificationMode();
			}

			// Verify and fix the database.
			if (verificationMode.VerifyFixDatabase(sourceDb.DbPath,
												   password,
												   nonSilentMode))
			{
				// In non-silent mode the fixes went into the backup copy, not the original.
				success = true;
			}

			// Close and clear connections so we can copy the file over.
			dbEngine.CloseConnection();
			// Both engines must release the files before Restore can copy the backup over the
			// original.
			dbEngine.ClearConnection();

			// The backup database doesn't matter anymore.
			// We must clear connection on it too or the file won't be copied.
			sourceDb.ClearConnection();

			// End the progress tracker.
			VerificationEngine.Instance.TerminateProgressTracker();

			// Start the progress for backing up.
			VerificationEngine.Instance.InitializeProgressTracker(ownerWindow,
																  Strings.VERIFICATION_PROGRESS_TITLE,
																  1,
																  false);

			// Check to see there is a backup.
			if (backup)
			{
				// Close the filestream so the backup can be saved over this file.
				if (fs != null)
				{
					// This releases the lock taken on the corrupt original, so the restore can
					// overwrite it.
					fs.Close();
				}

				// Restore the database.
				if (success)
				{
					// On failure the backup is discarded and the original is left untouched.
					dbEngine.Restore(true,
									 VerificationEngine.Instance.Progress);
				}
				else
				{
					dbEngine.RemoveBackup();
				}
			}

			// End the progress tracker.
			VerificationEngine.Instance.TerminateProgressTracker();

			// Log the final chuck.
			LogManager.Instance.EndLog();

			// This returns the verification result. A failed restore does not change it.
			return success;
		}

		#endregion

        #region MessageBoxManager

        /// <summary>
		/// Handles message boxes as they come in so we can display them or
		/// accept an automated response.
		/// </summary>
		private abstract class MessageBoxManager
		{
			#region Methods

			/// <summary>
			/// Shows the message box using the parameters that are specified.
			/// </summary>
			/// <param name="text">The message to show the user.</param>
			/// <param name="caption">The caption of the message box.</param>
			/// <param name="buttons">The message box buttons to show.</param>
			/// <returns>The user's response.</returns>
			public abstract DialogResult ShowMessageBox(string text,
														string caption,
														MessageBoxButtons buttons);

			/// <summary>
			/// Returns an instance of the MessageBoxManager using the provided parameters
			/// to decide which instance to return.
			/// </summary>
			/// <param name="nonSilentMode">Boolean if in non-silent mode.</param>
			/// <param name="defaultResponse">Response given if in silent mode.</param>
			/// <returns>An instance of the MessageBoxManager.</returns>
			public static MessageBoxManager CreateMessageBoxManager(bool nonSilentMode,
																	DialogResult defaultResponse)
			{
				// Non-silent shows real message boxes. Silent returns the same fixed answer to
				// every prompt.
				if (nonSilentMode)
				{
					return new NonSilentMessageBoxManager();
				}
				else
				{
					return new SilentMessageBoxManager(defaultResponse);
				}
			}

			#endregion
        }

        #endregion

        #region SilentMessageBoxManager

        /// <summary>
		/// Handles the message boxes as they come, but silently.
		/// Therefore, it must be givin a default response to the message.
		/// </summary>
		private class SilentMessageBoxManager : MessageBoxManager
		{
			#region Members

			/// <summary>
			/// Response given for all message boxes.
			/// </summary>
			private DialogResult m_defaultResponse;

			#endregion

			#region Construction

			/// <summary>
			/// Initializes a new instance of the SilentMessageBoxManager class.
			/// </summary>
			/// <param name="defaultResponse">The response to give for all message boxes.</param>
			public SilentMessageBoxManager(DialogResult defaultResponse)
			{
				m_defaultResponse = defaultResponse;
			}

			#endregion

			#region Properties

			/// <summary>
			/// The response to give for all message boxes.
			/// </summary>
			public DialogResult DefaultResponse
			{
				get { return m_defaultResponse; }
				set { m_defaultResponse = value; }
			}

			#endregion

			#region Methods

			/// <summary>
			/// Shows the message box using the parameters that are specified.
			/// </summary>
			/// <param name="text">The message to show the user.</param>
			/// <param name="caption">The caption of the message box.</param>
			/// <param name="buttons">The message box buttons to show.</param>
			/// <returns>The user's response.</returns>
			public override DialogResult ShowMessageBox(string text,
														string caption,
														MessageBoxButtons buttons)
			{
				// Even OK-only messages return the default. Callers act on the answer only for
				// Yes/No prompts.
				return DefaultResponse;
			}

			#endregion
		}

		#endregion

		#region NonSilentMessageBoxManager

		/// <summary>
		/// Handles the message boxes as they come.
		/// </summary>
		private class NonSilentMessageBoxManager : MessageBoxManager
		{
			#region Construction

			/// <summary>
			/// Initializes a new instance of the NonSilentMessageBoxManager class.
			/// </summary>
			public NonSilentMessageBoxManager()
			{
			}

			#endregion

			#region Methods

			/// <summary>
			/// Shows the message box using the parameters that are specified.
			/// </summary>
			/// <param name="text">The message to show the user.</param>
			/// <param name="caption">The caption of the message box.</param>
			/// <param name="buttons">The message box buttons to show.</param>
			/// <returns>The user's response.</returns>
			public override DialogResult ShowMessageBox(string text,
														string caption,
														MessageBoxButtons buttons)
			{
				return MessageBox.Show(text, caption, buttons);
			}

			#endregion
		}

		#endregion
	}
}
