/*
 * A settings window for a device uploader that shares one controller object with an embedded
 * standard-mode control and keeps most of its fields two-way bound to that controller's
 * properties. Radio and check box changes call UpdateUI, which turns the matching settings panels
 * on or off. While the embedded control raises ControllerLocked, or while an erase runs, the
 * setting groups stay disabled until ControllerFree or the erase's finally block turns them back
 * on. Reset writes defaults into the controller and then makes every binding in the control tree
 * read them again.
 */
using System;
using System.Windows.Forms;


namespace SelriVia
{
    internal class ExtendedModeForm : Form
    {
        #region Members

        /// <summary>
        /// The one controller this form and the embedded control both read and write; the second
        /// constructor sets it before InitializeComponent runs.
        /// </summary>
        private ApexController ApexControllerInstance { get; set; }

        #endregion

        #region Designer Components

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label12;
        private System.Windows.Forms.Label Label11;
        private System.Windows.Forms.TextBox textBoxPartID;
        private System.Windows.Forms.TextBox textBoxLoaderID;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.GroupBox groupBoxEraseBlank;
        private System.Windows.Forms.RadioButton radioButtonSelectedSectors;
        private System.Windows.Forms.RadioButton radioButtonEntireDevice;
        private System.Windows.Forms.Button buttonErase;
        private System.Windows.Forms.Button buttonBlankCheck;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxSourcePortAddress;
        private System.Windows.Forms.Label DstPort;
        private System.Windows.Forms.Label Label9;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxDestinationPortAddress;
        private System.Windows.Forms.Label lbIpAddress;
        private System.Windows.Forms.GroupBox groupBoxDeviceInformation;
        private System.Windows.Forms.TextBox textBoxCrystalFrequency;
        private System.Windows.Forms.ComboBox comboBoxDeviceType;
        private System.Windows.Forms.Button buttonReadDeviceID;
        private System.Windows.Forms.Label Label10;
        private System.Windows.Forms.TextBox textBoxMacAddress;
        private System.Windows.Forms.ToolStripMenuItem RAMBufferMenu;
        private System.Windows.Forms.ToolStripMenuItem FlashBufferMenu;
        private System.Windows.Forms.ToolStripMenuItem HelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BufferMenu;
        private System.Windows.Forms.GroupBox groupBoxOther;
        private System.Windows.Forms.ComboBox comboBoxExecutionMode;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.CheckBox checkBoxExecuteAfterUpload;
        private System.Windows.Forms.Button buttonCompareFlash;
        private System.Windows.Forms.ToolStripMenuItem ExitMenu;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripMenuItem FileMenu;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.MenuStrip MainMenu1;
        private System.Windows.Forms.RadioButton radioButtonUseEthernetConnection;
        private System.Windows.Forms.CheckBox DTR_RTS_Box;
        private System.Windows.Forms.ComboBox comboBoxComPortNumber;
        private System.Windows.Forms.ComboBox comboBoxBaudRate;
        private System.Windows.Forms.GroupBox groupBoxCommunications;
        private System.Windows.Forms.TextBox textBoxIpUploadAddress;
        private System.Windows.Forms.Button buttonTestConnection;
        private System.Windows.Forms.CheckBox checkBoxVerboseLogging;
        private System.Windows.Forms.RadioButton radioButtonUseSerialConnection;
        private System.Windows.Forms.TextBox textBoxTimeOutTime;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Label Label7;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.Label SrcPort;
        private System.Windows.Forms.Label Label8;
        private System.Windows.Forms.Panel panelSerialPortSettings;
        private System.Windows.Forms.Panel panelNetworkSettings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelDeviceSectors;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox textBoxRunAddress;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panelRunAddress;
        private System.Windows.Forms.NumericUpDown numericUpDownStartingSector;
        private System.Windows.Forms.NumericUpDown numericUpDownEndingSector;
        private StandardModeUserControl standardModeUserControl1;

        #endregion


        #region Constructor

        /// <summary>
        /// Without a controller, no bindings are added and UpdateUI is not called, so the panels
        /// keep their designer states; a controller is created here only when DesignMode is true.
        /// </summary>
        internal ExtendedModeForm()
        {
            InitializeComponent();

            if (DesignMode)
            {
                ApexControllerInstance = new ApexController();
                this.standardModeUserControl1.ApexControllerInstance = ApexControllerInstance;
            }

            this.toolStripStatusLabel1.Text = Properties.Resources.ReadyStatusText;
        }

