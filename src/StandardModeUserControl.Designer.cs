namespace SelriVia
{
	public partial class StandardModeUserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardModeUserControl));
			this.DeWin = new System.Windows.Forms.TextBox();
			this.ProgressBar1b = new System.Windows.Forms.ProgressBar();
			this.buttonUploadFirmware = new System.Windows.Forms.Button();
			this.Label2 = new System.Windows.Forms.Label();
			this.buttonUploadWebPages = new System.Windows.Forms.Button();
			this.groupBoxFlashProgramming = new System.Windows.Forms.GroupBox();
			this.buttonSearchForApex = new System.Windows.Forms.Button();
			this.textBoxHttpTcpPort = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxShowPassword = new System.Windows.Forms.CheckBox();
			this.textBoxHexFilePath = new System.Windows.Forms.TextBox();
			this.Label13 = new System.Windows.Forms.Label();
			this.textBoxHttpUserName = new System.Windows.Forms.TextBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.textBoxHttpIpAddress = new System.Windows.Forms.TextBox();
			this.Label17 = new System.Windows.Forms.Label();
			this.buttonBrowseFiles = new System.Windows.Forms.Button();
			this.textBoxHttpPassword = new System.Windows.Forms.TextBox();
			this.Label15 = new System.Windows.Forms.Label();
			this.groupBoxFlashProgramming.SuspendLayout();
			this.SuspendLayout();
			// 
			// DeWin
			// 
			this.DeWin.AcceptsReturn = true;
			resources.ApplyResources(this.DeWin, "DeWin");
			this.DeWin.Name = "DeWin";
			this.DeWin.ReadOnly = true;
			// 
			// ProgressBar1b
			// 
			resources.ApplyResources(this.ProgressBar1b, "ProgressBar1b");
			this.ProgressBar1b.Name = "ProgressBar1b";
			// 
			// buttonUploadFirmware
			// 
			resources.ApplyResources(this.buttonUploadFirmware, "buttonUploadFirmware");
			this.buttonUploadFirmware.Name = "buttonUploadFirmware";
			this.buttonUploadFirmware.UseVisualStyleBackColor = false;
			this.buttonUploadFirmware.Click += new System.EventHandler(this.Upload_Firmware_Click);
			// 
			// Label2
			// 
			resources.ApplyResources(this.Label2, "Label2");
			this.Label2.Name = "Label2";
			// 
			// buttonUploadWebPages
			// 
			resources.ApplyResources(this.buttonUploadWebPages, "buttonUploadWebPages");
			this.buttonUploadWebPages.Name = "buttonUploadWebPages";
			this.buttonUploadWebPages.UseVisualStyleBackColor = false;
			this.buttonUploadWebPages.Click += new System.EventHandler(this.Upload_Web_Pages_Click);
			// 
			// groupBoxFlashProgramming
			// 
			resources.ApplyResources(this.groupBoxFlashProgramming, "groupBoxFlashProgramming");
			this.groupBoxFlashProgramming.Controls.Add(this.buttonSearchForApex);
			this.groupBoxFlashProgramming.Controls.Add(this.textBoxHttpTcpPort);
			this.groupBoxFlashProgramming.Controls.Add(this.label3);
			this.groupBoxFlashProgramming.Controls.Add(this.checkBoxShowPassword);
			this.groupBoxFlashProgramming.Controls.Add(this.textBoxHexFilePath);
			this.groupBoxFlashProgramming.Controls.Add(this.Label13);
			this.groupBoxFlashProgramming.Controls.Add(this.textBoxHttpUserName);
			this.groupBoxFlashProgramming.Controls.Add(this.Label1);
			this.groupBoxFlashProgramming.Controls.Add(this.textBoxHttpIpAddress);
			this.groupBoxFlashProgramming.Controls.Add(this.Label17);
			this.groupBoxFlashProgramming.Controls.Add(this.buttonBrowseFiles);
			this.groupBoxFlashProgramming.Controls.Add(this.textBoxHttpPassword);
			this.groupBoxFlashProgramming.Controls.Add(this.Label15);
			this.groupBoxFlashProgramming.Name = "groupBoxFlashProgramming";
			this.groupBoxFlashProgramming.TabStop = false;
			// 
			// buttonSearchForApex
			// 
			resources.ApplyResources(this.buttonSearchForApex, "buttonSearchForApex");
			this.buttonSearchForApex.Image = global::SelriVia.Properties.Resources.SearchButton;
			this.buttonSearchForApex.Name = "buttonSearchForApex";
			this.buttonSearchForApex.UseVisualStyleBackColor = true;
			this.buttonSearchForApex.Click += new System.EventHandler(this.buttonSearchForApex_Click);
			// 
			// textBoxHttpTcpPort
			// 
			this.textBoxHttpTcpPort.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxHttpTcpPort, "textBoxHttpTcpPort");
			this.textBoxHttpTcpPort.Name = "textBoxHttpTcpPort";
			this.textBoxHttpTcpPort.TextChanged += new System.EventHandler(this.UpdateUIAfterChange);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// checkBoxShowPassword
			// 
			resources.ApplyResources(this.checkBoxShowPassword, "checkBoxShowPassword");
			this.checkBoxShowPassword.Name = "checkBoxShowPassword";
			this.checkBoxShowPassword.UseVisualStyleBackColor = true;
			this.checkBoxShowPassword.Click += new System.EventHandler(this.checkBoxShowPassword_CheckedChanged);
			// 
			// textBoxHexFilePath
			// 
			this.textBoxHexFilePath.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxHexFilePath, "textBoxHexFilePath");
			this.textBoxHexFilePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBoxHexFilePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.textBoxHexFilePath.Name = "textBoxHexFilePath";
			this.textBoxHexFilePath.TextChanged += new System.EventHandler(this.UpdateUIAfterChange);
			// 
			// Label13
			// 
			resources.ApplyResources(this.Label13, "Label13");
			this.Label13.Name = "Label13";
			// 
			// textBoxHttpUserName
			// 
			this.textBoxHttpUserName.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxHttpUserName, "textBoxHttpUserName");
			this.textBoxHttpUserName.Name = "textBoxHttpUserName";
			this.textBoxHttpUserName.TextChanged += new System.EventHandler(this.UpdateUIAfterChange);
			// 
			// Label1
			// 
			resources.ApplyResources(this.Label1, "Label1");
			this.Label1.Name = "Label1";
			// 
			// textBoxHttpIpAddress
			// 
			resources.ApplyResources(this.textBoxHttpIpAddress, "textBoxHttpIpAddress");
			this.textBoxHttpIpAddress.Name = "textBoxHttpIpAddress";
			this.textBoxHttpIpAddress.TextChanged += new System.EventHandler(this.UpdateUIAfterChange);
			// 
			// Label17
			// 
			resources.ApplyResources(this.Label17, "Label17");
			this.Label17.Name = "Label17";
			// 
			// buttonBrowseFiles
			// 
			resources.ApplyResources(this.buttonBrowseFiles, "buttonBrowseFiles");
			this.buttonBrowseFiles.Name = "buttonBrowseFiles";
			this.buttonBrowseFiles.UseVisualStyleBackColor = false;
			this.buttonBrowseFiles.Click += new System.EventHandler(this.Browse_Button_Click);
			// 
			// textBoxHttpPassword
			// 
			this.textBoxHttpPassword.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxHttpPassword, "textBoxHttpPassword");
			this.textBoxHttpPassword.Name = "textBoxHttpPassword";
			this.textBoxHttpPassword.UseSystemPasswordChar = true;
			this.textBoxHttpPassword.TextChanged += new System.EventHandler(this.UpdateUIAfterChange);
			// 
			// Label15
			// 
			resources.ApplyResources(this.Label15, "Label15");
			this.Label15.Name = "Label15";
			// 
			// StandardModeUserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.DeWin);
			this.Controls.Add(this.ProgressBar1b);
			this.Controls.Add(this.buttonUploadFirmware);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.buttonUploadWebPages);
			this.Controls.Add(this.groupBoxFlashProgramming);
			this.Name = "StandardModeUserControl";
			this.groupBoxFlashProgramming.ResumeLayout(false);
			this.groupBoxFlashProgramming.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox DeWin;
		private System.Windows.Forms.ProgressBar ProgressBar1b;
		private System.Windows.Forms.Button buttonUploadFirmware;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Button buttonUploadWebPages;
		private System.Windows.Forms.GroupBox groupBoxFlashProgramming;
		private System.Windows.Forms.TextBox textBoxHttpTcpPort;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox checkBoxShowPassword;
		private System.Windows.Forms.TextBox textBoxHexFilePath;
		private System.Windows.Forms.Label Label13;
		private System.Windows.Forms.TextBox textBoxHttpUserName;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.TextBox textBoxHttpIpAddress;
		private System.Windows.Forms.Label Label17;
		private System.Windows.Forms.Button buttonBrowseFiles;
		private System.Windows.Forms.TextBox textBoxHttpPassword;
		private System.Windows.Forms.Label Label15;
		private System.Windows.Forms.Button buttonSearchForApex;
	}
}
