/*
 * Lets the user choose a hex file and HTTP connection details, then runs firmware or web page
 * uploads through an ApexController while showing log text and progress. Assigning
 * ApexControllerInstance binds five text boxes to controller properties, and any edit to them
 * calls UpdateUI to decide whether the upload buttons are enabled. Starting an upload disables the
 * settings group, raises ControllerLocked, attaches controller event handlers once per upload
 * kind, relabels the other upload button as Cancel, and starts the upload. The completion handler
 * logs the outcome, restores the buttons and raises ControllerFree. StatusStrip and
 * ApexControllerInstance must both be set before any button is used, because the handlers
 * dereference them without a check.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;

#endregion

namespace SelriVia
{
	/// <summary>
	/// Provides high-level firmware and webpage upgrading tools.
	/// </summary>
	public partial class StandardModeUserControl : UserControl
	{
		#region Private Fields

		/// <summary>
		/// Set only through ApexControllerInstance, which also adds the text box bindings.
		/// </summary>
		[Browsable(false)]
		private ApexController controller;
		/// <summary>
		/// Set by the first firmware upload so its handlers attach only once. While it is true, the
		/// web upload's completion and firmware-status handlers return without acting.
		/// </summary>
		private bool firmwareDelegatesEstablished = false;
		/// <summary>
		/// Set by the first web upload so its handlers attach only once.
		/// </summary>
		private bool webpageDelegatesEstablished = false;
		/// <summary>
		/// Dotted address taken from the last successful search. It stays null until a search
		/// succeeds, and it decides whether controllerInLoaderMode still applies.
		/// </summary>
		private string browsedAddress;
		/// <summary>
		/// True when the searched device reported any execution mode other than
		/// ApexExecutionMode.Default.
		/// </summary>
		private bool controllerInLoaderMode;

		#endregion

		#region Public Events

		/// <summary>
		/// Raised just before an upload starts.
		/// </summary>
		public event EventHandler ControllerLocked;

		/// <summary>
		/// Raised when upload completion has been handled.
		/// </summary>
		public event EventHandler ControllerFree;

		/// <summary>
		/// Fires to indicate that the currently connected controller is no longer accessible.
		/// </summary>
		/// <remarks>
		/// Occurs when uploading firmware or webpages to the controller.
		/// </remarks>
		protected void OnControllerLocked()
		{
			if (this.ControllerLocked == null)
			{
				return;
			}

			this.ControllerLocked(this, new EventArgs());
		}

		/// <summary>
		/// Fires to indicate that the currently connected controller is now accessible after being previously locked because of other program actions.
		/// </summary>
		/// <remarks>
		/// Occurs after uploading firmware or webpages to the controller.
		/// </remarks>
		protected void OnControllerFree()
		{
			if (this.ControllerFree == null)
			{
				return;
			}

			this.ControllerFree(this, new EventArgs());
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the controller instance.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ApexController ApexControllerInstance
		{
			get
			{
				return this.controller;
			}

			set
			{
				this.controller = value;
				// buttonSearchForApex_Click writes through DataBindings[0], so these must be the
				// first bindings on the address and port boxes.
				this.textBoxHexFilePath.DataBindings.Add("Text", this.ApexControllerInstance, "LoadedFileName");
				this.textBoxHttpTcpPort.DataBindings.Add("Text", this.ApexControllerInstance, "TcpIpPortNumber");
				this.textBoxHttpIpAddress.DataBindings.Add("Text", this.ApexControllerInstance, "HttpIpAddress");
				this.textBoxHttpUserName.DataBindings.Add("Text", this.ApexControllerInstance, "HttpUserName");
				this.textBoxHttpPassword.DataBindings.Add("Text", this.ApexControllerInstance, "HttpPassword");

				// Recomputes the button state from the newly bound values.
				UpdateUI();
			}
		}

		/// <summary>
		/// Gets or sets the status strip.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToolStripStatusLabel StatusStrip
		{
			get;
			set;
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Captured in the constructor so that ResetButtonText can undo the Cancel relabel.
		/// </summary>
		private string OriginalUpdateFirmwareButtonText
		{
			get;
			set;
		}

		private string OriginalUpdateWebsitebuttonText
		{
			get;
			set;
		}

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="StandardModeUserControl" /> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Empty base method")]
		public StandardModeUserControl()
			: base()
		{
			InitializeComponent();

			// Must follow InitializeComponent, because the button text comes from the resources
			// applied there.
			this.OriginalUpdateFirmwareButtonText = this.buttonUploadFirmware.Text;
			this.OriginalUpdateWebsitebuttonText = this.buttonUploadWebPages.Text;
			// With no controller bound yet, the boxes are empty, so this leaves both upload
			// buttons disabled.
			UpdateUI();
		}

		#endregion

		#region Private Methods

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Empty base method")]
		private void UpdateUI()
		{
			// Trim makes a value of only spaces count as empty; for example, a password of two
			// spaces keeps both buttons disabled. The port box is not checked.
			if (string.IsNullOrEmpty(this.textBoxHexFilePath.Text.Trim())
				|| string.IsNullOrEmpty(this.textBoxHttpIpAddress.Text.Trim())
				|| string.IsNullOrEmpty(this.textBoxHttpUserName.Text.Trim())
				|| string.IsNullOrEmpty(this.textBoxHttpPassword.Text.Trim()))
			{
				this.buttonUploadFirmware.Enabled = false;
				this.buttonUploadWebPages.Enabled = false;
			}
			else
			{
				this.buttonUploadFirmware.Enabled = true;
				this.buttonUploadWebPages.Enabled = true;
			}

			// Every field edit also clears the log and resets the progress bar.
			this.DeWin.Clear();
			this.ProgressBar1b.Value = 0;
		}

		/// <summary>
		/// Enables both buttons without checking the fields, unlike UpdateUI.
		/// </summary>
		private void ResetButtonText()
		{
			this.buttonUploadFirmware.Enabled = true;
			this.buttonUploadFirmware.Text = this.OriginalUpdateFirmwareButtonText;
			this.buttonUploadWebPages.Enabled = true;
			this.buttonUploadWebPages.Text = this.OriginalUpdateWebsitebuttonText;
			StatusStrip.Text = Properties.Resources.ReadyStatusText;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// An InvalidOperationException leaves the path as it was. An ApexUploaderException clears
		/// the path and focuses the box so the user can type it again.
		/// </summary>
		private void Browse_Button_Click(object sender, EventArgs e)
		{
			try
			{
				this.textBoxHexFilePath.Text = this.ApexControllerInstance.BrowseAndLoadFile();
			}
			catch (InvalidOperationException)
			{
			}
			catch (ApexUploaderException)
			{
				this.textBoxHexFilePath.Text = string.Empty;
				this.textBoxHexFilePath.Focus();
			}
		}

		/// <summary>
		/// Wired to the check box's Click event. It shows the password as plain text while the box
		/// is checked.
		/// </summary>
		private void checkBoxShowPassword_CheckedChanged(object sender, EventArgs e)
		{
			if (this.checkBoxShowPassword.Checked)
			{
				this.textBoxHttpPassword.UseSystemPasswordChar = false;
			}
			else
			{
				this.textBoxHttpPassword.UseSystemPasswordChar = true;
			}
		}

		private void Upload_Firmware_Click(object sender, EventArgs e)
		{
			// While an upload runs, this button acts as Cancel, because its text was swapped when
			// the upload began; the file is then left as it is.
			if (this.ApexControllerInstance.UploadInProgress)
			{
				CancelUploadOperation();
				return;
			}

			try
			{
				// An ApexUploaderException here stops the click before anything is locked or
				// relabelled.
				this.ApexControllerInstance.BrowseAndLoadFile(true);
			}
			catch (ApexUploaderException)
			{
				this.textBoxHexFilePath.Text = string.Empty;
				this.textBoxHexFilePath.Focus();
				return;
			}

			this.groupBoxFlashProgramming.Enabled = false;
			this.DeWin.Clear();
			this.ProgressBar1b.Value = 0;
			this.OnControllerLocked();

			// The handlers are anonymous delegates, so they stay attached for the control's
			// lifetime. The flag keeps a second click from adding duplicates.
			if (!this.firmwareDelegatesEstablished)
			{
				this.firmwareDelegatesEstablished = true;
				this.ApexControllerInstance.UploadCompleted += ApexControllerInstance_UploadCompleted;

				this.ApexControllerInstance.UploadConfiguration += delegate(object sender2, ConfigurationEventArgs e2)
					{
						this.ProgressBar1b.Maximum = e2.Maximum;
					};

				this.ApexControllerInstance.UploadFirmwareStatus += delegate(object sender2, FirmwareStatusEventArgs e2)
				{
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "{0}\r\n", e2.Message));
				};

				// ProgressBar.Value throws if it falls outside Minimum..Maximum, so an
				// UploadConfiguration event with a Maximum of at least Total must come first.
				this.ApexControllerInstance.UploadFirmwareStatusWith += delegate(object sender2, FirmwareStatusWithEventArgs e2)
				{
					this.buttonUploadWebPages.Enabled = false;
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "{0}\r\n", e2.Message));
					this.ProgressBar1b.Value = e2.Total;
				};
			}

			// The web-page button becomes Cancel, because its click handler cancels while
			// UploadInProgress is true.
			this.buttonUploadWebPages.Text = Properties.Resources.CancelUploadButtonText;
			this.buttonUploadFirmware.Enabled = false;
			StatusStrip.Text = Properties.Resources.BeginFirmwareUploadStatusText;

			try
			{
				bool oldControllerInLoaderMode;
				// The remembered loader mode is passed on only if the address box still matches
				// the searched address, ignoring case. If the user has typed a different address
				// since the search, false is passed.
				if ((this.browsedAddress != null) && (this.browsedAddress.Equals(this.textBoxHttpIpAddress.Text, StringComparison.OrdinalIgnoreCase)))
				{
					oldControllerInLoaderMode = controllerInLoaderMode;
				}
				else
				{
					oldControllerInLoaderMode = false;
				}

				this.ApexControllerInstance.BeginFirmwareUpload(oldControllerInLoaderMode);
			}
			catch (InvalidOperationException ex)
			{
				// Clears the in-progress flag and calls the completion handler directly with the
				// exception as Error. The failure is then logged and the UI unlocked, as for a
				// failed run.
				this.ApexControllerInstance.UploadInProgress = false;
				this.ApexControllerInstance_UploadCompleted(
					this,
					new System.ComponentModel.RunWorkerCompletedEventArgs(null, ex, false));
			}
		}

		/// <summary>
		/// Once firmware handlers exist, this handles completion for both upload kinds.
		/// </summary>
		private void ApexControllerInstance_UploadCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				// Fills the bar whatever the outcome.
				this.ProgressBar1b.Value = this.ProgressBar1b.Maximum;

				// Error is checked before Cancelled, so a run that has an error is always reported
				// as failed.
				if (e.Error != null)
				{
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", Properties.Resources.UpdateFailedWithError));
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", e.Error.Message));
					if (this.ApexControllerInstance.VerboseLogging)
					{
						this.DeWin.AppendText(
							string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", e.Error.ToString()));
					}

					// This exception type alone gets an extra informational dialog.
					if (e.Error is MissingArpEntryException)
					{
						MessageForm.Show(
							Properties.Resources.ArpRerunPrompt,
							Properties.Resources.ArpRerunPromptTitle,
							MessageBoxButtons.OK,
							MessageBoxIcon.Information);
					}
				}
				else if (e.Cancelled)
				{
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", Properties.Resources.UpdateCancelled));
				}
				else
				{
					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", Properties.Resources.UpdateComplete));
				}
			}
			finally
			{
				// Runs even if logging throws, so the controls are always unlocked.
				this.groupBoxFlashProgramming.Enabled = true;
				this.groupBoxFlashProgramming.Focus();
				ResetButtonText();
				this.OnControllerFree();
			}
		}

		private void Upload_Web_Pages_Click(object sender, EventArgs e)
		{
			// The same cancel rule as the firmware button applies here.
			if (this.ApexControllerInstance.UploadInProgress)
			{
				CancelUploadOperation();
				return;
			}

			this.OnControllerLocked();
			this.groupBoxFlashProgramming.Enabled = false;
			this.DeWin.Clear();
			this.ProgressBar1b.Value = 0;

			// These handlers stay attached after the first web upload. The completion and status
			// handlers step aside once the firmware upload has attached its own, which do the
			// same, so each line is logged and the controls reset once.
			if (!this.webpageDelegatesEstablished)
			{
				this.webpageDelegatesEstablished = true;
				// Unlike ApexControllerInstance_UploadCompleted, this has no try/finally and shows
				// no ARP prompt.
				this.ApexControllerInstance.UploadCompleted += delegate(object sender2, System.ComponentModel.RunWorkerCompletedEventArgs e2)
				{
					if (this.firmwareDelegatesEstablished)
					{
						return;
					}

					this.ProgressBar1b.Value = this.ProgressBar1b.Maximum;

					if (e2.Error != null)
					{
						this.DeWin.AppendText(
							string.Format(
								CultureInfo.InvariantCulture,
								"\r\n{0}\r\n",
								Properties.Resources.UpdateFailedWithError));
						this.DeWin.AppendText(
							string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", e2.Error.Message));
						if (this.ApexControllerInstance.VerboseLogging)
						{
							this.DeWin.AppendText(
								string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", e2.Error.ToString()));
						}
					}
					else if (e2.Cancelled)
					{
						this.DeWin.AppendText(
							string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", Properties.Resources.UpdateCancelled));
					}
					else
					{
						this.DeWin.AppendText(
							string.Format(CultureInfo.InvariantCulture, "\r\n{0}\r\n", Properties.Resources.UpdateComplete));
					}

					this.groupBoxFlashProgramming.Enabled = true;
					this.groupBoxFlashProgramming.Focus();
					ResetButtonText();
					this.OnControllerFree();
				};

				this.ApexControllerInstance.UploadConfiguration += delegate(object sender2, ConfigurationEventArgs e2)
				{
					this.ProgressBar1b.Maximum = e2.Maximum;
				};

				this.ApexControllerInstance.UploadWebpageStatus += delegate(object sender2, WebpageStatusEventArgs e2)
				{
					// Status values other than these three only update the progress bar.
					switch (e2.Status)
					{
						case WebpageStatusEventArgs.StatusCode.Uploading:
							this.DeWin.AppendText(
								string.Format(
									CultureInfo.InvariantCulture,
									Properties.Resources.UploadingWebFile,
									e2.FileName));
							// The newline is appended separately because UploadingWebFile is
							// itself the format string for the file name.
							this.DeWin.AppendText("\r\n");
							break;

						case WebpageStatusEventArgs.StatusCode.Success:
							this.DeWin.AppendText(
								string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Properties.Resources.FileUploadSuccess));
							break;

						case WebpageStatusEventArgs.StatusCode.Failure:
							this.DeWin.AppendText(
								string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Properties.Resources.FileUploadFailed));
							break;
					}

					// FileCount must lie within 0..Maximum set by UploadConfiguration.
					this.ProgressBar1b.Value = e2.FileCount;
				};

				this.ApexControllerInstance.UploadFirmwareStatus += delegate(object sender2, FirmwareStatusEventArgs e2)
				{
					if (this.firmwareDelegatesEstablished)
					{
						return;
					}

					this.DeWin.AppendText(
						string.Format(CultureInfo.InvariantCulture, "{0}\r\n", e2.Message));
				};
			}

			// The firmware button becomes Cancel, mirroring the relabel done for firmware uploads.
			this.buttonUploadFirmware.Text = Properties.Resources.CancelUploadButtonText;
			this.buttonUploadWebPages.Enabled = false;
			StatusStrip.Text = Properties.Resources.BeginWebsiteUploadStatusText;
			this.ApexControllerInstance.BeginWebsiteUpload();
		}

		/// <summary>
		/// Disables both buttons so Cancel cannot be pressed twice. ResetButtonText in the
		/// completion path enables them again.
		/// </summary>
		private void CancelUploadOperation()
		{
			this.groupBoxFlashProgramming.Focus();
			this.buttonUploadWebPages.Enabled = false;
			this.buttonUploadFirmware.Enabled = false;
			StatusStrip.Text = Properties.Resources.CancelUploadStatusText;
			this.ApexControllerInstance.CancelUpload();
		}

		/// <summary>
		/// Shared TextChanged handler for all five text boxes.
		/// </summary>
		private void UpdateUIAfterChange(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void buttonSearchForApex_Click(object sender, EventArgs e)
		{
			using (ApexBrowser browse = new ApexBrowser())
			{
				if (browse.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				// Joins the first four elements of LastKnownIpAddress with dots, so elements a, b,
				// c and d become "a.b.c.d".
				this.browsedAddress = string.Format(
					CultureInfo.InvariantCulture,
					"{0}.{1}.{2}.{3}",
					browse.SelectedApex.LastKnownIpAddress[0].ToString(CultureInfo.InvariantCulture),
					browse.SelectedApex.LastKnownIpAddress[1].ToString(CultureInfo.InvariantCulture),
					browse.SelectedApex.LastKnownIpAddress[2].ToString(CultureInfo.InvariantCulture),
					browse.SelectedApex.LastKnownIpAddress[3].ToString(CultureInfo.InvariantCulture));
				this.textBoxHttpIpAddress.Text = this.browsedAddress;
				// Pushes the new text to the controller at once, rather than waiting for the
				// default OnValidation update.
				this.textBoxHttpIpAddress.DataBindings[0].WriteValue();
				this.textBoxHttpTcpPort.Text = browse.SelectedApex.HttpPort.ToString(CultureInfo.InvariantCulture);
				this.textBoxHttpTcpPort.DataBindings[0].WriteValue();
				// Stored for the next firmware upload, which uses it only while the address box
				// still equals browsedAddress.
				this.controllerInLoaderMode =
					!(browse.SelectedApex.CurrentExecutionMode == ApexExecutionMode.Default);
			}
		}

		#endregion
	}
}