        /// <summary>
        /// The controller must exist before the bindings below, and the bindings must come after
        /// InitializeComponent, because they need both the controls and the data source.
        /// </summary>
        internal ExtendedModeForm(ApexController controller)
        {
            ApexControllerInstance = controller;
            InitializeComponent();

            this.standardModeUserControl1.ApexControllerInstance = ApexControllerInstance;
            // The embedded control gets this form's status label, so status text it writes shows
            // in this window's strip.
            this.standardModeUserControl1.StatusStrip = this.toolStripStatusLabel1;

            this.toolStripStatusLabel1.Text = Properties.Resources.ReadyStatusText;

            // Each binding copies the named controller property into the control as soon as it is
            // added, replacing designer defaults such as the checked Ethernet radio; a name with
            // no matching property fails at this point.
            this.textBoxIpUploadAddress.DataBindings.Add("Text", ApexControllerInstance, "IpAddress");
            this.textBoxMacAddress.DataBindings.Add("Text", ApexControllerInstance, "MacAddress");
            this.maskedTextBoxSourcePortAddress.DataBindings.Add("Text", ApexControllerInstance, "SourcePortNumber");
            this.maskedTextBoxDestinationPortAddress.DataBindings.Add("Text", ApexControllerInstance, "DestinationPortNumber");
            this.textBoxCrystalFrequency.DataBindings.Add("Text", ApexControllerInstance, "CrystalFrequency");
            // The designer caps both sector boxes at 27, with the default minimum of 0, so a bound
            // value must fit that range.
            this.numericUpDownStartingSector.DataBindings.Add("Value", ApexControllerInstance, "StartingSector");
            this.numericUpDownEndingSector.DataBindings.Add("Value", ApexControllerInstance, "EndSector");
            this.textBoxRunAddress.DataBindings.Add("Text", ApexControllerInstance, "RunAddress");
            this.checkBoxExecuteAfterUpload.DataBindings.Add("Checked", ApexControllerInstance, "ExecuteAfterUpload");
            this.comboBoxExecutionMode.DataBindings.Add("Text", ApexControllerInstance, "ExecutionMode");
            // The two connection radios sit in the same panel, so checking one clears the other,
            // and each change is written back to its own bool property.
            this.radioButtonUseSerialConnection.DataBindings.Add("Checked", ApexControllerInstance, "SerialCommunications");
            this.radioButtonUseEthernetConnection.DataBindings.Add("Checked", ApexControllerInstance, "NetworkCommunications");
            this.textBoxTimeOutTime.DataBindings.Add("Text", ApexControllerInstance, "TimeOutTimeMs");
            this.comboBoxDeviceType.DataBindings.Add("Text", ApexControllerInstance, "Device");
            this.checkBoxVerboseLogging.DataBindings.Add("Checked", ApexControllerInstance, "VerboseLogging");

            // This call makes the panels match the bound values even when binding changes no
            // checked state and so raises no CheckedChanged.
            UpdateUI();

        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Used both for the embedded control's event and directly by the erase handler; it
        /// disables every group box and the logging check box.
        /// </summary>
        private void standardModeUserControl1_ControllerLocked(object sender, EventArgs e)
        {
            this.groupBoxDeviceInformation.Enabled = false;
            this.groupBoxCommunications.Enabled = false;
            this.groupBoxEraseBlank.Enabled = false;
            this.groupBoxOther.Enabled = false;
            this.checkBoxVerboseLogging.Enabled = false;
        }

        /// <summary>
        /// Undoes ControllerLocked, re-enabling exactly the same five controls.
        /// </summary>
        private void standardModeUserControl1_ControllerFree(object sender, EventArgs e)
        {
            this.groupBoxDeviceInformation.Enabled = true;
            this.groupBoxCommunications.Enabled = true;
            this.groupBoxEraseBlank.Enabled = true;
            this.groupBoxOther.Enabled = true;
            this.checkBoxVerboseLogging.Enabled = true;
        }

        /// <summary>
        /// Handler shared by the CheckedChanged events of both connection radios, both erase-range
        /// radios and the execute-after-upload check box.
        /// </summary>
        private void UpdateUI(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            if(radioButtonUseSerialConnection.Checked)
            {
                panelSerialPortSettings.Enabled = true;
            }
            else
            {
                panelSerialPortSettings.Enabled = false;
            }

            if(radioButtonUseEthernetConnection.Checked)
            {
                panelNetworkSettings.Enabled = true;
            }
            else
            {
                panelNetworkSettings.Enabled = false;
            }

            if(radioButtonEntireDevice.Checked)
            {
                panelDeviceSectors.Enabled = false;
            }
            else
            {
                panelDeviceSectors.Enabled = true;
            }

            // This test overrides the one just above; since both radios share one panel they
            // agree, and if neither is checked the sector panel ends up disabled.
            if(radioButtonSelectedSectors.Checked)
            {
                panelDeviceSectors.Enabled = true;
            }
            else
            {
                panelDeviceSectors.Enabled = false;
            }

            if(checkBoxExecuteAfterUpload.Checked)
            {
                panelRunAddress.Enabled = true;
            }
            else
            {
                panelRunAddress.Enabled = false;
            }
        }

        /// <summary>
        /// Confirmation is asked only while an upload is running; answering No leaves the form
        /// open, and any other path closes it.
        /// </summary>
        private void ExitMenu_Click(Object sender, EventArgs e)
        {
            if (ApexControllerInstance.UploadInProgress == true)
            {
                if (MessageForm.Show(Properties.Resources.CloseConfirmation,
                    Properties.Resources.CloseConfirmationTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return;
                }
            }
            Close();
        }

        private void AboutToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            // The dialog is modal, and using disposes it once ShowDialog returns.
            using (About about = new About())
            {
                about.ShowDialog();
            }
        }

        private void buttonErase_Click(Object sender, EventArgs e)
        {
            byte startingSector;
            byte endingSector;

            // Set the starting and ending sectors
            if (radioButtonEntireDevice.Checked)
            {
                startingSector = 0;
                // The end sector is the sector holding the last byte address, MaximumSize - 1, as
                // mapped by the controller's sector model.
                endingSector = Utilities.SectorNumber(ApexControllerInstance.MaximumSize - 1, ApexControllerInstance.SectorModel);
            }
            else
            {
                // Both values come from boxes limited to 0–27, so they fit a byte.
                startingSector = Convert.ToByte(numericUpDownStartingSector.Value);
                endingSector = Convert.ToByte(numericUpDownEndingSector.Value);
            }

            // Only ApexUploaderException is caught and shown; any other exception still passes
            // through finally, which disconnects, restores the cursor and re-enables the groups,
            // even when Connect itself failed.
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // The setting groups are locked for the whole erase, so the sectors and connection
                // cannot change mid-operation.
                standardModeUserControl1_ControllerLocked(sender, e);

                ApexControllerInstance.Connect();
                ApexControllerInstance.EraseFlash(startingSector, endingSector, true);

                MessageForm.Show(Properties.Resources.OperationSuccess,
                Properties.Resources.OperationSuccessTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ApexUploaderException uploaderException)
            {
                MessageForm.Show(uploaderException.Message,
                    Properties.Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                ApexControllerInstance.Disconnect();
                this.Cursor = Cursors.Default;
                standardModeUserControl1_ControllerFree(sender, e);
            }
        }

        /// <summary>
        /// Yes puts every saved setting back to its default. The getters then answer the
        /// defaults, which every bound field of this form and of the embedded control reads again.
        /// </summary>
        private void buttonReset_Click(Object sender, EventArgs e)
        {
            if (MessageForm.Show(Properties.Resources.ResetDefaultsConfirmation,
                Properties.Resources.ConfirmationTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ApexControllerInstance.ResetSettings();
                // The walk starts at the form, so the bindings inside the embedded control, which
                // is a child control, are refreshed too.
                ReadBoundValues(this);
            }
        }

        /// <summary>
        /// Depth-first walk: each child's bindings pull their data-source value into the control,
        /// then the walk descends into that child's own children, reaching controls nested in group
        /// boxes and panels; controls with no children end the recursion.
        /// </summary>
        private static void ReadBoundValues(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                foreach (Binding binding in control.DataBindings)
                {
                    binding.ReadValue();
                }

                ReadBoundValues(control);
            }
        }

        /// <summary>
        /// The container is disposed only on an explicit Dispose, when disposing is true, and never
        /// from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Designer Code
        /// <summary>
        /// Designer-built layout. It creates the controls, applies localized text and placement
        /// from resources, and wires the UpdateUI, click and lock/free handlers. It sets defaults
        /// that the bindings can later replace: Ethernet selected, selected sectors chosen, and
        /// both execute-after-upload and verbose logging checked. Layout is suspended while
        /// children are added and resumed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtendedModeForm));
            this.Label3 = new System.Windows.Forms.Label();
            this.Label12 = new System.Windows.Forms.Label();
            this.Label11 = new System.Windows.Forms.Label();
            this.textBoxPartID = new System.Windows.Forms.TextBox();
            this.textBoxLoaderID = new System.Windows.Forms.TextBox();
            this.Label4 = new System.Windows.Forms.Label();
            this.groupBoxEraseBlank = new System.Windows.Forms.GroupBox();
            this.panelDeviceSectors = new System.Windows.Forms.Panel();
            this.numericUpDownEndingSector = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownStartingSector = new System.Windows.Forms.NumericUpDown();
            this.panel2 = new System.Windows.Forms.Panel();
            this.radioButtonEntireDevice = new System.Windows.Forms.RadioButton();
            this.radioButtonSelectedSectors = new System.Windows.Forms.RadioButton();
            this.buttonErase = new System.Windows.Forms.Button();
            this.buttonBlankCheck = new System.Windows.Forms.Button();
            this.maskedTextBoxSourcePortAddress = new System.Windows.Forms.MaskedTextBox();
            this.DstPort = new System.Windows.Forms.Label();
            this.Label9 = new System.Windows.Forms.Label();
            this.maskedTextBoxDestinationPortAddress = new System.Windows.Forms.MaskedTextBox();
            this.lbIpAddress = new System.Windows.Forms.Label();
            this.groupBoxDeviceInformation = new System.Windows.Forms.GroupBox();
            this.textBoxCrystalFrequency = new System.Windows.Forms.TextBox();
            this.comboBoxDeviceType = new System.Windows.Forms.ComboBox();
            this.buttonReadDeviceID = new System.Windows.Forms.Button();
            this.Label10 = new System.Windows.Forms.Label();
            this.textBoxMacAddress = new System.Windows.Forms.TextBox();
            this.RAMBufferMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.FlashBufferMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.HelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BufferMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxOther = new System.Windows.Forms.GroupBox();
            this.panelRunAddress = new System.Windows.Forms.Panel();
            this.textBoxRunAddress = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.comboBoxExecutionMode = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonReset = new System.Windows.Forms.Button();
            this.checkBoxExecuteAfterUpload = new System.Windows.Forms.CheckBox();
            this.buttonCompareFlash = new System.Windows.Forms.Button();
            this.ExitMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.FileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.MainMenu1 = new System.Windows.Forms.MenuStrip();
            this.radioButtonUseEthernetConnection = new System.Windows.Forms.RadioButton();
            this.DTR_RTS_Box = new System.Windows.Forms.CheckBox();
            this.comboBoxComPortNumber = new System.Windows.Forms.ComboBox();
            this.comboBoxBaudRate = new System.Windows.Forms.ComboBox();
            this.groupBoxCommunications = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioButtonUseSerialConnection = new System.Windows.Forms.RadioButton();
            this.panelNetworkSettings = new System.Windows.Forms.Panel();
            this.textBoxIpUploadAddress = new System.Windows.Forms.TextBox();
            this.Label8 = new System.Windows.Forms.Label();
            this.SrcPort = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.textBoxTimeOutTime = new System.Windows.Forms.TextBox();
            this.panelSerialPortSettings = new System.Windows.Forms.Panel();
            this.Label7 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.buttonTestConnection = new System.Windows.Forms.Button();
            this.checkBoxVerboseLogging = new System.Windows.Forms.CheckBox();
            this.standardModeUserControl1 = new SelriVia.StandardModeUserControl();
            this.groupBoxEraseBlank.SuspendLayout();
            this.panelDeviceSectors.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBoxDeviceInformation.SuspendLayout();
            this.groupBoxOther.SuspendLayout();
            this.panelRunAddress.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.MainMenu1.SuspendLayout();
            this.groupBoxCommunications.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panelNetworkSettings.SuspendLayout();
            this.panelSerialPortSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // Label3
            // 
            resources.ApplyResources(this.Label3, "Label3");
            this.Label3.Name = "Label3";
            // 
            // Label12
            // 
            resources.ApplyResources(this.Label12, "Label12");
            this.Label12.Name = "Label12";
            // 
            // Label11
            // 
            resources.ApplyResources(this.Label11, "Label11");
            this.Label11.Name = "Label11";
            // 
            // textBoxPartID
            // 
            this.textBoxPartID.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxPartID, "textBoxPartID");
            this.textBoxPartID.Name = "textBoxPartID";
            // 
            // textBoxLoaderID
            // 
            this.textBoxLoaderID.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxLoaderID, "textBoxLoaderID");
            this.textBoxLoaderID.Name = "textBoxLoaderID";
            // 
            // Label4
            // 
            resources.ApplyResources(this.Label4, "Label4");
            this.Label4.Name = "Label4";
            // 
            // groupBoxEraseBlank
            // 
            resources.ApplyResources(this.groupBoxEraseBlank, "groupBoxEraseBlank");
            this.groupBoxEraseBlank.Controls.Add(this.panelDeviceSectors);
            this.groupBoxEraseBlank.Controls.Add(this.panel2);
            this.groupBoxEraseBlank.Controls.Add(this.buttonErase);
            this.groupBoxEraseBlank.Controls.Add(this.buttonBlankCheck);
            this.groupBoxEraseBlank.Name = "groupBoxEraseBlank";
            this.groupBoxEraseBlank.TabStop = false;
            // 
            // panelDeviceSectors
            // 
            this.panelDeviceSectors.Controls.Add(this.numericUpDownEndingSector);
            this.panelDeviceSectors.Controls.Add(this.numericUpDownStartingSector);
            this.panelDeviceSectors.Controls.Add(this.Label11);
            this.panelDeviceSectors.Controls.Add(this.Label12);
            resources.ApplyResources(this.panelDeviceSectors, "panelDeviceSectors");
            this.panelDeviceSectors.Name = "panelDeviceSectors";
            // 
            // numericUpDownEndingSector
            // 
            resources.ApplyResources(this.numericUpDownEndingSector, "numericUpDownEndingSector");
            this.numericUpDownEndingSector.Maximum = new decimal(new int[] {
            27,
            0,
            0,
            0});
            this.numericUpDownEndingSector.Name = "numericUpDownEndingSector";
            // 
            // numericUpDownStartingSector
            // 
            resources.ApplyResources(this.numericUpDownStartingSector, "numericUpDownStartingSector");
            this.numericUpDownStartingSector.Maximum = new decimal(new int[] {
            27,
            0,
            0,
            0});
            this.numericUpDownStartingSector.Name = "numericUpDownStartingSector";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radioButtonEntireDevice);
            this.panel2.Controls.Add(this.radioButtonSelectedSectors);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // radioButtonEntireDevice
            // 
            resources.ApplyResources(this.radioButtonEntireDevice, "radioButtonEntireDevice");
            this.radioButtonEntireDevice.Name = "radioButtonEntireDevice";
            this.radioButtonEntireDevice.UseVisualStyleBackColor = false;
            this.radioButtonEntireDevice.CheckedChanged += new System.EventHandler(this.UpdateUI);
            // 
            // radioButtonSelectedSectors
            // 
            resources.ApplyResources(this.radioButtonSelectedSectors, "radioButtonSelectedSectors");
            this.radioButtonSelectedSectors.Checked = true;
            this.radioButtonSelectedSectors.Name = "radioButtonSelectedSectors";
            this.radioButtonSelectedSectors.TabStop = true;
            this.radioButtonSelectedSectors.UseVisualStyleBackColor = false;
            this.radioButtonSelectedSectors.CheckedChanged += new System.EventHandler(this.UpdateUI);
            // 
            // buttonErase
            // 
            resources.ApplyResources(this.buttonErase, "buttonErase");
            this.buttonErase.Name = "buttonErase";
            this.buttonErase.UseVisualStyleBackColor = false;
            this.buttonErase.Click += new System.EventHandler(this.buttonErase_Click);
            // 
            // buttonBlankCheck
            // 
            resources.ApplyResources(this.buttonBlankCheck, "buttonBlankCheck");
            this.buttonBlankCheck.Name = "buttonBlankCheck";
            this.buttonBlankCheck.UseVisualStyleBackColor = false;
            // 
            // maskedTextBoxSourcePortAddress
            // 
            resources.ApplyResources(this.maskedTextBoxSourcePortAddress, "maskedTextBoxSourcePortAddress");
            this.maskedTextBoxSourcePortAddress.Name = "maskedTextBoxSourcePortAddress";
            // 
            // DstPort
            // 
            resources.ApplyResources(this.DstPort, "DstPort");
            this.DstPort.Name = "DstPort";
            // 
            // Label9
            // 
            resources.ApplyResources(this.Label9, "Label9");
            this.Label9.Name = "Label9";
            // 
            // maskedTextBoxDestinationPortAddress
            // 
            resources.ApplyResources(this.maskedTextBoxDestinationPortAddress, "maskedTextBoxDestinationPortAddress");
            this.maskedTextBoxDestinationPortAddress.Name = "maskedTextBoxDestinationPortAddress";
            this.maskedTextBoxDestinationPortAddress.ValidatingType = typeof(int);
            // 
            // lbIpAddress
            // 
            resources.ApplyResources(this.lbIpAddress, "lbIpAddress");
            this.lbIpAddress.Name = "lbIpAddress";
            // 
            // groupBoxDeviceInformation
            // 
            resources.ApplyResources(this.groupBoxDeviceInformation, "groupBoxDeviceInformation");
            this.groupBoxDeviceInformation.Controls.Add(this.textBoxCrystalFrequency);
            this.groupBoxDeviceInformation.Controls.Add(this.comboBoxDeviceType);
            this.groupBoxDeviceInformation.Controls.Add(this.textBoxPartID);
            this.groupBoxDeviceInformation.Controls.Add(this.textBoxLoaderID);
            this.groupBoxDeviceInformation.Controls.Add(this.buttonReadDeviceID);
            this.groupBoxDeviceInformation.Controls.Add(this.Label4);
            this.groupBoxDeviceInformation.Controls.Add(this.Label3);
            this.groupBoxDeviceInformation.Controls.Add(this.Label9);
            this.groupBoxDeviceInformation.Controls.Add(this.Label10);
            this.groupBoxDeviceInformation.Name = "groupBoxDeviceInformation";
            this.groupBoxDeviceInformation.TabStop = false;
            // 
            // textBoxCrystalFrequency
            // 
            this.textBoxCrystalFrequency.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxCrystalFrequency, "textBoxCrystalFrequency");
            this.textBoxCrystalFrequency.Name = "textBoxCrystalFrequency";
            // 
            // comboBoxDeviceType
            // 
            resources.ApplyResources(this.comboBoxDeviceType, "comboBoxDeviceType");
            this.comboBoxDeviceType.Items.AddRange(new object[] {
            resources.GetString("comboBoxDeviceType.Items"),
            resources.GetString("comboBoxDeviceType.Items1"),
            resources.GetString("comboBoxDeviceType.Items2"),
            resources.GetString("comboBoxDeviceType.Items3"),
            resources.GetString("comboBoxDeviceType.Items4"),
            resources.GetString("comboBoxDeviceType.Items5"),
            resources.GetString("comboBoxDeviceType.Items6"),
            resources.GetString("comboBoxDeviceType.Items7"),
            resources.GetString("comboBoxDeviceType.Items8"),
            resources.GetString("comboBoxDeviceType.Items9"),
            resources.GetString("comboBoxDeviceType.Items10"),
            resources.GetString("comboBoxDeviceType.Items11"),
            resources.GetString("comboBoxDeviceType.Items12"),
            resources.GetString("comboBoxDeviceType.Items13"),
            resources.GetString("comboBoxDeviceType.Items14"),
            resources.GetString("comboBoxDeviceType.Items15"),
            resources.GetString("comboBoxDeviceType.Items16"),
            resources.GetString("comboBoxDeviceType.Items17"),
            resources.GetString("comboBoxDeviceType.Items18"),
            resources.GetString("comboBoxDeviceType.Items19"),
            resources.GetString("comboBoxDeviceType.Items20"),
            resources.GetString("comboBoxDeviceType.Items21"),
            resources.GetString("comboBoxDeviceType.Items22"),
            resources.GetString("comboBoxDeviceType.Items23"),
            resources.GetString("comboBoxDeviceType.Items24"),
            resources.GetString("comboBoxDeviceType.Items25"),
            resources.GetString("comboBoxDeviceType.Items26"),
            resources.GetString("comboBoxDeviceType.Items27"),
            resources.GetString("comboBoxDeviceType.Items28"),
            resources.GetString("comboBoxDeviceType.Items29"),
            resources.GetString("comboBoxDeviceType.Items30"),
            resources.GetString("comboBoxDeviceType.Items31"),
            resources.GetString("comboBoxDeviceType.Items32"),
            resources.GetString("comboBoxDeviceType.Items33"),
            resources.GetString("comboBoxDeviceType.Items34"),
            resources.GetString("comboBoxDeviceType.Items35"),
            resources.GetString("comboBoxDeviceType.Items36"),
            resources.GetString("comboBoxDeviceType.Items37"),
            resources.GetString("comboBoxDeviceType.Items38")});
            this.comboBoxDeviceType.Name = "comboBoxDeviceType";
            // 
            // buttonReadDeviceID
            // 
            resources.ApplyResources(this.buttonReadDeviceID, "buttonReadDeviceID");
            this.buttonReadDeviceID.Name = "buttonReadDeviceID";
            this.buttonReadDeviceID.UseVisualStyleBackColor = false;
            // 
            // Label10
            // 
            resources.ApplyResources(this.Label10, "Label10");
            this.Label10.Name = "Label10";
            // 
            // textBoxMacAddress
            // 
            resources.ApplyResources(this.textBoxMacAddress, "textBoxMacAddress");
            this.textBoxMacAddress.Name = "textBoxMacAddress";
            // 
            // RAMBufferMenu
            // 
            this.RAMBufferMenu.Name = "RAMBufferMenu";
            resources.ApplyResources(this.RAMBufferMenu, "RAMBufferMenu");
            // 
            // FlashBufferMenu
            // 
            this.FlashBufferMenu.Name = "FlashBufferMenu";
            resources.ApplyResources(this.FlashBufferMenu, "FlashBufferMenu");
            // 
            // HelpToolStripMenuItem
            // 
            this.HelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AboutToolStripMenuItem});
            this.HelpToolStripMenuItem.Name = "HelpToolStripMenuItem";
            resources.ApplyResources(this.HelpToolStripMenuItem, "HelpToolStripMenuItem");
            // 
            // AboutToolStripMenuItem
            // 
            this.AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            resources.ApplyResources(this.AboutToolStripMenuItem, "AboutToolStripMenuItem");
            this.AboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
            // 
            // BufferMenu
            // 
            this.BufferMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FlashBufferMenu,
            this.RAMBufferMenu});
            this.BufferMenu.Name = "BufferMenu";
            resources.ApplyResources(this.BufferMenu, "BufferMenu");
            // 
            // groupBoxOther
            // 
            resources.ApplyResources(this.groupBoxOther, "groupBoxOther");
            this.groupBoxOther.Controls.Add(this.panelRunAddress);
            this.groupBoxOther.Controls.Add(this.buttonReset);
            this.groupBoxOther.Controls.Add(this.checkBoxExecuteAfterUpload);
            this.groupBoxOther.Controls.Add(this.buttonCompareFlash);
            this.groupBoxOther.Name = "groupBoxOther";
            this.groupBoxOther.TabStop = false;
            // 
            // panelRunAddress
            // 
            this.panelRunAddress.Controls.Add(this.textBoxRunAddress);
            this.panelRunAddress.Controls.Add(this.label13);
            this.panelRunAddress.Controls.Add(this.comboBoxExecutionMode);
            this.panelRunAddress.Controls.Add(this.label1);
            resources.ApplyResources(this.panelRunAddress, "panelRunAddress");
            this.panelRunAddress.Name = "panelRunAddress";
            // 
            // textBoxRunAddress
            // 
            resources.ApplyResources(this.textBoxRunAddress, "textBoxRunAddress");
            this.textBoxRunAddress.Name = "textBoxRunAddress";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // comboBoxExecutionMode
            // 
            this.comboBoxExecutionMode.FormattingEnabled = true;
            this.comboBoxExecutionMode.Items.AddRange(new object[] {
            resources.GetString("comboBoxExecutionMode.Items"),
            resources.GetString("comboBoxExecutionMode.Items1")});
            resources.ApplyResources(this.comboBoxExecutionMode, "comboBoxExecutionMode");
            this.comboBoxExecutionMode.Name = "comboBoxExecutionMode";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonReset
            // 
            resources.ApplyResources(this.buttonReset, "buttonReset");
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.UseVisualStyleBackColor = false;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // checkBoxExecuteAfterUpload
            // 
            resources.ApplyResources(this.checkBoxExecuteAfterUpload, "checkBoxExecuteAfterUpload");
            this.checkBoxExecuteAfterUpload.Checked = true;
            this.checkBoxExecuteAfterUpload.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExecuteAfterUpload.Name = "checkBoxExecuteAfterUpload";
            this.checkBoxExecuteAfterUpload.UseVisualStyleBackColor = false;
            this.checkBoxExecuteAfterUpload.CheckedChanged += new System.EventHandler(this.UpdateUI);
            // 
            // buttonCompareFlash
            // 
            resources.ApplyResources(this.buttonCompareFlash, "buttonCompareFlash");
            this.buttonCompareFlash.Name = "buttonCompareFlash";
            this.buttonCompareFlash.UseVisualStyleBackColor = false;
            // 
            // ExitMenu
            // 
            this.ExitMenu.Name = "ExitMenu";
            resources.ApplyResources(this.ExitMenu, "ExitMenu");
            this.ExitMenu.Click += new System.EventHandler(this.ExitMenu_Click);
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // FileMenu
            // 
            this.FileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ExitMenu});
            this.FileMenu.Name = "FileMenu";
            resources.ApplyResources(this.FileMenu, "FileMenu");
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // MainMenu1
            // 
            this.MainMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileMenu,
            this.BufferMenu,
            this.HelpToolStripMenuItem});
            resources.ApplyResources(this.MainMenu1, "MainMenu1");
            this.MainMenu1.Name = "MainMenu1";
            // 
            // radioButtonUseEthernetConnection
            // 
            resources.ApplyResources(this.radioButtonUseEthernetConnection, "radioButtonUseEthernetConnection");
            this.radioButtonUseEthernetConnection.Checked = true;
            this.radioButtonUseEthernetConnection.Name = "radioButtonUseEthernetConnection";
            this.radioButtonUseEthernetConnection.TabStop = true;
            this.radioButtonUseEthernetConnection.UseVisualStyleBackColor = true;
            this.radioButtonUseEthernetConnection.CheckedChanged += new System.EventHandler(this.UpdateUI);
            // 
            // DTR_RTS_Box
            // 
            resources.ApplyResources(this.DTR_RTS_Box, "DTR_RTS_Box");
            this.DTR_RTS_Box.Name = "DTR_RTS_Box";
            this.DTR_RTS_Box.UseVisualStyleBackColor = false;
            // 
            // comboBoxComPortNumber
            // 
            this.comboBoxComPortNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxComPortNumber.Items.AddRange(new object[] {
            resources.GetString("comboBoxComPortNumber.Items"),
            resources.GetString("comboBoxComPortNumber.Items1"),
            resources.GetString("comboBoxComPortNumber.Items2"),
            resources.GetString("comboBoxComPortNumber.Items3"),
            resources.GetString("comboBoxComPortNumber.Items4")});
            resources.ApplyResources(this.comboBoxComPortNumber, "comboBoxComPortNumber");
            this.comboBoxComPortNumber.Name = "comboBoxComPortNumber";
            // 
            // comboBoxBaudRate
            // 
            this.comboBoxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBaudRate.Items.AddRange(new object[] {
            resources.GetString("comboBoxBaudRate.Items"),
            resources.GetString("comboBoxBaudRate.Items1"),
            resources.GetString("comboBoxBaudRate.Items2"),
            resources.GetString("comboBoxBaudRate.Items3"),
            resources.GetString("comboBoxBaudRate.Items4"),
            resources.GetString("comboBoxBaudRate.Items5"),
            resources.GetString("comboBoxBaudRate.Items6"),
            resources.GetString("comboBoxBaudRate.Items7"),
            resources.GetString("comboBoxBaudRate.Items8"),
            resources.GetString("comboBoxBaudRate.Items9")});
            resources.ApplyResources(this.comboBoxBaudRate, "comboBoxBaudRate");
            this.comboBoxBaudRate.Name = "comboBoxBaudRate";
            // 
            // groupBoxCommunications
            // 
            resources.ApplyResources(this.groupBoxCommunications, "groupBoxCommunications");
            this.groupBoxCommunications.Controls.Add(this.panel1);
            this.groupBoxCommunications.Controls.Add(this.panelNetworkSettings);
            this.groupBoxCommunications.Controls.Add(this.panelSerialPortSettings);
            this.groupBoxCommunications.Controls.Add(this.buttonTestConnection);
            this.groupBoxCommunications.Name = "groupBoxCommunications";
            this.groupBoxCommunications.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.radioButtonUseSerialConnection);
            this.panel1.Controls.Add(this.radioButtonUseEthernetConnection);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // radioButtonUseSerialConnection
            // 
            resources.ApplyResources(this.radioButtonUseSerialConnection, "radioButtonUseSerialConnection");
            this.radioButtonUseSerialConnection.Name = "radioButtonUseSerialConnection";
            this.radioButtonUseSerialConnection.UseVisualStyleBackColor = true;
            this.radioButtonUseSerialConnection.CheckedChanged += new System.EventHandler(this.UpdateUI);
            // 
            // panelNetworkSettings
            // 
            this.panelNetworkSettings.Controls.Add(this.textBoxIpUploadAddress);
            this.panelNetworkSettings.Controls.Add(this.Label8);
            this.panelNetworkSettings.Controls.Add(this.maskedTextBoxDestinationPortAddress);
            this.panelNetworkSettings.Controls.Add(this.SrcPort);
            this.panelNetworkSettings.Controls.Add(this.maskedTextBoxSourcePortAddress);
            this.panelNetworkSettings.Controls.Add(this.Label5);
            this.panelNetworkSettings.Controls.Add(this.DstPort);
            this.panelNetworkSettings.Controls.Add(this.textBoxTimeOutTime);
            this.panelNetworkSettings.Controls.Add(this.textBoxMacAddress);
            this.panelNetworkSettings.Controls.Add(this.lbIpAddress);
            resources.ApplyResources(this.panelNetworkSettings, "panelNetworkSettings");
            this.panelNetworkSettings.Name = "panelNetworkSettings";
            // 
            // textBoxIpUploadAddress
            // 
            resources.ApplyResources(this.textBoxIpUploadAddress, "textBoxIpUploadAddress");
            this.textBoxIpUploadAddress.Name = "textBoxIpUploadAddress";
            // 
            // Label8
            // 
            resources.ApplyResources(this.Label8, "Label8");
            this.Label8.Name = "Label8";
            // 
            // SrcPort
            // 
            resources.ApplyResources(this.SrcPort, "SrcPort");
            this.SrcPort.Name = "SrcPort";
            // 
            // Label5
            // 
            resources.ApplyResources(this.Label5, "Label5");
            this.Label5.Name = "Label5";
            // 
            // textBoxTimeOutTime
            // 
            this.textBoxTimeOutTime.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxTimeOutTime, "textBoxTimeOutTime");
            this.textBoxTimeOutTime.Name = "textBoxTimeOutTime";
            // 
            // panelSerialPortSettings
            // 
            this.panelSerialPortSettings.Controls.Add(this.Label7);
            this.panelSerialPortSettings.Controls.Add(this.Label6);
            this.panelSerialPortSettings.Controls.Add(this.comboBoxBaudRate);
            this.panelSerialPortSettings.Controls.Add(this.comboBoxComPortNumber);
            this.panelSerialPortSettings.Controls.Add(this.DTR_RTS_Box);
            resources.ApplyResources(this.panelSerialPortSettings, "panelSerialPortSettings");
            this.panelSerialPortSettings.Name = "panelSerialPortSettings";
            // 
            // Label7
            // 
            resources.ApplyResources(this.Label7, "Label7");
            this.Label7.Name = "Label7";
            // 
            // Label6
            // 
            resources.ApplyResources(this.Label6, "Label6");
            this.Label6.Name = "Label6";
            // 
            // buttonTestConnection
            // 
            resources.ApplyResources(this.buttonTestConnection, "buttonTestConnection");
            this.buttonTestConnection.Name = "buttonTestConnection";
            this.buttonTestConnection.UseVisualStyleBackColor = true;
            // 
            // checkBoxVerboseLogging
            // 
            resources.ApplyResources(this.checkBoxVerboseLogging, "checkBoxVerboseLogging");
            this.checkBoxVerboseLogging.Checked = true;
            this.checkBoxVerboseLogging.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxVerboseLogging.Name = "checkBoxVerboseLogging";
            this.checkBoxVerboseLogging.UseVisualStyleBackColor = false;
            // 
            // standardModeUserControl1
            // 
            resources.ApplyResources(this.standardModeUserControl1, "standardModeUserControl1");
            this.standardModeUserControl1.MinimumSize = new System.Drawing.Size(375, 250);
            this.standardModeUserControl1.Name = "standardModeUserControl1";
            this.standardModeUserControl1.ControllerLocked += new System.EventHandler(this.standardModeUserControl1_ControllerLocked);
            this.standardModeUserControl1.ControllerFree += new System.EventHandler(this.standardModeUserControl1_ControllerFree);
            // 
            // ExtendedModeForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.standardModeUserControl1);
            this.Controls.Add(this.checkBoxVerboseLogging);
            this.Controls.Add(this.groupBoxEraseBlank);
            this.Controls.Add(this.groupBoxDeviceInformation);
            this.Controls.Add(this.groupBoxOther);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.MainMenu1);
            this.Controls.Add(this.groupBoxCommunications);
            this.Name = "ExtendedModeForm";
            this.groupBoxEraseBlank.ResumeLayout(false);
            this.panelDeviceSectors.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBoxDeviceInformation.ResumeLayout(false);
            this.groupBoxDeviceInformation.PerformLayout();
            this.groupBoxOther.ResumeLayout(false);
            this.groupBoxOther.PerformLayout();
            this.panelRunAddress.ResumeLayout(false);
            this.panelRunAddress.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.MainMenu1.ResumeLayout(false);
            this.MainMenu1.PerformLayout();
            this.groupBoxCommunications.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelNetworkSettings.ResumeLayout(false);
            this.panelNetworkSettings.PerformLayout();
            this.panelSerialPortSettings.ResumeLayout(false);
            this.panelSerialPortSettings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        #endregion
        #endregion
    }
}
